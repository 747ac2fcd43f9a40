// Stand-in for the Unity engine: Transform, a real hierarchy whose world position, rotation and scale follow the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Vector3 lp;
		Quaternion lr = Quaternion.identity;
		Vector3 ls = Vector3.one;
		Transform p;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = Quaternion.Normalize(value); } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }

		public Vector3 position
		{
			get { return p == null ? lp : p.TransformPoint(lp); }
			set { lp = p == null ? value : p.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return p == null ? lr : p.rotation * lr; }
			set { localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

		/// <summary>Product of the scales up the hierarchy (no skew).</summary>
		internal Vector3 lossyScale { get { return p == null ? ls : Vector3.Scale(p.lossyScale, ls); } }

		internal Transform root { get { var t = this; while (t.p != null) t = t.p; return t; } }

		/// <summary>Setting keeps the world position, rotation and scale.</summary>
		public Transform parent
		{
			get { return p; }
			set
			{
				if (value == p) return;
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				SetParentRaw(value);
				position = pos;
				rotation = rot;
				if (p == null) ls = scale;
				else { var s = p.lossyScale; ls = new Vector3(Div(scale.x, s.x), Div(scale.y, s.y), Div(scale.z, s.z)); }
				Host.SyncTree(gameObject);
			}
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		internal void SetParentRaw(Transform parent)
		{
			if (p != null) p.children.Remove(this);
			p = parent;
			if (p != null) p.children.Add(this);
		}

		internal Vector3 TransformPoint(Vector3 v)
		{
			var local = lp + lr * Vector3.Scale(ls, v);
			return p == null ? local : p.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 v)
		{
			if (p != null) v = p.InverseTransformPoint(v);
			var d = Quaternion.Inverse(lr) * (v - lp);
			return new Vector3(Div(d.x, ls.x), Div(d.y, ls.y), Div(d.z, ls.z));
		}

		/// <summary>Rotates in local space by Euler angles (degrees).</summary>
		public void Rotate(float x, float y, float z) { localRotation = lr * Quaternion.Euler(x, y, z); }
		public void Rotate(Vector3 eulers) { Rotate(eulers.x, eulers.y, eulers.z); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		/// <summary>
		/// Enumerates a copy of the child list made when enumeration starts, so children added or
		/// removed inside a foreach don't change the run; Unity's enumerator reads the live child
		/// list by index on each step instead.
		/// </summary>
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		/// <summary>Child by name or "A/B" path, active or not.</summary>
		public Transform Find(string name)
		{
			var parts = name.Split('/');
			return Find(parts, 0);
		}

		Transform Find(string[] parts, int i)
		{
			foreach (var c in children)
			{
				if (c.name != parts[i]) continue;
				if (i == parts.Length - 1) return c;
				var r = c.Find(parts, i + 1);
				if (r != null) return r;
			}
			return null;
		}

		public Transform FindChild(string name) { return Find(name); }
	}
}
