// Stand-in for the Unity engine (not the engine itself): objects, game objects, components,
// behaviours, messages, coroutines, Instantiate and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public class Object
	{
		string objectName = "";
		public HideFlags hideFlags;
		internal bool destroyed;
		/// <summary>The level load this object was made in; the next load destroys it.</summary>
		internal int level;

		public Object() { Engine.Register(this); }

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if(an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && IsNull(this)); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void Destroy(Object o) { if(!IsNull(o)) Engine.DestroyLater(o); }
		public static void DestroyImmediate(Object o) { if(!IsNull(o)) Engine.DestroyNow(o); }

		/// <summary>
		/// Unity clones any Object, a single component included. This stub casts to GameObject, so
		/// passing a component, material or other non-GameObject throws InvalidCastException.
		/// </summary>
		public static Object Instantiate(Object original) { return Cloner.Clone((GameObject)original); }

		public static Object FindObjectOfType(Type type) {
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>Components only on active scene objects; other objects (materials) while alive.
		/// The array has the requested element type.</summary>
		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			if(typeof(Component).IsAssignableFrom(type)) {
				found.AddRange(Engine.Live(type));
			} else {
				foreach(Object o in Engine.AllObjects())
					if(type.IsInstanceOfType(o)) found.Add(o);
			}
			Array a = Array.CreateInstance(type, found.Count);
			for(int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
			return (Object[])a;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool prefab;
		bool isActive = true;
		/// <summary>
		/// Any string is accepted here. Unity throws when a tag is set that is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		/// <summary>
		/// This is a plain assignable field here, while Unity's GameObject.transform is read-only.
		/// </summary>
		public Transform transform;
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			Attach(transform);
			Engine.AddToScene(this);
		}

		internal void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
		}

		internal bool InScene { get { return !prefab && !destroyed; } }

		/// <summary>Each object has its own flag; SetActiveRecursively sets the children too.</summary>
		public bool active {
			get { return isActive; }
			set {
				if(isActive == value) return;
				isActive = value;
				if(!InScene) return;
				foreach(Component c in components.ToArray()) {
					MonoBehaviour b = c as MonoBehaviour;
					if(value && c is Behaviour) Engine.Wake((Behaviour)c);
					else if(b != null && b.enabled && b.awake) Engine.Call(b, "OnDisable");
				}
			}
		}

		public void SetActiveRecursively(bool state) {
			active = state;
			foreach(Transform child in transform)
				child.gameObject.SetActiveRecursively(state);
		}

		public Component AddComponent(Type type) {
			foreach(RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if(GetComponent(r.m_Type0) == null)
					AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(type);
			Attach(c);
			if(c is Behaviour && InScene && isActive) Engine.Wake((Behaviour)c);
			return c;
		}

		public Component GetComponent(Type type) {
			foreach(Component c in components)
				if(type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		internal List<T> GetComponentsInChildren<T>() where T : Component {
			List<T> list = new List<T>();
			foreach(Component c in components)
				if(c is T && !c.destroyed) list.Add((T)c);
			foreach(Transform child in transform)
				if(child.gameObject.active) list.AddRange(child.gameObject.GetComponentsInChildren<T>());
			return list;
		}

		public Camera camera { get { return (Camera)GetComponent(typeof(Camera)); } }
		public Animation animation { get { return (Animation)GetComponent(typeof(Animation)); } }
		public Rigidbody rigidbody { get { return (Rigidbody)GetComponent(typeof(Rigidbody)); } }
		public Renderer renderer { get { return (Renderer)GetComponent(typeof(Renderer)); } }
		public Light light { get { return (Light)GetComponent(typeof(Light)); } }
		public Collider collider { get { return (Collider)GetComponent(typeof(Collider)); } }
		public AudioSource audio { get { return (AudioSource)GetComponent(typeof(AudioSource)); } }
		public ParticleEmitter particleEmitter { get { return (ParticleEmitter)GetComponent(typeof(ParticleEmitter)); } }

		/// <summary>Calls the method on every behaviour of this object that has it, at any visibility.</summary>
		public void SendMessage(string methodName, object value) { Send(methodName, value, true); }

		void Send(string methodName, object value, bool hasValue) {
			foreach(Component c in components.ToArray())
				if(c is MonoBehaviour && !c.destroyed)
					Engine.Call((MonoBehaviour)c, methodName, value, hasValue);
		}

		public void BroadcastMessage(string methodName, object value) { Broadcast(methodName, value, true); }

		void Broadcast(string methodName, object value, bool hasValue) {
			if(!isActive) return;
			Send(methodName, value, hasValue);
			foreach(Transform child in transform)
				child.gameObject.Broadcast(methodName, value, hasValue);
		}

		/// <summary>An active scene object by name.</summary>
		public static GameObject Find(string name) {
			foreach(GameObject go in Engine.SceneObjects())
				if(go.name == name && go.active) return go;
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
		public void BroadcastMessage(string methodName, object value) { gameObject.BroadcastMessage(methodName, value); }

		public Camera camera { get { return gameObject.camera; } }
		public Animation animation { get { return gameObject.animation; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Light light { get { return gameObject.light; } }
		public Collider collider { get { return gameObject.collider; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public ParticleEmitter particleEmitter { get { return gameObject.particleEmitter; } }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		/// <summary>Switching runs OnEnable or OnDisable on an awake behaviour of an active object.</summary>
		public bool enabled {
			get { return isEnabled; }
			set {
				if(isEnabled == value) return;
				isEnabled = value;
				MonoBehaviour b = this as MonoBehaviour;
				if(b != null && b.awake && gameObject.active && gameObject.InScene)
					Engine.Call(b, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public sealed class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waitFor;
		internal int resumeFrame;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awake, started;

		/// <summary>Runs to the first yield at once; `yield return 0` resumes next frame, a WWW when done.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine co = new Coroutine { routine = routine, owner = this };
			Engine.Advance(co);
			if(!co.done) Engine.coroutines.Add(co);
			return co;
		}
	}

	public class Transform : Component, IEnumerable
	{
		Vector3 localPos = Vector3.zero, scale = Vector3.one;
		Quaternion localRot = Quaternion.identity;
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return scale; } set { scale = value; } }

		/// <summary>Changing the parent keeps the world pose.</summary>
		public Transform parent {
			get { return parentTransform; }
			// World position and rotation are kept, but localScale is left unchanged, so the world
			// scale changes under a scaled parent. Unity also adjusts the local scale so that the
			// world scale stays the same.
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				if(parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if(value != null) value.children.Add(this);
				position = p;
				rotation = r;
			}
		}

		public Vector3 position {
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformPoint(Vector3 p) {
			Vector3 inParent = localPos + localRot * Vector3.Scale(scale, p);
			return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if(parentTransform != null) p = parentTransform.InverseTransformPoint(p);
			Vector3 l = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(l.x / scale.x, l.y / scale.y, l.z / scale.z);
		}

		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 d = worldPosition - position;
			if(d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	/// <summary>Instantiate: clones a hierarchy, copying serialized fields and pointing references
	/// into the original hierarchy at their clones.</summary>
	static class Cloner
	{
		public static GameObject Clone(GameObject original) {
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component[]> pairs = new List<Component[]>();
			GameObject root;
			using(Engine.Deferring()) {
				root = CloneTree(original, null, map, pairs);
				root.transform.localPosition = original.transform.position;
				root.transform.localRotation = original.transform.rotation;
				foreach(Component[] p in pairs) {
					CopyFields(p[0], p[1], map);
					if(p[0] is Behaviour) ((Behaviour)p[1]).enabled = ((Behaviour)p[0]).enabled;
					if(p[1] is Behaviour) Engine.Wake((Behaviour)p[1]);
				}
			}
			return root;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component[]> pairs) {
			GameObject go = new GameObject(src.name + (parent == null ? "(Clone)" : ""));
			go.tag = src.tag;
			go.layer = src.layer;
			go.active = src.active;
			if(parent != null) {
				go.transform.parent = parent;
				go.transform.localPosition = src.transform.localPosition;
				go.transform.localRotation = src.transform.localRotation;
			}
			go.transform.localScale = src.transform.localScale;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach(Component c in src.components) {
				if(c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType());
				go.Attach(n);
				map[c] = n;
				pairs.Add(new Component[] { c, n });
			}
			foreach(Transform child in src.transform)
				CloneTree(child.gameObject, go.transform, map, pairs);
			return go;
		}

		/// <summary>Engine components copy all their state; scripts their public and
		/// [SerializeField] fields.</summary>
		static void CopyFields(object src, object dst, Dictionary<object, object> map) {
			for(Type t = src.GetType(); t != typeof(Component) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != null; t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if(f.IsNotSerialized || f.IsInitOnly) continue;
					if(!engine && !f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map) {
			// Delegates are copied by reference here. Unity does not serialize delegate fields, so
			// its clones keep the field's initializer value instead.
			if(v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
			if(v is Object) {
				object m;
				return map.TryGetValue(v, out m) ? m : v;
			}
			if(v is Array) {
				Array a = (Array)v, n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for(int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
				return n;
			}
			if(v is IList && v.GetType().IsGenericType) {
				IList l = (IList)Activator.CreateInstance(v.GetType());
				foreach(object e in (IList)v) l.Add(CopyValue(e, map));
				return l;
			}
			if(v.GetType().IsSerializable) {
				object n = Activator.CreateInstance(v.GetType(), true);
				// Only the public fields of a nested serializable object are copied here. Its
				// private [SerializeField] fields keep their constructor values, while Unity
				// copies them too.
				foreach(FieldInfo f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
					f.SetValue(n, CopyValue(f.GetValue(v), map));
				return n;
			}
			return v;
		}
	}
}
