/*
 * Widens the camera's field of view with its speed, from 50 up to 90 degrees.
 */
using UnityEngine;

public class DynamicCamera : MonoBehaviour
{	
	void Update ()
	{
		camera.fieldOfView = 50+camera.velocity.magnitude/1.5f;
		camera.fieldOfView = Mathf.Clamp(camera.fieldOfView, 50, 90);
	}
}
