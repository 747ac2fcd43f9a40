// Replaces Kernys.Bson: BSONValue, a value of a BSON document (number, text, bool, document, array).
using System;
using System.Globalization;

namespace Kernys.Bson
{
	public class BSONValue
	{
		// int, long, double, string or bool; null for documents, arrays and BSON null.
		internal readonly object _value;

		protected BSONValue() { }

		internal BSONValue(object value) { _value = value; }

		public BSONValue(bool value) { _value = value; }

		public virtual BSONValue this[string key]
		{
			get { throw new InvalidCastException("Not a BSON document: " + Describe()); }
			set { throw new InvalidCastException("Not a BSON document: " + Describe()); }
		}

		public virtual BSONValue this[int index]
		{
			get { throw new InvalidCastException("Not a BSON array: " + Describe()); }
			set { throw new InvalidCastException("Not a BSON array: " + Describe()); }
		}

		public bool boolValue
		{
			get {
				if (_value is bool b) return b;
				throw new InvalidCastException("Not a bool: " + Describe());
			}
		}

		public override string ToString() { return Describe(); }

		string Describe()
		{
			return _value == null ? GetType().Name : _value.GetType().Name + " " + Convert.ToString(_value, CultureInfo.InvariantCulture);
		}

		public static implicit operator BSONValue(int v) { return new BSONValue(v); }
		public static implicit operator BSONValue(long v) { return new BSONValue(v); }
		public static implicit operator BSONValue(double v) { return new BSONValue(v); }
		public static implicit operator BSONValue(bool v) { return new BSONValue(v); }
		public static implicit operator BSONValue(string v) { return new BSONValue(v); }

		// Numeric casts convert between the numeric kinds like C# casts (a double is truncated).
		static T Number<T>(BSONValue v, Func<int, T> fromInt, Func<long, T> fromLong, Func<double, T> fromDouble)
		{
			switch (v == null ? null : v._value) {
			case int i: return fromInt(i);
			case long l: return fromLong(l);
			case double d: return fromDouble(d);
			}
			throw new InvalidCastException("Not a number: " + (v == null ? "null" : v.Describe()));
		}

		public static explicit operator int(BSONValue v) { return Number(v, i => i, l => (int)l, d => (int)d); }
		public static explicit operator long(BSONValue v) { return Number(v, i => (long)i, l => l, d => (long)d); }
		public static explicit operator double(BSONValue v) { return Number(v, i => (double)i, l => (double)l, d => d); }
		public static explicit operator bool(BSONValue v) { return v.boolValue; }

		// Text as is; a number or bool gives its text (invariant culture); a missing value gives null.
		public static explicit operator string(BSONValue v)
		{
			if (v == null || v._value == null) {
				if (v == null || v.GetType() == typeof(BSONValue)) return null;
				throw new InvalidCastException("Not a string: " + v.Describe());
			}
			return v._value as string ?? Convert.ToString(v._value, CultureInfo.InvariantCulture);
		}

		// `value == 0`: a number compared by value; anything else is unequal.
		public static bool operator ==(BSONValue a, int b)
		{
			switch (a == null ? null : a._value) {
			case int i: return i == b;
			case long l: return l == b;
			case double d: return d == b;
			}
			return false;
		}

		public static bool operator !=(BSONValue a, int b) { return !(a == b); }
	}
}
