/*
 * Loads audio clips by name through a configurable loader under a root path and plays them either
 * as one-shots on a single persistent source or on named channels, each holding its own pooled
 * AudioSource. The channel map belongs to each instance, while muteAll acts globally on the
 * AudioListener. Channel sources are reused until destroyed, so Stop and a later Play on the same
 * ID act on the same component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XAudios {
    /// <summary>
    /// 音效播放器
    /// 注意：不要操作音频Channel的ID，那是SoundPlayer内部使用的
    /// </summary>
    public class SoundPlayer {
        /// <summary>
        /// Resources.Load looks the path up under the project's Resources folders and gives null
        /// when nothing is found.
        /// </summary>
        static public readonly Func<string, AudioClip> DefaultResourcesLoader = (path) => Resources.Load<AudioClip>(path);

        private string _rootPath;
        private Func<string, AudioClip> _loader;
        private AudioSource _defaultAudioSource;
        private Dictionary<string, AudioSource> _channelAudioSources = new Dictionary<string, AudioSource>();

        /// <summary>
        /// 构建SoundPlayer，并且配置音效素材的路劲，以及采用的加载器
        /// </summary>
        public SoundPlayer(SoundPlayerConfig config) {
            _rootPath = config.rootPath;
            if (_rootPath == null) {
                _rootPath = "";
            }
            // 加载器默认采用Resources.Load
            _loader = config.loader;
            if (_loader == null) {
                _loader = DefaultResourcesLoader;
            }

        }

        /// <summary>
        ///  静音控制
        /// </summary>
        static public bool muteAll {
            // Muted only while the global listener volume is exactly 0; setting false always
            // restores volume 1, not any earlier level.
            get { return AudioListener.volume == 0; }
            set { AudioListener.volume = value ? 0 : 1; }
        }

        /// <summary>
        /// 默认使用的AudioSource，该实例不绑定任何AudioClip资源(永远为null)，主要是方便在播放出来时，观察所有AudioSource资源
        /// </summary>
        private AudioSource EnsureDefaultAudioSource() {
            // Created lazily on first play and, via DontDestroyOnLoad, kept across scene loads.
            if (_defaultAudioSource == null) {
                _defaultAudioSource = new GameObject("AudioSource(SoundPlayer-Default)").AddComponent<AudioSource>();
                GameObject.DontDestroyOnLoad(_defaultAudioSource.gameObject);
            }
            return _defaultAudioSource;
        }

        /// <summary>
        /// 通过配置的加载器，加载指定路劲的资源
        /// </summary>
        private AudioClip LoadClip(string soundName) {
            // With an empty root path the name is the whole path, e.g. "" and "click" give "click".
            var assetPath = _rootPath.Length > 0 ? _rootPath + "/" + soundName : soundName;
            var clip = _loader(assetPath);
            // Unity's bool conversion treats both null and destroyed clips as missing.
            if (!clip) {
                Debug.LogWarningFormat("do not find audioclip at: {0}", assetPath);
            }
            return clip;
        }

        /// <summary>
        /// 播放音频资源，使用默认的AudioSource组件
        /// </summary>
        public void Play(AudioClip clip) {
            EnsureDefaultAudioSource().PlayOneShot(clip);
        }

        /// <summary>
        /// 根据路劲播放资源，通过加载器
        /// </summary>
        public void Play(string soundName) {
            var clip = LoadClip(soundName);
            // A failed load has already logged its warning, so nothing plays.
            if (!clip) {
                return;
            }
            EnsureDefaultAudioSource().PlayOneShot(clip);
        }

        /// <summary>
        /// 播放音频频段
        /// 每个频段（Channel）对应一个独立的AudioSource，在类似背景音乐的频段上可能是比较有用
        /// </summary>
        public void Play(string soundName, string channelID) {
            var clip = LoadClip(soundName);
            if (!clip) {
                return;
            }

            AudioSource source = null;
            // A channel keeps one source until a scene load destroys it; playing again on it
            // replaces the clip and restarts.
            if (_channelAudioSources.ContainsKey(channelID) && _channelAudioSources[channelID]) {
                source = _channelAudioSources[channelID];
            } else {
                // Pooled sources are not kept across scenes here, unlike the default source.
                source = AudioSourcePool.Request();
                source.gameObject.name = "AudioSouce(" + channelID + ")";
                _channelAudioSources[channelID] = source;
            }
            // Assigning the clip and calling Play stops whatever the channel was playing before.
            source.clip = clip;
            source.Play();
        }

        /// <summary>
        /// 停止对应的频道（Channel，即对应的AudioSource组件）
        /// </summary>
        public void Stop(string channelID) {
            // An unknown channel ID is ignored; Stop leaves the source in the map, so the next
            // Play on this ID reuses it.
            if (!_channelAudioSources.ContainsKey(channelID)) {
                return;
            }
            _channelAudioSources[channelID].Stop();
        }
    }
}
