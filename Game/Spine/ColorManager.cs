/*
 * ColorManager keeps the current five-colour set, eases it each frame toward the palette that
 * colorSelect picks, and fades a white flash back to zero. In LateUpdate, after those updates,
 * ColorFollower mixes the current set by its own weights, adds the flash and puts the result on
 * its sprite or text. ColorFader moves a follower's alpha toward a target at a fixed rate.
 */
using System;
using UnityEngine;

namespace Spine {
/// <summary>
/// The colours of the moment: they ease toward the palette that colorSelect picks, and a white
/// flash fades over them.
/// </summary>
public class ColorManager : BaseClass {
    [Serializable]
    public class ColorSet {
        public Color bg1, bg2, fg1, fg2, fg3;
    }

    public static ColorManager instance;

    public ColorSet current = new ColorSet();
    public ColorSet defaultColor = new ColorSet();
    public ColorSet[] palettes;
    public Func<int> colorSelect;
    public float flash;

    void Awake() {
        instance = this;
    }

    void Update() {
        if (colorSelect != null) {
            // The double modulo keeps negative picks in range: with four palettes, -1 gives ((-1 %
            // 4) + 4) % 4 = 3.
            ColorSet to = palettes[((colorSelect() % palettes.Length) + palettes.Length) % palettes.Length];
            // Each frame covers a fraction deltaTime*3 of the remaining way, so the colours
            // approach the target smoothly; at 60 frames a second that is 5% a frame.
            float t = BackBone.deltaTime * 3f;
            current.bg1 = Color.Lerp(current.bg1, to.bg1, t);
            current.bg2 = Color.Lerp(current.bg2, to.bg2, t);
            current.fg1 = Color.Lerp(current.fg1, to.fg1, t);
            current.fg2 = Color.Lerp(current.fg2, to.fg2, t);
            current.fg3 = Color.Lerp(current.fg3, to.fg3, t);
        }
        // The flash decays even when colorSelect is null, by about 6.7% of its value a frame at 60
        // frames a second.
        flash = Mathf.Lerp(flash, 0f, BackBone.deltaTime * 4f);
    }

    public void Flash() {
        flash = 1f;
    }
}

/// <summary>
/// Colours its sprite or text with a mix of the current colours, colorOver while its button is
/// under the pointer.
/// </summary>
public class ColorFollower : BaseClass {
    [Serializable]
    public class ColorInfo {
        public float bg1, bg2, fg1, fg2, fg3;
        public float alpha = 1f;

        public void Lerp(ColorInfo to, float t) {
            // t above 1 is clamped so the values do not overshoot the target.
            if (t > 1f) t = 1f;
            bg1 += (to.bg1 - bg1) * t;
            bg2 += (to.bg2 - bg2) * t;
            fg1 += (to.fg1 - fg1) * t;
            fg2 += (to.fg2 - fg2) * t;
            fg3 += (to.fg3 - fg3) * t;
            alpha += (to.alpha - alpha) * t;
        }
    }

    public ColorInfo color = new ColorInfo();
    public ColorInfo colorOver = new ColorInfo();

    void LateUpdate() {
        Button button = GetComponent<Button>();
        ColorInfo info = button != null && button.isOver ? colorOver : color;
        ColorManager.ColorSet set = ColorManager.instance.current;
        // The colour is a weighted sum, not an average, and only alpha comes straight from info.
        // Weights bg1 = 1 and fg1 = 1 add both colours, so weights above 1 in total brighten the
        // result.
        float[] weights = { info.bg1, info.bg2, info.fg1, info.fg2, info.fg3 };
        Color[] colors = { set.bg1, set.bg2, set.fg1, set.fg2, set.fg3 };
        Color c = new Color(0f, 0f, 0f, info.alpha);
        for (int i = 0; i < colors.Length; i++) {
            c.r += weights[i] * colors[i].r;
            c.g += weights[i] * colors[i].g;
            c.b += weights[i] * colors[i].b;
        }
        // A flash of 1 turns the result fully white while keeping its alpha.
        c = Color.Lerp(c, new Color(1f, 1f, 1f, c.a), ColorManager.instance.flash);
        if (sc != null) sc.color = c;
        if (tmp != null) tmp.color = c;
        if (txt != null) txt.color = c;
    }
}

public class ColorFader : BaseClass {
    public float fadeAlphaTo;
    public float speed = 2f;

    void Update() {
        float alpha = cf.color.alpha;
        float step = BackBone.deltaTime * speed;
        // Alpha moves by deltaTime*speed and stops exactly at fadeAlphaTo without overshooting,
        // from either side.
        cf.color.alpha = alpha < fadeAlphaTo ? Math.Min(alpha + step, fadeAlphaTo) : Math.Max(alpha - step, fadeAlphaTo);
    }
}
}
