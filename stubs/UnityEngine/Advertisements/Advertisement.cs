// Stand-in for the Unity Ads network (a service, not the real SDK): each ad is printed; a video ends
// with the project's own ShowResult, Finished unless a test sets another.
using System;

namespace UnityEngine.Advertisements
{
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }
        public static bool bannerVisible { get; private set; }
        public static ShowResult nextResult = ShowResult.Finished;

        public static void Initialize(string gameId)
        {
            isInitialized = true;
        }

        public static bool IsReady(string placementId) { return isInitialized; }

        public static void Show(string placementId, ShowOptions options = null)
        {
            Debug.Log("[ads] " + placementId + " shown: " + nextResult);
            if (options != null && options.resultCallback != null) options.resultCallback(nextResult);
        }

        public static void ShowBanner(string placementId, string position)
        {
            if (!bannerVisible) Debug.Log("[ads] " + placementId + " shown at the " + position);
            bannerVisible = true;
        }

        public static void HideBanner()
        {
            if (bannerVisible) Debug.Log("[ads] banner hidden");
            bannerVisible = false;
        }
    }
}
