// Stands in for Unity's physics (Unity 4), only as far as the game needs: colliders are axis-aligned boxes (circles in 2D) from
// their transform's position and scale; Physics.Raycast returns the nearest enabled collider the ray passes through,
// Physics2D.Raycast the 2D collider holding the point; Rigidbody2D moves by velocity and gravity each frame; colliders that
// start to overlap (one of them with a rigidbody) send OnTriggerEnter / OnTriggerEnter2D / OnCollisionEnter2D once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Behaviour
	{
		public bool isTrigger;
		internal virtual Vector3 LocalSize { get { return Vector3.one; } }
		internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
		internal void Box(out Vector3 min, out Vector3 max)
		{
			// Rotation is ignored: the box stays axis-aligned in world space, and a collider type
			// without an override is a unit box; Unity's colliders turn with their transform and
			// keep their own shape.
			Vector3 c = transform.TransformPoint(LocalCenter), s = Vector3.Scale(LocalSize, transform.lossyScale) / 2;
			Vector3 h = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
			min = c - h; max = c + h;
		}
	}
	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one, center;
		internal override Vector3 LocalSize { get { return size; } }
		internal override Vector3 LocalCenter { get { return center; } }
	}
	/// <summary>
	/// Step never moves this empty Rigidbody, unlike Unity's, which falls under gravity; it only
	/// marks colliders on its object or below as part of a body for contact messages.
	/// </summary>
	public class Rigidbody : Component { }

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		// world shape: a box of half size `half` around `c`, or a circle of radius `r` (> 0) around `c`
		internal virtual void Shape(out Vector2 c, out Vector2 half, out float r)
		{
			Vector3 s = transform.lossyScale;
			c = transform.position; half = new Vector2(Math.Abs(s.x) / 2, Math.Abs(s.y) / 2); r = 0;
		}
	}
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1), center;
		internal override void Shape(out Vector2 c, out Vector2 half, out float r)
		{
			Vector3 s = transform.lossyScale;
			c = transform.TransformPoint(center); half = new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2); r = 0;
		}
	}
	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		public Vector2 center;
		internal override void Shape(out Vector2 c, out Vector2 half, out float r)
		{
			Vector3 s = transform.lossyScale;
			c = transform.TransformPoint(center); r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); half = new Vector2(r, r);
		}
	}
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity, angularDrag = 0.05f, gravityScale = 1f;
		public bool isKinematic;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		/// <summary>
		/// Always the collider's transform; Unity gives the attached rigidbody's transform when
		/// there is one.
		/// </summary>
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
	}
	public class Collision2D
	{
		public Collider2D collider;
		public Rigidbody2D rigidbody;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		static HashSet<long> s_Contacts = new HashSet<long>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			float best = distance;
			foreach (Collider c in Live<Collider>())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				c.Box(out Vector3 min, out Vector3 max);
				if (RayBox(ray, min, max, out float t) && t <= best)
				{
					best = t;
					hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(t), distance = t };
				}
			}
			return hitInfo.collider != null;
		}
		static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		static bool RayBox(Ray ray, Vector3 min, Vector3 max, out float tmin)
		{
			// tmin starts at 0, so a ray starting inside a box hits it at distance 0, whereas
			// Unity's Raycast skips colliders that contain the origin.
			tmin = 0;
			float tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float o = At(ray.origin, i), d = At(ray.direction, i), lo = At(min, i), hi = At(max, i);
				if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) return false; continue; }
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
				if (tmin > tmax) return false;
			}
			return true;
		}

		// enabled colliders (and every rigidbody) on active live objects
		internal static List<T> Live<T>() where T : Component
		{
			var list = new List<T>();
			foreach (Component c in Engine.s_Components)
				if (c is T t && !c.m_Destroyed && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy) list.Add(t);
			return list;
		}
		static Component Body(Component c, Type type)
		{
			for (Transform t = c.transform; t != null; t = t.parent)
			{
				Component b = t.gameObject.GetComponent(type);
				if (b != null) return b;
			}
			return null;
		}

		// one physics step: move 2D bodies, then report the pairs that start to overlap
		internal static void Step(float dt)
		{
			foreach (Rigidbody2D rb in Live<Rigidbody2D>())
			{
				if (rb.isKinematic) continue;
				rb.velocity += Physics2D.gravity * rb.gravityScale * dt;
				Transform t = rb.transform;
				t.position += (Vector3)(rb.velocity * dt);
				rb.angularVelocity *= 1f / (1f + dt * rb.angularDrag);
				t.rotation = Quaternion.Euler(0, 0, rb.angularVelocity * dt) * t.rotation;
			}
			var now = new HashSet<long>();
			List<Collider> cols = Live<Collider>();
			List<Component> bodies = cols.ConvertAll(c => Body(c, typeof(Rigidbody)));
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					Component ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null || !Overlap(a, b)) continue;
					// In 3D only trigger pairs send anything: no OnCollisionEnter, and no Stay or
					// Exit messages; colliders also pass through each other here instead of being
					// pushed apart as in Unity.
					if (Begin(now, a, b) && (a.isTrigger || b.isTrigger)) { Tell(a, ra, "OnTriggerEnter", b); Tell(b, rb, "OnTriggerEnter", a); }
				}
			List<Collider2D> cols2 = Live<Collider2D>();
			List<Component> bodies2 = cols2.ConvertAll(c => Body(c, typeof(Rigidbody2D)));
			for (int i = 0; i < cols2.Count; i++)
				for (int j = i + 1; j < cols2.Count; j++)
				{
					Collider2D a = cols2[i], b = cols2[j];
					var ra = (Rigidbody2D)bodies2[i];
					var rb = (Rigidbody2D)bodies2[j];
					if (ra == null && rb == null || !Physics2D.Overlap(a, b) || !Begin(now, a, b)) continue;
					if (a.isTrigger || b.isTrigger) { Tell(a, ra, "OnTriggerEnter2D", b); Tell(b, rb, "OnTriggerEnter2D", a); }
					else
					{
						Tell(a, ra, "OnCollisionEnter2D", new Collision2D { collider = b, rigidbody = rb });
						Tell(b, rb, "OnCollisionEnter2D", new Collision2D { collider = a, rigidbody = ra });
					}
				}
			s_Contacts = now;
		}
		static bool Overlap(Collider a, Collider b)
		{
			a.Box(out Vector3 amin, out Vector3 amax);
			b.Box(out Vector3 bmin, out Vector3 bmax);
			return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
		}
		static bool Begin(HashSet<long> now, Object a, Object b)
		{
			long key = (long)Math.Min(a.m_Id, b.m_Id) << 32 | (uint)Math.Max(a.m_Id, b.m_Id);
			now.Add(key);
			return !s_Contacts.Contains(key);
		}
		static void Tell(Component self, Component body, string message, object other)
		{
			Engine.Send(self.gameObject, message, other);
			if (body != null && body.gameObject != self.gameObject) Engine.Send(body.gameObject, message, other);
		}
		internal static void Reset() { s_Contacts.Clear(); }
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);

		// a point query: the 2D collider (nearest to the camera) that holds `origin`; the direction is not used
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers)
		{
			var hit = new RaycastHit2D();
			foreach (Collider2D c in Physics.Live<Collider2D>())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				c.Shape(out Vector2 p, out Vector2 half, out float r);
				Vector2 d = origin - p;
				bool inside = r > 0 ? d.magnitude <= r : Math.Abs(d.x) <= half.x && Math.Abs(d.y) <= half.y;
				if (inside && (hit.collider == null || c.transform.position.z < hit.collider.transform.position.z))
					hit = new RaycastHit2D { collider = c, point = origin };
			}
			return hit;
		}
		internal static bool Overlap(Collider2D a, Collider2D b)
		{
			a.Shape(out Vector2 ca, out Vector2 ha, out float ra);
			b.Shape(out Vector2 cb, out Vector2 hb, out float rb);
			if (ra > 0 && rb > 0) return Vector2.Distance(ca, cb) <= ra + rb;
			if (ra > 0 || rb > 0)
			{
				Vector2 c = ra > 0 ? ca : cb, bc = ra > 0 ? cb : ca, h = ra > 0 ? hb : ha;
				var nearest = new Vector2(Mathf.Clamp(c.x, bc.x - h.x, bc.x + h.x), Mathf.Clamp(c.y, bc.y - h.y, bc.y + h.y));
				return Vector2.Distance(c, nearest) <= Math.Max(ra, rb);
			}
			return Math.Abs(ca.x - cb.x) <= ha.x + hb.x && Math.Abs(ca.y - cb.y) <= ha.y + hb.y;
		}
	}
}
