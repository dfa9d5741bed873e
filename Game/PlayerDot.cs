/*
 * Controls the player dot and the camera it drives. A tap launches the dot upward, and contact
 * with a MovingDot scores a normal or perfect hit, stops it and moves the camera target, while
 * that target keeps climbing on its own. Leaving the view below or above calls Die, which may
 * offer one respawn through a reward dialog before ReallyDie ends the game. StartPlay resets the
 * per-game counters and places both dots.
 */
using UnityEngine;
using Spine;

public class PlayerDot : BaseClass {

    public float rotate;

    private bool moving;

    private float speed;
    /// <summary>
    /// camY is the height the camera (mct) eases toward. It rises at camSpeed per second, and
    /// camSpeed grows with each hit.
    /// </summary>
    private float camY;
    private float camSpeed = 0.5f;
    public Transform top;
    public Anchor bottom;
    public ParticleSystem debris;

    public BaseClass explosion;

    public ColorFader instructions1, instructions2, instructions3, instructions4;

    public bool firstHit = true;
    public ParticleSystem trail;

    private bool started;
    private bool dying;

    public MovingDot dot;

    public int perfectCount;
    public int hitCount;


    public AudioSource hit;
    public AudioSource hitPerfect;
    public AudioSource death;
    public AudioSource launch;

    public bool inputEnabled;

    public int respawnCounter = 0;
    /// <summary>
    /// Where a respawn puts the player; updated on each launch and each hit.
    /// </summary>
    private Vector2 respawn_position;

    public Button pauseButton;

    public static PlayerDot instance;

    private void StartPlay() {
        instance = this;
        respawnCounter = 0;
        dying = false;
        perfectCount = 0;
        hitCount = 0;

        if (BackBone.instance != null && BackBone.instance.playing) {
            if(Mission.index != 0 && Mission.current != null && Mission.active) {
                instructions1.gc.SetActive(false);
                instructions2.gc.SetActive(false);
                instructions3.gc.SetActive(false);
                instructions4.gc.SetActive(false);
            }
            explosion.gc.SetActive(false);
            // bottom is refreshed first so its position matches the camera before use. The player
            // is placed 6 units above the bottom anchor at camY, and the target 6 or 7 units above
            // that (integer Random.Range).
            bottom.LateUpdate();
            float dy = mct.position.y - bottom.tc.position.y;
            float y = camY - dy + 6f;
            tc.position = new Vector3(0f, y, 0);
            dot.tc.position = new Vector3(Mathf.Sin(BackBone.time * dot.speed) * 5f, y + Random.Range(6, 8), 0f);
            dot.yPos = dot.tc.position.y;
        }
    }

    void Update () {
        if (!BackBone.instance.playing) return;

        if (rotate != 0) {
            tc.eulerAngles += new Vector3(0f, 0f, rotate * BackBone.deltaTime);
        }

        if (started) {
            // Elapsed play time in milliseconds since the first launch.
            Game.ms = (int)Mathf.Round((Time.time - Game.instance.startTime) * 1000f);
            camY += BackBone.deltaTime * camSpeed;

            Game.instance.mission.tc.localPosition = Vector3.Lerp(Game.instance.mission.tc.localPosition, new Vector3(0f, -2f, 0f), BackBone.deltaTime * 10f);
        }

        if (!moving) {
            // Taps over the pause button are ignored, and so are taps while Pause has input
            // disabled.
            if (Input.GetMouseButtonDown(0)
                && inputEnabled
                && !pauseButton.isOver) {
                // start moving
                launch.Play();

                Game.taps++;

                // The first launch starts the clock and fades the instructions out.
                if (!started) {
                    Game.instance.startTime = Time.time;
                    trail.enableEmission = true;
                    instructions1.fadeAlphaTo = 0f;
                    instructions2.fadeAlphaTo = 0f;
                    instructions3.fadeAlphaTo = 0f;
                    instructions4.fadeAlphaTo = 0f;
                }

                Game.instance.perfectHitTimer = 0f;
                Game.instance.perfectHit.speed = 20f;
                Game.instance.perfectHit2.speed = 20f;
                moving = true;
                started = true;

                // games is set to 1, not incremented, marking that this game was played.
                Game.games = 1;

                debris.enableEmission = true;

                respawn_position = tc.position;
            }

            // While standing still, the player dies once the rising camera brings the bottom
            // anchor within 1.5 units.
            if (tc.position.y < bottom.tc.position.y + 1.5f) {
                // die
                Die();
            }
        } else {
            // Speed eases toward 1, so the dot climbs at up to 40 units per second; passing within
            // 1.5 of top without a hit is a death.
            speed = Mathf.Lerp(speed, 1f, BackBone.deltaTime * 10f);
            tc.position += new Vector3(0f, speed * BackBone.deltaTime * 40f, 0f);

            if (tc.position.y > top.position.y - 1.5f) {
                Die();
            }
        }

        // The camera eases toward camY every frame, moving or not.
        mct.position = Vector3.Lerp(mct.position, new Vector3(0f, camY, mct.position.z), BackBone.deltaTime * 10f);

        if (Time.timeScale == 1f) inputEnabled = true;
    }

    void OnTriggerEnter2D(Collider2D c) {
        MovingDot d = c.GetComponent<MovingDot>();
        if (d != null) {
            bool perfectHit = false;
            // A hit is perfect when the target is within 0.28 of x = 0, the column the player sits
            // in.
            if (Mathf.Abs(d.tc.position.x) < 0.28f) {
                perfectHit = true;
                Game.perfectHits++;
                Game.instance.perfectHit.speed = 8f;
                Game.instance.perfectHit2.speed = 8f;
                Game.instance.perfectHitTimer = 1.5f;
                ColorManager.instance.Flash();
                perfectCount++;
                // perfectHitsCombo keeps the longest run of consecutive perfect hits, and a normal
                // hit resets the run.
                if (perfectCount > Game.perfectHitsCombo) {
                    Game.perfectHitsCombo = perfectCount;
                }
                hitPerfect.Play();
            } else {
                hit.Play();
                perfectCount = 0;
            }

            hitCount++;

            launch.Stop();

            d.Reposition(perfectHit);
            moving = false;

            debris.enableEmission = false;

            // camY is chosen so the player ends up 6 units above the bottom anchor, the inverse of
            // the placement in StartPlay.
            bottom.LateUpdate();
            float dy = mct.position.y - bottom.tc.position.y;
            camY = tc.position.y + dy - 6f;
            respawn_position = tc.position;

            // Each hit speeds the camera by 0.02 per second, up to 1.8; starting from 0.5, the cap
            // is reached after 65 hits.
            camSpeed += 0.02f;
            if (camSpeed > 1.8f) camSpeed = 1.8f;

            FadeOnImpact.Impact(false);

            if (perfectHit) {

                // A perfect hit is worth 2 plus the combo length, plus 2 on the first hit; e.g. a
                // perfect first hit gives 2 + 1 + 2 = 5, and a later third perfect in a row also
                // gives 5.
                Game.score += 2 + perfectCount + (firstHit ? 2 : 0);
                if (perfectCount == 1) {
                    if (firstHit) {
                        Game.perfectStarts = 1;
                        Game.instance.perfectHit.tmp.text = Translations.instance.translations["perfect_start"];
                    } else {
                        Game.instance.perfectHit.tmp.text = Translations.instance.translations["perfect_hit"];
                    }
                } else {
                    Game.instance.perfectHit.tmp.text = Translations.instance.translations["perfect_hit_combo"].Replace("[a]", perfectCount.ToString());
                }
                // The literal 3 in the points text is replaced by the points just earned.
                Game.instance.perfectHit2.tmp.text = Translations.instance.translations["perfect_hit_pts"].Replace("3", (2 + perfectCount + (firstHit? 2 : 0)).ToString());
            } else {
                Game.score++;
            }

            firstHit = false;
        }
    }

    void Die() {
        // dying makes Die run only once per life, and Respawn clears it.
        if (dying) return;

        dying = true;

        death.Play();

        FadeOnImpact.Impact(true);

        BaseClass explosion = GameObject.Instantiate(this.explosion.gameObject).GetComponent<BaseClass>();
        // The explosion is a detached copy, so it outlives the player object being deactivated.
        explosion.tc.parent = null;
        explosion.tc.position = this.explosion.tc.position;
        explosion.gc.SetActive(true);

        // true respawns the player, false ends the game.
        var routine = new System.Action<bool>((result) => {
            if (result) {
                Respawn();
            } else {
                ReallyDie();
            }
        });


        bool ad = false;
        // A second chance is offered at most once per game, after at least 5 hits, and only when
        // reward prompts are enabled and due.
        if (!AdManager_Old.instance.DisableRV && AdManager_Old.timeToDisplayReward && respawnCounter < 1 && hitCount >= 5) {
            AdManager_Old.timeSinceLastRewardAsk = 0;
            ad = true;

            // If ads were removed, option 0 respawns without a video; otherwise option 0 plays a
            // rewarded video whose result decides. Any other answer, including a timeout's -1,
            // ends the game.
            if (BackBone.adsDisabled) {
                Game.instance.dialog_RV.Show(result => routine(result == 0));
            } else {
                Game.instance.dialog_RV.Show(b => {
                    if (b == 0) {
                        AdManager_Old.instance.ShowRewarded(routine);
                    } else {
                        routine(false);
                    }
                });
            }
        }

        if (!ad) routine(false);
    }

    /// <summary>
    /// Returns to the last launch or hit point without launching, and snaps the camera straight to
    /// the matching camY instead of easing, refreshing bottom before and after.
    /// </summary>
    void Respawn() {
        dying = false;
        respawnCounter++;
        moving = false;
        tc.position = new Vector3(respawn_position.x, respawn_position.y, tc.position.z);
        bottom.LateUpdate();
        camY = tc.position.y + mct.position.y - bottom.tc.position.y - 6f;
        mct.position = new Vector3(0f, camY, mct.position.z);
        bottom.LateUpdate();
    }
    
    void ReallyDie() {
        // The player is deactivated first, so CoDie is started on the Game instance, because Unity
        // cannot start a coroutine on an inactive object.
        gc.SetActive(false);
        Game.ms = (int)Mathf.Round((Time.time - Game.instance.startTime) * 1000f);
        // Each finished game counts as one use of the current theme, stored through
        // UnlockableItem.used.
        Game.instance.theme.used++;
        BackBone.instance.GameOver(0.5f);
        Game.instance.StartCoroutine(Game.instance.CoDie());
    }
}
