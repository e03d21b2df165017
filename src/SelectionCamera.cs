/*
 * Moves a selection-screen camera between several spots; each spot has its own target list and
 * orbit parameters, and each change hands the chosen target to both OrbitCamera and
 * FadeoutLineOfSight. Awake records light intensities in a static table, seeds each spot's
 * remembered pose from its start transform and places the camera at spot 0. GoToSpot and
 * GoToTarget animate transitions through Tweener with motion blur on. The outgoing target is
 * hidden after the transition length and the incoming one is shown after the shorter delay.
 * Quality is reapplied whenever a target becomes active, so newly shown objects get the same
 * downgrade. SetSpotTarget switches a target at once.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MotionBlur))]
[RequireComponent(typeof(FadeoutLineOfSight))]
[RequireComponent(typeof(OrbitCamera))]
public class SelectionCamera : MonoBehaviour
{
	[System.Serializable]
	public class CameraSpot
	{
		public Transform		startTransform;
		public Transform[]		targets;
		public int				currentTarget;
		public OrbitCamera.CameraParameters parameters = new OrbitCamera.CameraParameters();
		
		private Vector3			lastPosition;
		private Quaternion		lastRotation;
		
		public CameraSpot() : base() {
			if(startTransform != null) {
				lastPosition = startTransform.position;
				lastRotation = startTransform.rotation;
			}
		}
		
		/// <summary>
		/// This is the camera pose restored when the spot is entered. GoToSpot writes it when
		/// leaving the spot, and SetSpotTarget writes it for spots that aren't current.
		/// </summary>
		public Vector3 LastPosition {
			get {return lastPosition;}
			set {lastPosition = value;}
		}
		
		public Quaternion LastRotation {
			get {return lastRotation;}
			set {lastRotation = value;}
		}
		
		/// <summary>
		/// There is no bounds check here; every method of this class clamps currentTarget into the
		/// targets range before it is read.
		/// </summary>
		public Transform GetCurrentTarget() {
			return targets[currentTarget];
		}
	}
	
	public CameraSpot[]			cameraSpots;
	private OrbitCamera			orbitCamera;
	private MotionBlur			motionBlur;
	private FadeoutLineOfSight	fadeoutLOS;
	private int					currentSpot = 0;
	private GameObject			tween;
	
	public float				spotTransitionDelay = 0.5f;
	public float				spotTransitionLength = 1.0f;
	public float				targetTransitionDelay = 0.25f;
	public float				targetTransitionLength = 0.5f;
	
	
	
	/// <summary>
	/// Maps each Light in this object's hierarchy to its intensity at Awake. The dictionary is
	/// static and outlives a scene, so Awake clears it before filling it.
	/// </summary>
	public static Dictionary<Light, float> lights = new Dictionary<Light, float>();
	
	void Awake() {
		lights.Clear();
		InitLightsRecursively(transform);
		
		foreach(CameraSpot spot in cameraSpots) {
			spot.LastPosition = spot.startTransform.position;
			spot.LastRotation = spot.startTransform.rotation;
		}
		orbitCamera = GetComponent(typeof(OrbitCamera)) as OrbitCamera;
		motionBlur = GetComponent(typeof(MotionBlur)) as MotionBlur;
		fadeoutLOS = GetComponent(typeof(FadeoutLineOfSight)) as FadeoutLineOfSight;
		if(cameraSpots.Length > 0 && cameraSpots[currentSpot].targets.Length > 0) {
			orbitCamera.free = true;
			orbitCamera.transform.position = cameraSpots[currentSpot].startTransform.position;
			orbitCamera.transform.rotation = cameraSpots[currentSpot].startTransform.rotation;
			orbitCamera.parameters = cameraSpots[currentSpot].parameters;
			orbitCamera.parameters.target = cameraSpots[currentSpot].GetCurrentTarget();
			fadeoutLOS.target = orbitCamera.parameters.target;
			orbitCamera.Reset();
			orbitCamera.free = false;
		}
		cameraSpots[currentSpot].GetCurrentTarget().gameObject.SetActiveRecursively(true);
		// Quality is applied here and again in Start, and only after that does Start register for
		// external quality messages.
		QualityManager.SetQuality(QualitySettings.currentLevel);
	}
	
	void Start () {
		QualityManager.SetQuality(QualitySettings.currentLevel);
		QualityManager.ListenToQuality();
	}
	
	private void InitLightsRecursively(Transform t) {
		if(t.light != null)
			lights[t.light] = t.light.intensity;
		foreach(Transform tc in t)
			InitLightsRecursively(tc);
	}
	
	public void SetSpotTarget(int spot, int t) {
		if(spot == currentSpot) {
			GoToTargetNow(t);
		} else {
			// For a spot that isn't current, only the stored state changes. The return position is
			// shifted by the chosen target's offset from target 0, so framing is kept: a target 3
			// units right of target 0 gives startTransform.position + (3,0,0).
			cameraSpots[spot].currentTarget = Mathf.Clamp(t, 0, cameraSpots[spot].targets.Length-1);
			cameraSpots[spot].LastPosition = cameraSpots[spot].startTransform.position + (cameraSpots[spot].GetCurrentTarget().position - cameraSpots[spot].targets[0].position);
			cameraSpots[spot].LastRotation = cameraSpots[spot].startTransform.rotation;
		}
	}
	
	private void GoToTargetNow(int t) {
		if(t != cameraSpots[currentSpot].currentTarget) {
			cameraSpots[currentSpot].GetCurrentTarget().gameObject.SetActiveRecursively(false);
			cameraSpots[currentSpot].currentTarget = Mathf.Clamp(t, 0, cameraSpots[currentSpot].targets.Length-1);
			orbitCamera.parameters.target = cameraSpots[currentSpot].GetCurrentTarget();
			fadeoutLOS.target = orbitCamera.parameters.target;
			cameraSpots[currentSpot].GetCurrentTarget().gameObject.SetActiveRecursively(true);
			QualityManager.SetQuality(QualitySettings.currentLevel);
		}
	}
	
	public void GoToTarget(int t) {
		// The clamped index is compared, so asking past the last target while already on it does
		// nothing.
		if(Mathf.Clamp(t, 0, cameraSpots[currentSpot].targets.Length-1) != cameraSpots[currentSpot].currentTarget) {
			// The spot and the old index are passed as parameters because currentTarget changes
			// right after this call, before the callback runs.
			Tweener.AddTween(
				cameraSpots[currentSpot].GetCurrentTarget().gameObject,
				targetTransitionLength,
				delegate (object[] p) {
					cameraSpots[(int)p[0]].targets[(int)p[1]].gameObject.SetActiveRecursively(false);
				},
				new object[] {currentSpot, cameraSpots[currentSpot].currentTarget}
			);
			cameraSpots[currentSpot].currentTarget = Mathf.Clamp(t, 0, cameraSpots[currentSpot].targets.Length-1);
			// A proxy object starts at the old target's pose and is tweened to the new one, so the
			// orbit follows a smooth path instead of snapping.
			if(tween == null)
				tween = new GameObject("SelectionCameraTween");
			tween.transform.position = orbitCamera.parameters.target.position;
			tween.transform.rotation = orbitCamera.parameters.target.rotation;
			
			orbitCamera.parameters.target = tween.transform;
			fadeoutLOS.target = orbitCamera.parameters.target;
			
			motionBlur.enabled = true;
			// The new target is shown after targetTransitionDelay, which comes before the proxy
			// arrives, and quality is reapplied to its objects.
			Tweener.AddTween(
				cameraSpots[currentSpot].GetCurrentTarget().transform,
				targetTransitionDelay,
				delegate (object[] p) {
					cameraSpots[(int)p[0]].targets[(int)p[1]].gameObject.SetActiveRecursively(true);
					QualityManager.SetQuality(QualitySettings.currentLevel);
				},
				new object[] {currentSpot, cameraSpots[currentSpot].currentTarget}
			);
			Tweener.AddTweens(tween.transform, new string[] {"position", "rotation"}, new object[] {
				cameraSpots[currentSpot].GetCurrentTarget().position, cameraSpots[currentSpot].GetCurrentTarget().rotation},
				targetTransitionLength, Equations.EaseInOutQuad,
				delegate() {
					motionBlur.enabled = false;
					orbitCamera.parameters.target = cameraSpots[currentSpot].GetCurrentTarget();
					fadeoutLOS.target = orbitCamera.parameters.target;
					// In Cylindrical mode, yMaxLimit becomes the highest skinned-mesh bound minus
					// yMinLimit: a top of 2.0 and a yMinLimit of 0.5 give 1.5.
					if(orbitCamera.parameters.mode == OrbitCamera.OrbitMode.Cylindrical)
						orbitCamera.parameters.yMaxLimit = MaxYRecursive(orbitCamera.parameters.target)-orbitCamera.parameters.yMinLimit;
					// Unity's == null is true for a destroyed object, so the check before creating
					// the proxy builds a fresh one next time.
					Destroy(tween);
				}
			);
		}
	}
	
	public void GoToSpot(int s) {
		if(cameraSpots.Length > 0 && Mathf.Clamp(s, 0, cameraSpots.Length-1) != currentSpot) {
			Tweener.AddTween(
				cameraSpots[currentSpot].GetCurrentTarget().gameObject,
				spotTransitionLength,
				delegate (object[] p) {
					cameraSpots[(int)p[0]].targets[(int)p[1]].gameObject.SetActiveRecursively(false);
				},
				new object[] {currentSpot, cameraSpots[currentSpot].currentTarget}
			);
			// The current pose is saved before switching, so returning to this spot resumes where
			// the user left it.
			cameraSpots[currentSpot].LastPosition = transform.position;
			cameraSpots[currentSpot].LastRotation = transform.rotation;
			
			currentSpot = Mathf.Clamp(s, 0, cameraSpots.Length-1);
			if(cameraSpots[currentSpot].targets.Length > 0) {
				orbitCamera.free = true;
				orbitCamera.parameters = cameraSpots[currentSpot].parameters;
				orbitCamera.parameters.target = cameraSpots[currentSpot].GetCurrentTarget();
				fadeoutLOS.targetOffset = orbitCamera.parameters.targetOffset;
				fadeoutLOS.target = orbitCamera.parameters.target;
				
				motionBlur.enabled = true;
				Tweener.AddTween(
					cameraSpots[currentSpot].GetCurrentTarget().transform,
					spotTransitionDelay,
					delegate (object[] p) {
						cameraSpots[(int)p[0]].targets[(int)p[1]].gameObject.SetActiveRecursively(true);
						QualityManager.SetQuality(QualitySettings.currentLevel);
					},
					new object[] {currentSpot, cameraSpots[currentSpot].currentTarget}
				);
				// The camera itself is tweened from its current pose to the new spot's remembered
				// pose; OrbitCamera is reset and fixed only after arrival.
				Tweener.AddTweens(transform, new string[] {"position", "rotation"}, new object[] {
					cameraSpots[currentSpot].LastPosition, cameraSpots[currentSpot].LastRotation},
					spotTransitionLength, Equations.EaseInOutQuad,
					delegate() {
						motionBlur.enabled = false;
						orbitCamera.Reset();
						orbitCamera.free = false;
						if(orbitCamera.parameters.mode == OrbitCamera.OrbitMode.Cylindrical)
							orbitCamera.parameters.yMaxLimit = MaxYRecursive(orbitCamera.parameters.target)-orbitCamera.parameters.yMinLimit;
					}
				);
			}
		}
	}
	
	private float MaxYRecursive(Transform t) {
		// Only SkinnedMeshRenderers count, and the search is depth-first; a hierarchy without one
		// returns float.MinValue.
		float m = float.MinValue;
		if(t.renderer != null && t.renderer as SkinnedMeshRenderer)
			m = t.renderer.bounds.max.y;
		foreach(Transform tc in t)
			m = Mathf.Max(m, MaxYRecursive(tc));
		return m;
	}
}
