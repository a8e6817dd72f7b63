// Stand-in for the TextMeshPro plugin: TextContainer, the box a TextMeshPro text wraps in.
using UnityEngine;

namespace TMPro
{
    public class TextContainer : MonoBehaviour
    {
        public float width = 20f;
    }
}
