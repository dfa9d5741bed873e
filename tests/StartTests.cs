/*
 * Checks the home screen at start-up and exit: the hint shows only on first load, and hider
 * objects follow flags such as DisableIAP. It also checks the ShowVar labels that count the last
 * score up and show today's average and the best, and quit saving the stats to prefs.json.
 */
using System.IO;
using Spine;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void HintShowsOnTheFirstLoadOnlyAndTheHidersHideWhatTheirFlagsSay()
    {
        // hintAtFirstLoad is recorded by the driver at the first load; after that, a later home
        // screen no longer shows the hint.
        Assert.True(World.hintAtFirstLoad);
        World.Home();
        World.Run("seconds 6");
        World.Home();
        Assert.Null(World.Find("Hint"));
        Assert.Null(World.Find("ChinaOnly"));
        Assert.NotNull(World.Find("Skip"));

        // DisableIAP hides both purchase buttons but not Skip, and it is reset at once so later
        // tests keep the buttons.
        AdManager_Old.instance.DisableIAP = true;
        World.Home();
        AdManager_Old.instance.DisableIAP = false;
        Assert.Null(World.Find("RemoveAds"));
        Assert.Null(World.Find("UnlockThemes"));
        Assert.NotNull(World.Find("Skip"));
    }

    [Fact]
    public void ShowVarShowsEachModeAndTheLastScoreCountsUp()
    {
        World.Play();
        World.Launch(0f);
        World.Launch(0.6f);
        Game.instance.player.tc.position = new Vector3(0f, Camera.main.transform.position.y - 9f, 0f);
        // The round ends by a fall; just after LastScore appears it shows a value from 1 to 5, and
        // two seconds later it has counted up to 6.
        for (int i = 0; i < 300 && World.Find("LastScore") == null; i++) Program.Frames(1);
        Program.Frames(5);
        var last = World.Find("LastScore").GetComponent<TextMesh>();
        int shown = int.Parse(last.text);
        Assert.InRange(shown, 1, 5);
        World.Run("seconds 2");
        Assert.Equal("6", last.text);
        var score = VarManager.lookup["score"];
        Assert.Equal("Today's average " + Mathf.Floor(score.averageValueToday), World.Text("Average"));
        Assert.Equal("Best " + score.highestValue, World.Text("Best"));

        var best = World.Find("Best").GetComponent<ShowVar>();
        // Restarting Best with lerp on must still settle on the plain best value.
        best.lerp = true;
        best.enabled = false;
        best.enabled = true;
        World.Run("seconds 2");
        Assert.Equal("Best " + score.highestValue, World.Text("Best"));
    }

    [Fact]
    public void QuitSavesTheDataAndEndsTheRun()
    {
        World.Home();
        // Run returns false on quit, and by then prefs.json holds var_store; the app is then
        // resumed.
        Assert.False(Program.Run("quit"));
        Assert.Contains("var_store", File.ReadAllText(Path.Combine(World.data, "prefs.json")));
        Program.Run("frames 1");
        BackBone.instance.SendMessage("OnApplicationPause", false);
    }
}
