/*
 * Keeps one persistent ad controller that decides when to show interstitial, rewarded and banner
 * ads through Umbrella.Advertising.AdManager. Timestamps of the last interstitial, the last
 * rewarded ask and the last decline are shared statics, and the timeSince properties turn them
 * into elapsed seconds. Setting any of those properties to 0 stamps the current time. ShowAd,
 * ShowRewarded and the gating properties read and write these stamps, so a rewarded prompt also
 * holds back interstitials. The Rewarded button action chains a dialog, a rewarded video and the
 * DoSkip coroutine.
 */
using UnityEngine;
using System;
using System.Collections;
using Spine;
using Prime31;

public class AdManager_Old : MonoBehaviour
{
	public bool DisableIAP;
	public bool DisableRV;
	public static AdManager_Old instance;
	public static int counter = 0;


	bool _bannerShouldBeVisible = false;

	bool? prevLandscape;

	public Action RewardHandler;

	/// <summary>
	/// Starting at negative infinity makes every elapsed-time check pass until the first real
	/// stamp.
	/// </summary>
	public static float timeOfRewardAsk = float.NegativeInfinity;
	public static float timeOfRewardDecline = float.NegativeInfinity;
	public static float timeOfLastAd = float.NegativeInfinity;

	public static float timeSinceLastRewardAsk
	{
		set{ AdManager_Old.timeOfRewardAsk = Time.time - value; }
		get{ return Time.time - AdManager_Old.timeOfRewardAsk; }
	}

	public static float timeSinceLastRewardDecline
	{
		set{ AdManager_Old.timeOfRewardDecline = Time.time - value; }
		get{ return Time.time - AdManager_Old.timeOfRewardDecline; }
	}

	/// <summary>
	/// True only when a rewarded video is loaded, RV is enabled, no interstitial is due, at least
	/// 90 s have passed since a decline and at least 20 s since the last ask.
	/// </summary>
	public static bool timeToDisplayReward
	{
		get
		{
			if(!Umbrella.Advertising.AdManager.isRewardedAvailable)
				return false;

			if(instance.DisableRV)
				return false;

			if(timeToDisplayAd)
				return false;

			if(timeSinceLastRewardDecline < 90)
				return false;

			if(timeSinceLastRewardAsk < 20)
				return false;

			return true;
		}
	}

	public static DateTime lastRewarded = new DateTime(0);

	/// <summary>
	/// Enforces a 3-minute cooldown after each successful skip, measured in wall-clock time rather
	/// than game time.
	/// </summary>
	public static bool rewardedAvailable
	{
		get
		{
			if(!Umbrella.Advertising.AdManager.isRewardedAvailable)
				return false;

			if((DateTime.Now - lastRewarded).TotalMinutes < 3)
				return false;

			return true;
		}
	}

	[Spine.Button.Action]
	public static void Rewarded(Button button, string parameter)
	{
		Game.instance.dialog_RV.Show("skip_mission_text", delegate(Int32 b) {
			if(b == 0)
			{
				if(rewardedAvailable)
				{
					instance.ShowRewarded(delegate(bool result) {

						if(result)
						{
							instance.StartCoroutine(instance.DoSkip());
						}
						
					});						


				}else
				{
					DialogWrapper.Alert(Translations.instance.translations["oops"],Translations.instance.translations["no_videos_longer"],Translations.instance.translations["ok"]);
				}
			}
		});
	}

	/// <summary>
	/// Deactivating and then reactivating the mission box across a frame makes Unity run its
	/// OnDisable and OnEnable callbacks again after the skip.
	/// </summary>
	public IEnumerator DoSkip()
	{
		if(Mission.current != null)
		{
			Mission.current.Skip();
			lastRewarded = DateTime.Now;
			
			Unlockable.CheckAll ();
			Achievement.CheckAll ();
			yield return new WaitForSeconds (0.05f);
			HomeScreen.instance.missionBox.gc.SetActive (false);
			yield return 0;
			HomeScreen.instance.missionBox.gc.SetActive (true);
		}
	}
	
	public static float timeSinceLastAd
	{
		set{ AdManager_Old.timeOfLastAd = Time.time - value; }
		get{ return Time.time - AdManager_Old.timeOfLastAd; }
	}
	
	/// <summary>
	/// No interstitial is shown within 5 s of a rewarded ask.
	/// </summary>
	public static bool timeToDisplayAd
	{
		get
		{
			if(timeSinceLastRewardAsk <= 5)
				return false;

			return timeSinceLastAd >= 45;
		}
	}


	public bool bannerShouldBeVisible
	{
		get{ return _bannerShouldBeVisible; }
		set{ _bannerShouldBeVisible = value; }
	}

	void Awake()
	{
		if(AdManager_Old.instance != null)
		{
			Destroy (gameObject);
			return;
		}
		
		// Detached first because DontDestroyOnLoad only keeps root objects.
		transform.parent = null;
		DontDestroyOnLoad (gameObject);
		AdManager_Old.instance = this;
	}
	
	void Start()
	{
		bannerShouldBeVisible = true;
		ShowBanner ();
		
	}

	/// <summary>
	/// Returns true only if an interstitial was shown; otherwise it falls back to showing the
	/// banner.
	/// </summary>
	public bool ShowAd()
	{
		if(BackBone.adsDisabled)
			return false;

		counter++;


		// The counter is not reset when the time gate fails. For example, if the sixth call comes
		// only 30 s after the last ad, it shows nothing. A later call after 45 s will still pass
		// because the counter is then at least 6.
		if (timeToDisplayAd && counter >= 6) 
		{
			counter = 0;
			timeSinceLastAd = 0;
			Umbrella.Advertising.AdManager.ShowInterstitial();
		
			return true;
		}

	
		bannerShouldBeVisible = true;
		ShowBanner ();

		return false;
	}

	public void ShowRewarded(Action<bool> handler)
	{
		// Stamped before the video opens, so timeToDisplayAd stays false for 5 s.
		timeSinceLastRewardAsk = 0;
		Umbrella.Advertising.AdManager.ShowRewarded((bool result) => {
			if(!result)
				timeSinceLastRewardDecline = 0;
			else
				timeSinceLastAd = 0;

			handler(result);
		});
	}


	public void ShowBanner() 
	{
		if(BackBone.adsDisabled)
			return;

		Umbrella.Advertising.AdManager.ShowBanner(Umbrella.Advertising.BannerPosition.TOP);
	}

	public void HideBanner()
	{
		bannerShouldBeVisible = false;
		Umbrella.Advertising.AdManager.HideBanner();
	}

	public void Update()
	{
		if(Input.GetKeyUp(KeyCode.Escape))
		{
		}

		
	}

}
