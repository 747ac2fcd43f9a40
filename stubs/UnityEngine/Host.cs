// Stand-in for the Unity engine: Host is the stand-in's driver (not a Unity API); the player and the tests call it, the scripts never do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static int suspended;
		internal static string pendingLevel;
		internal static readonly HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static string dataPath = Path.Combine(Path.GetTempPath(), "unity-standin");

		/// <summary>Application.persistentDataPath: the PlayerPrefs file and the device id file live there.</summary>
		public static string DataPath
		{
			get { return dataPath; }
			set { dataPath = value; PlayerPrefs.Unload(); SystemInfo.deviceId = null; }
		}

		/// <summary>Set by Application.Quit().</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>build creates the scene's objects (Awake runs once it has returned).</summary>
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>Loads now: every scene object not kept by DontDestroyOnLoad goes, build runs, then Awake.</summary>
		public static void LoadScene(string name)
		{
			pendingLevel = null;
			foreach (var go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.asset && !go.keep) DestroyNow(go);
			Purge();
			suspended++;
			try { scenes[name](); }
			finally { suspended--; }
			foreach (var go in objects.ToArray())
				if (go.transform.parent == null) SyncTree(go);
		}

		/// <summary>One frame: time, Start, Update, trigger enters, coroutines, end-of-frame destroys, level load.</summary>
		public static void Step(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.now += deltaTime;
			Time.frameCount++;
			keysDown.Clear();
			keysDown.UnionWith(pressedKeys);
			pressedKeys.Clear();

			foreach (var b in behaviours.ToArray())
			{
				if (!b.isOn || b.started || b.destroyed) continue;
				b.started = true;
				Call(b, "Start");
			}
			foreach (var b in behaviours.ToArray())
				if (b.isOn && b.started && !b.destroyed) Call(b, "Update");
			TriggerEnters();
			foreach (var co in coroutines.ToArray())
				if (!co.done && Time.frameCount > co.frame && Time.time >= co.resumeAt && (co.www == null || co.www.isDone)) Advance(co);

			var due = pendingDestroy.ToArray();
			pendingDestroy.Clear();
			foreach (var d in due)
				if (d) DestroyNow(d);
			Purge();
			if (pendingLevel != null) LoadScene(pendingLevel);
		}

		/// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
		public static void PressKey(KeyCode key) { pressedKeys.Add(key); }

		/// <summary>An asset object, outside the scene: no lifecycle, not found, survives scene loads; Instantiate copies it.</summary>
		public static GameObject Prefab(string name)
		{
			var go = new GameObject(name);
			go.asset = true;
			return go;
		}

		/// <summary>What Resources.Load(path) returns.</summary>
		public static void RegisterResource(string path, Object asset) { resources[path] = asset; }

		/// <summary>Every live scene object (DontDestroyOnLoad ones included), active or not.</summary>
		public static IEnumerable<GameObject> SceneObjects() { return objects.Where(go => go.InScene).ToList(); }

		/// <summary>Destroys everything and clears keys, time, pending loads, resources and the Quit flag.</summary>
		public static void Reset()
		{
			foreach (var go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			pressedKeys.Clear();
			keysDown.Clear();
			resources.Clear();
			pendingLevel = null;
			suspended = 0;
			Time.now = 0;
			Time.deltaTime = 0;
			Time.frameCount = 0;
			QuitRequested = false;
			PlayerPrefs.Unload();
			SystemInfo.deviceId = null;
		}

		// ---- lifecycle internals ----

		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

		/// <summary>The methods of that name declared by the nearest type (from the real type up) that has one, private included.</summary>
		static MethodInfo[] Methods(Type type, string name)
		{
			MethodInfo[] found;
			if (methods.TryGetValue((type, name), out found)) return found;
			found = new MethodInfo[0];
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found.Length == 0; t = t.BaseType)
				found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1).ToArray();
			methods[(type, name)] = found;
			return found;
		}

		/// <summary>Calls a magic or messaged method by name; an exception is logged, as Unity does.</summary>
		internal static void Call(Behaviour target, string name, object value = null)
		{
			var found = Methods(target.GetType(), name);
			if (found.Length == 0) return;
			var m = found.FirstOrDefault(x => x.GetParameters().Length == (value == null ? 0 : 1)) ?? found[0];
			try
			{
				m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}

		/// <summary>Brings the behaviours of go and its children up to date with their active state.</summary>
		internal static void SyncTree(GameObject go)
		{
			if (suspended > 0 || !go.InScene) return;
			foreach (var c in go.components.ToArray())
				if (c is Behaviour b) b.Sync();
			foreach (Transform child in go.transform) SyncTree(child.gameObject);
		}

		internal static void Advance(Coroutine co)
		{
			co.www = null;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogError(e.ToString()); more = false; }
			if (!more || co.owner.destroyed) { co.done = true; return; }
			var y = co.routine.Current;
			co.frame = Time.frameCount;
			co.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
			co.www = y as WWW;
		}

		internal static void StopCoroutines(Object owner)
		{
			foreach (var co in coroutines)
				if (ReferenceEquals(co.owner, owner)) co.done = true;
		}

		static void Purge()
		{
			objects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(co => co.done);
		}

		static HashSet<(CircleCollider2D, CircleCollider2D)> touching = new HashSet<(CircleCollider2D, CircleCollider2D)>();

		/// <summary>Two active, enabled circles on two objects, one a trigger and one object with a Rigidbody2D, that overlap now
		/// and did not on the frame before: OnTriggerEnter2D(the other collider) to both objects. No Stay, Exit or collisions.</summary>
		static void TriggerEnters()
		{
			var on = behaviours.OfType<CircleCollider2D>().Where(c => c.isOn && !c.destroyed).ToArray();
			var now = new HashSet<(CircleCollider2D, CircleCollider2D)>();
			for (int i = 0; i < on.Length; i++)
				for (int j = i + 1; j < on.Length; j++)
				{
					CircleCollider2D a = on[i], b = on[j];
					if (a.go == b.go || !a.isTrigger && !b.isTrigger || a.GetComponent<Rigidbody2D>() == null && b.GetComponent<Rigidbody2D>() == null
						|| Vector3.Distance((Vector2)a.transform.position, (Vector2)b.transform.position) >= a.radius * a.transform.lossyScale.x + b.radius * b.transform.lossyScale.x) continue;
					now.Add((a, b));
					if (touching.Contains((a, b))) continue;
					a.go.SendMessage("OnTriggerEnter2D", b);
					b.go.SendMessage("OnTriggerEnter2D", a);
				}
			touching = now;
		}

		internal static void DestroyLater(Object obj) { pendingDestroy.Add(obj); }

		/// <summary>The object (a GameObject with its children, or a component) is gone at once.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				DestroyTree(go);
				go.transform.SetParentRaw(null);
			}
			else
			{
				var c = (Component)obj;
				c.destroyed = true;
				StopCoroutines(c);
				c.gameObject.components.Remove(c);
			}
		}

		static void DestroyTree(GameObject go)
		{
			go.destroyed = true;
			foreach (var c in go.components) { c.destroyed = true; StopCoroutines(c); }
			foreach (Transform t in go.transform) DestroyTree(t.gameObject);
		}

		// ---- Instantiate ----

		/// <summary>Deep copy: children, components, field values; references into the copied hierarchy point to the copies.</summary>
		internal static GameObject Clone(GameObject src)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root;
			suspended++;
			try
			{
				root = CopyTree(src, null, map, pairs);
				root.name = src.name + "(Clone)";
				root.transform.localPosition = src.transform.position;
				root.transform.localRotation = src.transform.rotation;
				foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			}
			finally { suspended--; }
			SyncTree(root);
			return root;
		}

		static GameObject CopyTree(GameObject s, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var d = new GameObject(s.name) { tag = s.tag, layer = s.layer };
			d.active = s.active;
			map[s] = d;
			map[s.transform] = d.transform;
			d.transform.SetParentRaw(parent);
			d.transform.localPosition = s.transform.localPosition;
			d.transform.localRotation = s.transform.localRotation;
			d.transform.localScale = s.transform.localScale;
			foreach (var c in s.components)
			{
				if (c is Transform || c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				d.Attach(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in s.transform) CopyTree(child.gameObject, d.transform, map, pairs);
			return d;
		}

		const BindingFlags FieldFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static void CopyFields(Component s, Component d, Dictionary<object, object> map)
		{
			if (s is Behaviour sb) ((Behaviour)d).enabledSelf = sb.enabledSelf;
			for (var t = s.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(FieldFlags))
					f.SetValue(d, CopyValue(f.GetValue(s), map));
		}

		/// <summary>Objects are remapped, arrays/lists and the stand-ins' classes (EventDelegate in a prefab's button)
		/// copied, other objects shared.</summary>
		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object done;
			if (v is Object o) return map.TryGetValue(o, out done) ? done : o;
			var t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (map.TryGetValue(v, out done)) return done;
			if (v is Array a)
			{
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (var e in (IList)v) nl.Add(CopyValue(e, map));
				return nl;
			}
			if (t.Assembly != typeof(Host).Assembly) return v;
			var n = RuntimeHelpers.GetUninitializedObject(t);
			map[v] = n;
			for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (var f in bt.GetFields(FieldFlags))
					f.SetValue(n, CopyValue(f.GetValue(v), map));
			return n;
		}
	}
}
