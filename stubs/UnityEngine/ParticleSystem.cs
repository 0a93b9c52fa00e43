// Plain stand-in for the Unity engine (UnityEngine.ParticleSystem): play state only.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [System.NonSerialized] bool playing;

        public bool isPlaying { get { return playing && gameObject.activeInHierarchy; } }

        public void Play() { playing = true; }

        public void Stop() { playing = false; }
    }
}
