/*
 * Loads Resources/settings.json once per process into the static Settings. It then runs the game's
 * flow from a MonoBehaviour: Start shows the Home screen or, after a Reload that asked for it,
 * starts play at once. Play hides the screens and wakes the Game object. GameOver waits, stores
 * the game's values, checks missions, unlockables and achievements, saves the encrypted var store,
 * and only then shows the GameOver screen. Screens are direct children of this object, and a stack
 * of the shown ones lets Back return to the previous one. Buttons reach all of this through the
 * static action methods at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using Prime31;

namespace Spine {
/// <summary>
/// The game's settings as Resources/settings.json gives them.
/// </summary>
public class Settings : SettingsBase {
    [Setting("website")]
    public string website;
    [Setting("store", true)]
    public string store;
    [Setting("unlockables")]
    public Unlockable[] unlockables;
    [Setting("missions")]
    public string[] missions;
    [Setting("achievements")]
    public Achievement[] achievements;

    /// <summary>
    /// The source is the dictionary that Read builds from settings.json in BackBone.Awake, passed
    /// unchanged to SettingsBase.
    /// </summary>
    public Settings(Dictionary<string, object> source) : base(source) { }
}

/// <summary>
/// Runs the game: the settings and saved data, the screens under it, play, game over, saving and
/// reloading.
/// </summary>
public class BackBone : BaseClass {
    /// <summary>
    /// Every Awake sets this, so after a scene reload it points at the new BackBone; the static
    /// button actions all go through it.
    /// </summary>
    public static BackBone instance;
    public static Settings settings;
    public static Action OnReload;

    /// <summary>
    /// Static fields outlive a scene reload. loaded keeps settings from being parsed again.
    /// playOnLoad carries a "Reload play" request into the next Start. paused keeps one pause from
    /// storing and saving twice.
    /// </summary>
    static bool loaded;
    static bool playOnLoad;
    static bool paused;

    /// <summary>
    /// playing stays true from Play until the delayed game-over step runs; writing is true while
    /// GameOver is storing and saving.
    /// </summary>
    public bool playing;
    public bool writing;
    /// <summary>
    /// This is an extra wait before the GameOver screen, added after the save; DoGameOver sets it
    /// back to 0, so it applies to one game only.
    /// </summary>
    public float gameOverDelay;
    public Game game;

    /// <summary>
    /// A stack of the screens pushed by ShowScreen, newest last; Back pops it and HideScreens
    /// empties it.
    /// </summary>
    List<Screen> shown = new List<Screen>();

    public static float deltaTime {
        get { return Time.deltaTime; }
    }

    public static float time {
        get { return Time.time; }
    }

    public static bool adsDisabled {
        // Stored as 1 or 0; a missing key reads as false.
        get { return EncryptedPlayerPrefs.GetInt("ads_disabled", 0) == 1; }
        set { EncryptedPlayerPrefs.SetInt("ads_disabled", value ? 1 : 0); }
    }

    public static bool themesUnlocked {
        get { return EncryptedPlayerPrefs.GetInt("themes_unlocked", 0) == 1; }
        set {
            EncryptedPlayerPrefs.SetInt("themes_unlocked", value ? 1 : 0);
            // Setting true marks every item of every loaded unlockable as unlocked at once;
            // setting false only clears the flag and relocks nothing.
            if (!value) return;
            foreach (var unlockable in Unlockable.lookup.Values) {
                for (int i = 0; i < unlockable.items.Length; i++) {
                    unlockable.items[i].unlocked = true;
                }
            }
        }
    }

    public static bool rated {
        get { return EncryptedPlayerPrefs.GetInt("rated", 0) == 1; }
        set { EncryptedPlayerPrefs.SetInt("rated", value ? 1 : 0); }
    }

    /// <summary>
    /// Replaces each {key} by the entry of that key.
    /// </summary>
    public static string Parse(string value, Dictionary<string, string> dictionary) {
        if (value == null) return null;
        // Keys are replaced one after another in the dictionary's order, and placeholders with no
        // entry stay as written; for example "Best {score}" with score = 12 gives "Best 12".
        foreach (var item in dictionary) {
            value = value.Replace("{" + item.Key + "}", item.Value);
        }
        return value;
    }

    public static void RateApp() {
        // The flag is set before the store address from settings is opened.
        rated = true;
        Application.OpenURL(settings.store);
    }

    void Awake() {
        instance = this;
        // After a scene reload only instance is updated; the loaded flag skips the one-time setup.
        if (loaded) return;
        loaded = true;

        // The text is parsed with System.Text.Json and turned by Read into plain dictionaries and
        // lists; a root that is not a JSON object makes the cast throw.
        settings = new Settings((Dictionary<string, object>)Read(JsonDocument.Parse(Resources.Load<TextAsset>("settings").text).RootElement));
        Translations.instance = new Translations();
        VarManager.Initialize();
        Mission.Load(settings.missions);
        for (int i = 0; i < settings.unlockables.Length; i++) {
            // Each unlockable is given its index in the settings array.
            settings.unlockables[i].Initialize(i);
        }
    }

    /// <summary>
    /// JSON as SettingsBase reads it: strings, bools, longs, doubles, lists and dictionaries.
    /// </summary>
    static object Read(JsonElement element) {
        switch (element.ValueKind) {
            case JsonValueKind.Object:
                var dictionary = new Dictionary<string, object>();
                foreach (var property in element.EnumerateObject()) dictionary[property.Name] = Read(property.Value);
                return dictionary;
            case JsonValueKind.Array:
                var list = new List<object>();
                foreach (var item in element.EnumerateArray()) list.Add(Read(item));
                return list;
            case JsonValueKind.String:
                return element.GetString();
            // Numbers that fit in a long come back as long and others as double: 3 gives 3L, while
            // 3.5 and 1e30 give doubles.
            case JsonValueKind.Number:
                long number;
                if (element.TryGetInt64(out number)) return number;
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
        }
        // JSON null, and any kind not handled above, gives null; for repeated property names the
        // last value wins in the dictionary.
        return null;
    }

    void Start() {
        // A "Reload play" button sets playOnLoad, so the fresh scene skips Home and starts a game
        // with autoStarted true.
        if (playOnLoad) {
            playOnLoad = false;
            Play(true);
        } else {
            HideScreens();
            ShowScreen("Home");
        }
    }

    public void Play(bool autoStarted) {
        playing = true;
        VarManager.ResetPlay();
        HideScreens();
        // The Game object is activated before it gets the Play message carrying autoStarted.
        game.gc.SetActive(true);
        game.SendMessage("Play", autoStarted);
    }

    public void GameOver(float delay) {
        // writing is raised at once, before the delay, and lowered only after the save.
        writing = true;
        StartCoroutine(DoGameOver(delay));
    }

    IEnumerator DoGameOver(float delay) {
        yield return new WaitForSeconds(delay);
        // Values are stored before missions, unlockables and achievements are checked, and all of
        // it is saved before the screen changes.
        playing = false;
        VarManager.StoreValuesGameOver();
        Mission.CheckGameOver();
        Unlockable.CheckAll();
        Achievement.CheckAll();
        Save();
        writing = false;

        // Waits one frame after the save and then gameOverDelay more seconds before telling the
        // game and showing GameOver.
        yield return null;
        yield return new WaitForSeconds(gameOverDelay);
        game.SendMessage("GameOver");
        ShowScreen("GameOver");
        // The review dialog is asked for only when DialogWrapper.RatePopup returns true.
        if (DialogWrapper.RatePopup()) {
            EtceteraAndroid.askForReviewNow(Translations.TryTranslation("rate_title"), Translations.TryTranslation("rate_message"));
        }
        gameOverDelay = 0f;
    }

    static void Save() {
        // The whole var store is written as one encrypted CSV string under var_store;
        // PlayerPrefs.Save writes it to disk.
        PlayerPrefs.SetString("var_store", Encryption.Encrypt(VarStore.GetCSV()));
        PlayerPrefs.Save();
    }

    public void Reload(float delay) {
        StartCoroutine(DoReload(delay));
    }

    IEnumerator DoReload(float delay) {
        yield return new WaitForSeconds(delay);
        // OnReload handlers run before the current scene is loaded again.
        if (OnReload != null) OnReload();
        Application.LoadLevel(Application.loadedLevel);
    }

    public void ShowScreen(string name) {
        // Hides only the top screen and leaves it on the stack so Back can return to it. It then
        // pushes and shows every direct child named name; no match leaves nothing shown, and two
        // matches push both.
        if (shown.Count > 0) shown[shown.Count - 1].Hide();
        for (int i = 0; i < tc.childCount; i++) {
            Screen screen = tc.GetChild(i).GetComponent<Screen>();
            if (screen != null && screen.gc.name == name) {
                shown.Add(screen);
                screen.Show();
            }
        }
    }

    public void Back() {
        // With one screen or none on the stack it does nothing.
        if (shown.Count < 2) return;
        shown[shown.Count - 1].Hide();
        shown.RemoveAt(shown.Count - 1);
        shown[shown.Count - 1].Show();
    }

    void HideScreens() {
        // Hides every Screen child, even ones not on the stack, and forgets the history.
        for (int i = 0; i < tc.childCount; i++) {
            Screen screen = tc.GetChild(i).GetComponent<Screen>();
            if (screen != null) screen.Hide();
        }
        shown.Clear();
    }

    /// <summary>
    /// Leaving the game ends its session: the per-session values are stored once and saved.
    /// </summary>
    void OnApplicationPause(bool pause) {
        // Resuming clears paused and resets the resume values. Pausing stores and saves only once
        // until the next resume.
        if (!pause) {
            paused = false;
            VarManager.ResetResume();
        } else if (!paused) {
            paused = true;
            VarManager.StoreValuesPaused();
            Save();
        }
    }

    void OnApplicationQuit() {
        // Quitting is treated as a pause, so a quit right after a pause does not store or save
        // again.
        OnApplicationPause(true);
    }

    [Button.ActionAttribute]
    public static void Play(Button button, string parameter) {
        // Starts a game with autoStarted false; button and parameter are not used.
        instance.Play(false);
    }

    /// <summary>
    /// The parameter "play" starts the next game as soon as the scene is back.
    /// </summary>
    [Button.ActionAttribute]
    public static void Reload(Button button, string parameter) {
        // Any other parameter, including an empty one, reloads to the Home screen.
        playOnLoad = parameter == "play";
        instance.Reload(0f);
    }

    [Button.ActionAttribute]
    public static void Show(Button button, string parameter) {
        instance.ShowScreen(parameter);
    }

    [Button.ActionAttribute]
    public static void Back(Button button, string parameter) {
        instance.Back();
    }
}
}
