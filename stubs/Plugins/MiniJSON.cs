// Stand-in for the MiniJSON plug-in (MiniJSON.Json): parsing and writing handed on to System.Text.Json, with MiniJSON's value types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON {
	public static class Json {
		// Objects -> Dictionary<string,object>, arrays -> List<object>, integers -> long, other numbers -> double. Malformed input -> null.
		public static object Deserialize(string json) {
			if (json == null) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) return read(doc.RootElement);
			} catch (Exception) {
				return null;
			}
		}

		private static object read(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = read(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(read(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		// Compact output, escaped as MiniJSON does: \" \\ and control characters, and every character above '~' as \uxxxx
		// (such characters occur only inside strings, so escaping them after writing is safe).
		public static string Serialize(object obj) {
			using (MemoryStream ms = new MemoryStream()) {
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) write(w, obj);
				StringBuilder sb = new StringBuilder();
				foreach (char c in Encoding.UTF8.GetString(ms.ToArray())) {
					if (c > '~') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
				}
				return sb.ToString();
			}
		}

		private static void write(Utf8JsonWriter w, object v) {
			switch (v) {
				case null: w.WriteNullValue(); break;
				case string s: w.WriteStringValue(s); break;
				case bool b: w.WriteBooleanValue(b); break;
				case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture), true); break;
				case double or decimal: w.WriteRawValue(Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture), true); break;
				case sbyte or byte or short or ushort or int or uint or long or ulong: w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture), true); break;
				case IDictionary d:
					w.WriteStartObject();
					foreach (DictionaryEntry entry in d) { w.WritePropertyName(entry.Key.ToString()); write(w, entry.Value); }
					w.WriteEndObject();
					break;
				// Enumerables of string or object pairs that are not an IDictionary become JSON
				// objects here, whereas MiniJSON itself treats only IDictionary as an object.
				case IEnumerable<KeyValuePair<string, string>> sd:
					w.WriteStartObject();
					foreach (KeyValuePair<string, string> pair in sd) { w.WritePropertyName(pair.Key); w.WriteStringValue(pair.Value); }
					w.WriteEndObject();
					break;
				case IEnumerable<KeyValuePair<string, object>> od:
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> pair in od) { w.WritePropertyName(pair.Key); write(w, pair.Value); }
					w.WriteEndObject();
					break;
				// Any other enumerable becomes an array here, whereas MiniJSON writes arrays only
				// for IList and writes other values as the string from ToString.
				case IEnumerable list:
					w.WriteStartArray();
					foreach (object item in list) write(w, item);
					w.WriteEndArray();
					break;
				default: w.WriteStringValue(v.ToString()); break;
			}
		}
	}
}
