/*
 * Gives every game component short properties for its own transform, game object and common
 * components, plus the main camera's transform.
 */
using UnityEngine;
using TMPro;

namespace Spine {
/// <summary>
/// Shortcuts to the object's own parts, and to the main camera's transform.
/// </summary>
public class BaseClass : MonoBehaviour {
    public Transform tc { get { return transform; } }
    public GameObject gc { get { return gameObject; } }
    /// <summary>
    /// Each of these calls GetComponent anew on every read and gives null when the component is
    /// absent.
    /// </summary>
    public SpriteRenderer sc { get { return GetComponent<SpriteRenderer>(); } }
    public ColorFollower cf { get { return GetComponent<ColorFollower>(); } }
    public TextMeshPro tmp { get { return GetComponent<TextMeshPro>(); } }
    public TextMesh txt { get { return GetComponent<TextMesh>(); } }
    public AudioSource ac { get { return GetComponent<AudioSource>(); } }
    public Collider2D cc2d { get { return GetComponent<Collider2D>(); } }
    public Transform mct { get { return Camera.main.transform; } }
}
}
