// Stand-in for the Unity engine (not the engine itself): cameras, lights, sound, animation and
// rendering, kept plain: they hold their state and draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		Vector3 lastPosition;
		bool tracked;
		/// <summary>How fast the camera moved over the last frame.</summary>
		public Vector3 velocity { get; private set; }

		internal void Track() {
			if(tracked && Time.deltaTime > 0) velocity = (transform.position - lastPosition) / Time.deltaTime;
			lastPosition = transform.position;
			tracked = true;
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1;
	}

	public class AudioClip : Object
	{
		public float length;
		/// <summary>Stand-in only: a silent clip of the given length.</summary>
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool loop, playOnAwake = true;
		float playingUntil = -1;

		/// <summary>Plays for the clip's length (forever when looping).</summary>
		public void Play() { playingUntil = clip == null ? -1 : (loop ? float.MaxValue : Time.time + clip.length); }
		/// <summary>
		/// Unlike Unity, pitch is ignored here: a clip counts as playing for its length in
		/// Time.time whatever the pitch, while in Unity a pitch of 2 ends the clip in half that
		/// time.
		/// </summary>
		public bool isPlaying { get { return Time.time < playingUntil; } }
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		float clipLength;
		/// <summary>Stand-in only: a clip of the given length.</summary>
		public AnimationClip(string name, float length) { this.name = name; clipLength = length; }
		public float length { get { return clipLength; } }
	}

	[Serializable]
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public WrapMode wrapMode;
		public float time, speed = 1;
		public bool enabled;
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
	}

	/// <summary>A state for each clip; Play(name) plays one and stops the others.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		public WrapMode wrapMode;
		List<AnimationState> states = new List<AnimationState>();

		public void AddClip(AnimationClip clip, string newName) {
			states.Add(new AnimationState { name = newName, clip = clip });
		}

		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

		public bool Play(string name) {
			AnimationState state = this[name];
			if(state == null) return false;
			foreach(AnimationState s in states) s.enabled = false;
			state.enabled = true;
			state.time = 0;
			return true;
		}

		public bool isPlaying { get { return states.Exists(s => s.enabled); } }

		internal void Tick(float dt) {
			foreach(AnimationState s in states) {
				if(!s.enabled) continue;
				s.time += dt * s.speed;
				WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
				if(s.time >= s.length) {
					// PingPong wraps back to the start just like Loop in this stub; in Unity a
					// PingPong clip plays forward, then backward.
					if(mode == WrapMode.Loop || mode == WrapMode.PingPong) s.time = Mathf.Repeat(s.time, s.length);
					else if(mode == WrapMode.ClampForever) s.time = s.length;
					else { s.enabled = false; s.time = 0; }
				}
			}
		}

		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Cubemap : Texture
	{
	}

	public class Shader : Object
	{
		static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		/// <summary>
		/// Always true here; in Unity this reports whether the shader can run on the user's
		/// graphics card.
		/// </summary>
		public bool isSupported { get { return true; } }

		/// <summary>The named shader; one object for each name.</summary>
		public static Shader Find(string name) {
			Shader s;
			// Any name gets a new shader here, so this never returns null; Unity's Shader.Find
			// returns null for a shader it does not have.
			if(!shaders.TryGetValue(name, out s) || s == null) {
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}
	}

	/// <summary>Keeps its shader, colours, textures and floats.</summary>
	public class Material : Object
	{
		public Shader shader;
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public void SetFloat(string property, float value) { floats[property] = value; }
		public float GetFloat(string property) { float v; return floats.TryGetValue(property, out v) ? v : 0; }
		public void SetColor(string property, Color value) { colors[property] = value; }
		public void SetTexture(string property, Texture value) { textures[property] = value; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Renderer : Component
	{
		public Material[] sharedMaterials = new Material[0];
		bool instanced;

		public Material sharedMaterial {
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { if(sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
		}

		/// <summary>The first material, made an instance copy for this renderer on first use.</summary>
		public Material material {
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		/// <summary>A copy of the array, of instance copies.</summary>
		public Material[] materials {
			get { Instance(); return (Material[])sharedMaterials.Clone(); }
			set { sharedMaterials = (Material[])value.Clone(); instanced = true; }
		}

		void Instance() {
			if(instanced) return;
			instanced = true;
			for(int i = 0; i < sharedMaterials.Length; i++)
				if(sharedMaterials[i] != null) sharedMaterials[i] = new Material(sharedMaterials[i]);
		}

		protected virtual Mesh BoundsMesh {
			get { MeshFilter f = (MeshFilter)GetComponent(typeof(MeshFilter)); return f != null ? f.mesh : null; }
		}

		/// <summary>World box of the mesh.</summary>
		public Bounds bounds {
			get {
				Mesh m = BoundsMesh;
				if(m == null) return new Bounds(transform.position, Vector3.zero);
				return Bounds.Around(Array.ConvertAll(m.vertices, v => transform.TransformPoint(v)));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		protected override Mesh BoundsMesh { get { return sharedMesh; } }
	}

	public class Projector : Behaviour
	{
	}

	/// <summary>Counts what it is told to emit.</summary>
	public class ParticleEmitter : Component
	{
		public Vector3 worldVelocity;
		public float minSize, maxSize, minEnergy, maxEnergy, minEmission, maxEmission;
		public int emitted;
		/// <summary>
		/// Adds the ceiling of maxEmission to a count and makes no particles; Unity's legacy Emit
		/// spawns a random number of particles between minEmission and maxEmission.
		/// </summary>
		public void Emit() { emitted += (int)Math.Ceiling(maxEmission); }
	}
}
