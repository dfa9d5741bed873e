namespace Spine {
/// <summary>
/// Counts of new things to look at, by name.
/// </summary>
public static class Badge {
    public static int Get(string name) {
        return EncryptedPlayerPrefs.GetInt("badge_" + name, 0);
    }

    public static void Set(string name, int count) {
        EncryptedPlayerPrefs.SetInt("badge_" + name, count);
    }
}
}
