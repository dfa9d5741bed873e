namespace Umbrella.Advertising {
	using System;

	using UnityEngine.Advertisements;



	public enum InitResult {
		SUCCESS,
		FAILED,
	}

	public enum BannerPosition {
		TOP,
		BOTTOM,
	}



	/// <summary>
	/// Banners, interstitials and rewarded videos through the ad network; no banner or
	/// interstitial while ads are disabled.
	/// </summary>
	public static class AdManager {
		static bool adsDisabled;

		public static void Initialize(bool adsDisabled, Action<InitResult> done) {
			AdManager.adsDisabled = adsDisabled;
			Advertisement.Initialize("game");
			done(Advertisement.isInitialized ? InitResult.SUCCESS : InitResult.FAILED);
		}

		public static bool isRewardedAvailable {
			get { return Advertisement.IsReady("rewardedVideo"); }
		}

		public static void ShowInterstitial() {
			if (!adsDisabled) {
				Advertisement.Show("video");
			}
		}

		/// <summary>
		/// The handler gets true only when the video was watched to the end.
		/// </summary>
		public static void ShowRewarded(Action<bool> handler) {
			Advertisement.Show("rewardedVideo", new ShowOptions {
				resultCallback = (ShowResult result) => handler(result == ShowResult.Finished)
			});
		}

		public static void ShowBanner(BannerPosition position) {
			if (!adsDisabled) {
				Advertisement.ShowBanner("banner", position.ToString());
			}
		}

		public static void HideBanner() {
			Advertisement.HideBanner();
		}
	}
}
