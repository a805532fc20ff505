using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// JSON for the save data and the server. Serialize writes literals, lets JSerializable records
/// write themselves and turns lists into arrays; Deserialize gives dictionaries, lists, strings,
/// bools, whole numbers as int (long when too big) and other numbers as double, or null for empty
/// or bad input.
/// </summary>
public static class Json
{
	private static readonly JsonSerializerOptions stringOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public static string Serialize(object obj) {
		if (obj == null) {
			return "null";
		}
		if (obj is string || obj is char) {
			return JsonSerializer.Serialize(obj.ToString(), stringOptions);
		}
		if (obj is bool) {
			return (bool) obj ? "true" : "false";
		}
		if (obj is JSerializable) {
			return ((JSerializable) obj).Serialize();
		}
		if (obj is IEnumerable) {
			List<string> items = new List<string>();
			foreach (object item in (IEnumerable) obj) {
				items.Add(Serialize(item));
			}
			return "[" + string.Join(",", items) + "]";
		}
		if (obj is IConvertible) {
			return Convert.ToString(obj, CultureInfo.InvariantCulture);
		}
		return Serialize(obj.ToString());
	}

	public static object Deserialize(string json) {
		if (string.IsNullOrEmpty(json)) {
			return null;
		}
		try {
			using (JsonDocument doc = JsonDocument.Parse(json)) {
				return convert(doc.RootElement);
			}
		} catch (Exception) {
			return null;
		}
	}

	private static object convert(JsonElement el) {
		switch (el.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty prop in el.EnumerateObject()) {
					dict[prop.Name] = convert(prop.Value);
				}
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in el.EnumerateArray()) {
					list.Add(convert(item));
				}
				return list;
			case JsonValueKind.String:
				return el.GetString();
			case JsonValueKind.Number:
				int i;
				long l;
				if (el.TryGetInt32(out i)) {
					return i;
				}
				if (el.TryGetInt64(out l)) {
					return l;
				}
				return el.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	/// <summary>
	/// Reads one value of a deserialized object. Each returns the given default when the key is
	/// missing or null or its value does not convert; numbers may also come as numeric strings and
	/// booleans as true/false or 1/0.
	/// </summary>
	public static class Deserializer
	{
		public static int SafeInt(Dictionary<string, object> d, string key, int def) {
			object val = SafeObject(d, key);
			try {
				return val == null ? def : Convert.ToInt32(val, CultureInfo.InvariantCulture);
			} catch (Exception) {
				return def;
			}
		}

		public static long SafeLong(Dictionary<string, object> d, string key, long def) {
			object val = SafeObject(d, key);
			try {
				return val == null ? def : Convert.ToInt64(val, CultureInfo.InvariantCulture);
			} catch (Exception) {
				return def;
			}
		}

		public static string SafeString(Dictionary<string, object> d, string key, string def) {
			object val = SafeObject(d, key);
			return val is IConvertible ? Convert.ToString(val, CultureInfo.InvariantCulture) : def;
		}

		public static bool SafeBool(Dictionary<string, object> d, string key, bool def) {
			string val = SafeString(d, key, null);
			if ("true".Equals(val, StringComparison.OrdinalIgnoreCase) || val == "1") {
				return true;
			}
			if ("false".Equals(val, StringComparison.OrdinalIgnoreCase) || val == "0") {
				return false;
			}
			return def;
		}

		public static object SafeObject(Dictionary<string, object> d, string key) {
			object val;
			return d != null && key != null && d.TryGetValue(key, out val) ? val : null;
		}

		public static List<int> SafeIntList(Dictionary<string, object> d, string key, List<int> def) {
			IList list = SafeObject(d, key) as IList;
			if (list == null) {
				return def;
			}
			try {
				List<int> ret = new List<int>();
				foreach (object item in list) {
					ret.Add(Convert.ToInt32(item, CultureInfo.InvariantCulture));
				}
				return ret;
			} catch (Exception) {
				return def;
			}
		}
	}
}
