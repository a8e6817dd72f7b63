// Stand-in for the Colorful image effects plugin: AnalogTV, noise, scanlines and barrel distortion amounts.
using UnityEngine;

namespace Colorful
{
    public class AnalogTV : MonoBehaviour
    {
        public float NoiseIntensity = 0.5f;
        public float ScanlinesIntensity = 2f;
        public int ScanlinesCount = 768;
        public bool VerticalScanlines;
        public float Distortion = 0.2f;
        public float CubicDistortion = 0.6f;
    }
}
