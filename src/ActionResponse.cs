/*
 * Builds an ActionResponse from a parsed JSON dictionary. The scalar fields go through the
 * Deserializer Safe helpers, each given the field's current value as its default argument, and
 * then the "intList" entries are copied. Any exception is swallowed, so the caller gets whatever
 * was filled before the failure.
 */
using UnityEngine;
using System.Collections.Generic;

using static Json;

public class ActionResponse
{
	public ActionResponse()
	{
	}

	public long id;
	public int intParam1;
	public int intParam2;
	public string stringParam1 = string.Empty;
	public string stringParam2 = string.Empty;
	public List<int> intList = new List<int>();
	public long longParam1;

	public static ActionResponse Deserialize(object val)
	{
		var aResponse = new ActionResponse();
		try
		{
			Dictionary<string, object> d = (Dictionary<string, object>)val;
			aResponse.id = Deserializer.SafeLong(d, "id", aResponse.id);
			aResponse.intParam1 = Deserializer.SafeInt(d, "intParam1", aResponse.intParam1);
			aResponse.intParam2 = Deserializer.SafeInt(d, "intParam2", aResponse.intParam2);
			aResponse.stringParam1 = Deserializer.SafeString(d, "stringParam1", aResponse.stringParam1);
			aResponse.stringParam2 = Deserializer.SafeString(d, "stringParam2", aResponse.stringParam2);
			aResponse.longParam1 = Deserializer.SafeLong(d, "longParam1", aResponse.longParam1);

			// Indexing throws when "intList" is absent, so the list stays empty while the scalar
			// fields above keep their parsed values.
			var intListObj = d["intList"];
			foreach (var o in intListObj as List<object>)
			{
				// Unboxing needs an exact boxed int; a boxed long throws here, which keeps the
				// items added so far and ends the loop.
				aResponse.intList.Add((int)o);
			}
		}
		catch
		{			
		}
		return aResponse;
	}
}
