// Stand-in for the Unity engine (not the engine itself): plain physics. Raycasts against mesh and
// box colliders; bodies that move by their velocity, driven and steered by wheel colliders that
// touch the ground below them; trigger and collision messages from overlapping bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public class PhysicMaterial : Object
	{
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		/// <summary>
		/// Of these fields, Physics.Move reads only mass, drag and velocity. It turns a body only
		/// by wheel steering, while Unity also simulates spin from forces and contacts.
		/// </summary>
		public float mass = 1, drag, angularDrag = 0.05f;
		public Vector3 centerOfMass;
		public RigidbodyInterpolation interpolation;
		public bool freezeRotation;
		internal Vector3 acceleration;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode) {
			switch(mode) {
				case ForceMode.Force: acceleration += force / mass; break;
				case ForceMode.Acceleration: acceleration += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
			}
		}
		public void AddRelativeForce(float x, float y, float z, ForceMode mode) { AddRelativeForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point, normal;
		public float distance;
		public int triangleIndex;
	}

	public class Collision
	{
		public Vector3 relativeVelocity;
		public Collider collider;
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public abstract class Collider : Component
	{
		public bool isTrigger, enabled = true;
		public PhysicMaterial material;
		public abstract Bounds bounds { get; }

		/// <summary>The body of this object or of the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody {
			get {
				for(Transform t = transform; t != null; t = t.parent) {
					Rigidbody r = t.gameObject.rigidbody;
					if(r != null) return r;
				}
				return null;
			}
		}

		internal abstract bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;

		Vector3[] Corners() {
			List<Vector3> c = new List<Vector3>();
			for(int i = 0; i < 8; i++)
				c.Add(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
			return c.ToArray();
		}

		public override Bounds bounds { get { return Bounds.Around(Corners()); } }

		/// <summary>Slab test in the box's own space.</summary>
		internal override bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit) {
			hit = new RaycastHit();
			Vector3 o = transform.InverseTransformPoint(origin) - center;
			Vector3 d = transform.InverseTransformPoint(origin + dir) - center - o;
			float tmin = float.MinValue, tmax = float.MaxValue;
			int axis = 0;
			float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
			for(int i = 0; i < 3; i++) {
				if(Math.Abs(dd[i]) < 1e-8f) {
					if(oo[i] < -hs[i] || oo[i] > hs[i]) return false;
					continue;
				}
				float t1 = (-hs[i] - oo[i]) / dd[i], t2 = (hs[i] - oo[i]) / dd[i];
				if(t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if(t1 > tmin) { tmin = t1; axis = i; }
				tmax = Math.Min(tmax, t2);
			}
			// A ray that starts inside the box hits at distance zero, at its origin. Unity's
			// raycasts do not report a collider that the ray starts inside.
			if(tmax < Math.Max(tmin, 0)) return false;
			float t = Math.Max(tmin, 0);
			hit.collider = this;
			hit.point = origin + dir * t;
			hit.distance = (dir * t).magnitude;
			Vector3 n = axis == 0 ? Vector3.right : (axis == 1 ? Vector3.up : Vector3.forward);
			hit.normal = transform.TransformDirection(n * -Math.Sign(dd[axis]));
			return true;
		}
	}

	/// <summary>Takes the mesh of its object's MeshFilter.</summary>
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		Vector3[] world;
		int worldStamp = -1;

		Mesh MeshOf() {
			if(sharedMesh == null) {
				MeshFilter f = (MeshFilter)GetComponent(typeof(MeshFilter));
				if(f != null) sharedMesh = f.mesh;
			}
			return sharedMesh;
		}

		Vector3[] World() {
			int stamp = Physics.Stamp;
			if(world == null || stamp != worldStamp) {
				world = Array.ConvertAll(MeshOf().vertices, v => transform.TransformPoint(v));
				worldStamp = stamp;
			}
			return world;
		}

		public override Bounds bounds { get { return MeshOf() == null ? new Bounds(transform.position, Vector3.zero) : Bounds.Around(World()); } }

		/// <summary>The nearest triangle hit; triangleIndex is the triangle's number.</summary>
		internal override bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit) {
			hit = new RaycastHit();
			Mesh m = MeshOf();
			if(m == null) return false;
			Vector3[] v = World();
			int[] tri = m.triangles;
			bool found = false;
			for(int i = 0; i + 2 < tri.Length; i += 3) {
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
				Vector3 p = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, p);
				// Both faces of a triangle are hit here, and the normal is flipped toward the ray.
				// Unity ignores the back faces of mesh colliders by default, because
				// Physics.queriesHitBackfaces is false.
				if(Math.Abs(det) < 1e-9f) continue;
				Vector3 s = origin - a;
				float u = Vector3.Dot(s, p) / det;
				if(u < 0 || u > 1) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(dir, q) / det;
				if(w < 0 || u + w > 1) continue;
				float t = Vector3.Dot(e2, q) / det;
				if(t < 0 || (found && t * dir.magnitude >= hit.distance)) continue;
				found = true;
				hit.collider = this;
				hit.point = origin + dir * t;
				hit.distance = t * dir.magnitude;
				hit.triangleIndex = i / 3;
				Vector3 n = Vector3.Cross(e1, e2).normalized;
				hit.normal = Vector3.Dot(n, dir) > 0 ? -n : n;
			}
			return found;
		}
	}

	public struct JointSpring
	{
		public float spring, damper, targetPosition;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
	}

	public struct WheelHit
	{
		public Collider collider;
		public Vector3 point, normal;
		public float sidewaysSlip;
	}

	/// <summary>Touches the first solid collider within suspensionDistance + radius below it.</summary>
	public class WheelCollider : Collider
	{
		public float radius = 0.5f, suspensionDistance = 0.3f;
		/// <summary>
		/// Physics.Move does not read suspensionSpring or the two friction curves. Sideways speed
		/// is removed outright and wheels lift the body to their radius, unlike Unity's sprung
		/// suspension and slip-based friction.
		/// </summary>
		public JointSpring suspensionSpring;
		public WheelFrictionCurve forwardFriction, sidewaysFriction;
		public float motorTorque, brakeTorque, steerAngle;
		public float rpm { get; internal set; }
		internal bool touching;
		internal WheelHit contact;

		public bool GetGroundHit(out WheelHit hit) { hit = contact; return touching; }
		public override Bounds bounds { get { return new Bounds(transform.position, Vector3.one * radius * 2); } }
		internal override bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit) { hit = new RaycastHit(); return false; }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static HashSet<(Collider, Collider)> touchingPairs = new HashSet<(Collider, Collider)>();

		internal static int Stamp { get { return Engine.fixedStepCount * 7919 + Engine.frameCount; } }
		internal static void Reset() { touchingPairs.Clear(); }

		static List<Collider> Colliders() {
			return new List<Collider>((Collider[])Object.FindObjectsOfType(typeof(Collider)));
		}

		/// <summary>Every collider along the ray, triggers included.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) {
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			foreach(Collider c in Colliders()) {
				RaycastHit h;
				if(c.enabled && c.Raycast(origin, dir, out h)) hits.Add(h);
			}
			return hits.ToArray();
		}

		internal static void Step(float dt) {
			List<Collider> colliders = Colliders();
			foreach(Rigidbody body in (Rigidbody[])Object.FindObjectsOfType(typeof(Rigidbody)))
				Move(body, dt, colliders);
			// Overlaps only sends messages and never pushes bodies apart. A body without grounded
			// wheels falls through floors, whereas Unity resolves contacts between colliders.
			Overlaps(colliders);
		}

		static void Move(Rigidbody body, float dt, List<Collider> colliders) {
			List<WheelCollider> wheels = body.gameObject.GetComponentsInChildren<WheelCollider>();
			bool grounded = false;
			foreach(WheelCollider w in wheels) {
				w.touching = false;
				RaycastHit best = new RaycastHit();
				best.distance = float.MaxValue;
				foreach(Collider c in colliders) {
					RaycastHit h;
					if(c.isTrigger || !c.enabled || c.attachedRigidbody == body) continue;
					if(c.Raycast(w.transform.position, Vector3.down, out h) && h.distance <= w.suspensionDistance + w.radius && h.distance < best.distance)
						best = h;
				}
				if(best.collider != null) {
					w.touching = grounded = true;
					w.contact = new WheelHit { collider = best.collider, point = best.point, normal = best.normal };
				}
			}

			Vector3 v = body.velocity + body.acceleration * dt;
			body.acceleration = Vector3.zero;
			if(!grounded) v += gravity * dt;
			if(grounded) {
				Vector3 fwd = Flat(body.transform.forward), right = Flat(body.transform.right);
				float speed = Vector3.Dot(v, fwd), steer = 0, front = float.MinValue, back = float.MaxValue, lift = 0;
				int steering = 0, touchingCount = 0;
				foreach(WheelCollider w in wheels) {
					float z = body.transform.InverseTransformPoint(w.transform.position).z;
					front = Math.Max(front, z);
					back = Math.Min(back, z);
					if(!w.touching) continue;
					touchingCount++;
					lift += w.radius - (w.transform.position.y - w.contact.point.y);
					w.contact.sidewaysSlip = Vector3.Dot(v, right);
					v += fwd * (w.motorTorque / w.radius / body.mass * dt);
					float brake = w.brakeTorque / w.radius / body.mass * dt, along = Vector3.Dot(v, fwd);
					v -= fwd * (Math.Sign(along) * Math.Min(brake, Math.Abs(along)));
					if(w.steerAngle != 0) { steer += w.steerAngle; steering++; }
				}
				float wheelbase = Math.Max(front - back, 1);
				if(steering > 0) {
					float yaw = speed * (float)Math.Tan(steer / steering * Mathf.Deg2Rad) / wheelbase * Mathf.Rad2Deg * dt;
					body.transform.rotation = Quaternion.AngleAxis(yaw, Vector3.up) * body.transform.rotation;
				}
				Vector3 side = Flat(body.transform.right);
				v -= side * Vector3.Dot(v, side);
				if(v.y < 0) v.y = 0;
				body.transform.position += Vector3.up * (lift / touchingCount);
			}
			foreach(WheelCollider w in wheels)
				w.rpm = w.touching ? Vector3.Dot(v, Flat(body.transform.forward)) / (2 * Mathf.PI * w.radius) * 60 : w.rpm * 0.99f;
			v *= Mathf.Clamp01(1 - body.drag * dt);
			body.velocity = v;
			body.transform.position += v * dt;
		}

		static Vector3 Flat(Vector3 v) { v.y = 0; return v.normalized; }

		/// <summary>Trigger enter and exit for a body's collider and a trigger; collision enter, stay
		/// and exit for the colliders of two bodies.</summary>
		static void Overlaps(List<Collider> colliders) {
			Dictionary<Collider, Bounds> box = new Dictionary<Collider, Bounds>();
			Dictionary<Collider, Rigidbody> body = new Dictionary<Collider, Rigidbody>();
			foreach(Collider c in colliders)
				if(c.enabled && !(c is WheelCollider)) {
					box[c] = c.bounds;
					body[c] = c.attachedRigidbody;
				}
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			foreach(Collider a in body.Keys) {
				if(body[a] == null) continue;
				foreach(Collider b in body.Keys) {
					if(a == b || body[b] == body[a]) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					// A solid pair needs a body on both colliders, so a body touching a static
					// collider gets no collision message here. Unity does send one.
					if(!trigger && (body[b] == null || a.GetHashCode() > b.GetHashCode())) continue;
					if(box[a].Intersects(box[b])) now.Add((a, b));
				}
			}
			foreach((Collider, Collider) p in now) {
				bool trigger = p.Item1.isTrigger || p.Item2.isTrigger;
				// Triggers get only Enter and Exit here. Unity also sends OnTriggerStay on every
				// step while they overlap.
				if(trigger && touchingPairs.Contains(p)) continue;
				Contact(p.Item1, p.Item2, trigger ? "OnTriggerEnter" : (touchingPairs.Contains(p) ? "OnCollisionStay" : "OnCollisionEnter"));
			}
			foreach((Collider, Collider) p in touchingPairs)
				if(!now.Contains(p) && p.Item1 && p.Item2)
					Contact(p.Item1, p.Item2, p.Item1.isTrigger || p.Item2.isTrigger ? "OnTriggerExit" : "OnCollisionExit");
			touchingPairs = now;
		}

		static void Contact(Collider a, Collider b, string message) {
			if(message.StartsWith("OnTrigger")) {
				Tell(a, message, b);
				Tell(b, message, a);
			} else {
				Vector3 rel = a.attachedRigidbody.velocity - b.attachedRigidbody.velocity;
				Tell(a, message, new Collision { collider = b, relativeVelocity = rel });
				Tell(b, message, new Collision { collider = a, relativeVelocity = -rel });
			}
		}

		static void Tell(Collider c, string message, object arg) {
			c.gameObject.SendMessage(message, arg);
			Rigidbody r = c.attachedRigidbody;
			if(r != null && r.gameObject != c.gameObject) r.gameObject.SendMessage(message, arg);
		}
	}
}
