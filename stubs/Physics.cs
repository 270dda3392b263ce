// Plain stand-in for the Unity engine (physics): Rigidbody, sphere colliders, ray and sphere casts,
// push-out contacts with collision messages, trigger messages, layers. Only SphereColliders are hit;
// the other collider types exist so the scripts load. Written from what the project's scripts call.
// It is not the engine's physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public struct LayerMask
	{
		internal static readonly Dictionary<int, string> names = new Dictionary<int, string>
		{
			{ 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" }
		};
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		/// <summary> -1 for a name no layer has. </summary>
		public static int NameToLayer(string name) => names.Where(p => p.Value == name).Select(p => p.Key).DefaultIfEmpty(-1).First();
	}

	public class PhysicMaterial : Object { }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public float mass = 1f, drag = 0f, angularDrag = 0.05f, maxAngularVelocity = 7f;
		public bool useGravity = true, isKinematic = false;
		public CollisionDetectionMode collisionDetectionMode;
		Vector3 pendingVelocity, pendingAngular;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		Vector3 VelocityChange(Vector3 f, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
				case ForceMode.Impulse: return f / mass;
				default: return f;
			}
		}

		/// <summary> Applied at the next physics step, as the engine does. </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			pendingVelocity += VelocityChange(force, mode);
		}

		/// <summary> Adds the force and its turn about the centre, taking the inertia as mass at unit radius. </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 pos, ForceMode mode = ForceMode.Force)
		{
			Vector3 dv = VelocityChange(force, mode);
			pendingVelocity += dv;
			pendingAngular += Vector3.Cross(pos - position, dv);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - position);

		internal void Integrate(float dt)
		{
			if (isKinematic)
			{
				pendingVelocity = pendingAngular = Vector3.zero;
				return;
			}
			velocity += pendingVelocity + (useGravity ? Physics.gravity * dt : Vector3.zero);
			angularVelocity += pendingAngular;
			pendingVelocity = pendingAngular = Vector3.zero;
			velocity *= 1f / (1f + drag * dt);
			angularVelocity *= 1f / (1f + angularDrag * dt);
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			position += velocity * dt;
			float turn = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
			if (turn > 0f) rotation = Quaternion.AngleAxis(turn, angularVelocity) * rotation;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		/// <summary> The Rigidbody on this object or the nearest one above it. </summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		/// <summary>
		/// The sphere always sits on the transform's position in this stub, while Unity's
		/// SphereCollider also has a center offset.
		/// </summary>
		internal Vector3 Center => transform.position;
		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform => collider == null ? null : collider.transform;
	}

	public struct ContactPoint
	{
		public Vector3 point, normal;
		public Collider thisCollider, otherCollider;
	}

	public class Collision
	{
		public Collider collider;
		public ContactPoint[] contacts;
		public GameObject gameObject => collider.gameObject;
		public Transform transform => collider.transform;
		public Rigidbody rigidbody => collider.attachedRigidbody;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public const int DefaultRaycastLayers = ~(1 << 2);
		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>();

		internal static void ResetState()
		{
			ignored.Clear();
			touching.Clear();
			overlapping.Clear();
		}

		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
		{
			if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
			else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
		}

		static SphereCollider[] Spheres()
		{
			return Engine.Find<SphereCollider>().Where(c => c.enabled).ToArray();
		}

		static bool Passes(Collider c, int mask, QueryTriggerInteraction q)
		{
			return (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);
		}

		/// <summary> Distance along the ray to a sphere; a ray starting inside does not hit. </summary>
		static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 center, double radius, out double t)
		{
			double ox = origin.x - center.x, oy = origin.y - center.y, oz = origin.z - center.z;
			double b = ox * dir.x + oy * dir.y + oz * dir.z;
			double c = ox * ox + oy * oy + oz * oz - radius * radius;
			t = 0;
			if (c <= 0) return false;
			double disc = b * b - c;
			if (disc < 0) return false;
			t = -b - Math.Sqrt(disc);
			return t >= 0;
		}

		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q)
		{
			Vector3 dir = direction.normalized;
			List<RaycastHit> hits = new List<RaycastHit>();
			if (dir.sqrMagnitude == 0f) return hits;
			foreach (SphereCollider s in Spheres())
			{
				if (!Passes(s, mask, q)) continue;
				Vector3 center = s.Center;
				float r = s.WorldRadius;
				if (RaySphere(origin, dir, center, r + radius, out double t) && t <= maxDistance)
				{
					Vector3 at = origin + dir * (float)t;
					Vector3 normal = (at - center).normalized;
					hits.Add(new RaycastHit { point = center + normal * r, normal = normal, distance = (float)t, collider = s });
				}
			}
			// Hits come back sorted by distance here, while Unity leaves the order of multi-hit
			// queries such as RaycastNonAlloc undefined.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.FirstOrDefault();
			return hits.Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			return First(Cast(origin, 0f, direction, maxDistance, layerMask, q), out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			return First(Cast(origin, radius, direction, maxDistance, layerMask, q), out hitInfo);
		}

		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			List<RaycastHit> hits = Cast(origin, 0f, direction, maxDistance, layerMask, q);
			int n = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

		/// <summary> One physics step: bodies move, solid spheres push dynamic bodies out, then messages go out. </summary>
		internal static void Simulate(float dt)
		{
			foreach (Rigidbody rb in Engine.Find<Rigidbody>().ToArray()) rb.Integrate(dt);

			SphereCollider[] spheres = Spheres();
			Rigidbody[] bodies = spheres.Select(s => s.attachedRigidbody).ToArray();
			List<(GameObject, string, object)> messages = new List<(GameObject, string, object)>();
			HashSet<(Collider, Collider)> nowTouching = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < spheres.Length; i++)
			{
				if (!Dynamic(bodies[i]) || spheres[i].isTrigger) continue;
				for (int j = 0; j < spheres.Length; j++)
				{
					SphereCollider a = spheres[i], b = spheres[j];
					if (b.isTrigger || bodies[j] == bodies[i] || ignored.Contains((a, b))) continue;
					Vector3 d = a.Center - b.Center;
					float dist = d.magnitude, pen = a.WorldRadius + b.WorldRadius - dist;
					if (pen <= 0f) continue;
					Vector3 n = dist > 1e-6f ? d / dist : Vector3.up;
					// Contacts here only push positions apart and cancel the velocity heading into
					// the other sphere, with no bounce, friction or spin, and sharedMaterial is
					// never read, unlike Unity's solver, which uses the physic material.
					bodies[i].position += n * pen * (Dynamic(bodies[j]) ? 0.5f : 1f);
					float into = Vector3.Dot(bodies[i].velocity, n);
					if (into < 0f) bodies[i].velocity -= n * into;
					Vector3 point = b.Center + n * b.WorldRadius;
					string msg = touching.Contains((a, b)) ? "OnCollisionStay" : "OnCollisionEnter";
					nowTouching.Add((a, b));
					messages.Add((bodies[i].gameObject, msg, new Collision { collider = b, contacts = new[] { new ContactPoint { point = point, normal = n, thisCollider = a, otherCollider = b } } }));
					if (!Dynamic(bodies[j]))
					{
						GameObject receiver = bodies[j] != null ? bodies[j].gameObject : b.gameObject;
						messages.Add((receiver, msg, new Collision { collider = a, contacts = new[] { new ContactPoint { point = point, normal = -n, thisCollider = b, otherCollider = a } } }));
					}
				}
			}
			// Pairs that stop touching are dropped without a message, while Unity sends
			// OnCollisionExit for them, which this stub never sends.
			touching = nowTouching;

			HashSet<(Collider, Collider)> nowOverlapping = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < spheres.Length; i++)
			{
				for (int j = i + 1; j < spheres.Length; j++)
				{
					SphereCollider a = spheres[i], b = spheres[j];
					if (!(a.isTrigger || b.isTrigger) || (bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || ignored.Contains((a, b))) continue;
					if ((a.Center - b.Center).magnitude >= a.WorldRadius + b.WorldRadius) continue;
					nowOverlapping.Add((a, b));
					TriggerMessages(messages, overlapping.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter", a, b, bodies[i], bodies[j]);
				}
			}
			foreach ((Collider a, Collider b) in overlapping.Where(p => !nowOverlapping.Contains(p)))
			{
				if (a == null || b == null || !a.enabled || !b.enabled || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
				TriggerMessages(messages, "OnTriggerExit", a, b, a.attachedRigidbody, b.attachedRigidbody);
			}
			overlapping = nowOverlapping;

			foreach ((GameObject g, string name, object arg) in messages) Engine.SendMessage(g, name, arg);
		}

		/// <summary> Both objects hear of the other, and so do their rigidbodies' objects. </summary>
		static void TriggerMessages(List<(GameObject, string, object)> messages, string name, Collider a, Collider b, Rigidbody ra, Rigidbody rb)
		{
			messages.Add((a.gameObject, name, b));
			if (ra != null && ra.gameObject != a.gameObject) messages.Add((ra.gameObject, name, b));
			messages.Add((b.gameObject, name, a));
			if (rb != null && rb.gameObject != b.gameObject) messages.Add((rb.gameObject, name, a));
		}
	}
}
