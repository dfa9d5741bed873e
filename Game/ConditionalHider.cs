/*
 * Hides its object at start if any feature it depends on (ads, in-app purchases or reward videos)
 * is switched off.
 */
using UnityEngine;

public class ConditionalHider : MonoBehaviour {

    public bool ReliesOnAds;
    public bool ReliesOnIAP;
    public bool ReliesOnRewardVideo;

    void Start () {
        bool show = true;
        if (ReliesOnAds) show &= !Spine.BackBone.adsDisabled;
        if (ReliesOnIAP) show &= !AdManager_Old.instance.DisableIAP;
        if (ReliesOnRewardVideo) show &= !AdManager_Old.instance.DisableRV;

        this.gameObject.SetActive(show);
    }
}
