// Stand-in for the Unity engine: ParticleSystem holds whether it plays and its settings, and emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        public Color startColor = Color.white;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float startedAt;

        public bool isPlaying { get { return playing && (loop || Time.time - startedAt < duration); } }

        public void Play(bool withChildren)
        {
            playing = true;
            startedAt = Time.time;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Play(false);
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            playing = false;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Stop(false);
        }

        /// <summary>Emits the given number of particles at once; there are no particles here.</summary>
        public void Emit(int count) { }

        void Awake() { if (playOnAwake) Play(false); }
    }
}
