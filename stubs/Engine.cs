// Plain stand-in for the Unity engine (the player loop): the messages sent by reflection, coroutines,
// serialized-field defaults, prefab cloning, scenes, Time and Input, plus the small host-side surface
// (Engine.Step, Engine.RegisterScene, Engine.MakeAsset, Engine.DeclareLayer, Input.SetAxis/SetHeld).
// Written from what the project's scripts call. It is not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static bool building, inFrame;
		static string pendingScene;
		internal static string activeScene = "";

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary> Holds a hierarchy as an asset: outside the scene, no messages, not found. </summary>
		public static void MakeAsset(GameObject root)
		{
			foreach (Transform t in root.transform.Hierarchy()) t.gameObject.isAsset = true;
		}

		public static void DeclareLayer(int index, string name) { LayerMask.names[index] = name; }

		internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.isAsset && !g.destroyed).ToArray();

		internal static IEnumerable<T> Find<T>()
		{
			return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());
		}

		// Messages

		static MethodInfo Method(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			}
			return methods[(type, name)] = m;
		}

		internal static void Call(MonoBehaviour b, string name, object arg = null)
		{
			MethodInfo m = Method(b.GetType(), name);
			if (m == null) return;
			try
			{
				m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		/// <summary> Sends a message to every script of the object's GameObject that is enabled. </summary>
		internal static void SendMessage(GameObject g, string name, object arg)
		{
			foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
			{
				if (b.enabled && b.awoken && !b.destroyed && g.activeInHierarchy) Call(b, name, arg);
			}
		}

		static void Awake(MonoBehaviour b)
		{
			if (b.awoken || b.destroyed) return;
			b.awoken = true;
			Call(b, "Awake");
		}

		static MonoBehaviour[] Live() => Find<MonoBehaviour>().ToArray();

		/// <summary> Awake for every script, and every Animator, of the given objects that is active in the hierarchy. </summary>
		static void AwakeActive(IEnumerable<Transform> transforms)
		{
			foreach (Transform t in transforms.ToArray())
			{
				foreach (Component c in t.gameObject.components.ToArray())
				{
					if (!t.gameObject.activeInHierarchy) continue;
					if (c is MonoBehaviour b) Awake(b);
					else if (c is Animator a) a.Wake();
				}
			}
		}

		static void SendAll(string name)
		{
			foreach (MonoBehaviour b in Live())
			{
				if (b.enabled && b.started && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, name);
			}
		}

		internal static void Added(Component c)
		{
			if (c is MonoBehaviour b && !building && !c.go.isAsset && c.go.activeInHierarchy) Awake(b);
		}

		internal static void ActiveChanged(GameObject g, bool nowActive)
		{
			// Neither branch sends OnEnable or OnDisable. Unity sends OnEnable right after Awake
			// and OnDisable when an object is deactivated.
			if (nowActive)
			{
				if (!building && !g.isAsset) AwakeActive(g.transform.Hierarchy());
				return;
			}
			foreach (MonoBehaviour b in g.transform.Hierarchy().SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToArray()) b.StopAllCoroutines();
		}

		// The frame

		/// <summary> Plays one frame of dt seconds: Start, fixed steps with physics, Update, the animation pass, LateUpdate. </summary>
		public static void Step(float dt = 1f / 60f)
		{
			inFrame = true;
			Input.BeginFrame();
			Time.unscaledDeltaTime = dt;
			Time.deltaTime = dt * Time.timeScale;
			foreach (MonoBehaviour b in Live())
			{
				if (!b.started && b.enabled && b.awoken && b.gameObject.activeInHierarchy)
				{
					b.started = true;
					Call(b, "Start");
				}
			}
			Time.frameTime += Time.deltaTime;
			// There is no cap on catching up here. Unity limits the time one frame can add to
			// Time.maximumDeltaTime, a third of a second by default, so a long dt runs more
			// FixedUpdates here than in Unity.
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.frameTime + 1e-6)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixed = true;
				SendAll("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
				foreach (Coroutine c in coroutines.ToArray())
				{
					if (c.WaitsForFixedUpdate && c.owner.gameObject.activeInHierarchy) c.Advance();
				}
				coroutines.RemoveAll(c => c.done);
				Time.inFixed = false;
			}
			SendAll("Update");
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.done && c.routine.Current == null && c.owner.gameObject.activeInHierarchy) c.Advance();
			}
			coroutines.RemoveAll(c => c.done);
			// This pass only writes back the local rotations each Animator kept when it woke. A
			// Unity Animator evaluates its controller's clips.
			foreach (Animator a in Find<Animator>().ToArray())
			{
				if (a.enabled) a.WritePose();
			}
			SendAll("LateUpdate");
			inFrame = false;
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		// Scenes

		internal static void LoadScene(string name)
		{
			if (inFrame)
			{
				pendingScene = name;
				return;
			}
			// An unregistered name throws here, even from the deferred load at the end of Step.
			// Unity logs an error for a scene that is not in the build and goes on.
			if (!scenes.TryGetValue(name, out Action build)) throw new ArgumentException("Scene '" + name + "' is not registered");
			foreach (GameObject g in objects.ToArray()) Destroy(g);
			objects.Clear();
			coroutines.Clear();
			Physics.ResetState();
			activeScene = name;
			Time.levelLoadTime = Time.fixedTime = Time.frameTime;
			building = true;
			try
			{
				build();
			}
			finally
			{
				building = false;
			}
			AwakeActive(SceneObjects().Select(g => g.transform));
		}

		/// <summary>
		/// Destroying takes effect at once. Unity's Object.Destroy waits until the end of the
		/// current frame.
		/// </summary>
		internal static void Destroy(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject g)
			{
				foreach (Transform t in g.transform.Hierarchy().Reverse())
				{
					foreach (Component c in t.gameObject.components.ToArray()) Destroy(c);
					t.gameObject.destroyed = true;
					objects.Remove(t.gameObject);
				}
				g.transform.SetParent(null, false);
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour b)
				{
					b.StopAllCoroutines();
					if (b.awoken && !c.go.isAsset) Call(b, "OnDestroy");
				}
				if (!(c is Transform)) c.go.components.Remove(c);
				c.destroyed = true;
			}
			else
			{
				obj.destroyed = true;
			}
		}

		// Serialized fields

		static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || IsEngineType(f.DeclaringType);
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(f)) yield return f;
				}
			}
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t)
				&& !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string) && t.GetConstructor(Type.EmptyTypes) != null;
		}

		/// <summary> Null serialized arrays and lists become empty, null [Serializable] class fields get an instance. </summary>
		internal static void FillSerializedDefaults(object target, int depth)
		{
			// Filling stops past depth 7. Unity's serializer allows nesting down to depth 10.
			if (depth > 7 || IsEngineType(target.GetType())) return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				Type t = f.FieldType;
				if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
				else if (IsSerializableClass(t))
				{
					object value = Activator.CreateInstance(t);
					FillSerializedDefaults(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}

		// Prefabs

		public static GameObject Clone(GameObject original) => Clone(original, null, null);
		internal static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
		{
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject root = CloneObject(original.transform, null, map);
			root.name = original.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map.ToArray())
			{
				if (pair.Key is Component src && !(src is Transform))
				{
					foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(pair.Value, Copy(f.GetValue(src), map));
				}
			}
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			if (!building) AwakeActive(root.transform.Hierarchy());
			return root;
		}

		static GameObject CloneObject(Transform src, Transform parent, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(src.name) { tag = src.gameObject.tag, layer = src.gameObject.layer };
			g.SetActiveRaw(src.gameObject.activeSelf);
			map[src.gameObject] = g;
			map[src] = g.transform;
			g.transform.SetParent(parent, false);
			g.transform.localPosition = src.localPosition;
			g.transform.localRotation = src.localRotation;
			g.transform.localScale = src.localScale;
			foreach (Component c in src.gameObject.components)
			{
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType());
				copy.go = g;
				g.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.children) CloneObject(child, g.transform, map);
			return g;
		}

		/// <summary> Deep copy of a serialized value; references into the cloned hierarchy point at the clones. </summary>
		static object Copy(object value, Dictionary<object, object> map)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
				// Delegates are carried into the clone and rebound to cloned targets, including
				// UnityEvent listeners added with AddListener. Unity copies only persistent
				// UnityEvent calls, not runtime listeners.
				case Delegate d:
					return d.Target != null && map.TryGetValue(d.Target, out object target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d;
				case Array a:
					Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
					return arr;
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
					IList copy = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list) copy.Add(Copy(item, map));
					return copy;
			}
			Type t = value.GetType();
			// An instance of a class not marked [Serializable] is shared by the original and the
			// clone. Unity does not serialize such fields, so its clone keeps what its constructor
			// set.
			if (!IsSerializableClass(t)) return value;
			object result = Activator.CreateInstance(t);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!f.IsNotSerialized) f.SetValue(result, Copy(f.GetValue(value), map));
			}
			return result;
		}
	}

	public static class Time
	{
		internal static double frameTime, fixedTime, levelLoadTime;
		internal static bool inFixed;
		/// <summary>
		/// This stays the frame's scaled dt inside FixedUpdate too. Unity's Time.deltaTime returns
		/// fixedDeltaTime there.
		/// </summary>
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		/// <summary> The fixed step's time inside FixedUpdate and physics, the frame's time elsewhere. </summary>
		public static float time => (float)(inFixed ? fixedTime : frameTime);
		public static float timeSinceLevelLoad => (float)((inFixed ? fixedTime : frameTime) - levelLoadTime);
	}

	public enum KeyCode { None, Escape }

	/// <summary> The input device, fed by the host: axis values and held buttons and keys by name. </summary>
	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> held = new HashSet<string>(), heldLast = new HashSet<string>(), down = new HashSet<string>();

		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void SetHeld(string name, bool isHeld) { if (isHeld) held.Add(name); else held.Remove(name); }
		public static void ReleaseAll() { axes.Clear(); held.Clear(); }

		internal static void BeginFrame()
		{
			down.Clear();
			down.UnionWith(held.Except(heldLast));
			heldLast.Clear();
			heldLast.UnionWith(held);
		}

		/// <summary>
		/// An unknown name reads as 0 or not held. Unity throws an ArgumentException for an axis or
		/// button that its input manager does not define.
		/// </summary>
		public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
		/// <summary>
		/// This gives the same value as GetAxis. In Unity only GetAxis applies the axis's
		/// smoothing, so the two can differ there.
		/// </summary>
		public static float GetAxisRaw(string name) => GetAxis(name);
		public static bool GetButton(string name) => held.Contains(name);
		public static bool GetButtonDown(string name) => down.Contains(name);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary> Asked for during a frame, the load happens when that frame ends. </summary>
		public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
		public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		protected List<Delegate> calls = new List<Delegate>();
		protected void Add(Delegate d) { calls.Add(d); }
		protected void Remove(Delegate d) { calls.Remove(d); }
		protected void Call(params object[] args)
		{
			foreach (Delegate d in calls.ToArray()) d.DynamicInvoke(args);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() => Call();
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) => Call(arg0);
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1) => Call(arg0, arg1);
	}
}
