using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
/// <summary>
/// The missions of the settings, done in order; index (the number done) is kept.
/// </summary>
public class Mission {
    public static Func<string, MissionRequirement[]> parseDescription;
    public static List<Mission> list = new List<Mission>();
    public static Mission justCompleted;

    static Dictionary<string, int> totalsAtStart = new Dictionary<string, int>();

    public int id;
    public string description;
    MissionRequirement[] requirements;

    public static int index {
        get { return EncryptedPlayerPrefs.GetInt("mission_index", 0); }
        set { EncryptedPlayerPrefs.SetInt("mission_index", value); }
    }

    public static Mission current {
        get { return index < list.Count ? list[index] : null; }
    }

    public static bool active {
        get { return current != null; }
    }

    /// <summary>
    /// Once a run, after the vars: the totals now are where this session's counts begin.
    /// </summary>
    public static void Load(string[] descriptions) {
        for (int i = 0; i < descriptions.Length; i++) {
            list.Add(new Mission { id = i, description = descriptions[i] });
        }
        foreach (var item in VarManager.lookup) {
            totalsAtStart[item.Key] = item.Value.totalValue;
        }
    }

    public void Skip() {
        index = id + 1;
    }

    /// <summary>
    /// At game over: the current mission is completed when all its requirements are met.
    /// </summary>
    public static void CheckGameOver() {
        justCompleted = null;
        Mission mission = current;
        if (mission == null) return;

        if (mission.requirements == null) mission.requirements = parseDescription(mission.description);
        for (int i = 0; i < mission.requirements.Length; i++) {
            if (!Met(mission.requirements[i])) return;
        }
        justCompleted = mission;
        index = mission.id + 1;
    }

    static bool Met(MissionRequirement requirement) {
        Var var = VarManager.lookup[requirement.type];
        int value = var.totalValue;
        if (requirement.singleGame) {
            value = var.lastValue;
        } else if (requirement.singleSession) {
            value -= totalsAtStart[requirement.type];
        }

        int compared = value.CompareTo(requirement.requirement);
        switch (requirement.sign) {
            case ">=": return compared >= 0;
            case ">": return compared > 0;
            case "==": return compared == 0;
            case "<=": return compared <= 0;
            case "<": return compared < 0;
        }
        return false;
    }
}

/// <summary>
/// A requirement that Game's parser fills in from a mission's description.
/// </summary>
public class MissionRequirement : UnlockableRequirement {
    public MissionRequirement() : base(new Dictionary<string, object>()) { }
}

/// <summary>
/// Earned once, when all its requirements are fulfilled, and reported then.
/// </summary>
public class Achievement : SettingsBase {
    [Setting("id")]
    public string id;
    [Setting("requirements")]
    public UnlockableRequirement[] requirements;

    public Achievement(Dictionary<string, object> source) : base(source) { }

    public static void CheckAll() {
        foreach (var achievement in BackBone.settings.achievements) {
            if (EncryptedPlayerPrefs.GetInt("achievement_" + achievement.id, 0) == 1) continue;

            bool earned = true;
            for (int i = 0; i < achievement.requirements.Length; i++) {
                earned &= achievement.requirements[i].fullFilled;
            }
            if (!earned) continue;

            EncryptedPlayerPrefs.SetInt("achievement_" + achievement.id, 1);
            Social.ReportProgress(achievement.id, 100, (bool success) => { });
        }
    }
}

public class MissionBox : BaseClass {
    void OnEnable() {
        if (Mission.current == null) {
            gc.SetActive(false);
            return;
        }
        tmp.text = Translations.TryTranslation("mission_" + (Mission.index + 1));
    }
}
}
