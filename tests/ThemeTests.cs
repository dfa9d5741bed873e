/*
 * Checks theme visuals: colours come from a palette picked by score and selected theme, and a
 * flash on a hit fades out. The bottom edge and player dot keep their places relative to the
 * camera, and the theme screen pages, locks and selects themes. Color reads a named object's
 * SpriteRenderer colour.
 */
using Spine;
using UnityEngine;
using Xunit;

public class ThemeTests
{
    static Color Color(string name) { return World.Find(name).GetComponent<SpriteRenderer>().color; }

    [Fact]
    public void ColoursFollowThePaletteOfScoreAndThemeAndFlashAndFade()
    {
        World.Play();
        var colors = ColorManager.instance;
        Assert.Equal(Unlockable.lookup["themes"].selected, colors.colorSelect());
        // The bottom edge sits 8 units below the camera, before and after a launch, and the dot
        // sits 6 units above it.
        float bottom = World.Find("Bottom").transform.position.y;
        Assert.Equal(Camera.main.transform.position.y - 8f, bottom, 3);
        Assert.Equal(bottom + 6f, World.Find("PlayerDot").transform.position.y, 3);

        World.Launch(0f);
        Assert.Equal(Camera.main.transform.position.y - 8f, World.Find("Bottom").transform.position.y, 3);
        Game.score = 25;
        // At score 25 the palette index is (2 + selected) mod the palette count, the third palette
        // for theme 0; after 4 seconds current and the Background sprite have reached it.
        World.Run("seconds 4");
        var palette = colors.palettes[(2 + Unlockable.lookup["themes"].selected) % colors.palettes.Length];
        Assert.Equal(palette.bg1.r, colors.current.bg1.r, 2);
        Assert.Equal(colors.current.bg1.g, Color("Background").g, 2);

        // Stopping the moving dot makes the tap a hit, and the loop waits for the score to change.
        Game.instance.moving.speed = 0f;
        int score = Game.score;
        World.Run("tap");
        while (Game.score == score) Program.Frames(1);
        Assert.True(colors.flash > 0.8f);
        var background = World.Find("Background").GetComponent<ColorFollower>().color;
        Assert.True(background.fg1 > 0.8f && background.bg1 < 0.2f);
        World.Run("frames 10");
        Assert.Equal(1f, World.Find("PerfectHit").GetComponent<TMPro.TextMeshPro>().color.a, 1);
        // Three seconds later the flash, the background's foreground weight and the PerfectHit
        // text have all faded out.
        World.Run("seconds 3");
        Assert.True(colors.flash < 0.01f);
        Assert.True(background.fg1 < 0.01f && background.bg1 > 0.99f);
        Assert.Equal(0f, World.Find("PerfectHit").GetComponent<TMPro.TextMeshPro>().color.a, 2);
    }

    [Fact]
    public void TheThemeScreenPagesSelectsUnlockedThemesAndAppliesThem()
    {
        World.Home();
        var themes = Unlockable.lookup["themes"];
        themes.items[1].unlocked = false;
        // Opening the theme screen clears the themes badge from 2 to 0.
        Badge.Set("unlockable_themes", 2);
        World.Run("click Themes", "frames 30");
        Assert.Equal(0, Badge.Get("unlockable_themes"));
        var container = World.Find("Container").GetComponent<PageScroller>();
        Assert.Equal(0, container.page);
        Assert.NotNull(World.Find("Selected"));
        Assert.Equal("3 missions", World.Text("Text", 2));

        // Dragging by −6 pages to the locked theme: Confirm is disabled, its text drops to alpha
        // 0.3, and clicking it only brings up Exit.
        World.Run("drag Item(Clone) -6", "frames 30");
        Assert.Equal(1, container.page);
        Assert.Equal(-6f, container.position, 1);
        Assert.False(World.Find("Confirm").GetComponent<Collider2D>().enabled);
        Assert.Equal(0.3f, World.Find("ConfirmText").GetComponent<ColorFollower>().color.alpha);
        World.Run("click Confirm");
        Assert.NotNull(World.Find("Exit"));
        World.Run("click Item(Clone) 1", "frames 30");
        Assert.Equal(0, container.page);
        Assert.True(World.Find("Confirm").GetComponent<Collider2D>().enabled);
        // Leaving by Exit keeps theme 0 selected.
        World.Run("click Exit");
        Assert.Equal(0, themes.selected);

        themes.items[1].unlocked = true;
        // Once unlocked, confirming page 1 selects theme 1, and its sprites and settings reach the
        // player and the moving dot in the next round.
        World.Run("click Themes", "frames 2", "drag Item(Clone) -6", "frames 30", "click Confirm");
        Assert.Equal(1, themes.selected);
        Assert.Equal("space_player", World.Find("ThemeImage").GetComponent<SpriteRenderer>().sprite.name);
        World.Run("click Play", "frames 2");
        Assert.Equal("space_enemy", World.Find("MovingDot").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Null(World.Find("Trail"));
        Assert.Equal(90f, Game.instance.player.rotate);
        Assert.True(Game.instance.moving.turn);

        World.Home();
        // Clicking the item pages back to it, and clicking it again there selects theme 0.
        World.Run("click Themes", "frames 2", "click Item(Clone) 1", "frames 30", "click Item(Clone) 1");
        Assert.Equal(0, themes.selected);
        themes.items[1].unlocked = false;
    }
}
