/*
 * The target dot the player launches into. It swings sideways on a sine wave while easing toward a
 * height, and after each hit it jumps to a new height above the player and plays an impact effect.
 * PlayerDot sets its first position, calls Reposition on contact and reads its x to judge perfect
 * hits.
 */
using UnityEngine;

public class MovingDot : Spine.BaseClass {

    public float yPos;
    public float speed = 1.5f;
    public bool turn;
    public float rotate;

    public Spine.BaseClass impact;
    public Spine.BaseClass impactPerfect;

    /// <summary>
    /// Impact effects move under this dot's parent, so they stay where the hit happened instead of
    /// following the dot.
    /// </summary>
    void OnEnable() {
        speed = Random.Range(1.5f, 2f);
        impact.tc.parent = tc.parent;
        impact.gc.SetActive(false);
        impactPerfect.tc.parent = tc.parent;
        impactPerfect.gc.SetActive(false);
    }

    void Update () {
        float x = tc.position.x;
        // x = 5·sin(time·speed) swings between -5 and 5, while y closes about 8·deltaTime of the
        // gap to yPos each frame.
        tc.position = new Vector3(Mathf.Sin(Spine.BackBone.time * speed) * 5f, Mathf.Lerp(tc.position.y, yPos, Spine.BackBone.deltaTime * 8f), 0f);
        if (turn) {
            // Facing follows the horizontal direction: scale 1 when moving left, -1 when moving
            // right.
            if (x > tc.position.x) {
                tc.localScale = new Vector3(1f, 1f, 1f);
            } else {
                tc.localScale = new Vector3(-1f, 1f, 1f);
            }
        }
        if (rotate != 0) {
            tc.eulerAngles += new Vector3(0f, 0f, rotate * Spine.BackBone.deltaTime);
        }
    }

    public void Reposition(bool perfectHit) {

        if (perfectHit) {
            impactPerfect.tc.position = tc.position;
            // Turning the effect off and on restarts it at the hit position.
            impactPerfect.gc.SetActive(false);
            impactPerfect.gc.SetActive(true);
        } else {
            impact.tc.position = tc.position;
            impact.gc.SetActive(false);
            impact.gc.SetActive(true);
        }

        // The int overload of Random.Range puts the target 4 to 9 units above the player, and the
        // 20-unit jump lets it drop back into place through the easing in Update.
        yPos = PlayerDot.instance.tc.position.y + Random.Range(4, 10);
        tc.position += new Vector3(0f, 20f, 0f);
        speed = Random.Range(1.5f, 5f);
    }
}
