/*
 * Runs the audio example as a script. It plays sounds by name through a SoundPlayer rooted at
 * Sounds and through one with its own loader, and toggles muteAll, printing AudioListener.volume
 * after each setting. It then clicks ButtonSound buttons with and without a clip, and takes an
 * AudioSource from the pool twice. The calls naming an unknown channel or a missing sound show how
 * each is handled; nothing checks the result.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using XAudios;

namespace Examples
{
    /// <summary>
    /// `audios`: sounds played by name, on channels, muted, and on button clicks. The sounds are blank
    /// placeholder clips in the example's Resources/Sounds; the stand-in's AudioSource logs each play.
    /// </summary>
    static class Audios
    {
        public static void Run()
        {
            Console.WriteLine("== SoundPlayer, rootPath Sounds");
            var player = new SoundPlayer(new SoundPlayerConfig { rootPath = "Sounds" });
            player.Play("click");
            // Two sounds play in a row on channel bgm before that channel is stopped.
            player.Play("music", "bgm");
            player.Play("music2", "bgm");
            player.Stop("bgm");
            Console.WriteLine("-- Stop of an unknown channel");
            player.Stop("voice");
            Console.WriteLine("-- Play of a missing sound");
            player.Play("missing");

            Console.WriteLine("== A loader given in SoundPlayerConfig");
            var packs = new SoundPlayer(new SoundPlayerConfig
            {
                rootPath = "Packs/Basic",
                loader = path =>
                {
                    Console.WriteLine("  loader asked for " + path);
                    // The loader drops the folders and loads Sounds/ plus the file name, so a path
                    // ending in click loads Sounds/click.
                    return Resources.Load<AudioClip>("Sounds/" + Path.GetFileName(path));
                },
            });
            packs.Play("click");

            Console.WriteLine("== muteAll");
            SoundPlayer.muteAll = true;
            Console.WriteLine("muteAll true: AudioListener.volume {0}", AudioListener.volume);
            SoundPlayer.muteAll = false;
            Console.WriteLine("muteAll false: AudioListener.volume {0}", AudioListener.volume);

            Console.WriteLine("== ButtonSound");
            var button = new GameObject("PlayButton").AddComponent<ButtonSound>();
            // Program.SetField writes the private field _asset; the second button gets no clip.
            Program.SetField(button, "_asset", Resources.Load<AudioClip>("Sounds/click"));
            var silent = new GameObject("SilentButton").AddComponent<ButtonSound>();
            // A frame runs before the clicks, which are made by invoking onClick directly.
            Host.Frame();
            button.GetComponent<Button>().onClick.Invoke();
            silent.GetComponent<Button>().onClick.Invoke();

            Console.WriteLine("== AudioSourcePool");
            var source = AudioSourcePool.Request();
            source.clip = Resources.Load<AudioClip>("Sounds/music");
            AudioSourcePool.Release(source);
            var again = AudioSourcePool.Request();
            // again == source shows whether the pool gave back the same source, and the clip name
            // whether Release kept its clip.
            Console.WriteLine("Release, then Request: the same source {0}, clip {1}", again == source, again.clip == null ? "none" : again.clip.name);
        }
    }
}
