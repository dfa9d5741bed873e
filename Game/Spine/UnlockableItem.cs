/*
 * One selectable item of an Unlockable group, such as a theme, read from a settings dictionary.
 * Initialize must be called with its index and group before used or the unlock checks, since both
 * build their storage keys from the group id and the item id. An item is unlocked by the global
 * themesUnlocked flag, by a saved flag, or automatically once every requirement is fulfilled; the
 * automatic path also saves the flag and raises the group's badge count.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Spine { 
public class UnlockableItem : SettingsBase {
    [Setting("turn")]
    public bool turn;
    [Setting("rotate-player")]
    public int rotatePlayer;
    [Setting("rotate-enemy")]
    public int rotateEnemy;
    [Setting("trail")]
    public bool trail;
    [Setting("name")]
    public string name;
    [Setting("unlocked")]
    public bool unlocked;
    [Setting("auto-unlock")]
    public bool autoUnlock;
    [Setting("requirements")]
    public UnlockableRequirement[] requirements;
    [Setting("images")]
    public string[] images;

    public int id;
    public Unlockable unlockable;

    /// <summary>
    /// -1 means not loaded yet: the first read fetches the stored count, defaulting to 0, and the
    /// setter writes through to storage.
    /// </summary>
    private int _used = -1;

    public int used {
        get {
            if (_used == -1) {
                _used = EncryptedPlayerPrefs.GetInt("unlockable_used_" + unlockable.id + "_" + id, 0);
            }
            return _used;
        }
        set {
            EncryptedPlayerPrefs.SetInt("unlockable_used_" + unlockable.id + "_" + id, value);
            _used = value;
        }
    }

    public UnlockableItem(Dictionary<string, object> source) : base(source) {}

    public void Initialize(int id, Unlockable unlockable) {
        this.id = id;
        this.unlockable = unlockable;

        // The purchase flag unlocks every item without saving a per-item flag.
        this.unlocked |= BackBone.themesUnlocked;

        if (! unlocked) {
            unlocked = EncryptedPlayerPrefs.GetInt("unlockable_" + unlockable.id + "_" + this.id, 0) == 1;

            if (!unlocked && this.autoUnlock) {
                bool meetsRequirements = true;

                // An empty requirement list counts as met.
                for (int i = 0; i < requirements.Length; i++) {
                    if(! requirements[i].fullFilled) {
                        meetsRequirements = false;
                        break;
                    }
                }

                if (meetsRequirements) {
                    // The group's badge counter grows by one for each newly unlocked item.
                    Badge.Set("unlockable_" + this.unlockable.name, Badge.Get("unlockable_" + this.unlockable.name) + 1);
                    this.unlocked = true;
                    EncryptedPlayerPrefs.SetInt("unlockable_" + unlockable.id + "_" + this.id, 1);
                }
            }
        }
    }

    /// <summary>
    /// Repeats the automatic unlock test from Initialize against the current requirement state; it
    /// does not re-read the saved flag or the purchase flag.
    /// </summary>
    public void Check() {
        if (!unlocked && autoUnlock) {
            bool meetsRequirements = true;

            for (int i = 0; i < requirements.Length; i++) {
                if (!requirements[i].fullFilled) {
                    meetsRequirements = false;
                    break;
                }
            }

            if (meetsRequirements) {
                Badge.Set("unlockable_" + this.unlockable.name, Badge.Get("unlockable_" + this.unlockable.name) + 1);
                this.unlocked = true;
                EncryptedPlayerPrefs.SetInt("unlockable_" + unlockable.id + "_" + this.id, 1);
            }
        }
    }
}}
