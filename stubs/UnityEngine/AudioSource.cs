// Plain stand-in for the Unity engine (UnityEngine.AudioSource): playback state only, no sound.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [System.NonSerialized] bool playing;

        public AudioClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public int timeSamples { get; set; }

        public bool isPlaying { get { return playing && isActiveAndEnabled; } }

        public void Play() { playing = true; time = 0f; timeSamples = 0; }

        public void Stop() { playing = false; }

        // Nothing pauses a single source here (AudioListener.pause is global), so there is nothing to resume.
        public void UnPause() { }
    }
}
