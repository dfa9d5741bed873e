/*
 * Covers a full round and the score display. It checks the settings and translations loaded at
 * start-up, perfect launches and their labels, and the game-over screen. It also checks the label
 * naming which record or average the score has passed, the checksum guarding the score, Retry and
 * Home navigation, and the saved sound toggle. Assigning Game.score changes the labels with no
 * frames run, so the score tests drive the same display code a round does.
 */
using System.Linq;
using Spine;
using UnityEngine;
using Xunit;

public class RoundTests
{
    [Fact]
    public void StartLoadsSettingsAndShowsTheBestScoreAtHome()
    {
        // bestAtFirstLoad is captured by the driver at first load, before any test has scored.
        Assert.Equal("Best 40", World.bestAtFirstLoad);
        World.Home();
        Assert.Equal("market://details?id=com.example.dots", BackBone.settings.store);
        Assert.Equal("Classic", Translations.instance.translations["theme_classic"]);
        Assert.Equal(2, Unlockable.lookup["themes"].items.Length);
        Assert.Equal("Best " + VarManager.lookup["score"].highestValue, World.Text("Best"));
        Assert.NotNull(World.Find("Play"));
    }

    [Fact]
    public void ARoundScoresHitsAndEndsOnTheGameOverScreen()
    {
        World.Play();
        float cameraY = Camera.main.transform.position.y;
        // A launch at 0 is a perfect hit worth 5 as the first shot; a second perfect adds 4 and a
        // 0.6 launch adds 1, giving 10, while the camera rises more than 5 units.
        World.Launch(0f);
        Assert.Equal(5, Game.score);
        Assert.Equal("Perfect start!", World.Text("PerfectHit"));
        Assert.Equal("+5 points", World.Text("PerfectHit2"));
        World.Launch(0f);
        Assert.Equal(9, Game.score);
        Assert.Equal("2 perfect hits in a row!", World.Text("PerfectHit"));
        World.Launch(0.6f);
        Assert.Equal(10, Game.score);
        Assert.True(Camera.main.transform.position.y > cameraY + 5f);

        World.Die();
        Assert.False(BackBone.instance.playing);
        Assert.Equal(10, VarManager.lookup["score"].lastValue);
        Assert.NotNull(World.Find("Retry"));
        Assert.Equal("Best " + VarManager.lookup["score"].highestValue, World.Text("Best"));
        // The round must finish with EngineHost.errors still 0.
        Assert.Equal(0, EngineHost.errors);
    }
}

public class ScoreTests
{
    [Fact]
    public void TheScoreLabelNamesTheRecordOrAverageThatTheScoreReaches()
    {
        World.Home();
        int highest = VarManager.lookup["score"].highestValue;
        World.Run("click Play", "frames 2");
        var game = Game.instance;
        // Starting a round sets newRecord to one above the best, or 0 when there is no best yet,
        // and prevScore to the last score.
        Assert.Equal(highest == 0 ? 0 : highest + 1, game.newRecord);
        Assert.Equal(VarManager.lookup["score"].lastValue, game.prevScore);

        // Thresholds rise from 10 to 50 so each score of 10, 20 … 50 passes exactly one more:
        // today's average, last score, average, today's record and record.
        game.newRecord = 50;
        game.newRecordToday = 40;
        game.average = 30;
        game.prevScore = 20;
        game.averageToday = 10;
        string[] labels = { "Today's average", "Last score", "Your average", "Today's record!", "New record!" };
        for (int i = 0; i < labels.Length; i++)
        {
            Game.score = 10 * (i + 1);
            Assert.Equal(labels[i], World.Text("ScoreLabel"));
            Assert.Equal(1f, game.scoreLabel.fadeAlphaTo);
        }
        // Reaching newRecord shows NewRecord and clears newRecord to 0, so the record is announced
        // once.
        Assert.NotNull(World.Find("NewRecord"));
        Assert.Equal(0, game.newRecord);
        // Past every threshold the label fades out, while the score still reads 51.
        Game.score = 51;
        Assert.Equal(0f, game.scoreLabel.fadeAlphaTo);
        Assert.Equal("51", World.Text("Score"));
    }

    [Fact]
    public void AScoreWhoseChecksumNoLongerAddsUpReadsZero()
    {
        World.Play();
        Game.score = 7;
        Assert.Equal(7, Game.score);
        // _ch1 is a private static checksum kept beside the score; adding one makes the pair
        // disagree, and the score then reads 0.
        var field = typeof(Game).GetField("_ch1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        field.SetValue(null, (int)field.GetValue(null) + 1);
        Assert.Equal(0, Game.score);
    }

    [Fact]
    public void RetryStartsTheNextRoundByItselfAndHomeGoesHome()
    {
        World.Play();
        World.Die();
        // Retry starts a round without Play: the player dot exists and the home Play button is
        // gone.
        World.Run("click Retry", "frames 3");
        Assert.True(BackBone.instance.playing);
        Assert.NotNull(World.Find("PlayerDot"));
        Assert.Null(World.Find("Play"));
        World.Die();
        World.Run("click Home", "frames 3");
        Assert.False(BackBone.instance.playing);
        Assert.NotNull(World.Find("Play"));
        Assert.Null(World.Find("PlayerDot"));
    }

    [Fact]
    public void SoundToggleMutesEverySoundAndIsKept()
    {
        World.Home();
        bool before = Sfx.muted;
        // The toggle is made at home and checked in a round, so sound objects created for the
        // round must also take the muted state.
        World.Run("click Sound", "click Play", "frames 2");
        Assert.Equal(!before, Sfx.muted);
        // Every active object with an Sfx must be registered in Sfx.list, and its ac.mute must
        // match the toggle.
        var sounds = EngineHost.Objects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Sfx>()).Where(sfx => sfx != null).ToList();
        Assert.NotEmpty(sounds);
        Assert.All(sounds, sfx => Assert.Contains(sfx, Sfx.list));
        Assert.All(sounds, sfx => Assert.Equal(!before, sfx.ac.mute));
        // The choice is stored as sfx_muted, 1 for muted and 0 otherwise; the second click puts
        // back the starting state for other tests.
        Assert.Equal(before ? 0 : 1, EncryptedPlayerPrefs.GetInt("sfx_muted", -1));
        World.Home();
        World.Run("click Sound");
        Assert.Equal(before, Sfx.muted);
    }
}
