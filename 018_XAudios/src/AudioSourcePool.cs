/*
 * Hands out AudioSource components from a shared static pool, creating a new GameObject whenever
 * the pool is empty, and takes them back with their clip cleared.
 */
using MS.CommonUtils;
using UnityEngine;

namespace XAudios {
    public class AudioSourcePool {
        static private ObjectPool<AudioSource> _sourcePool = new ObjectPool<AudioSource>();
        static private AudioSource _defaultSource;

        static public AudioSource Request() {
            if (_sourcePool.Count == 0) {
                GameObject go = new GameObject("AudioSource(Pooled)");
                return go.AddComponent<AudioSource>();
            }
            return _sourcePool.Request();
        }

        static public void Release(AudioSource source) {
            source.clip = null;
            _sourcePool.Release(source);
        }

        static public AudioSource defaultSource {
            get {
                // A destroyed source compares equal to null in Unity, so a new one is requested.
                if (_defaultSource == null) {
                    _defaultSource = Request();
                }
                return _defaultSource;
            }
        }
    }
}
