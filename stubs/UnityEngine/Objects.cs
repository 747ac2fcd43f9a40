// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model in memory: each GameObject registers itself with Host,
	/// behaviours get Awake, their on/off state and coroutines through Host, and a destroyed object
	/// compares equal to null.
	/// </summary>
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		static bool Dead(Object o) { return (object)o == null || o.destroyed; }

		/// <summary>A destroyed object equals null, as in Unity.</summary>
		public static bool operator ==(Object a, Object b)
		{
			bool an = Dead(a), bn = Dead(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Destroyed at the end of the frame.</summary>
		public static void Destroy(Object obj) { if (!Dead(obj)) Host.DestroyLater(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyImmediate(Object obj) { if (!Dead(obj)) Host.DestroyNow(obj); }

		/// <summary>The root of the object's hierarchy survives scene loads.</summary>
		public static void DontDestroyOnLoad(Object target) { ((GameObject)target).transform.root.gameObject.keep = true; }

		/// <summary>Deep copy of a GameObject, as a root scene object.</summary>
		public static Object Instantiate(Object original) { return Host.Clone((GameObject)original); }

		/// <summary>Components of the type on active scene objects.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (var go in Host.objects)
				if (go.InScene && go.activeInHierarchy)
					foreach (var c in go.components)
						if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool asset, keep, active = true;
		readonly Transform tr;

		public string tag;
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			tr = new Transform();
			Attach(tr);
			Host.objects.Add(this);
		}

		public Transform transform { get { return tr; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }

		/// <summary>Not destroyed and not part of an asset (prefab).</summary>
		internal bool InScene { get { return !destroyed && !tr.root.gameObject.asset; } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Host.SyncTree(this);
		}

		/// <summary>
		/// A tag that is not defined simply gives false here, unlike Unity, which throws for an
		/// undefined tag.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (c is Behaviour b) Host.behaviours.Add(b);
		}

		public T AddComponent<T>() where T : Component
		{
			var c = (T)Activator.CreateInstance(typeof(T), true);
			Attach(c);
			if (c is Behaviour b) b.Sync();
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (!c.destroyed && c is T t) return t;
			return default(T);
		}

		/// <summary>By class name.</summary>
		public Component GetComponent(string type)
		{
			foreach (var c in components)
				if (!c.destroyed && c.GetType().Name == type) return c;
			return null;
		}

		/// <summary>Depth first, this object first; active objects only.</summary>
		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<T>();
			Collect(this, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> list)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components)
				if (!c.destroyed && c is T t) list.Add(t);
			foreach (Transform child in go.tr) Collect(child.gameObject, list);
		}

		public T GetComponentInChildren<T>()
		{
			var all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		/// <summary>Calls the named method on every MonoBehaviour here; no receiver is fine.</summary>
		public void SendMessage(string methodName, object value = null)
		{
			// Unity's SendMessage by default logs an error when no component has the method; this
			// stub stays silent.
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) Host.Call(mb, methodName, value);
		}

		/// <summary>First active object with that name, or matching the "A/B/C" path.</summary>
		public static GameObject Find(string name)
		{
			var parts = name.Split('/');
			foreach (var go in Host.objects)
			{
				if (go.name != parts[parts.Length - 1] || !go.InScene || !go.activeInHierarchy) continue;
				var t = go.tr;
				int i = parts.Length - 2;
				for (; i >= 0; i--)
				{
					t = t.parent;
					if (t == null || t.name != parts[i]) break;
				}
				if (i < 0) return go;
			}
			return null;
		}

		/// <summary>Active scene objects with the tag.</summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (var go in Host.objects)
				if (go.InScene && go.activeInHierarchy && go.tag == tag) list.Add(go);
			return list.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }

		public bool CompareTag(string tag) { return go.tag == tag; }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool enabledSelf = true, awoken, isOn, started;

		public bool enabled
		{
			get { return enabledSelf; }
			set { if (enabledSelf == value) return; enabledSelf = value; Sync(); }
		}

		/// <summary>Awake on first activation; isOn follows the active-and-enabled state.</summary>
		internal void Sync()
		{
			if (destroyed || Host.suspended > 0 || !go.InScene) return;
			bool act = go.activeInHierarchy;
			if (act && !awoken)
			{
				awoken = true;
				Host.Call(this, "Awake");
				if (destroyed) return;
				act = go.activeInHierarchy;
			}
			if (!act) Host.StopCoroutines(this);
			isOn = act && enabledSelf;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>Runs to the first yield now; the rest as the frames go (null or a number: next frame).</summary>
		public void StartCoroutine(IEnumerator routine)
		{
			// Nothing is returned here, unlike Unity, whose StartCoroutine gives back a Coroutine
			// handle.
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return;
			}
			var co = new Coroutine { owner = this, routine = routine };
			Host.coroutines.Add(co);
			Host.Advance(co);
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
		internal int frame;
		internal WWW www;
		internal bool done;
	}
}
