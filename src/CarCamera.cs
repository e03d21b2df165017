/*
 * Positions a chase camera after each frame's movement. When no animation is playing, it eases its
 * yaw toward the target's heading, or toward the travel direction once the target moves, and eases
 * its height. It then sits distance units behind the offset point and looks at it. The result is
 * kept as a base pose, so optional noise rotation is layered on top each frame without building
 * up.
 */
using UnityEngine;

public class CarCamera : MonoBehaviour {
	
	public Transform target;
	public Vector3 targetOffset;

	public float distance;
	public float height;
	

	
	public float heightDamping;
    public float rotationDamping;

	private Vector3 basePosition;
	private Quaternion baseRotation;


    public bool noise;
    public float noiseSpeed;
    public Vector3 noiseAngularRange;	

    void Start()
    {
    	basePosition = transform.position;
    	baseRotation = transform.rotation;
    }

	void LateUpdate () {
		if(!target) return;

		if(animation == null || !animation.isPlaying)
		{
			Vector3 worldOffset = target.TransformDirection(targetOffset); 
		
				
			float wantedRotationAngle = target.eulerAngles.y;
          	float wantedHeight = target.position.y + worldOffset.y + height;	
        	
			// Damping starts from the stored base pose, not from the transform that carries last
			// frame's noise.
			float currentRotationAngle = baseRotation.eulerAngles.y;
    		float currentHeight = basePosition.y;


			if(target.rigidbody.velocity.magnitude > 0.01f)
			{

				Quaternion vel = Quaternion.LookRotation(target.rigidbody.velocity+target.transform.forward);
				wantedRotationAngle = vel.eulerAngles.y;
			}
			
			
			currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
    		currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);
			
			
			Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

			basePosition = target.position + worldOffset;
			basePosition -= currentRotation * Vector3.forward * distance;
			basePosition.y = currentHeight;
			
			transform.position = basePosition;

			transform.LookAt(target.position + worldOffset);
			baseRotation = transform.rotation;
		}
		else
		{
			// While an animation drives the camera, its pose becomes the base that damped
			// following resumes from.
			basePosition = transform.position;
			baseRotation = transform.rotation;
		}
    


        if (noise)
		{
			Vector3 noiseAngularOffset = SmoothRandom.GetVector3(noiseSpeed);
		
		
			// Centering and doubling: a component of 0.75 becomes 0.25, then 0.5 times its angular
			// range in degrees.
			noiseAngularOffset-= Vector3.one*0.5f;
			
			noiseAngularOffset = Vector3.Scale(noiseAngularOffset,noiseAngularRange*2);

			Quaternion noiseRotationTransform = Quaternion.Euler(noiseAngularOffset);

			transform.localRotation = baseRotation * noiseRotationTransform;
		}
	}
}
