/*
 * Checks the stats store. Each Var keeps last, previous, total, count and highest values plus
 * per-day histories keyed by year × 1000 + day of year. The store is written as
 * semicolon-separated CSV and saved encrypted under var_store. Tests cover the saved round trip,
 * migration from older per-key prefs, today and seven-day sums, session counting on pause and
 * quit, settings parsing with placeholders, and button actions.
 */
using System;
using System.Collections.Generic;
using Spine;
using UnityEngine;
using Xunit;

public class StatsTests
{
    [Fact]
    public void GameOverSavesTheStatsEncryptedAndTheyReadBackWhole()
    {
        World.Play();
        World.Launch(0.6f);
        World.Die();
        string saved = PlayerPrefs.GetString("var_store");
        // The saved string must not contain the plain word score, and decrypting it gives exactly
        // the CSV of all vars.
        Assert.DoesNotContain("score", saved);
        string csv = Encryption.Decrypt(saved);
        Assert.Equal(VarStore.GetCSV(), csv);

        // The first row is the header, and each var row starts with its name and ';'. A VarStore
        // rebuilt from the header and the score row must match the live values, last being 1 from
        // the single 0.6 launch.
        var rows = csv.Split('\n');
        var row = Array.Find(rows, r => r.StartsWith("score;")).Split(';');
        var store = new VarStore(rows[0].Split(';'), row);
        var score = VarManager.lookup["score"];
        Assert.Equal(new[] { 1, score.prevValue, score.totalValue, score.valueCount, score.highestValue },
            new[] { store.last, store.prev, store.total, store.count, store.highest });
        int today = DateTime.Now.Year * 1000 + DateTime.Now.DayOfYear;
        Assert.Equal(score.totalValueToday, store.totalHistory[today]);
        Assert.Equal(score.valueCountToday, store.countHistory[today]);
    }

    [Fact]
    public void OlderPerKeyValuesAreMigratedWhenNothingIsSaved()
    {
        var day = DateTime.Now.AddDays(-2);
        EncryptedPlayerPrefs.SetInt("var_taps_total", 41);
        EncryptedPlayerPrefs.SetInt("var_taps_highest", 9);
        // The older layout stores each value under its own key, with day counts under
        // var_<name>_count_<year>_<day>. Migrate turns this into the CSV layout, mapping the day
        // to year × 1000 + day of year.
        EncryptedPlayerPrefs.SetInt("var_taps_count_" + day.Year + "_" + day.DayOfYear, 3);
        var rows = VarStore.Migrate().Split('\n');
        var store = new VarStore(rows[0].Split(';'), Array.Find(rows, r => r.StartsWith("taps;")).Split(';'));
        Assert.Equal(41, store.total);
        Assert.Equal(9, store.highest);
        Assert.Equal(3, store.countHistory[day.Year * 1000 + day.DayOfYear]);
    }

    [Fact]
    public void TodayAndTheLastSevenDaysAddUpOnlyTheirDays()
    {
        // A standalone Var bound to the static field value; each Store call records the field's
        // current value.
        var var = new Var(new VarAttribute("test_days", "Test"), typeof(StatsTests).GetField(nameof(value)));
        int today = DateTime.Now.Year * 1000 + DateTime.Now.DayOfYear;
        var old = DateTime.Now.AddDays(-7);
        var week = DateTime.Now.AddDays(-6);
        // Seven days ago lies outside the seven-day window and six days ago inside it.
        var.store.totalHistory[old.Year * 1000 + old.DayOfYear] = 100;
        var.store.countHistory[old.Year * 1000 + old.DayOfYear] = 1;
        var.store.highestHistory[week.Year * 1000 + week.DayOfYear] = 30;
        var.store.totalHistory[week.Year * 1000 + week.DayOfYear] = 30;
        var.store.countHistory[week.Year * 1000 + week.DayOfYear] = 1;
        value = 10;
        var.Store();
        value = 4;
        var.Store();
        // Storing 10 then 4 today gives highest 10, total 14, count 2 and average 7. Adding the
        // day six days ago (30, 30, 1) gives 30, 44, 3 for the week, while the 100 from seven days
        // ago is left out.
        Assert.Equal(new[] { 10, 14, 2 }, new[] { var.highestValueToday, var.totalValueToday, var.valueCountToday });
        Assert.Equal(7f, var.averageValueToday);
        Assert.Equal(new[] { 30, 44, 3 }, new[] { var.highestValue7Days, var.totalValue7Days, var.valueCount7Days });
        Assert.Equal(10, var.prevValue);
        Assert.Equal(4, var.lastValue);
    }

    public static int value;

    [Fact]
    public void PauseAndQuitCountOneSessionAndResumeStartsAnother()
    {
        World.Home();
        var sessions = VarManager.lookup["sessions"];
        int total = sessions.totalValue;
        // Quit counts one session; resuming sets Game.sessions to 1 and the next pause counts
        // another.
        EngineHost.Quit();
        Assert.Equal(total + 1, sessions.totalValue);
        BackBone.instance.SendMessage("OnApplicationPause", false);
        Assert.Equal(1, Game.sessions);
        BackBone.instance.SendMessage("OnApplicationPause", true);
        Assert.Equal(total + 2, sessions.totalValue);
        BackBone.instance.SendMessage("OnApplicationPause", false);
    }

    [Fact]
    public void SettingsReadEachKindOfValueAndParseFillsKeys()
    {
        // One entry of each kind is given: a string with placeholders, a platform-prefixed key, a
        // list of dictionaries and a list of strings; android-store wins over store here.
        var source = new Dictionary<string, object> {
            { "package", "com.example" }, { "url", "store/{package}/{missing}" },
            { "android-store", "android" }, { "store", "plain" },
            { "unlockables", new List<object> { new Dictionary<string, object> { { "name", "themes" }, { "items", new List<object>() } } } },
            { "missions", new List<object> { "Play 3 games" } },
        };
        var settings = new Settings(source);
        Assert.Equal("android", settings.store);
        Assert.Equal("themes", settings.unlockables[0].name);
        Assert.Equal(new[] { "Play 3 games" }, settings.missions);
        // A key missing from the source leaves its setting null.
        Assert.Null(settings.website);
        // {package} is filled from the settings, and {missing} stays as written because no key
        // matches it.
        Assert.Equal("store/com.example/{missing}", BackBone.Parse((string)source["url"], settings.dictionary));

        var requirement = new UnlockableRequirement(new Dictionary<string, object> {
            { "var", "games" }, { "requirement", 3L }, { "single_game", true } });
        Assert.Equal(3, requirement.requirement);
        Assert.True(requirement.singleGame);
    }

    [Fact]
    public void ButtonsRunTheirActionsInOrderAndMessagesGoUpwards()
    {
        World.Home();
        World.Run("click Themes");
        var screen = World.Find("Themes").GetComponent<UnlockScreen>();
        int selected = Unlockable.lookup["themes"].selected;
        var item = World.Find("Item(Clone)").GetComponent<Spine.Button>();
        // Each theme item gets a Click action carrying its index: 0 on the first, 1 on the last.
        Assert.Equal("Click,0", item.actions[0].parameter);
        Assert.Equal("Click,1", EngineHost.Objects().FindLast(g => g.name == "Item(Clone)").GetComponent<Spine.Button>().actions[0].parameter);
        // Confirm with an unchanged selection closes the screen and returns home.
        World.Run("click Confirm");
        Assert.False(screen.gc.activeInHierarchy);
        Assert.NotNull(World.Find("Play"));
        Assert.Equal(selected, Unlockable.lookup["themes"].selected);
    }
}
