/*
 * Deactivates its object on awake whenever hideInChina is set.
 */
using UnityEngine;

public class ChinaHider : MonoBehaviour {
    public bool hideInChina = true;

    void Awake() {
        gameObject.SetActive(!hideInChina);
    }

    void Update() {}
}
