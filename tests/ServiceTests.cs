/*
 * Checks ads, billing and start-up services as the game sees them. Banners are hidden during
 * rounds and shown outside them, and interstitials depend on a counter, the time since the last ad
 * and the ads-disabled flag. A rewarded video can revive the dot once per round, purchases take
 * effect only after the store pays, and a second concurrent billing init is refused. Offered sets
 * the ad timers to values that allow a reward offer, scores five hits, then misses or falls and
 * waits for DialogRV.
 */
using Spine;
using Umbrella.Billing;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void BannersShowOutsideRoundsAndInterstitialsKeepTheirRules()
    {
        World.Play();
        Assert.False(Advertisement.bannerVisible);
        // From a counter of 4 this game over shows no video but does show a banner; the video
        // comes only at the third game over from here, which resets counter to 0.
        AdManager_Old.counter = 4;
        AdManager_Old.timeSinceLastAd = 100;
        Assert.DoesNotContain("[ads] video", World.Output(World.Die));
        Assert.True(Advertisement.bannerVisible);
        World.Home();
        Assert.True(Advertisement.bannerVisible);

        World.Play();
        string asked = World.Output(() => {
            // The dot falls out of view to end the round; the reward-ask timer is then zeroed, and
            // six seconds pass without any video.
            Game.instance.player.tc.position = new Vector3(0f, Camera.main.transform.position.y - 9f, 0f);
            while (BackBone.instance.playing) Program.Frames(1);
            AdManager_Old.timeSinceLastRewardAsk = 0;
            World.Run("seconds 6");
        });
        Assert.DoesNotContain("[ads] video", asked);
        World.Play();
        Assert.Contains("[ads] video shown: Finished", World.Output(World.Die));
        Assert.Equal(0, AdManager_Old.counter);

        // With ads disabled, even a high counter and a long gap produce no ad output.
        BackBone.adsDisabled = true;
        AdManager_Old.counter = 10;
        AdManager_Old.timeSinceLastAd = 100;
        World.Home();
        World.Play();
        string shown = World.Output(World.Die);
        BackBone.adsDisabled = false;
        Assert.DoesNotContain("[ads]", shown);
    }

    /// <summary>Five hits while a reward may be offered, then a miss or a fall: true when the dialog asks.</summary>
    static float launchedAt;

    static bool Offered(bool fall = false)
    {
        AdManager_Old.timeSinceLastAd = 10;
        AdManager_Old.timeSinceLastRewardAsk = 30;
        AdManager_Old.timeSinceLastRewardDecline = 100;
        World.Play();
        for (int i = 0; i < 5; i++) World.Launch(0.6f);
        // launchedAt is the dot's height after five hits, where a revived dot must reappear.
        launchedAt = Game.instance.player.tc.position.y;
        // Without fall, a launch of 3 misses; with fall, no launch is made and the round ends by
        // itself.
        if (!fall) World.Launch(3f);
        // At most 900 frames are waited, so an offer that never comes fails the caller's assertion
        // instead of hanging.
        for (int i = 0; i < 900 && World.Find("DialogRV") == null; i++) Program.Frames(1);
        return World.Find("DialogRV") != null;
    }

    [Fact]
    public void AWatchedVideoBringsTheDotBackOnceARound()
    {
        Assert.True(Offered());
        // Watching revives the dot at launchedAt with the round still running; one more hit brings
        // the score to 6.
        World.Run("click A", "seconds 1");
        Assert.True(BackBone.instance.playing);
        Assert.Equal(launchedAt, Game.instance.player.tc.position.y);
        World.Launch(0.6f);
        Assert.Equal(6, Game.score);
        World.Die();
        Assert.NotNull(World.Find("Retry"));

        Assert.True(Offered(fall: true));
        World.Run("click A", "seconds 1");
        Assert.True(Game.instance.player.gc.activeSelf);
        Assert.Equal(launchedAt, Game.instance.player.tc.position.y);
        World.Die();

        // Declining, letting the dialog time out, and a skipped video all end on the Retry screen.
        Assert.True(Offered());
        World.Run("click B", "seconds 3.5");
        Assert.NotNull(World.Find("Retry"));

        Assert.True(Offered());
        World.Run("seconds 6");
        Assert.NotNull(World.Find("Retry"));

        Assert.True(Offered());
        Advertisement.nextResult = ShowResult.Skipped;
        World.Run("click A", "seconds 3.5");
        Advertisement.nextResult = ShowResult.Finished;
        Assert.NotNull(World.Find("Retry"));

        // With ads disabled, accepting the offer revives the dot with no ad call.
        BackBone.adsDisabled = true;
        Assert.True(Offered());
        string shown = World.Output(() => World.Run("click A", "frames 2"));
        BackBone.adsDisabled = false;
        Assert.DoesNotContain("[ads]", shown);
        Assert.True(BackBone.instance.playing);
    }

    [Fact]
    public void PurchasesChangeNothingUntilTheStorePaysThenLast()
    {
        World.Home();
        // Before payment both purchases are refused and neither flag changes; after
        // PlayStoreAdaptor.Pay both succeed.
        string asked = World.Output(() => World.Run("click RemoveAds", "click UnlockThemes"));
        Assert.Contains("remove_ads: not paid", asked);
        Assert.False(BackBone.adsDisabled);
        Assert.False(BackBone.themesUnlocked);

        PlayStoreAdaptor.Pay();
        World.Run("click UnlockThemes", "click RemoveAds");
        var space = Unlockable.lookup["themes"].items[1];
        Assert.True(space.unlocked);
        space.unlocked = false;
        // Initialize restores the theme unlock, so it was saved; RemoveAds then disappears from
        // home while UnlockThemes stays.
        space.Initialize(1, space.unlockable);
        Assert.True(space.unlocked);
        World.Home();
        Assert.Null(World.Find("RemoveAds"));
        Assert.NotNull(World.Find("UnlockThemes"));

        // The purchase flags are cleared so later tests run with ads and locked themes.
        BackBone.adsDisabled = false;
        BackBone.themesUnlocked = false;
        space.unlocked = false;
    }

    [Fact]
    public void StartUpReportsTheServicesAndASecondBillingInitWaits()
    {
        string log = World.Output(() => { World.Home(); World.Run("frames 2"); });
        Assert.Contains("AdManager initialized : SUCCESS", log);
        Assert.Contains("Billing manager initialized : SUCCESS", log);
        InitResult? first = null, second = null;
        // The second call in the same frame answers ALREADY_INITIALIZING at once, while the first
        // answers SUCCESS only after a frame.
        BillingManager.Initialize("", new System.Collections.Generic.Dictionary<string, BillingProduct>(), r => first = r);
        BillingManager.Initialize("", new System.Collections.Generic.Dictionary<string, BillingProduct>(), r => second = r);
        Assert.Equal(InitResult.ALREADY_INITIALIZING, second);
        Assert.Null(first);
        World.Run("frames 1");
        Assert.Equal(InitResult.SUCCESS, first);
    }
}
