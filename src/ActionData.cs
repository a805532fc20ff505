/*
 * Holds one client action as a flat record: an action code, a numeric id, a timestamp, and generic
 * int, string, long and list slots. It converts the record to and from JSON. Serialize writes only
 * the slots that differ from their defaults, and Deserialize puts the same defaults back for any
 * missing key, so a record survives a round trip. Clone gives a copy whose lists are new list
 * objects.
 */
using System.Collections.Generic;
using System.Text;

public class ActionData : JSerializable
{
	public long id;
	public int action;
	public int intParam1;
	public int intParam2;
	public int intParam3;
	public List<int> intList = new List<int>();
	public List<string> strList = new List<string>();
	public string stringParam1 = string.Empty;
	public string stringParam2 = string.Empty;
	public string stringParam3 = string.Empty;
	public string stringParam4 = string.Empty;
	public long longParam1;
	public int timeParam1;

	string JSerializable.Serialize()
	{
		StringBuilder builder = new StringBuilder();
		// id, action and timeParam1 are always written, each followed by a comma, so the builder
		// always ends in a comma once the optional keys are done and the later Remove always
		// strips a comma.
		builder.Append("{\"id\":" + Json.Serialize(id) + ",\"action\":" + Json.Serialize(action) + ",\"timeParam1\":" + Json.Serialize(timeParam1) + ",");

		// Zero ints and longs, null or empty strings, and null or empty lists are left out. A
		// record with only id, action and timeParam1 set produces just those three keys.
		if (intParam1 != 0) {
			builder.Append("\"intParam1\":" + Json.Serialize(intParam1) + ",");
		}

		if (intParam2 != 0) {
			builder.Append("\"intParam2\":" + Json.Serialize(intParam2) + ",");
		}

		if (intParam3 != 0) {
			builder.Append("\"intParam3\":" + Json.Serialize(intParam3) + ",");
		}

		if (! string.IsNullOrEmpty(stringParam1)) {
			builder.Append("\"stringParam1\":" + Json.Serialize(stringParam1) + ",");
		}

		if (! string.IsNullOrEmpty(stringParam2)) {
			builder.Append("\"stringParam2\":" + Json.Serialize(stringParam2) + ",");
		}

		if (! string.IsNullOrEmpty(stringParam3)) {
			builder.Append("\"stringParam3\":" + Json.Serialize(stringParam3) + ",");
		}

		if (! string.IsNullOrEmpty(stringParam4)) {
			builder.Append("\"stringParam4\":" + Json.Serialize(stringParam4) + ",");
		}

		if (longParam1 != 0) {
			builder.Append("\"longParam1\":" + Json.Serialize(longParam1) + ",");
		}

		// A null list is skipped like an empty one, so a caller that set a list to null still gets
		// valid output.
		if (intList != null && intList.Count > 0) {
			builder.Append("\"intList\":" + Json.Serialize(intList) + ",");
		}

		if (strList != null && strList.Count > 0) {
			builder.Append("\"strList\":" + Json.Serialize(strList) + ",");
		}

		//remove trailing comma
		builder.Remove(builder.Length - 1, 1);

		// Keys come out in the order they are appended here, not in field declaration order.
		return builder.ToString() + "}";
	}

	public static ActionData Deserialize(object val) {
		ActionData data = new ActionData();

		try {
			// A value that is not a string-keyed dictionary throws here, and the empty catch
			// returns an ActionData with all defaults. A failure part way through keeps the fields
			// already read.
			Dictionary<string, object> dict = (Dictionary<string, object>)val;

			data.id = Json.Deserializer.SafeLong(dict, "id", data.id);
			data.action = Json.Deserializer.SafeInt(dict, "action", data.action);
			data.intParam1 = Json.Deserializer.SafeInt(dict, "intParam1", data.intParam1);
			data.intParam2 = Json.Deserializer.SafeInt(dict, "intParam2", data.intParam2);
			data.intParam3 = Json.Deserializer.SafeInt(dict, "intParam3", data.intParam3);

			// List items are appended to the lists the field initializers created, so a missing
			// key leaves an empty list, never null.
			if (dict.ContainsKey("strList")) {
				List<object> list = dict["strList"] as List<object>;
				foreach (object item in list) {
					data.strList.Add((string) item);
				}
			}

			if (dict.ContainsKey("intList")) {
				List<object> list = dict["intList"] as List<object>;
				foreach (object item in list) {
					data.intList.Add((int) item);
				}
			}

			data.stringParam1 = Json.Deserializer.SafeString(dict, "stringParam1", data.stringParam1);
			data.stringParam2 = Json.Deserializer.SafeString(dict, "stringParam2", data.stringParam2);
			data.stringParam3 = Json.Deserializer.SafeString(dict, "stringParam3", data.stringParam3);
			data.stringParam4 = Json.Deserializer.SafeString(dict, "stringParam4", data.stringParam4);
			data.longParam1 = Json.Deserializer.SafeLong(dict, "longParam1", data.longParam1);
			data.timeParam1 = Json.Deserializer.SafeInt(dict, "timeParam1", data.timeParam1);
		} catch {

		}

		return data;
	}

	public ActionData Clone() {
		ActionData data = new ActionData();

		try {
			data.id = this.id;
			data.action = this.action;
			data.intParam1 = this.intParam1;
			data.intParam2 = this.intParam2;
			data.intParam3 = this.intParam3;
			// New lists are built from the originals, so changing the clone's lists leaves this
			// record's lists untouched. Strings are immutable and the numbers are copied by value.
			data.strList = new List<string>(this.strList);
			data.intList = new List<int>(this.intList);
			data.stringParam1 = this.stringParam1;
			data.stringParam2 = this.stringParam2;
			data.stringParam3 = this.stringParam3;
			data.stringParam4 = this.stringParam4;
			data.longParam1 = this.longParam1;
			data.timeParam1 = this.timeParam1;
		} catch {

		}

		return data;
	}
}
