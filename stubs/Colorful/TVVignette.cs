// Stand-in for the Colorful image effects plugin: TVVignette, the offset of the rounded TV-screen vignette.
using UnityEngine;

namespace Colorful
{
    public class TVVignette : MonoBehaviour
    {
        public float Offset = 1f;
    }
}
