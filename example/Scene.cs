/*
 * Builds the whole scene by hand and wires it together the way inspector links would. It creates a
 * camera and the colour manager with four palettes. Under BackBone it adds the Home, GameOver,
 * Themes and video-dialog screens, and the Game holds the player dot, the moving dot and the
 * texts. The helpers at the end create objects and give them a blank sprite, a TextMeshPro label,
 * colour weights, button actions, a fading text, a score display or a sound. The screens must be
 * direct children of BackBone, because ShowScreen and HideScreens only search there.
 */
using System;
using Spine;
using TMPro;
using UnityEngine;

/// <summary>
/// The game's scene, built in code as the engine would load it: objects, components and the links
/// their inspectors hold. Art is blank.
/// </summary>
public static class Scene
{
    public static void Build()
    {
        var camera = Obj("Main Camera", null, 0, 0);
        camera.AddComponent<Camera>();
        // Top sits 8 units above the camera as its child and later becomes the player's top
        // transform.
        var top = Obj("Top", camera.transform, 0, 8);

        var colors = Obj("ColorManager", null, 0, 0).AddComponent<ColorManager>();
        colors.defaultColor = Palette(0.10f, 0.12f, 0.20f);
        // current starts equal to the first palette, so the first frames show it without easing.
        colors.current = Palette(0.10f, 0.12f, 0.20f);
        // Each palette derives all five colours from one base colour through Palette.
        colors.palettes = new[] { Palette(0.10f, 0.12f, 0.20f), Palette(0.35f, 0.10f, 0.25f), Palette(0.05f, 0.30f, 0.25f), Palette(0.30f, 0.25f, 0.05f) };

        Obj("AdManager_Old", null, 0, 0).AddComponent<AdManager_Old>();
        var stars = Obj("Stars", null, 0, 0).AddComponent<BaseClass>();
        Art(stars.gameObject, "stars");

        var composer = Obj("ImageComposer", null, 0, 0).AddComponent<ImageComposer>();
        composer.original = new Texture2D(800, 100);
        // Ten digit sprites, one for each digit 0 to 9, each 25 by 40.
        composer.digits = new Sprite[10];
        for (int i = 0; i < 10; i++)
            composer.digits[i] = new Sprite(new Texture2D(25, 40), "digit_" + i);

        var background = Obj("Background", null, 0, 0);
        Art(background, "background");
        // Weights bg1 = 1, fg1 = 0 and alpha = 1 make the background show the current bg1 colour.
        Follow(background).color = Info(1, 0, 1);
        // impactColor weights fg1 instead of bg1.
        background.AddComponent<FadeOnImpact>().impactColor = Info(0, 1, 1);

        var backBone = Obj("BackBone", null, 0, 0).AddComponent<BackBone>();
        // Screens go under BackBone's transform, where ShowScreen and HideScreens look for them.
        var back = backBone.transform;

        // Object names matter here: ShowScreen("Home") and parameters such as "Show Themes" find
        // screens by name.
        var home = Obj("Home", back, 0, 0).AddComponent<HomeScreen>();
        Btn("Play", home.transform, 0, -2, "Play");
        // "Show Themes" becomes action Show with parameter Themes, which BackBone.Show passes to
        // ShowScreen.
        Btn("Themes", home.transform, -2.5f, -5, "Show Themes");
        Stat("Best", home.transform, 0, 4, "Best ", ShowVar.Mode.HIGHEST);
        var themeImage = Obj("ThemeImage", home.transform, 0, 1).AddComponent<UnlockImage>();
        Art(themeImage.gameObject, null);
        themeImage.type = "themes";
        themeImage.switchOnEnable = true;
        home.missionBox = Obj("MissionBox", home.transform, 0, -0.5f).AddComponent<MissionBox>();
        Text(home.missionBox.gameObject, "");
        Follow(home.missionBox.gameObject);
        Btn("Skip", home.missionBox.transform, 3.5f, -0.5f, "Rewarded").gameObject.AddComponent<ConditionalHider>().ReliesOnRewardVideo = true;
        // The Purchase action gets the product id as its parameter, and BillingManager.Purchase
        // looks it up.
        var removeAds = Btn("RemoveAds", home.transform, 0, -5, "Purchase boomdots.remove_ads").gameObject.AddComponent<ConditionalHider>();
        removeAds.ReliesOnAds = true;
        removeAds.ReliesOnIAP = true;
        Btn("UnlockThemes", home.transform, 2.5f, -5, "Purchase boomdots.unlock_themes").gameObject.AddComponent<ConditionalHider>().ReliesOnIAP = true;
        Btn("Sound", home.transform, 3.5f, 7, "ToggleSound");
        var hint = Obj("Hint", home.transform, 0, -3.5f);
        Text(hint, "Tap to launch your dot");
        hint.AddComponent<HideAfterSeconds>();
        var china = Obj("ChinaOnly", home.transform, -3.5f, 7);
        Art(china, "china");
        china.AddComponent<ChinaHider>();

        // A plain Screen named GameOver, which DoGameOver shows.
        var gameOver = Obj("GameOver", back, 0, 0).AddComponent<Spine.Screen>();
        // Stat gives the LAST display a TextMesh, while the others get TextMeshPro.
        Stat("LastScore", gameOver.transform, 0, 4, "", ShowVar.Mode.LAST).lerp = true;
        Stat("Best", gameOver.transform, 0, 2.5f, "Best ", ShowVar.Mode.HIGHEST);
        Stat("Average", gameOver.transform, 0, 1.5f, "Today's average ", ShowVar.Mode.AVERAGE_TODAY);
        // Retry reloads with parameter play, so the next scene starts a game at once; Home reloads
        // with no parameter and lands on the Home screen.
        Btn("Retry", gameOver.transform, 0, -2, "Reload play");
        Btn("Home", gameOver.transform, -2.5f, -4, "Reload");
        Btn("Share", gameOver.transform, 0, -4, "TweetAction");
        Btn("Themes", gameOver.transform, 2.5f, -4, "Show Themes");

        var themes = Obj("Themes", back, 0, 0).AddComponent<UnlockScreen>();
        themes.type = "themes";
        themes.container = Obj("Container", themes.transform, 0, 0).AddComponent<PageScroller>();
        // This button is built once and becomes the UnlockScreen's template, together with the
        // parts added below.
        var item = Btn("Item", themes.transform, 0, 0, "Message");
        themes.template = item.gameObject.AddComponent<UnlockItem>();
        themes.template.button = item;
        themes.template.text = Part("Text", item.transform, 0, -2.5f);
        Text(themes.template.text.gameObject, "");
        Follow(themes.template.text.gameObject);
        themes.template.lockSprite = Part("Lock", item.transform, 0, 0);
        themes.template.images = new UnlockImage[2];
        // The two images sit 1.5 apart, at x -0.75 and 0.75, with imageId 0 and 1.
        for (int i = 0; i < 2; i++)
        {
            themes.template.images[i] = Obj("Image" + i, item.transform, i * 1.5f - 0.75f, 0).AddComponent<UnlockImage>();
            Art(themes.template.images[i].gameObject, null);
            themes.template.images[i].imageId = i;
            themes.template.images[i].type = "themes";
        }
        themes.template.activeWhenSelected = Part("Selected", item.transform, 0, 1.5f);
        themes.template.activeWhenUnlocked = Part("Unlocked", item.transform, 0, -1.5f);
        // Confirm carries two actions: Message with parameter Select, and Back with an empty
        // parameter.
        themes.btn = Btn("Confirm", themes.transform, 0, -5, "Message Select", "Back");
        var confirmText = Obj("ConfirmText", themes.btn.transform, 0, 0);
        Text(confirmText, "Select");
        // btnText is the label's ColorFollower, not its text component.
        themes.btnText = Follow(confirmText);
        Btn("Exit", themes.transform, -3.5f, 7, "Message Exit");

        // One InlineDialog serves as both the rewarded-video dialog and the free-respawn dialog of
        // the game.
        var dialog = Obj("DialogRV", back, 0, 0).AddComponent<InlineDialog>();
        dialog.timer_duration = 5;
        dialog.textTitle = Text(Obj("Title", dialog.transform, 0, 2), "Watch a video to go on?");
        dialog.textTimer = Text(Obj("Timer", dialog.transform, 0, 1), "");
        // Btn labels these buttons A and B; the labels are overwritten below with Yes and No.
        dialog.textA = Btn("A", dialog.transform, -1.5f, -1, "ButtonResponder 0").GetComponent<TextMeshPro>();
        dialog.textB = Btn("B", dialog.transform, 1.5f, -1, "ButtonResponder 1").GetComponent<TextMeshPro>();
        dialog.textA.text = "Yes";
        dialog.textB.text = "No";

        // Game is a root object outside BackBone, so HideScreens never touches it; BackBone
        // activates it in Play through this link.
        var game = Obj("Game", null, 0, 0).AddComponent<Game>();
        backBone.game = game;
        game.dialog_RV = dialog;
        game.dialog_RespawnFree = dialog;
        game.stars = stars;

        var player = Obj("PlayerDot", game.transform, 0, -2).AddComponent<PlayerDot>();
        Art(player.gameObject, null);
        player.gameObject.AddComponent<Collider2D>();
        player.hit = Sound("Hit", player.transform);
        player.hitPerfect = Sound("HitPerfect", player.transform);
        player.death = Sound("Death", player.transform);
        player.launch = Sound("Launch", player.transform);
        player.trail = Obj("Trail", player.transform, 0, 0).AddComponent<ParticleSystem>();
        player.debris = Obj("Debris", player.transform, 0, 0).AddComponent<ParticleSystem>();
        player.explosion = Part("Explosion", player.transform, 0, 0);
        // Instruction texts start at alpha 1 with a fader target of 1, so they stay visible until
        // their fadeAlphaTo is changed.
        player.instructions1 = Fader("Instructions1", player.transform, 0, -1, "Tap to launch", 1);
        player.instructions2 = Fader("Instructions2", player.transform, 0, -1.6f, "Hit the moving dot", 1);
        player.instructions3 = Fader("Instructions3", player.transform, 0, -2.2f, "Hit its centre", 1);
        player.instructions4 = Fader("Instructions4", player.transform, 0, -2.8f, "for more points", 1);
        player.bottom = Obj("Bottom", player.transform, 0, 0).AddComponent<Anchor>();
        player.bottom.point = new Vector2(0.5f, 0f);
        player.top = top.transform;

        var moving = Obj("MovingDot", game.transform, 0, 4).AddComponent<MovingDot>();
        Art(moving.gameObject, null);
        moving.gameObject.AddComponent<Collider2D>();
        moving.impact = Part("Impact", moving.transform, 0, 0);
        moving.impactPerfect = Part("ImpactPerfect", moving.transform, 0, 0);
        player.dot = moving;
        game.player = player;
        game.moving = moving;

        // The score text starts as "0".
        game.scoreText = Text(Obj("Score", game.transform, 0, 6), "0");
        Follow(game.scoreText.gameObject);
        // Faders made with alpha 0 start hidden and stay hidden until their fadeAlphaTo is raised.
        game.scoreLabel = Fader("ScoreLabel", game.transform, 0, 5, "", 0);
        game.newRecordObject = Part("NewRecord", game.transform, 0, 4);
        game.mission = Obj("Mission", game.transform, 0, 3).AddComponent<MissionBox>();
        Text(game.mission.gameObject, "");
        Follow(game.mission.gameObject);
        game.missionCompleted = Fader("MissionCompleted", game.transform, 0, 2, "Mission completed!", 0);
        game.missionCompleted2 = Fader("MissionCompleted2", game.transform, 0, 1.4f, "", 0);
        game.missionCompleted3 = Fader("MissionCompleted3", game.transform, 0, 0.8f, "Next mission on the home screen", 0);
        game.record = Sound("Record", game.transform);
        game.perfectHit = Fader("PerfectHit", game.transform, 0, 0, "", 0);
        game.perfectHit2 = Fader("PerfectHit2", game.transform, 0, -0.6f, "", 0);
        game.playerGlow = Part("PlayerGlow", game.transform, 0, -2);
        game.movingGlow = Part("MovingGlow", game.transform, 0, 4);
        // The pause button uses action Message Exit, like the Themes screen's Exit button, and
        // sits where Sound sits on Home.
        player.pauseButton = Btn("Pause", game.transform, 3.5f, 7, "Message Exit");
    }

    static GameObject Obj(string name, Transform parent, float x, float y)
    {
        var go = new GameObject(name);
        // The position is set as localPosition after parenting, so x and y are relative to the
        // parent and z is always 0.
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static SpriteRenderer Art(GameObject go, string sprite)
    {
        var renderer = go.AddComponent<SpriteRenderer>();
        // A null name leaves the renderer with no sprite, as the dots and unlock images have.
        if (sprite != null) renderer.sprite = new Sprite(new Texture2D(1, 1), sprite);
        return renderer;
    }

    static TextMeshPro Text(GameObject go, string text)
    {
        var tmp = go.AddComponent<TextMeshPro>();
        tmp.text = text;
        return tmp;
    }

    static ColorFollower Follow(GameObject go)
    {
        var follower = go.AddComponent<ColorFollower>();
        // By default the weights are fg1 = 1 with alpha 1, and fg1 = 0.6 while the pointer is over
        // the button, so hovered buttons dim to 60% of fg1.
        follower.color = Info(0, 1, 1);
        follower.colorOver = Info(0, 0.6f, 1);
        return follower;
    }

    static ColorFollower.ColorInfo Info(float bg1, float fg1, float alpha)
    {
        // Only bg1, fg1 and alpha are set; the other weights stay 0.
        return new ColorFollower.ColorInfo { bg1 = bg1, fg1 = fg1, alpha = alpha };
    }

    static ColorManager.ColorSet Palette(float r, float g, float b)
    {
        // bg2 is bg1 at half brightness, fg1 is white, fg2 is the inverse and fg3 is a fixed (1,
        // 0.8, 0.2). For example, base (0.10, 0.12, 0.20) gives bg2 (0.05, 0.06, 0.10) and fg2
        // (0.90, 0.88, 0.80).
        return new ColorManager.ColorSet { bg1 = new Color(r, g, b), bg2 = new Color(r * 0.5f, g * 0.5f, b * 0.5f), fg1 = Color.white, fg2 = new Color(1 - r, 1 - g, 1 - b), fg3 = new Color(1, 0.8f, 0.2f) };
    }

    /// <summary>A plain part: a BaseClass with a blank sprite of its name.</summary>
    static BaseClass Part(string name, Transform parent, float x, float y)
    {
        var part = Obj(name, parent, x, y).AddComponent<BaseClass>();
        // The sprite is named after the part in lower case, so Lock gives "lock".
        Art(part.gameObject, name.ToLowerInvariant());
        return part;
    }

    /// <summary>A button with its label, collider and colours; each action is "Name" or "Name parameter".</summary>
    static Spine.Button Btn(string name, Transform parent, float x, float y, params string[] actions)
    {
        var go = Obj(name, parent, x, y);
        // The label is the button's own name.
        Text(go, name);
        go.AddComponent<Collider2D>();
        Follow(go);
        var button = go.AddComponent<Spine.Button>();
        button.actions = new Spine.Button.ButtonAction[actions.Length];
        for (int i = 0; i < actions.Length; i++)
        {
            // The split happens at the first space only: "Message Select" gives name Message and
            // parameter Select, and a single word gives an empty parameter.
            var words = actions[i].Split(' ', 2);
            button.actions[i] = new Spine.Button.ButtonAction { name = words[0], parameter = words.Length > 1 ? words[1] : "" };
        }
        return button;
    }

    static ColorFader Fader(string name, Transform parent, float x, float y, string text, float alpha)
    {
        var go = Obj(name, parent, x, y);
        Text(go, text);
        // The label's alpha weight and the fader target are both set to alpha, so the fader holds
        // the text there.
        Follow(go).color.alpha = alpha;
        var fader = go.AddComponent<ColorFader>();
        fader.fadeAlphaTo = alpha;
        return fader;
    }

    static ShowVar Stat(string name, Transform parent, float x, float y, string prefix, ShowVar.Mode mode)
    {
        var go = Obj(name, parent, x, y);
        if (mode == ShowVar.Mode.LAST) go.AddComponent<TextMesh>();
        else Text(go, "");
        Follow(go);
        var stat = go.AddComponent<ShowVar>();
        // Every stat shows the score variable; only prefix and mode differ.
        stat.var = "score";
        stat.prefix = prefix;
        stat.mode = mode;
        return stat;
    }

    static AudioSource Sound(string name, Transform parent)
    {
        var go = Obj(name, parent, 0, 0);
        // The AudioSource is returned for the caller's link, and Sfx sits on the same object.
        var source = go.AddComponent<AudioSource>();
        go.AddComponent<Sfx>();
        return source;
    }
}
