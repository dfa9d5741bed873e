/*
 * Every live instance is kept in a static list, so Impact can push all their colours toward
 * impactColor on a hit or a death, filtered by pointImpact and deathImpact. Each frame, Update
 * then eases the colour back toward the rest colour captured in Awake.
 */
using UnityEngine;
using Spine;

using System.Collections.Generic;

public class FadeOnImpact : BaseClass {

    public static List<FadeOnImpact> list = new List<FadeOnImpact>();

    public ColorFollower.ColorInfo impactColor;
    public bool deathImpact = true;
    public bool pointImpact = true;

    /// <summary>
    /// Rest colour, built by lerping a fresh ColorInfo toward the starting colour with factor 10.
    /// </summary>
    private ColorFollower.ColorInfo to;

    public static void Impact(bool death) {
        for (int i = 0; i < list.Count; i++) {
            if (death && list[i].deathImpact) {
                list[i].cf.color.Lerp(list[i].impactColor, 10f);
            } else if (!death && list[i].pointImpact) {
                list[i].cf.color.Lerp(list[i].impactColor, 10f);
            }
        }
    }

    void Awake () {
        to = new ColorFollower.ColorInfo();
        to.Lerp(cf.color, 10f);
        list.Add(this);
    }

    void OnDestroy() {
        // Removing the entry keeps Impact from touching destroyed objects.
        list.Remove(this);
    }

    void Update () {
        cf.color.Lerp(to, BackBone.deltaTime * 3f);
    }
}
