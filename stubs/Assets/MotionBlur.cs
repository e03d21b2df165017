// Stand-in for the engine's MotionBlur image effect: it blurs nothing. While it is on it takes its
// material each frame, where the real effect renders the camera's image with it.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MotionBlur : ImageEffectBase
{
	void LateUpdate() {
		if(material == null)
			enabled = false;
	}
}
