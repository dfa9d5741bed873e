// Stand-in for TextMesh Pro's text component and font asset (not the real package): a text and a colour.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public class TMP_FontAsset : Object { }
}
