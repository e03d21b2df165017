/*
 * Converts between Unity quality levels and the one-letter codes "h", "m" and "l", and lowers the
 * rendering cost of the loaded scene when quality drops. ListenToQuality creates an
 * ExternalCommunication object and registers the string overload of SetQuality as a handler, so a
 * "SetQuality" message carrying a letter is turned into a QualityLevel. SetQuality(QualityLevel)
 * stores the level first. Good reloads the current level through Loader, and only when the level
 * actually changed. Simple and Fastest edit objects and materials of the current scene in place,
 * and nothing here turns them back on.
 */
using UnityEngine;

public class QualityManager : MonoBehaviour
{
	/// <summary>
	/// Any level other than Good, Simple or Fastest yields the empty string.
	/// </summary>
	public static string Quality	{ get {
		string r = "";
		switch(QualitySettings.currentLevel) {
			case QualityLevel.Good: r = "h"; break;
			case QualityLevel.Simple: r = "m"; break;
			case QualityLevel.Fastest: r = "l"; break;
		}
		return r;
	}}
	
	public static void ListenToQuality() {
		GameObject go = new GameObject("ExternalInterface");
		go.AddComponent(typeof(ExternalCommunication));
		ExternalCommunication.Add(new ExternalEventSimple(SetQuality));
	}
	
	public static void SetQuality(string p_evt, string p_data) {
		if(p_evt == "SetQuality") {
			// The letter is matched case-insensitively, so "H" works like "h"; any other value and
			// any other event name are ignored.
			switch(p_data.ToLower()) {
				case "h": SetQuality(QualityLevel.Good); break;
				case "m": SetQuality(QualityLevel.Simple); break;
				case "l": SetQuality(QualityLevel.Fastest); break;
			}
		}
	}
	
	public static void SetQuality(QualityLevel q) {
		// The previous level is read before it is overwritten, so the Good branch can tell whether
		// it changed: Good while already at Good skips the reload.
		QualityLevel cq = QualitySettings.currentLevel;
		QualitySettings.currentLevel = q;
		switch(q) {
			case QualityLevel.Good:
				if(cq != q) Loader.LoadLevel(Application.loadedLevelName);
				break;
			case QualityLevel.Simple:
				ActivateProjectors(false);
				MakeVertexLit();
				break;
			case QualityLevel.Fastest:
				ActivateProjectors(false);
				ActivateEmitters(false);
				ActivateSkidmarks(false);
				MakeVertexLit();
				break;
		}
	}
	
	static void ActivateProjectors(bool t) {
		Projector[] ps = FindObjectsOfType(typeof(Projector)) as Projector[];
		foreach(Projector p in ps)
			p.enabled = t;
	}
	
	static void ActivateEmitters(bool t) {
		ParticleEmitter[] pe = FindObjectsOfType(typeof(ParticleEmitter)) as ParticleEmitter[];
		foreach(ParticleEmitter pe2 in pe)
			pe2.gameObject.active = t;
	}
	
	static void ActivateSkidmarks(bool t) {
		Skidmarks[] ps = FindObjectsOfType(typeof(Skidmarks)) as Skidmarks[];
		foreach(Skidmarks p in ps)
			p.gameObject.active = t;
	}

	static void MakeVertexLit() {
		// Each material using one of the listed built-in shaders gets the VertexLit shader of the
		// same family, such as Reflective, Self-Illumin, Transparent or Transparent/Cutout. Its
		// _SpecColor is set to black, which removes specular highlights. Materials with any other
		// shader are left unchanged.
		Material[] ms = FindObjectsOfType(typeof(Material)) as Material[];
		foreach(Material m in ms) {
			switch(m.shader.name) {
				case "Diffuse":
				case "Bumped Diffuse":
				case "Specular":
				case "Bumped Specular":
				m.shader = Shader.Find("VertexLit");
				m.SetColor("_SpecColor", Color.black);
				break;
				
				case "Reflective/Diffuse":
				case "Reflective/Bumped Diffuse":
				case "Reflective/Specular":
				case "Reflective/Bumped Specular":
				m.shader = Shader.Find("Reflective/VertexLit");
				m.SetColor("_SpecColor", Color.black);
				break;
				
				case "Self-Illumin/Diffuse":
				case "Self-Illumin/Bumped Diffuse":
				case "Self-Illumin/Specular":
				case "Self-Illumin/Bumped Specular":
				m.shader = Shader.Find("Self-Illumin/VertexLit");
				m.SetColor("_SpecColor", Color.black);
				break;
				
				case "Transparent/Diffuse":
				case "Transparent/Bumped Diffuse":
				case "Transparent/Specular":
				case "Transparent/Bumped Specular":
				m.shader = Shader.Find("Transparent/VertexLit");
				m.SetColor("_SpecColor", Color.black);
				break;
				
				case "Transparent/Cutout/Diffuse":
				case "Transparent/Cutout/Bumped Diffuse":
				case "Transparent/Cutout/Specular":
				case "Transparent/Cutout/Bumped Specular":
				m.shader = Shader.Find("Transparent/Cutout/VertexLit");
				m.SetColor("_SpecColor", Color.black);
				break;
			}
		}
	}
}
