// Replaces Kernys.Bson: BSONArray, a BSON array of values.
using System.Collections;
using System.Collections.Generic;

namespace Kernys.Bson
{
	public class BSONArray : BSONValue, IEnumerable<BSONValue>
	{
		readonly List<BSONValue> _list = new List<BSONValue>();

		public override BSONValue this[int index]
		{
			get { return _list[index]; }
			set { _list[index] = value; }
		}

		public int Count { get { return _list.Count; } }

		public void Add(BSONValue value) { _list.Add(value); }

		public void RemoveAt(int index) { _list.RemoveAt(index); }

		public void Clear() { _list.Clear(); }

		public IEnumerator<BSONValue> GetEnumerator() { return _list.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
