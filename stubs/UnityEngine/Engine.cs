// Stand-in for Unity's player loop: sends the scripts' messages by reflection, runs coroutines,
// Invoke and the fixed step, destroys objects at the end of the frame and loads scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		private static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
		private static readonly List<(float time, Action action)> timers = new List<(float, Action)>();
		private static readonly HashSet<Object> pendingDestroy = new HashSet<Object>();
		private static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		private static int loading;
		private static int creationOrder;
		private static float fixedAccumulator;
		internal static bool buildingPrefab;
		internal static bool inFixedStep;

		/// <summary>Exceptions the scripts threw; like Unity, the frame goes on after each.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static bool QuitRequested { get; internal set; }

		/// <summary>Clears every object, timer and setting so that a new run starts from nothing.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToList())
			{
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			timers.Clear();
			pendingDestroy.Clear();
			pendingAwake.Clear();
			Errors.Clear();
			loading = 0;
			fixedAccumulator = 0f;
			QuitRequested = false;
			Time.Reset();
			Input.Reset();
			Physics.Reset();
			SceneManager.Reset();
			Application.targetFrameRate = -1;
			PlayerPrefs.Unload();
			Advertisements.Advertisement.Reset();
			Analytics.Analytics.Events.Clear();
			EventSystems.EventSystem.current = null;
		}

		/// <summary>Creates a prefab: an asset outside the scene that only Instantiate copies.</summary>
		public static GameObject Prefab(string name, params Type[] components)
		{
			buildingPrefab = true;
			try
			{
				return new GameObject(name, components);
			}
			finally
			{
				buildingPrefab = false;
			}
		}

		/// <summary>Turns an object and its children into a prefab.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			foreach (GameObject g in Subtree(go))
			{
				g.isPrefab = true;
				objects.Remove(g);
			}
			go.transform.SetParent(null);
			return go;
		}

		/// <summary>Every live object of the loaded scenes, in creation order.</summary>
		public static IEnumerable<GameObject> SceneObjects() => objects.Where(o => !o.destroyed).ToList();

		internal static void Register(GameObject go)
		{
			go.order = ++creationOrder;
			if (!go.isPrefab)
				objects.Add(go);
		}

		internal static void ComponentAdded(Component c)
		{
			if (c is Collider col)
				Physics.Add(col);
			if (c is Rigidbody rb)
				Physics.Add(rb);
			if (c is MonoBehaviour mb)
			{
				behaviours.Add(mb);
				if (!c.go.isPrefab && c.go.activeInHierarchy)
				{
					if (loading > 0)
						pendingAwake.Add(mb);
					else
						Awake(mb);
				}
			}
		}

		/// <summary>
		/// Only Awake is sent; OnEnable never is, neither here nor when an object is activated
		/// again, while Unity calls it after Awake and on each enabling.
		/// </summary>
		private static void Awake(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed)
				return;
			mb.awoken = true;
			Send(mb, "Awake");
		}

		internal static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform child in go.transform.children.ToList())
				foreach (GameObject g in Subtree(child.go))
					yield return g;
		}

		internal static List<Behaviour> RunningBehaviours(GameObject go) =>
			Subtree(go).SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.isActiveAndEnabled).ToList();

		internal static void Activated(GameObject go)
		{
			if (go.isPrefab)
				return;
			foreach (GameObject g in Subtree(go))
			{
				if (!g.activeInHierarchy)
					continue;
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
				{
					if (loading > 0)
						pendingAwake.Add(mb);
					else
						Awake(mb);
				}
			}
		}

		internal static void Deactivated(GameObject go, List<Behaviour> wasRunning)
		{
			foreach (Behaviour b in wasRunning)
				if (!b.isActiveAndEnabled)
					SendDisable(b);
			foreach (GameObject g in Subtree(go))
				if (!g.activeInHierarchy)
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>())
						StopCoroutines(mb);
		}

		internal static void SendDisable(Behaviour b)
		{
			if (b is MonoBehaviour mb && mb.awoken)
				Send(mb, "OnDisable");
		}

		// ---------------------------------------------------------------- messages

		internal static MethodInfo Method(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m))
				return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name);
				if (m != null)
					break;
			}
			methods[(type, name)] = m;
			return m;
		}

		/// <summary>Calls a message on a script if it has it; an exception is logged, as Unity does.</summary>
		public static void Send(Component target, string name, params object[] args)
		{
			MethodInfo m = Method(target.GetType(), name);
			if (m == null)
				return;
			object[] call = m.GetParameters().Length == 0 ? null : args;
			try
			{
				object result = m.Invoke(target, call);
				if (result is IEnumerator routine && target is MonoBehaviour mb)
					StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
			}
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Console.Error.WriteLine(e);
		}

		private static void SendAll(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToList())
			{
				if (mb.destroyed || mb.go.isPrefab || !mb.started || !mb.isActiveAndEnabled)
					continue;
				if (Method(mb.GetType(), message) != null)
					Send(mb, message);
			}
		}

		private static void RunStarts()
		{
			foreach (MonoBehaviour mb in behaviours.ToList())
			{
				if (mb.started || !mb.awoken || mb.destroyed || mb.go.isPrefab || !mb.isActiveAndEnabled)
					continue;
				mb.started = true;
				Send(mb, "Start");
			}
		}

		// ---------------------------------------------------------------- frames

		/// <summary>Runs one frame of dt seconds of real time.</summary>
		public static void Frame(float dt)
		{
			// What a tap destroyed between frames is gone before this frame's physics, as in Unity.
			ProcessDestroys();
			Time.unscaledDeltaTime = dt;
			Time.realtimeSinceStartup += dt;
			RunStarts();
			float scaled = dt * Time.timeScale;
			fixedAccumulator += scaled;
			// There is no cap: a long dt runs every fixed step it holds, whereas Unity limits a
			// frame's catch-up by Time.maximumDeltaTime. For example, a dt of 1 second at the 0.02
			// default runs 50 FixedUpdate and physics steps in one frame.
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				inFixedStep = true;
				SendAll("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				inFixedStep = false;
			}
			Time.deltaTimeField = scaled;
			Time.time += scaled;
			RunStarts();
			SendAll("Update");
			RunInvokes();
			StepCoroutines(false);
			RunTimers();
			SendAll("LateUpdate");
			StepCoroutines(true);
			ProcessDestroys();
			SceneManager.EndOfFrame();
			behaviours.RemoveAll(b => b.destroyed);
			Time.frameCount++;
		}

		/// <summary>Runs frames at the target frame rate (60 when uncapped) for that much real time.</summary>
		public static void Run(float seconds)
		{
			float elapsed = 0f;
			while (elapsed < seconds - 1e-5f && !QuitRequested)
			{
				float dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
				dt = Math.Min(dt, seconds - elapsed);
				Frame(dt);
				elapsed += dt;
			}
		}

		// ---------------------------------------------------------------- scenes

		internal static void LoadScene(Action builder)
		{
			foreach (GameObject go in objects.ToList())
				if (!go.destroyed && go.transform.parentField == null && !go.keptOnLoad)
					DestroyNow(go);
			objects.RemoveAll(o => o.destroyed);
			invokes.RemoveAll(i => i.owner.destroyed);
			Build(builder);
		}

		/// <summary>Runs a scene builder: Awake waits until every object and reference is in place.</summary>
		public static void Build(Action builder)
		{
			loading++;
			try
			{
				builder();
			}
			finally
			{
				loading--;
			}
			if (loading == 0)
			{
				List<MonoBehaviour> awake = pendingAwake.ToList();
				pendingAwake.Clear();
				foreach (MonoBehaviour mb in awake)
					if (!mb.destroyed && mb.go.activeInHierarchy)
						Awake(mb);
			}
		}

		// ---------------------------------------------------------------- instantiate and destroy

		internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
		{
			if (original is GameObject go)
				return (T)(Object)CloneTree(go, parent, position, rotation);
			if (original is Component c)
			{
				GameObject copy = CloneTree(c.gameObject, parent, position, rotation);
				return (T)(Object)copy.components[c.gameObject.components.IndexOf(c)];
			}
			T shallow = (T)original.CloneShallow();
			shallow.name = original.name + "(Clone)";
			return shallow;
		}

		private static GameObject CloneTree(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<MonoBehaviour> scripts = new List<MonoBehaviour>();
			loading++;
			GameObject copy;
			try
			{
				copy = CopyObject(original, map, scripts);
				copy.name = original.name + "(Clone)";
				foreach (MonoBehaviour mb in scripts)
					CopyFields(mb, (MonoBehaviour)map.First(p => p.Value == mb).Key, map);
				if (parent != null)
					copy.transform.SetParent(parent, false);
				if (position.HasValue)
				{
					copy.transform.position = position.Value;
					copy.transform.rotation = rotation.Value;
				}
			}
			finally
			{
				loading--;
			}
			if (loading == 0)
			{
				pendingAwake.RemoveAll(mb => scripts.Contains(mb));
				foreach (MonoBehaviour mb in scripts)
					if (!mb.destroyed && mb.go.activeInHierarchy)
						Awake(mb);
			}
			return copy;
		}

		private static GameObject CopyObject(GameObject original, Dictionary<Object, Object> map, List<MonoBehaviour> scripts)
		{
			GameObject copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			map[original] = copy;
			copy.layer = original.layer;
			copy.tag = original.tag;
			copy.activeSelfField = original.activeSelfField;
			Transform t = copy.transform;
			t.localPosition = original.transform.localPosition;
			t.localRotation = original.transform.localRotation;
			t.localScale = original.transform.localScale;
			if (original.transform is RectTransform ro && t is RectTransform rc)
			{
				rc.anchorMin = ro.anchorMin;
				rc.anchorMax = ro.anchorMax;
				rc.sizeDelta = ro.sizeDelta;
				rc.anchoredPosition = ro.anchoredPosition;
				rc.pivot = ro.pivot;
			}
			map[original.transform] = t;
			foreach (Component c in original.components)
			{
				if (c is Transform)
					continue;
				Component cc;
				if (c is MonoBehaviour && c.GetType().Assembly != typeof(Engine).Assembly)
				{
					cc = (Component)Activator.CreateInstance(c.GetType(), true);
					scripts.Add((MonoBehaviour)cc);
				}
				else
				{
					cc = (Component)c.CloneShallow();
					cc.destroyed = false;
				}
				cc.go = copy;
				if (c is Behaviour b)
					((Behaviour)cc).enabled = b.enabled;
				map[c] = cc;
				copy.components.Add(cc);
				ComponentAdded(cc);
			}
			foreach (Transform child in original.transform.children)
			{
				GameObject cchild = CopyObject(child.go, map, scripts);
				cchild.transform.SetParent(t, false);
			}
			return copy;
		}

		// Copies what Unity serializes: public and [SerializeField] fields; references inside the copied
		// tree point at the copies.
		private static void CopyFields(MonoBehaviour target, MonoBehaviour source, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
						continue;
					// Values that CopyValue does not handle, such as a dictionary or an instance
					// of a class without [Serializable], are shared with the original. Unity does
					// not serialize such fields, so in Unity the copy keeps the values its own
					// initializers gave.
					f.SetValue(target, CopyValue(f.GetValue(source), map));
				}
			}
			if (source.enabled != target.enabled)
				target.enabled = source.enabled;
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case Array a:
					Array copy = (Array)a.Clone();
					if (a.Rank == 1)
						for (int i = 0; i < a.Length; i++)
							copy.SetValue(CopyValue(a.GetValue(i), map), i);
					return copy;
				case IList list when value.GetType().IsGenericType:
					IList newList = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list)
						newList.Add(CopyValue(item, map));
					return newList;
			}
			Type type = value.GetType();
			if (type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute)))
			{
				object copy = Activator.CreateInstance(type, true);
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(copy, CopyValue(f.GetValue(value), map));
				return copy;
			}
			return value;
		}

		internal static void Destroy(Object obj) => pendingDestroy.Add(obj);

		private static void ProcessDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				List<Object> list = pendingDestroy.ToList();
				pendingDestroy.Clear();
				foreach (Object o in list)
				{
					if (o.destroyed)
						continue;
					if (o is GameObject go)
						DestroyNow(go);
					else if (o is Component c)
					{
						if (c is Behaviour b && b.isActiveAndEnabled)
							SendDisable(b);
						if (c is MonoBehaviour mb)
							StopCoroutines(mb);
						c.destroyed = true;
						c.go.components.Remove(c);
					}
					else
						o.destroyed = true;
				}
			}
			objects.RemoveAll(o => o.destroyed);
		}

		/// <summary>
		/// Running scripts get OnDisable but never OnDestroy, which Unity sends to each destroyed
		/// script that was active.
		/// </summary>
		private static void DestroyNow(GameObject go)
		{
			foreach (Behaviour b in RunningBehaviours(go))
				SendDisable(b);
			foreach (GameObject g in Subtree(go).ToList())
			{
				g.destroyed = true;
				foreach (Component c in g.components)
				{
					c.destroyed = true;
					if (c is MonoBehaviour mb)
						StopCoroutines(mb);
				}
			}
			go.transform.parentField?.children.Remove(go.transform);
		}

		// ---------------------------------------------------------------- coroutines, Invoke and timers

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutine(Coroutine c)
		{
			if (c != null)
				c.done = true;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == (object)owner)
					c.done = true;
		}

		private static void Step(Coroutine c)
		{
			c.lastStepFrame = Time.frameCount;
			c.wait = null;
			while (c.stack.Count > 0 && !c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Report(e);
					c.done = true;
					return;
				}
				if (!more)
				{
					c.stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction))
				{
					c.stack.Push(nested);
					continue;
				}
				c.wait = y;
				c.waitStart = y is WaitForSecondsRealtime ? Time.realtimeSinceStartup : Time.time;
				return;
			}
			c.done = true;
		}

		private static bool Ready(Coroutine c, bool endOfFrame)
		{
			switch (c.wait)
			{
				case WaitForEndOfFrame _:
					return endOfFrame;
				case WaitForSeconds w:
					return !endOfFrame && Time.time >= c.waitStart + w.seconds - 1e-5f;
				case WaitForSecondsRealtime r:
					return !endOfFrame && Time.realtimeSinceStartup >= c.waitStart + r.seconds - 1e-5f;
				case CustomYieldInstruction cy:
					return !endOfFrame && !cy.keepWaiting;
				case AsyncOperation op:
					return !endOfFrame && op.isDone;
				case Coroutine other:
					return !endOfFrame && other.done;
				default:
					return !endOfFrame && Time.frameCount > c.lastStepFrame;
			}
		}

		private static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.done || c.owner.destroyed)
				{
					c.done = true;
					continue;
				}
				if (Ready(c, endOfFrame))
					Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void Invoke(MonoBehaviour owner, string method, float time) => invokes.Add((owner, method, Time.time + time));

		internal static bool IsInvoking(MonoBehaviour owner, string method) =>
			invokes.Any(i => i.owner == (object)owner && i.method == method);

		internal static void CancelInvoke(MonoBehaviour owner, string method) =>
			invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

		private static void RunInvokes()
		{
			foreach (var call in invokes.Where(i => Time.time >= i.time - 1e-5f).ToList())
			{
				invokes.Remove(call);
				if (!call.owner.destroyed)
					Send(call.owner, call.method);
			}
		}

		/// <summary>Runs an action after that many seconds of real time (animation clips).</summary>
		public static void After(float seconds, Action action) => timers.Add((Time.realtimeSinceStartup + seconds, action));

		private static void RunTimers()
		{
			foreach (var timer in timers.Where(t => Time.realtimeSinceStartup >= t.time - 1e-5f).ToList())
			{
				timers.Remove(timer);
				try
				{
					timer.action();
				}
				catch (Exception e)
				{
					Report(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
				}
			}
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float waitStart;
		internal int lastStepFrame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
		/// <summary>
		/// keepWaiting is always false here, unlike Unity, where it stays true until the time has
		/// passed; the engine's Ready checks this type before CustomYieldInstruction and times the
		/// wait by realtimeSinceStartup instead.
		/// </summary>
		public override bool keepWaiting => false;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public static class Time
	{
		internal static float deltaTimeField;

		public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : deltaTimeField;
		public static float timeScale { get; set; } = 1f;
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }

		internal static void Reset()
		{
			deltaTimeField = 0f;
			timeScale = 1f;
			unscaledDeltaTime = 0f;
			time = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
		}
	}
}
