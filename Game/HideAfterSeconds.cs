/*
 * Shows its object once per app run. The first instance marks shown after two frames and hides
 * itself after seconds, and instances starting later hide at once.
 */
using UnityEngine;
using System.Collections;

public class HideAfterSeconds : MonoBehaviour {

    public float seconds = 5f;

    static bool shown = false;

    IEnumerator Start() {
        if (shown) {
            gameObject.SetActive(false);
        }

        yield return 0;
        yield return 0;

        shown = true;

        yield return new WaitForSeconds(seconds);

        gameObject.SetActive(false);
    }

    void Update () {
	
	}
}
