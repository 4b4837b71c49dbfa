/*
 * Tests of the XAudios sound code: the sound player loads clips through a loader under a root
 * path, plays a sound without a channel as a one-shot on a shared default source, and plays a
 * channel's sounds on a source of its own. A button component plays its clip when clicked. Most
 * checks compare, in order, the log lines the audio sources write, so each call shows up as one
 * line. The pool test checks that a released source is reused with its clip cleared, and that a
 * destroyed default source is made again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using XAudios;
using Xunit;

namespace Tests
{
    public class XAudiosTests : EngineTest
    {
        static AudioClip Clip(string name)
        {
            return new AudioClip { name = name };
        }

        [Fact]
        public void SoundsPlayByNameOnChannelsMutedAndOnButtonClicks()
        {
            // The loader gets the root path joined to the name. For a path ending in "missing" it
            // returns null, and the player writes the warning seen in the expected log instead of
            // playing.
            var player = new SoundPlayer(new SoundPlayerConfig { rootPath = "Sounds", loader = path => path.EndsWith("missing") ? null : Clip(path) });
            player.Play("click");
            // A sound given a channel plays with Play on that channel's own source, logged as
            // AudioSouce(bgm). The sound above, given no channel, played with PlayOneShot on the
            // default source.
            player.Play("music", "bgm");
            player.Stop("bgm");
            player.Play("missing");
            // muteAll drives the global AudioListener.volume: it is 0 while muted and 1 again
            // after.
            SoundPlayer.muteAll = true;
            Assert.Equal(0, AudioListener.volume);
            SoundPlayer.muteAll = false;
            Assert.Equal(1, AudioListener.volume);

            var button = new GameObject("Button").AddComponent<ButtonSound>();
            Set(button, "_asset", Clip("tap"));
            // Silent never gets a clip, so its click logs the missing-clip line instead of playing
            // anything. Button's click plays tap with PlayOneShot on a pooled source.
            var silent = new GameObject("Silent").AddComponent<ButtonSound>();
            Host.Frame();
            button.GetComponent<Button>().onClick.Invoke();
            silent.GetComponent<Button>().onClick.Invoke();

            Assert.Equal(new[]
            {
                "Log: AudioSource AudioSource(SoundPlayer-Default): PlayOneShot Sounds/click",
                "Log: AudioSource AudioSouce(bgm): Play Sounds/music",
                "Log: AudioSource AudioSouce(bgm): Stop",
                "Warning: do not find audioclip at: Sounds/missing",
                "Log: AudioSource AudioSource(Pooled): PlayOneShot tap",
                "Log: Missing AudioClip for ButtonSound",
            }, logs);
        }

        [Fact]
        public void ThePlayerLoadsFromResourcesByDefault()
        {
            // No loader and no root path are given, so the name is loaded from Resources as it
            // stands. The clip that plays is named click, not Sounds/click as with the custom
            // loader above.
            new SoundPlayer(new SoundPlayerConfig()).Play("Sounds/click");

            Assert.Equal("Log: AudioSource AudioSource(SoundPlayer-Default): PlayOneShot click", logs.Single());
        }

        [Fact]
        public void EachChannelKeepsItsOwnSourceAndStopsOnlyIt()
        {
            var player = new SoundPlayer(new SoundPlayerConfig { loader = Clip });
            player.Play("a", "bgm");
            player.Play("b", "voice");
            player.Play("c", "bgm");
            // The source found here is asserted to hold c and to be playing. The second Play on
            // bgm therefore swapped a for c on the same source, and no new source was made for it.
            var bgm = Object.FindObjectOfType<AudioSource>();
            player.Stop("voice");
            // Stopping voice stops only its own source, so bgm keeps playing. Stopping a channel
            // that never played writes no log line.
            player.Stop("none");

            Assert.Equal(new[] { "Log: AudioSource AudioSouce(bgm): Play a", "Log: AudioSource AudioSouce(voice): Play b", "Log: AudioSource AudioSouce(bgm): Play c", "Log: AudioSource AudioSouce(voice): Stop" }, logs);
            Assert.Equal("c", bgm.clip.name);
            Assert.True(bgm.isPlaying);
        }

        [Fact]
        public void AChannelWhoseSourceASceneLoadDestroyedPlaysOnANewOne()
        {
            var player = new SoundPlayer(new SoundPlayerConfig { loader = Clip });
            player.Play("a", "bgm");
            // The source's object is destroyed as a scene load would do it, and the frame carries
            // out the deferred destroy. The player still holds that dead source for bgm.
            Object.Destroy(Object.FindObjectOfType<AudioSource>().gameObject);
            Host.Frame();

            // This Play must notice the dead source and make a new source with the same name,
            // which then plays b.
            player.Play("b", "bgm");

            var bgm = Object.FindObjectOfType<AudioSource>();
            Assert.Equal("AudioSouce(bgm)", bgm.name);
            Assert.Equal("b", bgm.clip.name);
            Assert.True(bgm.isPlaying);
        }

        [Fact]
        public void AReleasedSourceComesBackWithoutItsClipAndTheDefaultOneIsRemade()
        {
            // Request makes a new source when the pool holds none to reuse.
            var source = AudioSourcePool.Request();
            source.clip = Clip("music");
            // Release clears the clip and keeps the source. The next Request gives that same
            // object back with a null clip, and the one after that gets a new source.
            AudioSourcePool.Release(source);

            Assert.Same(source, AudioSourcePool.Request());
            Assert.Null(source.clip);
            Assert.NotSame(source, AudioSourcePool.Request());

            // defaultSource is made once and then kept. Once its object is destroyed and a frame
            // has run, the property makes a new one.
            var first = AudioSourcePool.defaultSource;
            Assert.Same(first, AudioSourcePool.defaultSource);
            Object.Destroy(first.gameObject);
            Host.Frame();
            Assert.NotSame(first, AudioSourcePool.defaultSource);
        }
    }
}
