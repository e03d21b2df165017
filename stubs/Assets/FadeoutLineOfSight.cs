// Stand-in for the engine's FadeoutLineOfSight script, which fades what stands between the camera
// and its target: it keeps the target and draws nothing.
using UnityEngine;

public class FadeoutLineOfSight : MonoBehaviour
{
	public Transform target;
	public Vector3 targetOffset;
}
