// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform and RectTransform, with Instantiate as a deep copy and Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int nextId;
		private int instanceId = ++nextId;
		internal bool destroyed;
		private string objectName;

		public virtual string name { get => objectName; set => objectName = value; }

		public int GetInstanceID() => instanceId;

		/// <summary>
		/// Gives only the name, while Unity's Object.ToString adds the type in brackets after it.
		/// </summary>
		public override string ToString() => name;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed;
			bool bNull = b is null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;
		public override bool Equals(object o) => o is Object other ? this == other : o is null && this == null;
		public override int GetHashCode() => instanceId;

		public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			Engine.Clone(original, null, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
			Engine.Clone(original, parent, position, rotation);

		public static void Destroy(Object obj)
		{
			if (obj != null)
				Engine.Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// Any object is accepted here and its root is the one marked, so its whole hierarchy
			// is kept. Unity honours this only for root objects and logs a warning for a child.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.keptOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				// Only components are searched, so FindObjectOfType<GameObject>() finds nothing in
				// this stub. Unity returns a scene GameObject for it.
				foreach (Component c in go.components)
					if (c is T t && !(c is Behaviour b && !b.enabled))
						return t;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				// This has the same limit as FindObjectOfType: a GameObject type gives an empty
				// array here.
				foreach (Component c in go.components)
					if (c is T t && !(c is Behaviour b && !b.enabled))
						found.Add(t);
			}
			return found.ToArray();
		}

		internal virtual Object CloneShallow()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = ++nextId;
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformField;
		internal bool activeSelfField = true;
		internal bool keptOnLoad;
		// Prefabs are assets: outside every scene, never sent messages, copied by Instantiate.
		internal bool isPrefab;
		internal bool awoken;
		internal int order;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components.Contains(typeof(RectTransform));
			transformField = rect ? new RectTransform() : new Transform();
			transformField.go = this;
			this.components.Add(transformField);
			isPrefab = Engine.buildingPrefab;
			Engine.Register(this);
			foreach (Type t in components)
				if (t != typeof(RectTransform) && t != typeof(Transform))
					AddComponent(t);
		}

		public Transform transform => transformField;
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted in this stub. Unity throws when the tag is not defined in the
		/// project's tags.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => activeSelfField;
		public GameObject gameObject => this;

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed)
					return false;
				for (Transform t = transformField; t != null; t = t.parentField)
					if (!t.go.activeSelfField)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfField == value)
				return;
			List<Behaviour> wasRunning = value ? null : Engine.RunningBehaviours(this);
			activeSelfField = value;
			if (value)
				Engine.Activated(this);
			else
				Engine.Deactivated(this, wasRunning);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform))
			{
				if (!(transformField is RectTransform))
				{
					RectTransform rt = new RectTransform();
					rt.CopyPose(transformField);
					rt.go = this;
					components[components.IndexOf(transformField)] = rt;
					transformField = rt;
				}
				return transformField;
			}
			foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
				if (GetComponent(r.m_Type0) == null)
					AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return default;
		}

		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy)
				return default;
			T own = GetComponent<T>();
			if (own != null)
				return own;
			foreach (Transform child in transformField.children)
			{
				T found = child.go.GetComponentInChildren<T>(includeInactive);
				if (found != null)
					return found;
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		private void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			list.AddRange(components.OfType<T>());
			foreach (Transform child in transformField.children)
				child.go.CollectInChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transformField; t != null; t = t.parentField)
			{
				T found = t.go.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.SceneObjects())
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go.transformField;
		public override string name { get => go.name; set => go.name = value; }
		public string tag { get => go.tag; set => go.tag = value; }

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		private bool enabledField = true;

		public bool enabled
		{
			get => enabledField;
			set
			{
				if (enabledField == value)
					return;
				bool wasRunning = isActiveAndEnabled;
				enabledField = value;
				// The setter sends nothing when a behaviour is switched back on. Unity calls
				// OnEnable at that point if the object is active.
				if (wasRunning && !value)
					Engine.SendDisable(this);
			}
		}

		public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
		public void StopAllCoroutines() => Engine.StopCoroutines(this);
		public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
		public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
		public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
		public void CancelInvoke() => Engine.CancelInvoke(this, null);

		public static void print(object message) => Debug.Log(message);
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		private Vector3 localPositionField;
		private Quaternion localRotationField = Quaternion.identity;
		private Vector3 localScaleField = Vector3.one;
		// Stamps of pose changes, so that physics re-measures only the colliders that moved.
		internal static int changes;
		internal int changed;

		private void Moved() => changed = ++changes;

		internal void CopyPose(Transform other)
		{
			localPositionField = other.localPositionField;
			localRotationField = other.localRotationField;
			localScaleField = other.localScaleField;
			parentField = other.parentField;
			if (parentField != null)
				parentField.children[parentField.children.IndexOf(other)] = this;
			children.AddRange(other.children);
			foreach (Transform c in children)
				c.parentField = this;
			Moved();
		}

		public Transform parent
		{
			get => parentField;
			set => SetParent(value);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentField != null)
					t = t.parentField;
				return t;
			}
		}

		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		public int GetSiblingIndex() => parentField == null ? 0 : parentField.children.IndexOf(this);

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		/// <summary>
		/// Only direct children with the exact name are found. Unity's Transform.Find also takes a
		/// slash-separated path to deeper children.
		/// </summary>
		public Transform Find(string n) => children.FirstOrDefault(c => c.go.name == n);

		public void SetParent(Transform newParent) => SetParent(newParent, true);

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 p = position;
			Quaternion r = rotation;
			Vector3 s = lossyScale;
			bool wasActive = go.activeInHierarchy;
			List<Behaviour> running = Engine.RunningBehaviours(go);
			parentField?.children.Remove(this);
			parentField = newParent;
			newParent?.children.Add(this);
			Moved();
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScaleField = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
			}
			bool nowActive = go.activeInHierarchy;
			if (!wasActive && nowActive)
				Engine.Activated(go);
			else if (wasActive && !nowActive)
				Engine.Deactivated(go, running);
		}

		private static float Div(float a, float b) => Math.Abs(b) < 1e-7f ? a : a / b;

		public Vector3 localPosition { get => localPositionField; set { localPositionField = value; Moved(); } }
		public Quaternion localRotation { get => localRotationField; set { localRotationField = value.Normal; Moved(); } }
		public Vector3 localScale { get => localScaleField; set { localScaleField = value; Moved(); } }

		public Vector3 lossyScale =>
			parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField);

		public Vector3 position
		{
			get => parentField == null ? localPositionField : parentField.TransformPoint(localPositionField);
			set
			{
				localPositionField = parentField == null ? value : parentField.InverseTransformPoint(value);
				Moved();
			}
		}

		public Quaternion rotation
		{
			get => parentField == null ? localRotationField : parentField.rotation * localRotationField;
			set
			{
				localRotationField = parentField == null ? value.Normal : Quaternion.Inverse(parentField.rotation) * value;
				Moved();
			}
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotationField.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}

		public void Translate(Vector3 translation) => position += rotation * translation;

		public void Rotate(Vector3 axis, float angle) => localRotation = localRotationField * Quaternion.AngleAxis(angle, axis);

		public void Rotate(Vector3 eulers) => localRotation = localRotationField * Quaternion.Euler(eulers);

		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; } = Vector2.one;
		public Vector2 sizeDelta { get; set; }
		/// <summary>
		/// This is a plain stored value, so setting it does not move the transform. In Unity,
		/// setting it changes the element's place relative to its anchors.
		/// </summary>
		public Vector2 anchoredPosition { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		// Laid out as a box of sizeDelta around the position; a zero size reads as the whole screen.
		public Rect rect
		{
			get
			{
				Vector2 size = sizeDelta.sqrMagnitude > 0f ? sizeDelta : new Vector2(Screen.width, Screen.height);
				return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
			}
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.x, r.y, 0));
			corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0));
			corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0));
			corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0));
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class SpaceAttribute : PropertyAttribute { }

	public class ScriptableObject : Object { }
}
