/*
 * Static helpers used across the game: lenient parsing of strings and boxed values, countdown and
 * number formatting, Unix timestamps, debug logging, Unity GameObject hierarchy queries, and
 * randomness built on UnityEngine.Random. For weighted choice, a Dictionary<int,int> goes through
 * GetDictListSortedByValues into a list of Pair<int,float>. MultiplyListValueBy, AddListValue and
 * CapMaxListValue can adjust that list in place before GetWeightedKey draws one key from it.
 * DebugList, DebugCallStack and DebugException all print through DebugLog, which prints only when
 * BuildInfo.IS_DEBUG is set. HelperGetRealUnixTimestamp stores its latest result in the static
 * lastRealUnixTimestamp.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Utils {
	
	public delegate void ForeachIndexedDelegate<T>(T item, int index);


	private static int lastRealUnixTimestampFrame = -1;
	
	/// <summary>
	/// Written on every HelperGetRealUnixTimestamp call with the value it returns.
	/// </summary>
	private static int lastRealUnixTimestamp;

	//
	//  Platform
	//
	public static bool IsEditor() {
		// True only for the Windows and macOS editors.
		return Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor;
	}
	
	public static bool IsMobile() {
		return Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
	}



	//
	//  Fast string parsing 
	//
	public static int CharToNumber(char ch) {
		// Subtracts the code of '0', so '0' to '9' map to 0 to 9. Other characters give values
		// outside that range, so callers check the range first.
		return (int)ch - 48;
	}
	
	public static float ParseFloat(string text) {
		try {
			// Invariant culture makes "1.5" parse the same whatever the device locale. Any
			// failure, including null, falls through to 0.
			return float.Parse(text, CultureInfo.InvariantCulture);
		}
		catch (Exception) {
		}
		return 0.0f;
	}

	public static float ParseFloat(object obj) {
		if (obj == null)
			return 0.0f;
		return ParseFloat(obj.ToString());
	}

	public static bool ParseBool(string text) {
		if (text == null)
			return false;
		// Only the exact spellings "True" and "true" count, so "TRUE" or "1" give false. Boxed
		// bools pass through ToString as "True".
		return text.Equals("True") || text.Equals("true");
	}
	
	
	public static bool ParseBool(object obj) {
		if (obj == null)
			return false;
		return Utils.ParseBool(obj.ToString());
	}
	
	public static int ParseInt(string text) {
		if (text == null)
			return 0;
		bool neg = false;
		int res = 0;
		// Every digit is kept and every other character is skipped, and a '-' anywhere makes the
		// result negative. So "-12a3" gives -123 and "1-2" gives -12.
		foreach(char ch in text) {
			if (ch >= '0' && ch <= '9') {
				res = res * 10 + Utils.CharToNumber(ch);
			}
			if (ch == '-') { 
				neg = true;
			}
		}
		if (neg)
			res = -res;
		return res;
	}
	
	public static int ParseInt(object obj) {
		if (obj == null)
			return 0;
		return Utils.ParseInt(obj.ToString());
	}

	
	public static long ParseLong(string text) {
		if (text == null)
			return 0;
		bool neg = false;
		long res = 0;
		// Same digit scan as ParseInt, with a long accumulator for larger values.
		foreach(char ch in text) {
			if (ch >= '0' && ch <= '9') {
				res = res * 10 + Utils.CharToNumber(ch);
			}
			if (ch == '-') { 
				neg = true;
			}
		}
		if (neg)
			res = -res;
		return res;
	}
	
	public static long ParseLong(object obj) {
		if (obj == null)
			return 0;
		return Utils.ParseLong(obj.ToString());
	}

	public static void ForeachIndexed<T>(List<T> list, ForeachIndexedDelegate<T> del) {
		for (int i = 0; i < list.Count; ++i) {
			// Calls the delegate in list order, with each item's zero-based index.
			del(list[i], i);
		}
	}
	
	public static string ParseString(object obj) {
		// obj must be non-null, since there is no guard before ToString.
		return obj.ToString();
	}

	//
	//  String formatting utils
	//
	public static string FormatNumber(int val) {
		string strNumber = Sprintf.s("%d", val);
		int length = strNumber.Length;
		// Inserts a space every three digits counting from the right, and stops before the sign.
		// For -1234567 the string has length 8, so i goes 5 and then 2, giving "-1 234 567". For
		// 123456, i goes 3 only, giving "123 456".
		for (int i = length - 3; i > (val < 0 ? 1 : 0); i -= 3) {
			strNumber = strNumber.Substring(0, i) + " " + strNumber.Substring(i);
		}
		return strNumber;
	}
	
	public static string FormatTimeLeft(int left) {
		// Above ten days only whole days are shown, with the remainder dropped.
		if (left > 10 * 24 * 3600) { // 10 days
			int days = Mathf.FloorToInt(left / (24 * 3600f));
			return Sprintf.s(T._("%d days"), new object[] { days });
		}
		// The comparison is strict, so exactly 86400 seconds falls to the hours branch as 24 hours
		// and 0 minutes. For 90061 the days are 1, the remainder is 3661 and the hours are 1.
		if (left > 1 * 24 * 3600) { // 1 day
			int days = Mathf.FloorToInt(left / (24 * 3600f));
			left -= days * 24 * 3600;
			int hours = Mathf.FloorToInt(left / 3600f);
			return Sprintf.s(T._("%d days %d hours"), new object[] { days, hours });
		}
		if (left > 1 * 3600) { // > 1 hour, show hours
			int hours = Mathf.FloorToInt(left / 3600f);
			left -= hours * 3600;
			int min = Mathf.FloorToInt(left / 60f);
			return Sprintf.s(T._("%d hours %d minutes"), new object[] { hours, min });
		}
		// minutes
		int minutes = Mathf.FloorToInt(left / 60f);
		left -= minutes * 60;
		int seconds = left;
		return Sprintf.s("%02d:%02d", new object[] { minutes, seconds });
	}
	
	public static string FormatTimeLeftSimple(int left) {
		if (left > 1 * 24 * 3600) { // > 24h, show days
			// For English, any value over one day and under two days returns the singular text
			// directly.
			if (T.Instance.CurrentLanguage == Constants.LANGUAGE_ENGLISH && left < 2 * 24 * 3600) {
				return "1 day";
			}
			int days = Mathf.FloorToInt(left / (24 * 3600f));
			return Sprintf.s(T._("%d days"), new object[] { days });
		}
		if (left > 1 * 3600) { // > 1h, show hours
			int hours = Mathf.FloorToInt(left / (3600f));
			left -= hours * 3600;
			return Sprintf.s(T._("%d hours"), hours);
		}
		// Values from 61 up to 3600 show as mm:ss, so 3600 gives "60:00". A value of 60 takes the
		// seconds branch, and zero or negative values give an empty string.
		if (left > 60) { 
			int minutes = Mathf.FloorToInt(left / 60f);
			left -= minutes * 60;
			int seconds = left;
			return Sprintf.s("%02d:%02d", new object[] { minutes, seconds });
		}
		if (left > 0) {
			return Sprintf.s(T._("%d seconds"), new object[] { left });
		}
		return string.Empty;
	}

	public static string FormatTimeLeftHMS(int left) {
		// Hours are not wrapped at 24, so 90000 prints "25:00:00". 3725 prints "01:02:05".
		int hours = Mathf.FloorToInt(left / 3600.0f);
		left -= hours * 3600;
		int minutes = Mathf.FloorToInt(left / 60.0f);
		left -= minutes * 60;
		int seconds = left;
		return Sprintf.s("%02d:%02d:%02d", new object[] { hours, minutes, seconds });
	}
	
	public static string FormatTimeLeftMS(int left) {
		int hours = Mathf.FloorToInt(left / 3600.0f);
		left -= hours * 3600;
		int minutes = Mathf.FloorToInt(left / 60.0f);
		left -= minutes * 60;
		int seconds = left;
		return Sprintf.s("%02d:%02d", new object[] { minutes, seconds });
	}

	//
	//
	//
	public static int RoundToDigits(int val, int digits) {
		int order = 1;
		for (int i = 0; i < digits; ++i) {
			order *= 10;	
		}
		// Rounds to the nearest multiple of 10^digits. With val 1234 and digits 2, 12.34 rounds to
		// 12, giving 1200. Mathf.RoundToInt sends halves to the even number, so 1250 also gives
		// 1200.
		int multiples = Mathf.RoundToInt((float)val / (float)order);
		return multiples * order;
	}

	//
	//  Time
	//
	public static int HelperGetRealUnixTimestamp() {
		// Whole seconds since the Unix epoch in UTC, truncated to int.
		TimeSpan span = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1));
		lastRealUnixTimestamp = (int) span.TotalSeconds;
		return lastRealUnixTimestamp;	
	}

	public static long HelperGetRealUnixTimestampMilli() {
		TimeSpan span = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1));
		// Milliseconds since the epoch, derived from fractional seconds and truncated toward zero.
		return (long)(span.TotalSeconds * 1000d);	
	}

	public static int GetUnixTimestamp() {
		return HelperGetRealUnixTimestamp();	
	}

	public static long GetUnixTimestampMilli() {
		return HelperGetRealUnixTimestampMilli();	
	}


	public static int TsToRelative(int ts) {
		// Turns an absolute Unix timestamp into seconds from now, which is negative once the
		// moment has passed.
		return ts - Utils.GetUnixTimestamp();
	}
	
	public static int TsToAbsolute(int ts) {
		// Inverse of TsToRelative: adds a seconds offset to the current time.
		return Utils.GetUnixTimestamp() + ts;
	}



	//
	//  
	//   DEBUG
	//
	public static void DebugLog(string comment, params object[] Parameters)
	{
		if (BuildInfo.IS_DEBUG) 
		{
			// A null comment or null Parameters array drops the message without logging.
			if (comment == null || Parameters == null) return;
			
			string finalString = string.Empty;
			
			if (Parameters.Length > 0) 
			{
				// Formatting is applied only when arguments are given. A call without them logs
				// the text as-is, so any '%' in it is not interpreted.
				finalString = Sprintf.s(comment, Parameters);
			} else 
			{
				finalString = comment;
			}
			
			Debug.Log(finalString);
		}
	}
	
	// Create stack trace by intentionally throwing an exception
	public static void DebugCallStack() {
		try {
			throw new Exception();
		} catch (Exception e) {
			// Goes through DebugLog, so the trace appears only when BuildInfo.IS_DEBUG is set.
			DebugLog("Stack: %s", e.StackTrace);
		}
	}
	
	public static void DebugException(Exception e) {
		// Called without parameters, so the message and trace are logged unformatted.
		DebugLog(e.Message + "\r\n" + e.StackTrace);
	}
	

	
	//
	//
	//  GameObject helpers
	//
	//
	public static void SetObjectLocalX(GameObject obj, float x) {
		// Only local x changes, and y and z are kept.
		Vector3 loc = obj.transform.localPosition;
		loc.x = x;
		obj.transform.localPosition = loc;
	}
	
	public static void ObjectActive(GameObject go, bool val) {
		go.SetActiveRecursively(val);
	}

	public static void ObjectOnscreen(GameObject go, bool val) {
		Vector3 loc = go.transform.localPosition;
		// Always sets local y to 0 when shown, not to the earlier value, and moves the object far
		// down when hidden. x and z are kept.
		loc.y = (val) ? 0 : -30000;
		go.transform.localPosition = loc;
	}


	//
	//
	//   Conversions
	//
	//
	public static string BinToHex(byte[] bin) {
		if (bin == null)
			return string.Empty;

		// The high nibble comes first, so { 0x1F, 0xA0 } gives "1fa0". A null array gives an empty
		// string.
		char[] chars = new char[bin.Length * 2]; // each byte is a hex representation (1 byte = 2 chars hex)
		int index = 0;
		// upper an lower half of each byte are converted respectively into hex chars
		foreach (byte b in bin) {
			int val = (int)b;
			chars[index++] = (char)(Utils.HalfByteToHex((val >> 4) & 0xF));
			chars[index++] = (char)(Utils.HalfByteToHex((val >> 0) & 0xF));
		}
		return new string(chars);
	}
	
	// Given an int from 0-15, returns its lowecase hex (byte) representation
	public static char HalfByteToHex(int val) {
		if (val >= 0x0 && val <= 0x9) {
			return (char)('0' + val);
		}
		if (val >= 0xA && val <= 0xF) {
			return (char)('a' + (val - 0xa));
		}
		// Out-of-range input gives '0' instead of failing.
		return (char)('0');
	}
	
	public static int HexToInt(string hex) {
		int res = 0;
		// Accumulates four bits per character, most significant first. Characters that are not hex
		// digits count as 0 but still shift, so "1g" gives 16.
		for (int i = 0; i < hex.Length; ++i) {
			int tempRes = 0;
			int ch = (int)hex[i];
			if (ch >= (int) 'A' && ch <= (int) 'F') {
				tempRes = 10 + (ch - (int) 'A');
			}
			else if (ch >= (int) 'a' && ch <= (int) 'f') {
				tempRes = 10 + (ch - (int) 'a');
			}
			else if (ch >= (int) '0' && ch <= (int) '9') {
				tempRes = ch - (int) '0';
			}
			res <<= 4;
			res += tempRes;
		}
		return res;
	}
	
	public static Color HexColorToFloatSolidColor(string hex) { // 6 chars
		// Any length other than 6 gives opaque white.
		if (hex.Length != 6) {
			return new Color(1, 1, 1, 1);
		}
		// Each pair of characters is one channel over 255, so "ff8000" gives red 1, green about
		// 0.502 and blue 0, with alpha at Color's default.
		return new Color(Utils.HexToInt(hex.Substring(0,2)) / 255.0f,
						 Utils.HexToInt(hex.Substring(2,2)) / 255.0f,
						 Utils.HexToInt(hex.Substring(4,2)) / 255.0f);
	}

	//
	//
	//
	public static void SafeIncrementDictKey(Dictionary<int, int> dict, int key, int amount = 1) {
		if (!dict.ContainsKey(key)) {
			// A missing key starts at 0, so the first call stores just amount.
			dict[key] = 0;
		}
		dict[key] += amount;
	}

	public static List<int> GetDictKeysListSortedByValues(Dictionary<int, int> dict) {	
		var listDict = new List<KeyValuePair<int, int>>();
		foreach (KeyValuePair<int, int> kvp in dict) {
		    listDict.Add(kvp);
		}
		// This converts a dict to a sorted structure.
		listDict.Sort(delegate(KeyValuePair<int, int> x, KeyValuePair<int, int> y) { 
			// Sorts by value in descending order, so {1:5, 2:9} yields [2, 1]. List.Sort is not
			// stable, so the order among equal values is not fixed.
			return (x.Value > y.Value ? -1 : 1); });
		
		var list = new List<int>();
		foreach (var item in listDict) {
	        list.Add(item.Key);
		}
		return list;
	}
	
	public static List<Pair<int, float>> GetDictListSortedByValues(Dictionary<int, int> dict) {
		var listDict = new List<Pair<int, float>>();
		foreach (KeyValuePair<int, int> kvp in dict) {
		    // Keeps both key and value, with the value widened to float, giving the list shape
		    // that GetWeightedKey and the list adjusters take.
		    listDict.Add(new Pair<int, float>(kvp.Key, kvp.Value));
		}
		// This converts a dict to a sorted structure.
		listDict.Sort(delegate(Pair<int, float> x, Pair<int, float> y) { 
			return (x.Value > y.Value ? -1 : 1); });

		return listDict;
	}

	// WARNING: LIST SHOULD BE PRE-SORTED TO GIVE CORRECT RESULTS.
	// Returns an item based on its value.
	// Higher value items are heavier.
	public static int GetWeightedKey(List<Pair<int, float>> dict) {
		if (dict.Count <= 0) {
			// An empty list yields key 0.
			return 0;
		}
		float sum = 0.0f;
		var weighted = new List<WeightedInfo>();
		foreach (var item in dict) {
			// Each key gets a cumulative range whose width is its value. Values [3, 1] give ranges
			// 0 to 3 and 3 to 4 with a sum of 4, so a draw of 2.5 returns the first key.
			float next = sum + item.Value;
			weighted.Add(new WeightedInfo(sum, next, item.Key));
			sum = next;
		}
		float w = Utils.GetRandomFloat(0, sum);
		foreach (var item in weighted) {
			if (w <= item.to) {
				return item.value;
			}
		}
		// Reached only if no range's upper bound is at or above the draw, and then the first key
		// is returned.
		return weighted[0].value;
	}

	public static void MultiplyListValueBy<T>(List<Pair<T, float>> list, T key, float mul) {
		foreach (var pair in list) {
			// Only the first pair whose key equals the given key changes. If none match, the list
			// is left unchanged.
			if (pair.Key.Equals(key)) {
				pair.Value *= mul;
				break;
			}
		}
	}

	public static void CapMaxListValue<T>(List<Pair<T, float>> list, float maxCoef) {
		float min = float.MaxValue;
		foreach (var pair in list) {
			if (min > pair.Value) {
				min = pair.Value;
			}
		}
		// The limit is the smallest value times maxCoef. [2, 10, 5] with a coefficient of 3 caps
		// at 6, giving [2, 6, 5]. An empty list leaves nothing to change.
		min *= maxCoef;
		foreach (var pair in list) {
			if (pair.Value > min) {
				pair.Value = min;
			}
		}
	}

	public static void AddListValue<T>(List<Pair<T, float>> list, T key, float val) {
		foreach (var pair in list) {
			if (pair.Key.Equals(key)) {
				// Adds to the first matching pair only, in place.
				pair.Value += val;
				break;
			}
		}
	}

	public static void DebugList(string name, List<Pair<int, float>> list) {
		string output = "[" + name + "]: ";
		foreach (var item in list) {
			output += Sprintf.s("[%d, %.2f], ", item.Key, item.Value);
		}
		// Drops the trailing ", ". With an empty list this cuts ": " instead, leaving "[name]".
		Utils.DebugLog(output.Substring(0, output.Length - 2));
	}

	public static float GetDictValuesAverage<T>(Dictionary<T, int> dict) {
		float sum = 0;
		foreach (var item in dict) {
			sum += item.Value;
		}
		// Checked after the loop so that an empty dictionary returns 0 instead of dividing by
		// zero.
		if (dict.Count <= 0) {
			return 0;
		}
		return sum / dict.Count;
	}





	//
	//
	//   GENERIC ARRAY
	//
	//
	public static T GetRandomItemAndRemove<T>(List<T> arr) {
		// The integer Range excludes its maximum, so the index is always valid. The list must not
		// be empty.
		int id = UnityEngine.Random.Range(0, arr.Count);
		T item = arr[id];
		arr.RemoveAt(id);
		return item;
	}

	public static T GetFirstItemAndRemove<T>(List<T> arr) {
		int id = 0;
		// Throws on an empty list.
		T item = arr[id];
		arr.RemoveAt(id);
		return item;
	}
	
	public static T GetRandomItem<T>(List<T> arr) {
		int id = UnityEngine.Random.Range(0, arr.Count);
		T item = arr[id];
		return item;
	}
	
	public static List<T> RandomizeList<T>(List<T> arr) {
		List<T> result = new List<T>();
		// Works on a copy, so the caller's list is left intact. Items are drawn without
		// replacement, so each one appears once.
		arr = new List<T>(arr);
		while (arr.Count > 0) {
			int id = UnityEngine.Random.Range(0, arr.Count);
			result.Add(arr[id]);
			arr.RemoveAt(id);
		}
		//returns a randomly sorted array
		return result;
	}

	
	//
	// Randomization helpers
	//
	public static bool GetRandomBool() {
		// Range(0, 2) returns 0 or 1, so each outcome has one chance in two.
		return UnityEngine.Random.Range(0, 2) == 0;
	}
	public static int GetRandomInt(int min, int max) {
		// max is exclusive, as with UnityEngine.Random.Range for ints.
		return UnityEngine.Random.Range(min, max);
	}
	public static int GetRandomSign() {
		return GetRandomBool() ? -1 : 1;
	}
	public static float GetRandomFloat(float min, float max) {
		// For floats, UnityEngine.Random.Range can return either bound.
		return UnityEngine.Random.Range(min, max);
	}
	
	public static Vector3 GetVectorFromAngle(float angle, float size) {
		// angle is in radians, and the vector lies in the XY plane with length size.
		return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * size;
	}
	public static Vector3 GetVectorFromRandom(float size) {
		return GetVectorFromAngle(GetRandomFloat(0, Mathf.PI * 2), size);
	}
	
	public static bool GetProbabilityOutcome(float probability) {
		// A probability of 0 or less never succeeds.
		return GetRandomFloat(0, 1) < probability;
	}

	//
	//  UTILITY
	//
	public static string EscapeString(string str) {
		// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
		// are not doubled again. a"b becomes "a\"b" with surrounding quotes.
		return "\"" + str.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
	}

	public static void DestroyChildren( GameObject go )
	{
		DestroyChildren( go, false );
	}
	
	public static void DestroyChildren( GameObject go, bool immediate )
	{
		List<GameObject> list = new List<GameObject>();
		// Children are collected first because destroying them while iterating the transform would
		// change the collection mid-loop.
		foreach( Transform tr in go.transform ) list.Add( tr.gameObject );
		foreach( GameObject c in list )
		{
			if( immediate )
			{
				GameObject.DestroyImmediate( c );
			}
			else
			{
				GameObject.Destroy( c );
			}
		}
	}
	
	public static GameObject GetObjectByName(GameObject go, string name) {
		// Breadth-first search over descendants only, since go itself is never compared. The
		// shallowest match wins, and null means none was found.
		var queue = new List<GameObject> {go};
		while (queue.Count > 0) {
			var current = queue[0].transform;
			queue.RemoveAt(0); // POP FIRST ELEMENT
			foreach(Transform child in current) {
				queue.Add(child.gameObject); // PUSH CHILD ELEMENT
				if (child.name.Equals(name)) {
					return child.gameObject;
				}
			}
		}
		return null;
	}
	
	public static List<GameObject> GetAllChildren(GameObject go) {
		var children = new List<GameObject>();
		// Returns every descendant, not go itself, in breadth-first order.
		var queue = new List<GameObject> {go};
		while (queue.Count > 0) {
			var current = queue[0].transform;
			queue.RemoveAt(0); // POP FIRST ELEMENT
			foreach(Transform child in current) {
				queue.Add(child.gameObject); // PUSH CHILD ELEMENT
				children.Add(child.gameObject);
			}
		}
		return children;
	}
	
	public static List<GameObject> GetDirectChildren(GameObject go) {
		var children = new List<GameObject>();
		foreach (Transform child in go.transform) {
			children.Add(child.gameObject);
		}
		return children;
	}
	
	public static GameObject GetObjectByNameFragment(GameObject go, string name) {
		// Only objects carrying a Renderer are examined, and go itself is included if it has one.
		// The match is a case-sensitive substring test, and the first hit in
		// GetComponentsInChildren order is returned.
		var renderers = go.GetComponentsInChildren<Renderer>();
		foreach (var renderer in renderers) {
			if (renderer.gameObject.name.Contains(name)) {
				return renderer.gameObject;
			}
		}
		return null;
	}

	public static string GetTile(HexTile tile)
	{
		return Sprintf.s("[%d,%d]", tile.X, tile.Y);
	}
	
	public static string GetMainTiles(List<MainTile> tiles) {
		// Produces "#count# " followed by "[x,y]," per tile, keeping the trailing comma.
		string s = Sprintf.s("#%d# ", tiles.Count);
		foreach (var tile in tiles) {
			s += Sprintf.s("[%d,%d],", tile.X, tile.Y);
		}
		return s;
	}

	 public static string GetTextAsset(string name)
	 {
		// name is a path under a Resources folder. A missing asset yields an empty string.
		var res = Resources.Load<TextAsset>(name);
		if (res == null) {
			return string.Empty;
		}
		return res.text;
	}

	//
	// Get a random bool with the probability of being true / N.
	//
	public static bool IsEveryN(int N) {
		// Returns true with probability 1/N. N of 1 always returns true, and zero or a negative N
		// always returns false.
		if (N <= 0) {
			return false;
		}
		return (Utils.GetRandomInt(0, N) == 0);
	}

	/// <summary>
	/// One cumulative weight range for GetWeightedKey. Only the upper bound is compared during the
	/// lookup.
	/// </summary>
	protected class WeightedInfo {
		public float from;
	    public float to;
	    public int value;
		
		public WeightedInfo(float from, float to, int value) {
			this.from = from;
	        this.to = to;
	        this.value = value;
		}
	}
}
