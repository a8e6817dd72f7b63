// Stand-in for the Colorful image effects plugin: Frost, scale, sharpness and darkness of the frosted-glass overlay.
using UnityEngine;

namespace Colorful
{
    public class Frost : MonoBehaviour
    {
        public float Scale = 1.2f;
        public float Sharpness = 40f;
        public float Darkness = 35f;
    }
}
