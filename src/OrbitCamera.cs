/*
 * Orbits the camera around a target, with angles measured relative to the target's rotation. Reset
 * seeds the destination values (dest*) and the smoothed values (aux*) from the current transform.
 * Each fixed step, unless free is set, it applies mouse drag while Grab is held, plus
 * auto-rotation and zoom, then eases aux toward dest and places the camera. Spherical mode uses
 * yaw, pitch and distance; Cylindrical mode uses yaw, height above the pivot and distance.
 */
using UnityEngine;

public class OrbitCamera : MonoBehaviour {

	[System.Serializable]
	public class CameraParameters {

		public OrbitMode mode;

		public Transform target;

		public Vector3 targetOffset;
		public Vector3 cameraOffset;

		/// <summary>
		/// A positive value overrides the distance measured in Reset.
		/// </summary>
		public float initialDistance;

		public float xSpeed = 10f, ySpeed = 10f, zSpeed = 7f;
		public float autoSpeed = 0.5f;

		public float yMinLimit = -3f, yMaxLimit = 89f;
		public float zMinLimit = 1f, zMaxLimit = 60f;

		/// <summary>
		/// The fraction of the remaining gap closed per fixed step, e.g. 0.07 turns a 10° gap into
		/// 9.3°.
		/// </summary>
		public float easing = 0.07f;
	}

	public enum OrbitMode { Spherical, Cylindrical }

	public CameraParameters parameters = new CameraParameters();

	public bool free, mouseLocked;
	public bool autoRotate;

	/// <summary>
	/// dest* are targets set by input; aux* are the eased values actually used for placement.
	/// </summary>
	private float destX, destY, destZ;
	private float auxX, auxY, auxZ;

	private Vector3 auxVector;

	private Quaternion rotation;

	void Start () {

		Reset();
	}

	public void Reset() {

		Vector3 angles;

		switch (parameters.mode) {

			case OrbitMode.Spherical:

				angles = transform.eulerAngles;

				destX = angles.y;
				auxX = destX;

				destY = angles.x;
				auxY = destY;

				if(parameters.initialDistance > 0) {
					destZ = parameters.initialDistance;
					auxZ = destZ;
				} else {
					// Measured to the pivot, which is the target position plus targetOffset
					// rotated into the target's frame.
					destZ = Vector3.Distance(transform.position, parameters.target.position + parameters.target.transform.TransformDirection(parameters.targetOffset));
					auxZ = destZ;
				}

				break;

			case OrbitMode.Cylindrical:

				angles = transform.eulerAngles;

				destX = angles.y;
				auxX = destX;

				// Cylindrical Y is a height above the pivot, not a pitch angle.
				destY = transform.position.y - (parameters.target.position.y + parameters.target.transform.TransformDirection(parameters.targetOffset).y);
				auxY = destY;

				if(parameters.initialDistance > 0) {
					destZ = parameters.initialDistance;
					auxZ = destZ;
				} else {
					destZ = Vector3.Distance(transform.position, parameters.target.position + parameters.target.transform.TransformDirection(parameters.targetOffset));
					auxZ = destZ;
				}

				break;
		}

		rotation = Quaternion.identity;
		auxVector = Vector3.zero;

		// Keeps physics from rotating the camera when it has a rigidbody.
		if(rigidbody != null)
			rigidbody.freezeRotation = true;
	}

	void FixedUpdate () {

		if(!free) {

			switch (parameters.mode) {
	
				case OrbitMode.Spherical:
	
					if(parameters.target != null && Input.GetAxis("Grab") != 0 && !mouseLocked) {
						UpdateCamera();
					}
					if(autoRotate)
						destX += parameters.autoSpeed;
					UpdateZoom();
	
					auxX = Mathf.Lerp(auxX, destX, parameters.easing);
					auxY = Mathf.Lerp(auxY, destY, parameters.easing);
					auxZ = Mathf.Lerp(auxZ, destZ, parameters.easing);
	
					// The eased pitch and yaw are added to the target's own angles, so the orbit
					// turns with the target.
					rotation = Quaternion.Euler(auxY + parameters.target.eulerAngles.x, auxX + parameters.target.eulerAngles.y, 0 + parameters.target.eulerAngles.z);
	
					auxVector.z = -auxZ;
					transform.rotation = rotation;
					// Puts the camera auxZ behind the pivot along the rotated view, then adds
					// cameraOffset scaled by distance in camera space.
					transform.position = rotation * auxVector + parameters.target.position + parameters.target.transform.TransformDirection(parameters.targetOffset) + transform.TransformDirection(parameters.cameraOffset * auxZ);
	
					break;
	
				case OrbitMode.Cylindrical:
	
					if(parameters.target != null && Input.GetAxis("Grab") != 0 && !mouseLocked) {
						UpdateCamera();
					}
					if(autoRotate)
						destX += parameters.autoSpeed;
                    UpdateZoom();

                    auxX = Mathf.Lerp(auxX, destX, parameters.easing);
                    auxY = Mathf.Lerp(auxY, destY, parameters.easing);
                    auxZ = Mathf.Lerp(auxZ, destZ, parameters.easing);
				                     
					// Pitch comes only from the target; height is applied separately as a vertical
					// offset of auxY.
					rotation = Quaternion.Euler(0 + parameters.target.eulerAngles.x, auxX + parameters.target.eulerAngles.y, 0 + parameters.target.eulerAngles.z);

					auxVector.z = -auxZ;
					transform.rotation = rotation;
					transform.position = rotation * auxVector + new Vector3(0, auxY, 0) + parameters.target.position + parameters.target.transform.TransformDirection(parameters.targetOffset) + transform.TransformDirection(parameters.cameraOffset * auxZ);
	
					break;
			}
		}
	}

	void UpdateCamera() {

		destX += Input.GetAxis("Mouse X") * parameters.xSpeed;
		// With autoRotate on, dragging also lowers the pitch target by autoSpeed each step.
		destY -= Input.GetAxis("Mouse Y") * parameters.ySpeed + (autoRotate ? parameters.autoSpeed : 0);

		destY = Equations.ClampAngle(destY, parameters.yMinLimit, parameters.yMaxLimit);
	}
	
	void UpdateZoom() {
	
		destZ -= Input.GetAxis("Zoom")*parameters.zSpeed;
		// For example, a Zoom axis of 1 with zSpeed 7 takes destZ from 10 to 3, kept within 1..60
		// by default.
		destZ = Mathf.Clamp(destZ, parameters.zMinLimit, parameters.zMaxLimit);
	}
}
