/*
 * Drives the game's modal dialogs end to end through the World test driver. It covers the pause
 * alert that freezes time and the camera until answered, and the rate prompt whose counters decide
 * when it appears and whose answer is stored. It also covers Share, which renders a score image
 * and sends an Android share intent, where score digits land in that image, and a rewarded-video
 * dialog that closes itself with -1. Game state is static and shared, so each test starts from
 * World.Play or World.Home and sets the flags and counters it relies on.
 */
using System.IO;
using Spine;
using UnityEngine;
using Xunit;

public class DialogTests
{
    [Fact]
    public void PauseAsksToLeaveWithTimeStoppedAndTheAnswerDecides()
    {
        World.Play();
        // The 0.6 launch scores one point (asserted below), so there is a live round to pause.
        World.Launch(0.6f);
        Assert.Contains("[alert] Warning: Leave this game? [Yes] [No]", World.Output(() => World.Run("click Pause")));
        // The camera height is taken before waiting so the freeze can be checked: while the alert
        // is open neither the time scale nor the camera may move.
        float y = Camera.main.transform.position.y;
        // "alert Maybe" matches no offered button; the alert has to ignore it and stay open, which
        // the time-scale check then proves.
        World.Run("seconds 2", "alert Maybe", "frames 2");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(y, Camera.main.transform.position.y);
        // No closes the alert, restores a time scale of 1 and lets the camera climb again, with
        // the score untouched.
        World.Run("alert No", "seconds 1");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Camera.main.transform.position.y > y);
        Assert.Equal(1, Game.score);
        // Yes leaves the round: a few frames later the home Play button exists and BackBone
        // reports no game in progress.
        World.Run("click Pause", "alert Yes", "frames 3");
        Assert.NotNull(World.Find("Play"));
        Assert.False(BackBone.instance.playing);
    }

    [Fact]
    public void TheRatePromptCountsGameOversAndTheAnswerIsKept()
    {
        // The prompt depends on the never-ask flag, the rated flag and two counters, so all four
        // are set because other tests change them.
        DialogWrapper.dontRate = false;
        BackBone.rated = false;
        DialogWrapper.rateCount = 48;
        DialogWrapper.rateCountToday = 13;
        // From counts 48 and 13 the first two calls stay silent, the third asks and the fourth
        // does not, so asking follows the counts reached rather than every call.
        Assert.False(DialogWrapper.RatePopup());
        Assert.False(DialogWrapper.RatePopup());
        Assert.True(DialogWrapper.RatePopup());
        Assert.False(DialogWrapper.RatePopup());
        // With rateCount at 499 the next call asks and resets rateCount to 0.
        DialogWrapper.rateCount = 499;
        Assert.True(DialogWrapper.RatePopup());
        Assert.Equal(0, DialogWrapper.rateCount);

        DialogWrapper.rateCount = 60;
        DialogWrapper.rateCountToday = 14;
        World.Play();
        Assert.Contains("[review] Enjoying the game?: Would you rate it in the store?", World.Output(World.Die));
        // Choosing rate sets BackBone.rated, after which RatePopup returns false.
        World.Run("review rate");
        Assert.True(BackBone.rated);
        Assert.False(DialogWrapper.RatePopup());
        BackBone.rated = false;
        // Never is stored as dont_rate = 1 in the encrypted prefs and also blocks the prompt;
        // dontRate is cleared afterwards so later tests can see it again.
        World.Run("review never");
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("dont_rate", 0));
        Assert.False(DialogWrapper.RatePopup());
        DialogWrapper.dontRate = false;
    }

    [Fact]
    public void ShareWritesTheScoreImageAndSendsTheIntentWhole()
    {
        World.Play();
        World.Launch(0.6f);
        World.Die();
        // Deleting the old image first means the file read below must have been written by this
        // click.
        File.Delete(Path.Combine(World.data, "tweet_image.png"));
        string sent = World.Output(() => World.Run("click Share"));
        var png = File.ReadAllBytes(Path.Combine(World.data, "tweet_image.png"));
        var image = StbImageSharp.ImageResult.FromMemory(png);
        Assert.Equal(800, image.Width);
        // The intent is matched in two pieces: action, package, type and the text with the score,
        // then the hashtag link and the stream extra pointing at the image under World.data.
        Assert.Contains("currentActivity.startActivity(android.content.Intent { setAction(android.content.Intent.ACTION_SEND); setPackage(com.twitter.android); setType(*/*); "
            + "putExtra(android.content.Intent.EXTRA_TEXT, Awesome! I scored 1 points in #", sent);
        Assert.Contains(" https://example.com/dots); putExtra(android.content.Intent.EXTRA_STREAM, android.net.Uri.parse(file://" + World.data + "/tweet_image.png)) })", sent);
    }

    [Fact]
    public void TheDigitsOfTheLastAndBestScoreLandAtTheirPlaces()
    {
        World.Home();
        var composer = ImageComposer.instance;
        // The composer's textures are swapped for synthetic ones and put back right after
        // GetImage, so later tests see the real artwork.
        var original = composer.original;
        var digits = composer.digits;
        composer.original = new Texture2D(800, 100);
        var paper = new Color[800 * 100];
        for (int i = 0; i < paper.Length; i++) paper[i] = new Color(0f, 0f, 1f);
        composer.original.SetPixels(paper);
        composer.digits = new Sprite[10];
        for (int d = 0; d < 10; d++)
        {
            var ink = new Texture2D(25, 40);
            var pixels = new Color[25 * 40];
            // Each digit sprite is 25×40 with red = d/10, so a pixel's red channel tells which
            // digit covers it: red 0.7 is a 7.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(d / 10f, 1f, 0f, 1f);
            ink.SetPixels(pixels);
            composer.digits[d] = new Sprite(ink, "digit");
        }
        var score = VarManager.lookup["score"];
        score.lastValue = 7;
        var image = composer.GetImage();
        composer.original = original;
        composer.digits = digits;

        // With lastValue 7 the digit's left edge is column 215, so 214 stays blue, and row 90 lies
        // outside its height.
        Assert.Equal(new Color(0.7f, 1f, 0f, 1f), image.GetPixels(215, 50, 1, 1)[0]);
        Assert.Equal(new Color(0f, 0f, 1f), image.GetPixels(214, 50, 1, 1)[0]);
        Assert.Equal(new Color(0f, 0f, 1f), image.GetPixels(215, 90, 1, 1)[0]);
        string best = score.highestValue.ToString();
        // The best score is centred on x = 565; for a three-digit best the left edge is (int)(565
        // − 37.5) = 527 and the last digit's right-most column is 527 + 74 = 601.
        int x = (int)(565f - best.Length * 25f / 2f);
        Assert.Equal(new Color((best[0] - '0') / 10f, 1f, 0f, 1f), image.GetPixels(x, 89, 1, 1)[0]);
        Assert.Equal(new Color((best[best.Length - 1] - '0') / 10f, 1f, 0f, 1f), image.GetPixels(x + 25 * best.Length - 1, 50, 1, 1)[0]);
    }

    [Fact]
    public void ADialogLeftUnansweredClosesWhenItsTimeRunsOut()
    {
        World.Home();
        // 9 is never passed by the dialog, so reading -1 proves the timeout callback ran.
        int answer = 9;
        Game.instance.dialog_RV.Show("skip_mission_text", b => answer = b);
        // After 4.1 seconds the countdown reads 1; one more second expires it, the callback gets
        // -1 and DialogRV is removed.
        World.Run("seconds 4.1");
        Assert.Equal("1", World.Text("Timer"));
        World.Run("seconds 1");
        Assert.Equal(-1, answer);
        Assert.Null(World.Find("DialogRV"));
    }
}
