// Replaces SimpleJSON: JSON.Parse(text)[key] read as text, handing on to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		readonly JsonElement? _element;

		internal JSONNode(JsonElement? element) { _element = element; }

		// A missing key (or a key of a non-object) gives a node that reads as null.
		public JSONNode this[string key]
		{
			get {
				if (_element is JsonElement e && e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out var v))
					return new JSONNode(v);
				return new JSONNode(null);
			}
		}

		// A string gives its text, another value its JSON text, null or missing gives null.
		public static implicit operator string(JSONNode node)
		{
			if (node == null || !(node._element is JsonElement e) || e.ValueKind == JsonValueKind.Null) return null;
			return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			using (var doc = JsonDocument.Parse(text)) {
				return new JSONNode(doc.RootElement.Clone());
			}
		}
	}
}
