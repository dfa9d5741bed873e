/*
 * Central game controller: it holds the tamper-checked score and the session statistics, reacts to
 * score changes with record and average labels, and wires global callbacks during Awake and Start
 * (reload colours, share text, mission parsing, billing and ads). Play reads the score history
 * from VarManager to set the thresholds that the score setter compares against, then broadcasts
 * StartPlay. PlayerDot changes the score and counters during play and starts CoDie after the final
 * death, while GameOver hides the board and shows an ad. Score state is static, and the scene's
 * object is published in instance only by Start.
 */
using UnityEngine;

using Spine;

using System;
using System.Collections;
using System.Collections.Generic;

using TMPro;

using Umbrella.Advertising;
using Umbrella.Billing;
using Umbrella.UniPlug;

public class Game : BaseClass {

    public static Game instance;

    public InlineDialog dialog_RV;
    public InlineDialog dialog_RespawnFree;

    /// <summary>
    /// The score is never stored plainly: _ch1 and _ch2 are random parts that sum to it, and _score
    /// holds it offset by the random _ch3, so both encodings must agree when it is read.
    /// </summary>
    private static int _score;
    private static int _ch1;
    private static int _ch2;
    private static int _ch3;
    [VarAttribute("score", "Sore")]
    public static int score {
        get {
            // check if checksum is fine
            if (_ch1 + _ch2 != _score - _ch3) {
                _score = 0; // this way they get 0 points for trying to hack
                _ch3 = 0; // in case they deobfuscate our score, they stil have to get 0
            }
            // Example: setting 7 with _ch1 = 3 and _ch3 = -5 stores _ch2 = 4 and _score = 2; the
            // check compares 3 + 4 with 2 - (-5), both 7, and 7 is returned.
            return _score - _ch3;
        }
        set {
            // Assigning 0 changes no label but still reaches the encoding below. For other values
            // the branches are tried in priority order (all-time record, today's record, then
            // exact matches with the average, the last score and today's average) and only the
            // first match shows its label.
            if (value == 0) {

            } else if (value >= instance.newRecord && instance.newRecord != 0) {
                // Reaching newRecord (previous high + 1, set in Play) fires once: zeroing
                // newRecord and newRecordToday disables both record branches for the rest of the
                // game, since each needs a non-zero threshold.
                instance.newRecordObject.gc.SetActive(true);
                ColorManager.instance.Flash();
                instance.scoreLabel.tmp.text = Translations.instance.translations["new_record"];
                instance.scoreLabel.fadeAlphaTo = 1f;
                // Alpha is reset to 0 while the target is 1, so the label fades in again even if
                // it was already showing.
                instance.scoreLabel.cf.color.alpha = 0f;
                instance.newRecord = 0;
                instance.newRecordToday = 0;
                instance.record.PlayDelayed(0.2f);
            } else if (value >= instance.newRecordToday && instance.newRecordToday != 0) {
                instance.scoreLabel.tmp.text = Translations.instance.translations["todays_record"];
                instance.scoreLabel.fadeAlphaTo = 1f;
                instance.scoreLabel.cf.color.alpha = 0f;
                instance.newRecordToday = 0;
            } else if (value == instance.average) {
                instance.scoreLabel.tmp.text = Translations.instance.translations["your_average"];
                instance.scoreLabel.fadeAlphaTo = 1f;
                instance.scoreLabel.cf.color.alpha = 0f;
            } else if (value == instance.prevScore) {
                instance.scoreLabel.tmp.text = Translations.instance.translations["last_score"];
                instance.scoreLabel.fadeAlphaTo = 1f;
                instance.scoreLabel.cf.color.alpha = 0f;
            } else if (value == instance.averageToday) {
                instance.scoreLabel.tmp.text = Translations.instance.translations["todays_average"];
                instance.scoreLabel.fadeAlphaTo = 1f;
                instance.scoreLabel.cf.color.alpha = 0f;
            } else {
                // Any other score fades the label out.
                instance.scoreLabel.fadeAlphaTo = 0f;
            }
            // generate garbage, but also save a copy of the clean score for comparison
            _ch1 = UnityEngine.Random.Range(-10000, 10000);
            _ch2 = value - _ch1;
            _ch3 = UnityEngine.Random.Range(-10000, 10000);
            _score = value + _ch3;
            // The score text is skipped while instance is still unset, but the label branches
            // above read instance unconditionally.
            if (instance != null) {
                instance.scoreText.text = value.ToString();
            }
        }
    }
    [VarAttribute("games", "Games Played")]
    public static int games = 1;
    [VarAttribute("sessions", "Sessions", false, 1)]
    public static int sessions = 1;
    [VarAttribute("perfect_hit", "Perfect Hits")]
    public static int perfectHits = 0;
    [VarAttribute("perfect_start", "Perfect Starts")]
    public static int perfectStarts = 0;
    [VarAttribute("perfect_hit_combo", "Perfect Hits Combo")]
    public static int perfectHitsCombo = 0;
    [VarAttribute("taps", "Taps")]
    public static int taps = 0;
    [VarAttribute("milliseconds", "Milliseconds", unit: "ms")]
    public static int ms = 0;

    public TextMeshPro scoreText;
    public ColorFader scoreLabel;
    public BaseClass stars;
    public BaseClass newRecordObject;
    public MissionBox mission;
    public ColorFader missionCompleted;
    public ColorFader missionCompleted2;
    public ColorFader missionCompleted3;
    public AudioSource record;

    /// <summary>
    /// Thresholds filled in by Play from the stored score history; for newRecord and
    /// newRecordToday, 0 means no record message.
    /// </summary>
    public int prevScore;
    public int average;
    public int newRecord;
    public int averageToday;
    public int newRecordToday;

    /// <summary>
    /// Seconds left to show the perfect-hit labels. PlayerDot sets it to 1.5 on a perfect hit and
    /// clears it on each launch, and Update counts it down.
    /// </summary>
    public float perfectHitTimer;
    public ColorFader perfectHit;
    public ColorFader perfectHit2;

    public float startTime;
    public PlayerDot player;
    public BaseClass playerGlow;
    public MovingDot moving;
    public BaseClass movingGlow;
    public UnlockableItem theme;

    /// <summary>
    /// Seeds the encoded score so it reads 0: _ch1 + _ch2 is 0 and _score - _ch3 is 0.
    /// </summary>
    void Awake () {
        _ch1 = UnityEngine.Random.Range(-10000, 10000);
        _ch2 = -_ch1;
        _ch3 = UnityEngine.Random.Range(-10000, 10000);
        _score = _ch3; // 0 + _ch3

        // On reload, the current palette is copied back from the defaults field by field, then a
        // flash is played.
        BackBone.OnReload = delegate {
            ColorManager.instance.current.bg1 = ColorManager.instance.defaultColor.bg1;
            ColorManager.instance.current.bg2 = ColorManager.instance.defaultColor.bg2;
            ColorManager.instance.current.fg1 = ColorManager.instance.defaultColor.fg1;
            ColorManager.instance.current.fg2 = ColorManager.instance.defaultColor.fg2;
            ColorManager.instance.current.fg3 = ColorManager.instance.defaultColor.fg3;
            ColorManager.instance.Flash();
        };

        // The share text falls back to a plain invitation until at least one score has been
        // recorded.
        TwitterWrapper.GetMessage = () => {
            if (VarManager.lookup["score"].valueCount == 0) {
                return "Check out #BoomDots";
            } else {
                return "Awesome! I scored " + VarManager.lookup["score"].lastValue + " points in #BoomDots";
            }
        };
        TwitterWrapper.GetImage = () => {
            return ImageComposer.instance.GetImage();
        };
        TwitterWrapper.GetLink = () => {
            return BackBone.settings.website;
        };

        // Turns a mission sentence into one requirement, always compared with >=. The first word
        // picks the statistic, the first integer after it is the target, and the last word sets
        // the scope. Example: "Get 3 perfect hits in a row" gives type perfect_hit_combo, target 3
        // and singleGame.
        Mission.parseDescription = (s) => {
            string[] split = s.Split(' ');
            MissionRequirement req = new MissionRequirement();

            // An unrecognised first word leaves type unset.
            if (split[0] == "Score") req.type = "score";
            if (split[0] == "Play") req.type = "games";
            if (split[0] == "Get") {
                if (split[split.Length - 1] == "row") {
                    req.type = "perfect_hit_combo";
                    req.singleGame = true;
                } else {
                    req.type = "perfect_hit";
                }
            }

            int requirement = 0;
            // TryParse writes 0 when it fails, so a sentence without a number gives a requirement
            // of 0.
            for (int i = 1; i < split.Length; i++) {
                if (int.TryParse(split[i], out requirement)) break;
            }

            req.requirement = requirement;
            req.sign = ">=";

            if (split[split.Length - 1] == "game") req.singleGame = true;

            if (split[split.Length - 1] == "session") req.singleSession = true;

            return new MissionRequirement[] { req };
        };
    }

    void Start () {
        Unlockable unlockable = Unlockable.lookup["themes"];
        theme = unlockable.current;
        // The colour index steps up by one for every 10 points and falls back to the selected
        // theme after death; e.g. score 23 with selected 1 gives 2 + 1 = 3.
        ColorManager.instance.colorSelect = () => {
            return (hasDied ? 0 : (int)Mathf.Floor(score / 10f)) + unlockable.selected;
        };

        newRecordObject.gc.SetActive(false);
        // The score setter reads instance in every non-zero branch, so it must not receive a
        // non-zero value before this runs.
        instance = this;
        // When the scene loads without play running, the board and stars stay hidden; Play later
        // re-enables the stars.
        if (!BackBone.instance.playing) {
            gc.SetActive(false);
            stars.gc.SetActive(false);
        }
        BackBone.instance.tc.parent = mct;

        UniPlug.Manager.Init();

        if (VarManager.lookup["games"].totalValue == 0 && !BackBone.adsDisabled) {
        }

        // Purchase callbacks only set global flags; AdManager.Initialize below receives
        // adsDisabled as it is at this moment.
        Dictionary<string, BillingProduct> myProducts =
                new Dictionary
                    <string, BillingProduct>{
                        { "boomdots.remove_ads", new BillingProduct("boomdots.remove_ads", "Remove Ads", false,
                            (BillingProduct product) => {
                                BackBone.adsDisabled = true;
                            })
                        },
                        { "boomdots.unlock_themes", new BillingProduct("boomdots.unlock_themes", "Unlock Themes", false,
                            (BillingProduct product) => {
                                BackBone.themesUnlocked = true;
                            })
                        }
                    };

        BillingManager.Initialize(
            string.Empty,
            myProducts,
            (Umbrella.Billing.InitResult result) => {
                Debug.Log("Billing manager initialized : " + result);
            });

        AdManager.Initialize(
            BackBone.adsDisabled,
            (Umbrella.Advertising.InitResult success) => {
                Debug.Log("AdManager initialized : " + success);
            });
    }

    /// <summary>
    /// autoStarted suppresses the flash. Sprites are loaded by name: images[0] for the player,
    /// images[1] for the moving dot, and the same names with _Glow for their glows.
    /// </summary>
    private void Play(bool autoStarted) {
        if (!autoStarted) ColorManager.instance.Flash();

        theme = Unlockable.lookup["themes"].current;
        player.sc.sprite = Resources.Load<Sprite>(theme.images[0]);
        moving.sc.sprite = Resources.Load<Sprite>(theme.images[1]);
        playerGlow.sc.sprite = Resources.Load<Sprite>(theme.images[0] + "_Glow");
        movingGlow.sc.sprite = Resources.Load<Sprite>(theme.images[1] + "_Glow");
        // Only a theme without a trail changes the trail object here; nothing in this method turns
        // it back on.
        if (!theme.trail) {
            player.trail.gameObject.SetActive(false);
        }

        player.rotate = theme.rotatePlayer;
        moving.rotate = theme.rotateEnemy;
        moving.turn = theme.turn;

        // BroadcastMessage calls StartPlay on every component of this object and its children.
        BroadcastMessage("StartPlay");

        // The mission box is hidden at mission index 0 or when no mission is active.
        if (Mission.index == 0 || ! Mission.active) {
            mission.gc.SetActive(false);
        }

        startTime = Time.time;
        prevScore = VarManager.lookup["score"].lastValue;
        average = Mathf.FloorToInt(VarManager.lookup["score"].averageValue);
        averageToday = Mathf.FloorToInt(VarManager.lookup["score"].averageValueToday);
        // Thresholds sit one above the previous highs, so matching the old high shows nothing and
        // beating it shows the record label; e.g. highest 12 gives newRecord 13. A high of 0
        // yields 1, which becomes 0 and disables the message.
        newRecord = VarManager.lookup["score"].highestValue + 1;
        if (newRecord == 1) newRecord = 0; // if latest record was 0, just forget it
        newRecordToday = VarManager.lookup["score"].highestValueToday + 1;
        if (newRecordToday == 1) newRecordToday = 0; // if latest record was 0, just forget it

        stars.gc.SetActive(true);

        // hide banner
        AdManager_Old.instance.HideBanner();
    }

    bool hasDied;
    /// <summary>
    /// Pause only blocks input; PlayerDot.Update turns input back on whenever Time.timeScale is 1.
    /// </summary>
    private void Pause() {
        player.inputEnabled = false;
    }

    private void Resume() {

    }

    private void GameOver() {
        // From here on, the colour selector ignores the score.
        hasDied = true;
        ColorManager.instance.Flash();
        gc.SetActive(false);
        stars.gc.SetActive(false);

        // show ad
        AdManager_Old.instance.ShowAd();

        if (Application.isEditor) {
            Debug.Log(perfectHits + " " + score + " " + taps);
        }
    }

    private void Exit() {
        // Time is frozen while the confirmation is open and restored whatever the answer; button 0
        // reloads the scene with no delay.
        Time.timeScale = 0f;
        DialogWrapper.Confirm(Translations.instance.translations["warning"], Translations.instance.translations["exit_confirmation"], Translations.instance.translations["yes"], Translations.instance.translations["no"], (int btn) => {
            Time.timeScale = 1f;
            if (btn == 0) {
                BackBone.instance.Reload(0f);
            }
        });
    }

    private void Update () {
        // The labels stay faded in while the timer is positive; it counts down with
        // BackBone.deltaTime like the rest of the game.
        if (perfectHitTimer > 0) {
            perfectHit.fadeAlphaTo = 1f;
            perfectHit2.fadeAlphaTo = 1f;
            perfectHitTimer -= BackBone.deltaTime;
        } else {
            perfectHit.fadeAlphaTo = 0f;
            perfectHit2.fadeAlphaTo = 0f;
        }
    }

    /// <summary>
    /// Yields one frame at a time until BackBone has finished writing, and only then checks
    /// Mission.justCompleted.
    /// </summary>
    public IEnumerator CoDie() {
        // wait until game is saved
        while (BackBone.instance.writing) {
            yield return 0;
        }
        if (Mission.justCompleted != null) {
            // A completed mission adds 1.5 to gameOverDelay while the three mission labels fade
            // in; the title key uses the one-based number, e.g. id 0 reads mission_1.
            BackBone.instance.gameOverDelay += 1.5f;
            missionCompleted.fadeAlphaTo = 1f;
            missionCompleted2.fadeAlphaTo = 1f;
            missionCompleted3.fadeAlphaTo = 1f;
            missionCompleted2.tmp.text = Translations.instance.translations["mission_" + (Mission.justCompleted.id + 1)];
        }
    }
}
