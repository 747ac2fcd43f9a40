// Replaces Kernys.Bson: BSONObject, a BSON document with string keys in insertion order.
using System.Collections.Generic;

namespace Kernys.Bson
{
	public class BSONObject : BSONValue
	{
		readonly Dictionary<string, BSONValue> _map = new Dictionary<string, BSONValue>();
		readonly List<string> _keys = new List<string>();

		// Reading a missing key throws KeyNotFoundException; callers test ContainsKey first.
		public override BSONValue this[string key]
		{
			get { return _map[key]; }
			set {
				if (!_map.ContainsKey(key)) _keys.Add(key);
				_map[key] = value;
			}
		}

		public bool ContainsKey(string key) { return _map.ContainsKey(key); }

		internal IEnumerable<string> Keys { get { return _keys; } }
	}
}
