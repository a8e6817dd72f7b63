// Stand-in for the Colorful image effects plugin: RadialBlur, strength, sharpness, darkness and centre (viewport point).
using UnityEngine;

namespace Colorful
{
    public class RadialBlur : MonoBehaviour
    {
        public float Strength = 0.1f;
        public float Sharpness = 40f;
        public float Darkness = 35f;
        public Vector2 Center = new Vector2(0.5f, 0.5f);
    }
}
