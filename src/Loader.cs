/*
 * Streams a target scene. FixedUpdate reports stream progress to the external host until the scene
 * can be loaded, then signals completion and loads it. LoadLevel sets the target and either
 * reloads the current scene directly or makes sure a Loader exists to stream it.
 */
using UnityEngine;

public class Loader : MonoBehaviour {

	public static string flashId = "flash";
	
	private static string level = "Selection";
	public static string Level { get { return level; } }

	private void Start() {
		
		QualityManager.SetQuality(QualitySettings.currentLevel);
		QualityManager.ListenToQuality();
	}

	private void FixedUpdate() {

		if(!Application.isLoadingLevel) {
			if(Application.CanStreamedLevelBeLoaded(level)) {
				ExternalCommunication.CallCompletedLoading(flashId);
				Application.LoadLevel(level);
			} else {
				ExternalCommunication.LoadProgress(flashId, Application.GetStreamProgressForLevel(level));
			}
		}
	}

	private void OnGUI() {
	}

	public static void LoadLevel(string l) {
		level = l;
		if(Application.loadedLevelName == l) {
			Application.LoadLevel(l);
		} else {
			if(FindObjectOfType(typeof(Loader)) == null)
				new GameObject("Loader").AddComponent(typeof(Loader));
		}
	}
}
