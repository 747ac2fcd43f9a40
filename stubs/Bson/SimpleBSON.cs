// Replaces Kernys.Bson: SimpleBSON, BSON bytes to and from BSONObject, handing on to MongoDB.Bson.
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Kernys.Bson
{
	public static class SimpleBSON
	{
		public static byte[] Dump(BSONObject obj)
		{
			return ((BsonDocument)ToBson(obj)).ToBson();
		}

		public static BSONObject Load(byte[] buf)
		{
			return (BSONObject)FromBson(BsonSerializer.Deserialize<BsonDocument>(buf));
		}

		static BsonValue ToBson(BSONValue v)
		{
			if (v is BSONObject o) {
				var doc = new BsonDocument();
				foreach (var key in o.Keys) doc.Add(key, ToBson(o[key]));
				return doc;
			}
			if (v is BSONArray a) {
				var arr = new BsonArray();
				foreach (var item in a) arr.Add(ToBson(item));
				return arr;
			}
			switch (v == null ? null : v._value) {
			case null: return BsonNull.Value;
			case int i: return new BsonInt32(i);
			case long l: return new BsonInt64(l);
			case double d: return new BsonDouble(d);
			case bool b: return BsonBoolean.Create(b);
			case string s: return new BsonString(s);
			}
			throw new ArgumentException("Unsupported BSON value: " + v);
		}

		static BSONValue FromBson(BsonValue v)
		{
			switch (v.BsonType) {
			case BsonType.Document:
				var o = new BSONObject();
				foreach (var e in v.AsBsonDocument) o[e.Name] = FromBson(e.Value);
				return o;
			case BsonType.Array:
				var a = new BSONArray();
				foreach (var item in v.AsBsonArray) a.Add(FromBson(item));
				return a;
			case BsonType.Int32: return v.AsInt32;
			case BsonType.Int64: return v.AsInt64;
			case BsonType.Double: return v.AsDouble;
			case BsonType.Boolean: return v.AsBoolean;
			case BsonType.String: return v.AsString;
			case BsonType.Null: return new BSONValue(null);
			}
			// Binary, date-time and every other BSON type not listed above throw ArgumentException
			// in this stub, unlike Kernys.Bson, which loads binary and UTC date-time values.
			throw new ArgumentException("Unsupported BSON type: " + v.BsonType);
		}
	}
}
