// Stand-in for the video ads service (interstitials and rewarded videos): a video is available once
// initialised; showing one prints it and reports it watched.
using System;
using UnityEngine;

public class AdsMgr {
	private static AdsMgr instance;
	public static AdsMgr Instance {
		get {
			if (instance == null) {
				instance = new AdsMgr();
			}
			return instance;
		}
	}

	private bool videoAdLoaded;
	private bool rewardedVideoLoaded;

	public void InitVideoAd() {
		videoAdLoaded = true;
	}

	public void ShowVideoAd() {
		if (videoAdLoaded) {
			videoAdLoaded = false;
			Debug.Log("ads: interstitial shown");
		}
	}

	public void InitRewardedVideo() {
		rewardedVideoLoaded = true;
	}

	public bool IsRewardedVideoAvailable() {
		return rewardedVideoLoaded;
	}

	public void ShowRewardedVideo(Action<bool> onComplete) {
		bool watched = rewardedVideoLoaded;
		rewardedVideoLoaded = false;
		Debug.Log(watched ? "ads: rewarded video watched" : "ads: no rewarded video");
		onComplete(watched);
	}
}
