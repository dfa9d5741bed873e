/*
 * Checks missions, unlockables and achievements. It covers finishing the current mission during a
 * round and moving on to the next, and how a requirement compares a variable's game, session or
 * total value with its sign. It also covers themes unlocking once a mission index or variable
 * target is reached, skipping a mission with a rewarded video behind a cooldown, and reporting an
 * achievement only once. Mission.index, Mission.list and the parse hook are static and shared, so
 * each test sets them first, and the requirement test restores them in finally.
 */
using System;
using System.Collections.Generic;
using Spine;
using UnityEngine;
using Xunit;

public class MissionTests
{
    [Fact]
    public void ARoundThatMeetsTheMissionShowsItDoneAndMovesToTheNext()
    {
        Mission.index = 0;
        World.Play();
        // The in-round mission label is absent until the first launch.
        Assert.Null(World.Find("Mission"));
        World.Launch(0f);
        // Putting the player dot 9 units below the camera makes it drop out of view, which ends
        // the round without another launch.
        Game.instance.player.tc.position = new Vector3(0f, Camera.main.transform.position.y - 9f, 0f);
        World.Run("seconds 1.5");
        // After 1.5 seconds the completion banner is up and opaque; Retry appears only once it has
        // played for another second.
        Assert.Same(Mission.list[0], Mission.justCompleted);
        Assert.Equal("Score 5 points in one game", World.Text("MissionCompleted2"));
        Assert.True(World.Find("MissionCompleted3").GetComponent<TMPro.TextMeshPro>().color.a > 0.9f);
        Assert.Null(World.Find("Retry"));
        World.Run("seconds 1");
        Assert.NotNull(World.Find("Retry"));
        // Completion stores mission_index 1, and both the home mission box and the in-round label
        // then show the second mission.
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("mission_index", 0));

        World.Run("click Home", "frames 3");
        Assert.Equal("Play 3 games", World.Text("MissionBox"));
        World.Run("click Play", "frames 2");
        Assert.Equal("Play 3 games", World.Text("Mission"));
    }

    [Fact]
    public void RequirementsCountTheGameTheSessionOrTheTotalWithTheirSign()
    {
        var saved = Mission.list;
        var parse = Mission.parseDescription;
        int index = Mission.index;
        var score = VarManager.lookup["score"];
        try
        {
            // With the real parser, a target this large must leave justCompleted null on game
            // over.
            Mission.list = new List<Mission> { new Mission { description = "Score 1000000 points in one session" } };
            Mission.index = 0;
            Mission.CheckGameOver();
            Assert.Null(Mission.justCompleted);

            // Targets are set relative to the current score values so each outcome holds whatever
            // earlier tests left. Here ">" against lastValue fails because the two are equal, "<="
            // against total − 1 fails, and the unknown sign "?" is never met. The session cases
            // bracket a boundary: total − 100 is met and total − 99 is not.
            var cases = new List<(string sign, int requirement, bool single, bool session, bool met)> {
                (">=", score.lastValue, true, false, true), (">", score.lastValue, true, false, false),
                ("==", score.totalValue, false, false, true), ("<", score.totalValue + 1, false, false, true),
                ("<=", score.totalValue - 1, false, false, false), ("?", 0, false, false, false),
                (">=", score.totalValue - 100, false, true, true), (">=", score.totalValue - 99, false, true, false) };
            foreach (var c in cases)
            {
                Mission.list = new List<Mission> { new Mission { description = c.sign } };
                // The parse hook is replaced so each case's requirement is used as given.
                Mission.parseDescription = s => new[] { new MissionRequirement { type = "score", sign = c.sign, requirement = c.requirement, singleGame = c.single, singleSession = c.session } };
                Mission.index = 0;
                Mission.CheckGameOver();
                Assert.Equal(c.met, Mission.justCompleted != null);
                // A met requirement completes the mission and moves the index to 1; an unmet one
                // leaves both unchanged.
                Assert.Equal(c.met ? 1 : 0, Mission.index);
            }
        }
        finally
        {
            Mission.list = saved;
            Mission.parseDescription = parse;
            Mission.index = index;
        }
    }

    [Fact]
    public void ThemesUnlockByThemselvesWhenTheirRequirementsAreMet()
    {
        // The second theme is tied to Mission.index: at 2 CheckAll leaves it locked, at 3 it
        // unlocks and the themes badge rises by one.
        var space = Unlockable.lookup["themes"].items[1];
        int index = Mission.index, badge = Badge.Get("unlockable_themes");
        space.unlocked = false;
        Mission.index = 2;
        Unlockable.CheckAll();
        Assert.False(space.unlocked);
        Mission.index = 3;
        Unlockable.CheckAll();
        Assert.True(space.unlocked);
        Assert.Equal(badge + 1, Badge.Get("unlockable_themes"));
        space.unlocked = false;
        // Initialize restores the unlock by itself, so the unlock was saved and is not only an
        // in-memory flag.
        space.Initialize(1, space.unlockable);
        Assert.True(space.unlocked);

        space.unlocked = false;
        // The saved unlockable_0_1 key is removed and the index restored so later tests find the
        // theme locked.
        EncryptedPlayerPrefs.DeleteKey("unlockable_0_1");
        Mission.index = index;
        // The target arrives as a long, as parsed settings give it; it equals games' current
        // total, so ">=" holds, and raising it by one fails, showing fullFilled is evaluated on
        // each read.
        var games = new UnlockableRequirement(new Dictionary<string, object> { { "var", "games" }, { "sign", ">=" }, { "requirement", (long)VarManager.lookup["games"].totalValue } });
        Assert.True(games.fullFilled);
        games.requirement++;
        Assert.False(games.fullFilled);
    }

    [Fact]
    public void SkipPlaysAVideoAndSkipsTheMissionOnceInThreeMinutes()
    {
        Mission.index = 0;
        // A lastRewarded at tick 0 lies far in the past, so the cooldown cannot block the first
        // skip.
        AdManager_Old.lastRewarded = new DateTime(0);
        World.Home();
        World.Run("click Skip");
        Assert.Equal("Watch a video to skip this mission?", World.Text("Title"));
        // B declines: the mission stays at 0 and the dialog closes.
        World.Run("click B", "frames 5");
        Assert.Equal(0, Mission.index);
        Assert.Null(World.Find("DialogRV"));

        string shown = World.Output(() => World.Run("click Skip", "click A", "frames 5"));
        Assert.Contains("[ads] rewardedVideo shown: Finished", shown);
        Assert.Equal(1, Mission.index);
        Assert.Equal("Play 3 games", World.Text("MissionBox"));

        // An immediate second skip gets the "no more videos" alert and no ad call, because the
        // cooldown is still running.
        shown = World.Output(() => World.Run("click Skip", "click A", "frames 5"));
        Assert.DoesNotContain("[ads]", shown);
        Assert.Contains("[alert] Oops: No more videos for now. Try again later. [OK]", shown);
        Assert.Equal(1, Mission.index);
    }

    [Fact]
    public void AnAchievementIsReportedOnceWhenEarned()
    {
        // Removing the saved flag makes the achievement unearned again; the first perfect launch
        // reports 100 progress and the next round reports nothing.
        EncryptedPlayerPrefs.DeleteKey("achievement_first_perfect_hit");
        World.Play();
        World.Launch(0f);
        string first = World.Output(World.Die);
        Assert.Contains("[social] progress first_perfect_hit 100", first);
        World.Play();
        World.Launch(0f);
        Assert.DoesNotContain("first_perfect_hit", World.Output(World.Die));
    }
}
