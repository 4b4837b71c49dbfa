// Stand-in for the Unity engine: audio. No sound device is here: an AudioSource records what it
// plays (its clip and whether it is playing) and logs each play and stop. Not Unity's code.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
            Debug.LogFormat("AudioSource {0}: Play {1}", name, clip == null ? "no clip" : clip.name);
        }

        /// <summary>A one-shot plays over whatever the source plays; it does not change its clip.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            Debug.LogFormat("AudioSource {0}: PlayOneShot {1}", name, clip.name);
        }

        public void Stop()
        {
            isPlaying = false;
            Debug.LogFormat("AudioSource {0}: Stop", name);
        }
    }

    public static class AudioListener
    {
        /// <summary>The master volume, 0 to 1.</summary>
        public static float volume { get; set; } = 1;
    }
}
