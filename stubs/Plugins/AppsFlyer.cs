// Stand-in for the AppsFlyer attribution SDK: prints what it is told. No conversion data ever comes back.
using UnityEngine;

public static class AppsFlyer
{
	static void Print(string call) { Debug.Log("AppsFlyer: " + call); }
	public static void setAppsFlyerKey(string key) { Print("setAppsFlyerKey " + key); }
	public static void trackAppLaunch() { Print("trackAppLaunch"); }
	public static void setCurrencyCode(string code) { Print("setCurrencyCode " + code); }
	public static void setCustomerUserID(string id) { Print("setCustomerUserID " + id); }
	public static void getConversionData() { Print("getConversionData"); }
	public static void loadConversionData(string callbackObject, string callbackMethod) { Print("loadConversionData " + callbackObject + "." + callbackMethod); }
}
