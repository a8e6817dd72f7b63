// Stand-in for the Colorful image effects plugin: Glitch, with its interference and tearing settings and random activation.
using System;
using UnityEngine;

namespace Colorful
{
    public class Glitch : MonoBehaviour
    {
        [Serializable]
        public class InterferenceSettings
        {
            public float Speed = 10f;
            public float Density = 8f;
        }

        [Serializable]
        public class TearingSettings
        {
            public float Intensity = 0.25f;
        }

        public InterferenceSettings SettingsInterferences = new InterferenceSettings();
        public TearingSettings SettingsTearing = new TearingSettings();
        public bool RandomActivation;
        /// <summary>How long a random burst lasts, between x and y seconds.</summary>
        public Vector2 RandomDuration = new Vector2(1f, 2f);
        /// <summary>The wait between random bursts, between x and y seconds.</summary>
        public Vector2 RandomEvery = new Vector2(1f, 2f);
    }
}
