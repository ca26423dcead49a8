// Stand-in for the SimpleJSON library: reads JSON text (through System.Text.Json) into a tree of nodes.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON {
	public static class JSON {
		public static JSONNode Parse(string text) {
			using (JsonDocument doc = JsonDocument.Parse(text)) return JSONNode.From(doc.RootElement);
		}
	}

	/// A value, or a missing entry when value is null: a missing key or index reads as a node whose
	/// string is null, whose number is 0 and which has no children.
	public class JSONNode {
		protected string value;

		public virtual JSONNode this[int index] { get { return new JSONNode(); } }
		public virtual JSONNode this[string key] { get { return new JSONNode(); } }
		public virtual int Count { get { return 0; } }
		public int AsInt { get { return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0; } }
		public JSONObject AsObject { get { return this as JSONObject; } }

		public static implicit operator string(JSONNode node) { return node?.value; }

		internal static JSONNode From(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					JSONObject obj = new JSONObject();
					foreach (JsonProperty p in e.EnumerateObject()) obj.Dict[p.Name] = From(p.Value);
					return obj;
				case JsonValueKind.Array:
					JSONArray arr = new JSONArray();
					foreach (JsonElement item in e.EnumerateArray()) arr.List.Add(From(item));
					return arr;
				case JsonValueKind.String: return new JSONNode { value = e.GetString() };
				case JsonValueKind.Null: return new JSONNode();
				default: return new JSONNode { value = e.GetRawText() }; // numbers, true, false
			}
		}
	}

	public class JSONArray : JSONNode {
		internal readonly List<JSONNode> List = new List<JSONNode>();
		public override JSONNode this[int index] { get { return index >= 0 && index < List.Count ? List[index] : new JSONNode(); } }
		public override int Count { get { return List.Count; } }
	}

	public class JSONObject : JSONNode {
		public readonly Dictionary<string, JSONNode> Dict = new Dictionary<string, JSONNode>();
		public override JSONNode this[string key] { get { return Dict.TryGetValue(key, out JSONNode n) ? n : new JSONNode(); } }
		public override int Count { get { return Dict.Count; } }
	}
}
