/*
 * Holds tuning thresholds as lists of variants: interstitial ads per platform, the social window,
 * the rating prompt, the notification prompt and a wheel delay. The constructor fills built-in
 * single-value defaults. Deserialize overlays server keys through Deserializer.SafeIntList,
 * passing each current list as the default. The int properties reduce each list to one value
 * through getVariantValue, which uses GameUtils.GetVariant only when a list has two or more
 * entries.
 */
using UnityEngine;
using System.Collections.Generic;

using static Json;

public class SyncServerParameters
{
	public List<int> interstitialAdsType = new List<int>();
	public List<int> interstitialAdsFromLevelIos = new List<int>();
	public List<int> interstitialAdsEveryGamesIos = new List<int>();
	public List<int> interstitialAdsMinTimeIos = new List<int>();

	public List<int> interstitialAdsFromLevelAndroid = new List<int>();
	public List<int> interstitialAdsEveryGamesAndroid = new List<int>();
	public List<int> interstitialAdsMinTimeAndroid = new List<int>();

	public List<int> openSocialWindowFromLevel = new List<int>();	
	public List<int> openSocialWindowMinTime = new List<int>();

	public List<int> showRateFromLevel = new List<int>();
	public List<int> showRateLevelsWonSession = new List<int>();

	public List<int> notificationsAskLevel = new List<int>();

	public List<int> wheelDelayTime = new List<int>();

	/// <summary>
	/// Each list holds one entry, so every property returns it without consulting
	/// GameUtils.GetVariant.
	/// </summary>
	public SyncServerParameters()
	{
		interstitialAdsType = new List<int>() { 1 };
		// set different parameters for ios
		interstitialAdsFromLevelIos = new List<int>() { 108 };
		interstitialAdsEveryGamesIos = new List<int>() { 4 };
		interstitialAdsMinTimeIos = new List<int>() { 300 };
		// and for android
		interstitialAdsFromLevelAndroid = new List<int>() { 108 };
		interstitialAdsEveryGamesAndroid = new List<int>() { 4 };
		interstitialAdsMinTimeAndroid = new List<int>() { 300 };

		openSocialWindowFromLevel = new List<int>() { 106 };	
		// 60 * 60 * 24 * 2 = 172800.
		openSocialWindowMinTime = new List<int>() { 60 * 60 * 24 * 2 }; // 2 days

		showRateFromLevel = new List<int>() { 110 };
		showRateLevelsWonSession = new List<int>() { 2 };

		notificationsAskLevel = new List<int>() { 107 };

		// 60 * 15 = 900.
		wheelDelayTime = new List<int>() { 60 * 15 };
	}

	public static SyncServerParameters Deserialize(object val)
	{
		// Starting from the defaults means a missing key, a non-dictionary input or an early
		// exception leaves the remaining lists at their constructor values.
		var result = new SyncServerParameters();
		try
		{
			Dictionary<string, object> d = (Dictionary<string, object>)val;
			// Assignments run in order, so if one call throws, every list after it keeps its
			// default.
			result.interstitialAdsType = Deserializer.SafeIntList(d, "interstitialAdsType", result.interstitialAdsType);

			result.interstitialAdsFromLevelIos = Deserializer.SafeIntList(d, "interstitialAdsFromLevelIos", result.interstitialAdsFromLevelIos);
			result.interstitialAdsEveryGamesIos = Deserializer.SafeIntList(d, "interstitialAdsEveryGamesIos", result.interstitialAdsEveryGamesIos);
			result.interstitialAdsMinTimeIos = Deserializer.SafeIntList(d, "interstitialAdsMinTimeIos", result.interstitialAdsMinTimeIos);

			result.interstitialAdsFromLevelAndroid = Deserializer.SafeIntList(d, "interstitialAdsFromLevelAndroid", result.interstitialAdsFromLevelAndroid);
			result.interstitialAdsEveryGamesAndroid = Deserializer.SafeIntList(d, "interstitialAdsEveryGamesAndroid", result.interstitialAdsEveryGamesAndroid);
			result.interstitialAdsMinTimeAndroid = Deserializer.SafeIntList(d, "interstitialAdsMinTimeAndroid", result.interstitialAdsMinTimeAndroid);

			result.openSocialWindowFromLevel = Deserializer.SafeIntList(d, "openSocialWindowFromLevel", result.openSocialWindowFromLevel);
			result.openSocialWindowMinTime = Deserializer.SafeIntList(d, "openSocialWindowMinTime", result.openSocialWindowMinTime);

			result.showRateFromLevel = Deserializer.SafeIntList(d, "showRateFromLevel", result.showRateFromLevel);
			result.showRateLevelsWonSession = Deserializer.SafeIntList(d, "showRateLevelsWonSession", result.showRateLevelsWonSession);

			result.notificationsAskLevel = Deserializer.SafeIntList(d, "notificationsAskLevel", result.notificationsAskLevel);

			result.wheelDelayTime = Deserializer.SafeIntList(d, "wheelDelayTime", result.wheelDelayTime);

		}
		catch
		{
		}
		return result;
	}

	public int InterstitialAdsType
	{
		get { return getVariantValue(interstitialAdsType); }
	}

	/// <summary>
	/// Reads the Android list.
	/// </summary>
	public int InterstitialAdsFromLevel
	{
		get { return getVariantValue(interstitialAdsFromLevelAndroid); }
	}

	public int InterstitialAdsEveryGames
	{
		// Reads the Android list.
		get { return getVariantValue(interstitialAdsEveryGamesAndroid); }
	}

	public int InterstitialAdsMinTime
	{
		// Reads the Android list.
		get { return getVariantValue(interstitialAdsMinTimeAndroid); }
	}



	public int OpenSocialWindowFromLevel
	{
		get { return getVariantValue(openSocialWindowFromLevel); }
	}

	public int OpenSocialWindowMinTime
	{
		get { return getVariantValue(openSocialWindowMinTime); }
	}



	public int ShowRateFromLevel
	{
		get { return getVariantValue(showRateFromLevel); }
	}

	public int ShowRateLevelsWonSession
	{
		get { return getVariantValue(showRateLevelsWonSession); }
	}



	public int NotificationsAskLevel
	{
		get { return getVariantValue(notificationsAskLevel); }
	}


	public int WheelDelayTime
	{
		get { return getVariantValue(wheelDelayTime); }
	}

	/// <summary>
	/// An empty list returns int.MaxValue, and entries past index 1 are never read. Example: for
	/// [108, 120], a variant of 0 gives 108 and any other variant gives 120.
	/// </summary>
	protected int getVariantValue(List<int> list)
	{
		// The <= test also covers a negative Count, which List never reports, so only the empty
		// case reaches this return.
		if(list.Count <= 0) return int.MaxValue;
		if(list.Count == 1) return list[0]; // no variants 
		return GameUtils.GetVariant() == 0 ? list[0] : list[1];
	}
}
