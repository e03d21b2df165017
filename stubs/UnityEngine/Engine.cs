// Stand-in for the Unity engine (not the engine itself): the frame loop, levels, messages, time,
// input, screen, application and the GUI record. Engine holds the few calls that the start and the
// tests use to drive it: levels, frames, input, what was drawn and what the page was told.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>One GUI.DrawTexture or GUI.Label of a frame's repaint.</summary>
	public struct Drawn
	{
		public Rect rect;
		public Texture texture;
		public string text;
		public Color color;
		public override string ToString() {
			string what = texture != null ? "texture " + texture.name : "label \"" + text + "\"";
			return what + " at " + rect + (color.a < 1 ? " alpha " + color.a.ToString("0.00") : "");
		}
	}

	public static class Engine
	{
		/// <summary>Seconds of one frame at time scale 1.</summary>
		public const float FrameTime = 0.02f;
		/// <summary>Frames each registered level takes to stream in, one level after another.</summary>
		public const int StreamFrames = 5;

		static List<Object> objects = new List<Object>();
		static List<GameObject> scene = new List<GameObject>();
		static List<Object> toDestroy = new List<Object>();
		static List<Behaviour> deferred = new List<Behaviour>();
		static int deferDepth;
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static Dictionary<string, Action> levels = new Dictionary<string, Action>();
		static List<string> levelOrder = new List<string>();
		static string pendingLevel;
		static int levelSerial;
		static List<Event> queuedEvents = new List<Event>();
		static HashSet<string> queuedKeys = new HashSet<string>();
		internal static HashSet<string> keysDown = new HashSet<string>();
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static List<Drawn> drawing = new List<Drawn>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal static float time, fixedTime, timeScale = 1;
		internal static bool inFixedStep;
		internal static int frameCount, fixedStepCount, bootFrame;
		internal static string loadedLevel = "";

		/// <summary>What the last frame's repaint drew.</summary>
		public static List<Drawn> LastDrawn = new List<Drawn>();
		/// <summary>Application.ExternalCall: each call made to the page, as "function(args)".</summary>
		public static List<string> PageCalls = new List<string>();
		public static event Action<string, object[]> PageCalled;
		public static event Action<string> LevelLoaded;
		/// <summary>Exceptions thrown by scripts; the engine logs them and goes on, as Unity does.</summary>
		public static List<string> Errors = new List<string>();

		public static void AddLevel(string name, Action build) {
			if(!levels.ContainsKey(name)) levelOrder.Add(name);
			levels[name] = build;
		}

		/// <summary>Clears everything and builds the first level; the registered levels start streaming.</summary>
		public static void Boot(string name, Action build) {
			foreach(Object o in objects.ToArray()) o.destroyed = true;
			objects.Clear(); scene.Clear(); toDestroy.Clear(); deferred.Clear(); coroutines.Clear();
			queuedEvents.Clear(); queuedKeys.Clear(); keysDown.Clear(); axes.Clear(); drawing.Clear();
			LastDrawn.Clear(); PageCalls.Clear(); Errors.Clear();
			pendingLevel = null; deferDepth = 0;
			time = fixedTime = 0; timeScale = 1; frameCount = fixedStepCount = 0; bootFrame = 0;
			Screen.width = 900; Screen.height = 500; Screen.fullScreen = false;
			QualitySettings.currentLevel = QualityLevel.Good;
			AudioListener.volume = 1;
			Application.targetFrameRate = -1;
			Physics.Reset();
			Build(name, build);
		}

		public static void Frames(int n) { for(int i = 0; i < n; i++) Frame(); }

		/// <summary>Fixed steps and physics, Update, coroutines, LateUpdate, OnGUI for each input event
		/// and once to repaint, then pending destroys and level loads.</summary>
		public static void Frame() {
			frameCount++;
			time += FrameTime * timeScale;
			keysDown = queuedKeys;
			queuedKeys = new HashSet<string>();
			RunStarts();
			while(fixedTime + Time.fixedDeltaTime <= time + 1e-5f) {
				fixedTime += Time.fixedDeltaTime;
				fixedStepCount++;
				inFixedStep = true;
				Broadcast("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				inFixedStep = false;
			}
			Broadcast("Update");
			ResumeCoroutines();
			foreach(Animation a in Live<Animation>()) a.Tick(Time.deltaTime);
			Broadcast("LateUpdate");
			foreach(Camera c in Live<Camera>()) c.Track();
			foreach(Event e in queuedEvents) {
				Event.current = e;
				Broadcast("OnGUI");
			}
			queuedEvents.Clear();
			Vector2 mouse = Event.current.mousePosition;
			Event.current = new Event { type = EventType.Repaint, mousePosition = mouse };
			drawing = new List<Drawn>();
			Broadcast("OnGUI");
			LastDrawn = drawing;
			GUI.color = Color.white;
			keysDown.Clear();
			foreach(Object o in toDestroy.ToArray()) DestroyNow(o);
			toDestroy.Clear();
			if(pendingLevel != null) LoadNow();
		}

		public static void PressKey(string key) { queuedKeys.Add(key); }
		public static void SetAxis(string axis, float value) { axes[axis] = value; }
		/// <summary>Mouse button down and up at a point (top left is 0,0), in the next frame.</summary>
		public static void Click(float x, float y, int button = 0) {
			queuedEvents.Add(new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y), button = button });
			queuedEvents.Add(new Event { type = EventType.MouseUp, mousePosition = new Vector2(x, y), button = button });
		}

		/// <summary>What the web page does to reach the game: a message to a named object.</summary>
		public static void SendMessage(string objectName, string method, string value) {
			GameObject go = GameObject.Find(objectName);
			if(go != null) go.SendMessage(method, value);
		}

		public static void Quit() { Broadcast("OnApplicationQuit"); }

		internal static void ExternalCall(string function, object[] args) {
			PageCalls.Add(function + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())) + ")");
			if(PageCalled != null) PageCalled(function, args);
		}

		internal static void RequestLevel(string name) { pendingLevel = name; }
		internal static bool LevelPending { get { return pendingLevel != null; } }

		internal static float StreamProgress(string name) {
			int i = levelOrder.IndexOf(name);
			if(i < 0) return 0;
			return Mathf.Clamp01((frameCount - bootFrame - i * StreamFrames) / (float)StreamFrames);
		}

		static void LoadNow() {
			string name = pendingLevel;
			pendingLevel = null;
			Action build;
			if(!levels.TryGetValue(name, out build)) {
				Errors.Add("Level '" + name + "' is not registered");
				return;
			}
			foreach(MonoBehaviour b in Live<MonoBehaviour>())
				if(b.enabled && b.awake) Call(b, "OnDisable");
			foreach(Object o in objects.ToArray())
				if(o.level == levelSerial) o.destroyed = true;
			objects.RemoveAll(o => o.destroyed);
			scene.RemoveAll(g => g.destroyed);
			coroutines.Clear();
			Build(name, build);
			Broadcast("OnLevelWasLoaded", levelOrder.IndexOf(name), true, false);
			if(LevelLoaded != null) LevelLoaded(name);
		}

		static void Build(string name, Action build) {
			levelSerial++;
			loadedLevel = name;
			using(Deferring()) build();
		}

		internal static void Register(Object o) { o.level = levelSerial; objects.Add(o); }
		internal static void AddToScene(GameObject go) { scene.Add(go); }
		internal static List<GameObject> SceneObjects() { return scene.FindAll(g => g.InScene); }
		internal static List<Object> AllObjects() { return objects.FindAll(o => !o.destroyed); }

		/// <summary>Takes a hierarchy out of the scene: it is a prefab, seen only through Instantiate.</summary>
		public static GameObject MakePrefab(GameObject go) {
			go.prefab = true;
			scene.Remove(go);
			deferred.RemoveAll(b => b.gameObject == go);
			foreach(Transform child in go.transform) MakePrefab(child.gameObject);
			return go;
		}

		internal static void DestroyLater(Object o) { if(!toDestroy.Contains(o)) toDestroy.Add(o); }

		internal static void DestroyNow(Object o) {
			if(o.destroyed) return;
			GameObject go = o as GameObject;
			if(go != null) {
				foreach(Transform child in go.transform) DestroyNow(child.gameObject);
				foreach(Component c in go.components.ToArray()) DestroyNow(c);
				if(go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				scene.Remove(go);
			} else if(o is Component) {
				MonoBehaviour b = o as MonoBehaviour;
				if(b != null && b.awake && b.enabled && b.gameObject.active) Call(b, "OnDisable");
				((Component)o).gameObject.components.Remove((Component)o);
			}
			o.destroyed = true;
			objects.Remove(o);
		}

		sealed class DeferScope : IDisposable
		{
			public void Dispose() {
				if(--deferDepth > 0) return;
				List<Behaviour> wake = new List<Behaviour>(deferred);
				deferred.Clear();
				foreach(Behaviour b in wake) Wake(b);
			}
		}

		/// <summary>While a level is built or a prefab cloned, Awake waits until all fields are set.</summary>
		internal static IDisposable Deferring() { deferDepth++; return new DeferScope(); }

		/// <summary>Awake once, then OnEnable, for a behaviour on an active scene object; an
		/// AudioSource set to play on awake plays its clip.</summary>
		internal static void Wake(Behaviour c) {
			if(c.destroyed || !c.gameObject.InScene || !c.gameObject.active) return;
			if(deferDepth > 0) { if(!deferred.Contains(c)) deferred.Add(c); return; }
			AudioSource a = c as AudioSource;
			if(a != null && a.playOnAwake && a.enabled) a.Play();
			MonoBehaviour b = c as MonoBehaviour;
			if(b == null) return;
			if(!b.awake) {
				b.awake = true;
				Call(b, "Awake");
			}
			if(b.enabled && !b.destroyed) Call(b, "OnEnable");
		}

		static void RunStarts() {
			foreach(MonoBehaviour b in Live<MonoBehaviour>())
				if(!b.started && b.awake && b.enabled) {
					b.started = true;
					Call(b, "Start");
				}
		}

		/// <summary>Components of the type on active scene objects.</summary>
		internal static List<Component> Live(Type type) {
			List<Component> list = new List<Component>();
			foreach(GameObject go in scene.ToArray())
				if(go.active && go.InScene)
					foreach(Component c in go.components)
						if(type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
			return list;
		}

		static List<T> Live<T>() where T : Component { return Live(typeof(T)).ConvertAll(c => (T)c); }

		static void Broadcast(string method) { Broadcast(method, null, false, true); }

		static void Broadcast(string method, object value, bool hasValue, bool startedOnly) {
			foreach(MonoBehaviour b in Live<MonoBehaviour>())
				if(b.enabled && b.awake && (b.started || !startedOnly) && !b.destroyed && b.gameObject.active)
					Call(b, method, value, hasValue);
		}

		/// <summary>Calls a message method by name at any visibility, declared on the type or a base.</summary>
		internal static void Call(MonoBehaviour b, string method, object value = null, bool hasValue = false) {
			MethodInfo m = Find(b.GetType(), method);
			if(m == null) return;
			try {
				object result = m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { hasValue ? value : null });
				if(result is System.Collections.IEnumerator) b.StartCoroutine((System.Collections.IEnumerator)result);
			} catch(Exception e) {
				Error(b.GetType().Name + "." + method + ": " + (e is TargetInvocationException ? e.InnerException : e));
			}
		}

		static MethodInfo Find(Type type, string name) {
			string key = type.FullName + "." + name;
			MethodInfo m;
			if(methods.TryGetValue(key, out m)) return m;
			for(Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach(MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if(c.Name == name && c.GetParameters().Length <= 1) { m = c; break; }
			methods[key] = m;
			return m;
		}

		internal static void Error(string message) {
			Errors.Add(message);
			Console.Error.WriteLine(message);
		}

		internal static void Advance(Coroutine co) {
			try {
				if(co.routine.MoveNext()) {
					co.waitFor = co.routine.Current;
					co.resumeFrame = frameCount + 1;
				} else co.done = true;
			} catch(Exception e) {
				co.done = true;
				Error("Coroutine of " + co.owner.GetType().Name + ": " + e);
			}
		}

		static void ResumeCoroutines() {
			foreach(Coroutine co in coroutines.ToArray()) {
				if(co.owner.destroyed || !co.owner.gameObject.active) co.done = true;
				else if(frameCount >= co.resumeFrame && (!(co.waitFor is WWW) || ((WWW)co.waitFor).isDone)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}

	public static class Time
	{
		public static float time { get { return Engine.inFixedStep ? Engine.fixedTime : Engine.time; } }
		/// <summary>
		/// Fixed at FrameTime times timeScale (0.02 s at scale 1), where Unity measures the real
		/// frame time; inside FixedUpdate it is fixedDeltaTime, as in Unity.
		/// </summary>
		public static float deltaTime { get { return Engine.inFixedStep ? fixedDeltaTime : Engine.FrameTime * Engine.timeScale; } }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
		public static int frameCount { get { return Engine.frameCount; } }
	}

	public static class Input
	{
		public static float GetAxis(string axisName) {
			float v;
			return Engine.axes.TryGetValue(axisName, out v) ? v : 0;
		}
		/// <summary>Only in the frame of the press.</summary>
		public static bool GetKeyDown(string name) { return Engine.keysDown.Contains(name); }
		/// <summary>
		/// Same as GetKeyDown here: true only in the frame after PressKey, where Unity's GetKey
		/// stays true on every frame the key is held.
		/// </summary>
		public static bool GetKey(string name) { return Engine.keysDown.Contains(name); }
	}

	public static class Screen
	{
		public static int width = 900, height = 500;
		public static bool fullScreen;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor }

	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Fixed to a Windows web player here, and isEditor is always false, whatever machine runs
		/// the code.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsWebPlayer; } }
		/// <summary>
		/// Has no effect here: every frame still advances FrameTime, while in Unity it changes the
		/// frame rate.
		/// </summary>
		public static int targetFrameRate = -1;
		public static bool isLoadingLevel { get { return Engine.LevelPending; } }
		public static string loadedLevelName { get { return Engine.loadedLevel; } }
		/// <summary>Takes effect at the end of the frame.</summary>
		public static void LoadLevel(string name) { Engine.RequestLevel(name); }
		/// <summary>
		/// Progress is counted in frames, not download: the level at index i in AddLevel order
		/// reads (frames since Boot − 5i) / 5, clamped to 0..1. For example, the second level reads
		/// 0.4 after 7 frames and can be loaded from frame 10, while a name never added stays at 0.
		/// </summary>
		public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.StreamProgress(levelName) >= 1; }
		public static float GetStreamProgressForLevel(string levelName) { return Engine.StreamProgress(levelName); }
		/// <summary>Calls a function of the page that embeds the player.</summary>
		public static void ExternalCall(string functionName, params object[] args) { Engine.ExternalCall(functionName, args); }
	}

	public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }

	public static class QualitySettings
	{
		public static QualityLevel currentLevel = QualityLevel.Good;
	}

	public static class SystemInfo
	{
		public static bool supportsImageEffects = true;
	}

	public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout }

	public class Event
	{
		public static Event current = new Event { type = EventType.Repaint };
		public EventType type;
		public Vector2 mousePosition;
		public int button;
	}

	public class GUIStyle
	{
	}

	/// <summary>Records what is drawn in the repaint of each frame.</summary>
	public static class GUI
	{
		public static Color color = Color.white;

		public static void DrawTexture(Rect position, Texture image) {
			if(Event.current.type == EventType.Repaint)
				Engine.drawing.Add(new Drawn { rect = position, texture = image, color = color });
		}
		public static void Label(Rect position, string text, GUIStyle style) {
			if(Event.current.type == EventType.Repaint)
				Engine.drawing.Add(new Drawn { rect = position, text = text, color = color });
		}
		/// <summary>
		/// Groups do nothing here, so rects drawn inside a group are recorded without the offset
		/// and clipping that Unity's BeginGroup applies.
		/// </summary>
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }
	}

	public static class GUIUtility
	{
		/// <summary>
		/// Both are empty here, so GUI.matrix is left unchanged and recorded rects show no scale or
		/// rotation, unlike in Unity.
		/// </summary>
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { }
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
	}
}
