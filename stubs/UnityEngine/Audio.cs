// Stand-in for the Unity engine: audio components hold what plays and sound nothing.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float startedAt;

        public bool isPlaying { get { return playing && (loop || clip == null || Time.time - startedAt < clip.length); } }

        public float time { get { return Time.time - startedAt; } set { startedAt = Time.time - value; } }

        public void Play() { playing = true; startedAt = Time.time; }

        public void Stop() { playing = false; }

        /// <summary>
        /// Pause keeps no position here: time goes on counting while paused, unlike Unity, where
        /// playback holds its place until UnPause.
        /// </summary>
        public void Pause() { playing = false; }

        public void UnPause() { playing = true; }

    }

    public class AudioListener : Behaviour
    {
    }
}
