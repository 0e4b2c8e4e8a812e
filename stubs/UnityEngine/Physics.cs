// Stand-in for Unity's physics: colliders, rigidbodies, contacts, triggers and raycasts.
// Plain: a rigidbody's sphere moves on the fixed step and is pushed out of the other colliders;
// there is no friction and no rotation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public class PhysicMaterial : Object
	{
		/// <summary>
		/// Bounciness is the only setting, and two values are always averaged. Unity's
		/// PhysicMaterial also has friction and a choice of combine modes.
		/// </summary>
		public float bounciness { get; set; }
	}

	public class Collider : Component
	{
		// World shape, measured again when the collider's data or a transform above it changes:
		// the centre, rotation, half size (box), radius (sphere, capsule), axis and half length of
		// the capsule's segment, and the box around it all.
		internal Vector3 worldCenter, half, axis, min, max;
		internal Quaternion worldRotation;
		internal float worldRadius, segment;
		internal int measured = -1;
		// Orders the two colliders of a pair.
		internal int serial;

		private bool enabledField = true;

		public bool enabled
		{
			get => enabledField;
			set
			{
				enabledField = value;
				if (!value)
					Physics.Forget(this);
			}
		}
		public bool isTrigger { get; set; }
		public PhysicMaterial material { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		public Bounds bounds
		{
			get
			{
				Measure();
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		internal bool Live => !destroyed && enabled && !go.isPrefab && go.activeInHierarchy;

		internal void Measure()
		{
			if (measured >= 0)
			{
				Transform t = transform;
				while (t != null && t.changed <= measured)
					t = t.parentField;
				if (t == null)
					return;
			}
			measured = Transform.changes;
			worldRotation = transform.rotation;
			Shape(transform.lossyScale);
			Vector3 ext = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				Vector3 unit = Vector3.zero;
				unit[i] = 1f;
				Vector3 w = worldRotation * unit * half[i];
				ext += new Vector3(Math.Abs(w.x), Math.Abs(w.y), Math.Abs(w.z));
			}
			ext += new Vector3(Math.Abs(axis.x), Math.Abs(axis.y), Math.Abs(axis.z)) * segment + Vector3.one * worldRadius;
			min = worldCenter - ext;
			max = worldCenter + ext;
		}

		internal virtual void Shape(Vector3 scale) => worldCenter = transform.position;

		// The point of the surface nearest to p, the outward normal there and the signed distance of
		// p (negative inside). `away` picks the side when p lies on a flat box's middle.
		internal virtual float Nearest(Vector3 p, Vector3 away, out Vector3 point, out Vector3 normal)
		{
			Vector3 core = worldCenter + axis * Mathf.Clamp(Vector3.Dot(p - worldCenter, axis), -segment, segment);
			Vector3 d = p - core;
			float m = d.magnitude;
			normal = m > 1e-6f ? d / m : (away.sqrMagnitude > 0f ? away.normalized : Vector3.up);
			point = core + normal * worldRadius;
			return m - worldRadius;
		}

		// Distance along a unit direction to where the ray enters the shape; none from inside.
		internal virtual bool Cast(Vector3 origin, Vector3 dir, out float distance)
		{
			distance = float.PositiveInfinity;
			if (Nearest(origin, Vector3.zero, out _, out _) <= 0f)
				return false;
			Vector3 oc = origin - worldCenter;
			float r2 = worldRadius * worldRadius;
			// The side of the capsule: the ray against the cylinder around the axis.
			Vector3 dp = dir - axis * Vector3.Dot(dir, axis);
			Vector3 op = oc - axis * Vector3.Dot(oc, axis);
			float a = dp.sqrMagnitude;
			if (a > 1e-9f)
			{
				float b = Vector3.Dot(op, dp), disc = b * b - a * (op.sqrMagnitude - r2);
				if (disc >= 0f)
				{
					float t = (-b - (float)Math.Sqrt(disc)) / a;
					if (t >= 0f && Math.Abs(Vector3.Dot(oc + dir * t, axis)) <= segment)
						distance = t;
				}
			}
			// The ends: spheres at both ends of the segment (one sphere for a sphere collider).
			for (int end = -1; end <= 1; end += 2)
			{
				Vector3 o = oc - axis * (segment * end);
				float b = Vector3.Dot(o, dir), disc = b * b - (o.sqrMagnitude - r2);
				if (disc < 0f)
					continue;
				float t = -b - (float)Math.Sqrt(disc);
				if (t >= 0f && t < distance)
					distance = t;
			}
			return distance < float.PositiveInfinity;
		}
	}

	public class BoxCollider : Collider
	{
		private Vector3 centerField;
		private Vector3 sizeField = Vector3.one;

		public Vector3 center { get => centerField; set { centerField = value; measured = -1; } }
		public Vector3 size { get => sizeField; set { sizeField = value; measured = -1; } }

		internal override void Shape(Vector3 scale)
		{
			worldCenter = transform.TransformPoint(centerField);
			half = Vector3.Scale(sizeField, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z))) * 0.5f;
		}

		internal override float Nearest(Vector3 p, Vector3 away, out Vector3 point, out Vector3 normal)
		{
			Quaternion inverse = Quaternion.Inverse(worldRotation);
			Vector3 local = inverse * (p - worldCenter);
			Vector3 q = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
			Vector3 d = local - q;
			float m = d.magnitude;
			if (m > 0f)
			{
				normal = worldRotation * (d / m);
				point = worldCenter + worldRotation * q;
				return m;
			}
			// Inside: out through the nearest face.
			int axisIndex = 0;
			float gap = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (half[i] - Math.Abs(local[i]) < gap)
				{
					gap = half[i] - Math.Abs(local[i]);
					axisIndex = i;
				}
			}
			Vector3 n = Vector3.zero;
			float side = Math.Abs(local[axisIndex]) > 1e-6f ? local[axisIndex] : (inverse * away)[axisIndex];
			n[axisIndex] = side < 0f ? -1f : 1f;
			normal = worldRotation * n;
			point = p + normal * gap;
			return -gap;
		}

		internal override bool Cast(Vector3 origin, Vector3 dir, out float distance)
		{
			distance = 0f;
			Quaternion inverse = Quaternion.Inverse(worldRotation);
			Vector3 o = inverse * (origin - worldCenter);
			Vector3 d = inverse * dir;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (Math.Abs(o[i]) > half[i])
						return false;
					continue;
				}
				float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			distance = near;
			return near <= far && near > 0f;
		}
	}

	public class SphereCollider : Collider
	{
		private Vector3 centerField;
		private float radiusField = 0.5f;

		public Vector3 center { get => centerField; set { centerField = value; measured = -1; } }
		public float radius { get => radiusField; set { radiusField = value; measured = -1; } }

		internal override void Shape(Vector3 scale)
		{
			worldCenter = transform.TransformPoint(centerField);
			worldRadius = radiusField * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
		}
	}

	public class CapsuleCollider : Collider
	{
		private Vector3 centerField;
		private float radiusField = 0.5f;
		private float heightField = 2f;
		private int directionField = 1;

		public Vector3 center { get => centerField; set { centerField = value; measured = -1; } }
		public float radius { get => radiusField; set { radiusField = value; measured = -1; } }
		public float height { get => heightField; set { heightField = value; measured = -1; } }
		public int direction { get => directionField; set { directionField = value; measured = -1; } }

		internal override void Shape(Vector3 scale)
		{
			worldCenter = transform.TransformPoint(centerField);
			float s = Math.Abs(scale[directionField]);
			float across = Math.Max(Math.Abs(scale[(directionField + 1) % 3]), Math.Abs(scale[(directionField + 2) % 3]));
			worldRadius = radiusField * across;
			Vector3 unit = Vector3.zero;
			unit[directionField] = 1f;
			axis = worldRotation * unit;
			segment = Math.Max(0f, heightField * s * 0.5f - worldRadius);
		}
	}

	public class Rigidbody : Component
	{
		internal Vector3 acceleration, velocityChange;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float mass { get; set; } = 1f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		/// <summary>
		/// This is stored only and Step never reads it, so every body moves the same way. In Unity
		/// it picks the collision detection method.
		/// </summary>
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public Vector3 position { get => transform.position; set => transform.position = value; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Force)
				acceleration += force / mass;
			else if (mode == ForceMode.Acceleration)
				acceleration += force;
			else if (mode == ForceMode.Impulse)
				velocityChange += force / mass;
			else
				velocityChange += force;
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	public class Collision
	{
		public GameObject gameObject { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform => gameObject.transform;
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider?.transform;
	}

	public static class Physics
	{
		private const int DefaultRaycastLayers = ~(1 << 2);
		// Contacts this close still count as touching, as PhysX's contact offset.
		private const float ContactOffset = 0.01f;
		// Slower impacts than this do not bounce.
		private const float BounceThreshold = 2f;

		private static readonly List<Collider> colliders = new List<Collider>();
		private static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		private static readonly List<Collider> live = new List<Collider>();
		private static readonly List<Collider> near = new List<Collider>();
		private static readonly int[] ignoredLayers = new int[32];
		private static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();
		private static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();
		private static Dictionary<(Collider, Collider), Collision> contacts = new Dictionary<(Collider, Collider), Collision>();

		private static int serials;

		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		internal static void Reset()
		{
			colliders.Clear();
			bodies.Clear();
			Array.Clear(ignoredLayers);
			ignoredPairs.Clear();
			triggers.Clear();
			contacts.Clear();
			gravity = new Vector3(0, -9.81f, 0);
		}

		internal static void Add(Collider c)
		{
			c.measured = -1;
			c.serial = ++serials;
			colliders.Add(c);
		}

		internal static void Add(Rigidbody r) => bodies.Add(r);

		// A collider disabled inside a trigger leaves it without a message, also when it is enabled
		// again before the next step.
		internal static void Forget(Collider c) => triggers.RemoveWhere(p => p.Item1 == c || p.Item2 == c);

		private static (Collider, Collider) Pair(Collider a, Collider b) =>
			a.serial < b.serial ? (a, b) : (b, a);

		private static bool Ignored(Collider a, Collider b) =>
			(ignoredLayers[a.go.layer] >> b.go.layer & 1) != 0 || ignoredPairs.Contains(Pair(a, b));

		private static bool Overlap(Collider a, Collider b) =>
			a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y && a.min.z <= b.max.z && a.max.z >= b.min.z;

		internal static void Step(float dt)
		{
			colliders.RemoveAll(c => c.destroyed);
			bodies.RemoveAll(b => b.destroyed);
			ignoredPairs.RemoveWhere(p => p.Item1.destroyed || p.Item2.destroyed);
			live.Clear();
			foreach (Collider c in colliders)
			{
				if (c.Live)
				{
					c.Measure();
					live.Add(c);
				}
			}

			Dictionary<(Collider, Collider), Collision> touching = new Dictionary<(Collider, Collider), Collision>();
			List<(Rigidbody body, SphereCollider sphere)> moving = new List<(Rigidbody, SphereCollider)>();
			foreach (Rigidbody body in bodies)
			{
				if (body.go.isPrefab || !body.go.activeInHierarchy)
					continue;
				SphereCollider ball = null;
				// Only sphere colliders take part, so a body with only box or capsule colliders
				// gets no trigger messages here. Unity detects triggers for every collider shape.
				foreach (SphereCollider sphere in body.GetComponentsInChildren<SphereCollider>())
				{
					if (!sphere.Live || sphere.attachedRigidbody != body)
						continue;
					moving.Add((body, sphere));
					if (ball == null && !sphere.isTrigger)
						ball = sphere;
				}
				Vector3 v = body.velocity + body.velocityChange;
				Vector3 a = body.acceleration;
				body.acceleration = body.velocityChange = Vector3.zero;
				// Kinematic bodies are moved by their transform only.
				if (body.isKinematic)
					continue;
				if (body.useGravity)
					a += gravity;
				v = (v + a * dt) * (1f / (1f + body.drag * dt));
				if (ball != null)
					Move(body, ball, v, dt, touching);
				else
				{
					body.velocity = v;
					body.transform.position += v * dt;
				}
			}

			// Triggers: every rigidbody sphere against every collider it overlaps, one of them a trigger.
			HashSet<(Collider, Collider)> inside = new HashSet<(Collider, Collider)>();
			foreach ((Rigidbody body, SphereCollider sphere) in moving)
				sphere.Measure();
			foreach ((Rigidbody body, SphereCollider sphere) in moving)
			{
				foreach (Collider other in live)
				{
					if (!(sphere.isTrigger || other.isTrigger) || !Overlap(sphere, other) || other.attachedRigidbody == body || Ignored(sphere, other))
						continue;
					if (other.Nearest(sphere.worldCenter, Vector3.zero, out _, out _) < sphere.worldRadius)
						inside.Add(Pair(sphere, other));
				}
			}
			List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
			foreach ((Collider, Collider) pair in inside)
				if (!triggers.Contains(pair))
					entered.Add(pair);
			List<(Collider, Collider)> left = new List<(Collider, Collider)>();
			// A collider disabled, deactivated or destroyed while inside leaves without a message.
			foreach ((Collider a, Collider b) in triggers)
				if (!inside.Contains((a, b)) && a.Live && b.Live)
					left.Add((a, b));
			triggers = inside;
			List<(Collider, Collider)> hits = new List<(Collider, Collider)>();
			foreach ((Collider, Collider) pair in touching.Keys)
				if (!contacts.ContainsKey(pair))
					hits.Add(pair);
			contacts = touching;

			// Only OnTriggerEnter, OnTriggerExit and OnCollisionEnter are ever sent. Unity also
			// sends OnTriggerStay, OnCollisionStay and OnCollisionExit.
			foreach ((Collider a, Collider b) in entered)
			{
				Send(a, "OnTriggerEnter", b);
				Send(b, "OnTriggerEnter", a);
			}
			foreach ((Collider a, Collider b) in left)
			{
				Send(a, "OnTriggerExit", b);
				Send(b, "OnTriggerExit", a);
			}
			foreach ((Collider a, Collider b) pair in hits)
			{
				Collision hit = touching[pair];
				Collider ball = hit.collider == pair.b ? pair.a : pair.b;
				Send(ball, "OnCollisionEnter", hit);
				Send(hit.collider, "OnCollisionEnter", new Collision { gameObject = ball.go, collider = ball, relativeVelocity = -hit.relativeVelocity, contacts = hit.contacts });
			}
		}

		// Moves the sphere in steps of at most half its radius, so that it cannot pass through a
		// thin collider, and pushes it out of each solid collider it enters.
		private static void Move(Rigidbody body, SphereCollider ball, Vector3 v, float dt, Dictionary<(Collider, Collider), Collision> touching)
		{
			ball.Measure();
			Vector3 p = ball.worldCenter;
			Vector3 offset = body.transform.position - p;
			float r = ball.worldRadius;
			Vector3 end = p + v * dt;
			Vector3 reach = Vector3.one * (r + ContactOffset + 0.1f);
			Vector3 lo = new Vector3(Math.Min(p.x, end.x), Math.Min(p.y, end.y), Math.Min(p.z, end.z)) - reach;
			Vector3 hi = new Vector3(Math.Max(p.x, end.x), Math.Max(p.y, end.y), Math.Max(p.z, end.z)) + reach;
			near.Clear();
			foreach (Collider c in live)
			{
				if (c.isTrigger || c.min.x > hi.x || c.max.x < lo.x || c.min.y > hi.y || c.max.y < lo.y || c.min.z > hi.z || c.max.z < lo.z)
					continue;
				if (c.attachedRigidbody != body && !Ignored(ball, c))
					near.Add(c);
			}
			int steps = Math.Min(50, Math.Max(1, (int)Math.Ceiling(v.magnitude * dt / (r * 0.5f))));
			for (int s = 0; s < steps; s++)
			{
				p += v * (dt / steps);
				for (int iteration = 0; iteration < 4; iteration++)
				{
					Collider deepest = null;
					float depth = 0f;
					Vector3 normal = Vector3.zero, point = Vector3.zero;
					foreach (Collider c in near)
					{
						float d = r - c.Nearest(p, -v, out Vector3 cp, out Vector3 cn);
						if (d > -ContactOffset && !touching.ContainsKey(Pair(ball, c)))
						{
							Rigidbody other = c.attachedRigidbody;
							touching[Pair(ball, c)] = new Collision
							{
								gameObject = c.go,
								collider = c,
								relativeVelocity = (other != null ? other.velocity : Vector3.zero) - v,
								contacts = new[] { new ContactPoint { point = cp, normal = cn } },
							};
						}
						if (d > depth)
						{
							depth = d;
							deepest = c;
							normal = cn;
							point = cp;
						}
					}
					if (deepest == null)
						break;
					p += normal * depth;
					Rigidbody otherBody = deepest.attachedRigidbody;
					bool pushes = otherBody != null && !otherBody.isKinematic;
					Vector3 otherV = otherBody != null ? otherBody.velocity : Vector3.zero;
					float vn = Vector3.Dot(v - otherV, normal);
					if (vn >= 0f)
						continue;
					float bounce = ((ball.material != null ? ball.material.bounciness : 0f) + (deepest.material != null ? deepest.material.bounciness : 0f)) * 0.5f;
					if (-vn < BounceThreshold)
						bounce = 0f;
					// Against another moving body of the same mass the push is shared.
					float share = pushes ? 0.5f : 1f;
					v -= normal * (vn * (1f + bounce) * share);
					if (pushes)
						otherBody.velocity += normal * (vn * (1f + bounce) * share);
				}
			}
			body.velocity = v;
			body.transform.position = p + offset;
			ball.Measure();
		}

		/// <summary>
		/// Messages reach only scripts on the collider's own GameObject. Unity also sends collision
		/// and trigger messages to the scripts on the GameObject of the attached rigidbody.
		/// </summary>
		private static void Send(Collider target, string message, object arg)
		{
			if (!target.go.activeInHierarchy)
				return;
			foreach (MonoBehaviour mb in target.go.GetComponents<MonoBehaviour>())
				if (!mb.destroyed)
					Engine.Send(mb, message, arg);
		}

		public static bool Raycast(Ray ray) => Raycast(ray, float.PositiveInfinity);

		public static bool Raycast(Ray ray, float maxDistance) =>
			Raycast(ray.origin, ray.direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = default;
			Vector3 dir = direction.normalized;
			float best = maxDistance;
			Collider hit = null;
			foreach (Collider c in colliders)
			{
				if ((layerMask >> c.go.layer & 1) == 0 || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) || !c.Live)
					continue;
				c.Measure();
				if (Misses(c, origin, dir, best))
					continue;
				if (c.Cast(origin, dir, out float distance) && distance <= best)
				{
					best = distance;
					hit = c;
				}
			}
			if (hit == null)
				return false;
			Vector3 point = origin + dir * best;
			hit.Nearest(point, -dir, out _, out Vector3 normal);
			hitInfo = new RaycastHit { point = point, normal = normal, distance = best, collider = hit };
			return true;
		}

		// The ray passes by the box around the collider.
		private static bool Misses(Collider c, Vector3 origin, Vector3 dir, float length)
		{
			float near = 0f, far = length;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dir[i]) < 1e-9f)
				{
					if (origin[i] < c.min[i] || origin[i] > c.max[i])
						return true;
					continue;
				}
				float t1 = (c.min[i] - origin[i]) / dir[i], t2 = (c.max[i] - origin[i]) / dir[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return near > far;
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore)
			{
				ignoredLayers[layer1] |= 1 << layer2;
				ignoredLayers[layer2] |= 1 << layer1;
			}
			else
			{
				ignoredLayers[layer1] &= ~(1 << layer2);
				ignoredLayers[layer2] &= ~(1 << layer1);
			}
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore)
				ignoredPairs.Add(Pair(collider1, collider2));
			else
				ignoredPairs.Remove(Pair(collider1, collider2));
		}
	}
}
