using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SysaFen.Game.ViewerTown;
using SysaFen.Tests;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Tests.Game.Stage;

namespace Tests.Game
{
    public class AudioTests
    {
        private static AudioClip Clip(string name, float seconds = 1f)
        {
            return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
        }

        /// <summary>Adds an entry to the AudioManager's inspector clip list for the sound's kind.</summary>
        private static void AddClip(AudioManager manager, object sound, AudioClip clip)
        {
            var (list, entry) = sound is Sound.SFX sfx ? ("sfxClipList", (object)new AudioClipSFX { type = sfx, clip = clip })
                : sound is Sound.Music music ? ("musicClipList", new AudioClipMusic { type = music, clip = clip })
                : ("characterClipList", new AudioClipCharacter { type = (Sound.Character)sound, clip = clip });
            ((IList)Get<object>(Get<object>(Get<object>(manager, "audioclipManager"), list), "clips")).Add(entry);
        }

        /// <summary>What the speakers play while it is alive.</summary>
        private sealed class Ears : IDisposable
        {
            public readonly List<(AudioSource source, AudioClip clip)> Heard = new List<(AudioSource, AudioClip)>();

            public Ears()
            {
                Speakers.Played += Hear;
            }

            private void Hear(AudioSource source, AudioClip clip, bool oneShot)
            {
                Heard.Add((source, clip));
            }

            public void Dispose()
            {
                Speakers.Played -= Hear;
            }
        }

        /// <summary>G11: music loops, SFX and ambience fade in once the town is up, buttons and districts sound, ambience follows the camera height.</summary>
        [Fact]
        public void TheTownPlaysMusicFadesInSoundsButtonsAndMixesAmbienceByCameraHeight()
        {
            using (var town = new TownScene())
            using (var ears = new Ears())
            {
                Devices.Reset();
                var mixer = Assets.CreateAudioMixer("Mixer", new Dictionary<string, float>
                {
                    { "MasterVolume", 0f }, { "AmbVol", 0f }, { "SFXVolume", -6.0206f }, { "AmbientWind", 0f }, { "AmbientCity", 0f }
                });
                Set(town.Audio, "audioMixer", mixer);
                AudioClip click = Clip("click"), hover = Clip("hover"), district = Clip("district"), track = Clip("track", 60f);
                AddClip(town.Audio, Sound.SFX.ButtonClick, click);
                AddClip(town.Audio, Sound.SFX.ButtonHover, hover);
                AddClip(town.Audio, Sound.SFX.NewDistrict, district);
                AddClip(town.Audio, Sound.Music.Track01, track);
                var music = Scene("Music", go => go.AddComponent<AudioSource>().gameObject.AddComponent<MusicPlayer>()).GetComponent<AudioSource>();
                Scene("Audio", go => go.AddComponent<FadeInOnStart>().gameObject.AddComponent<AmbientFade>());
                var button = Scene("Button", go => go.AddComponent<Button>().gameObject.AddComponent<ButtonSound>());
                town.Start();

                Assert.True(music.isPlaying && music.loop);
                Assert.Same(track, music.clip);
                Assert.Contains(ears.Heard, h => h.clip == district);
                Assert.True(Db(mixer, "SFXVolume") < -30f, "not muted at start");
                Assert.True(Engine.RunUntil(() => Db(mixer, "SFXVolume") > -6.03f, 2f), "no fade in");
                Assert.True(Engine.RunUntil(() => Db(mixer, "AmbVol") > -0.01f, 1.1f), "ambience not back at its own level");
                Assert.Equal(-6.02f, Db(mixer, "SFXVolume"), 2);

                Devices.PointerEnter(button);
                Devices.Click(button);
                Assert.Equal(new[] { hover, click }, ears.Heard.Skip(ears.Heard.Count - 2).Select(h => h.clip));
                Assert.Same(town.Audio.GetComponent<AudioSource>(), ears.Heard.Last().source);

                Engine.Step();
                Assert.Equal(0f, Db(mixer, "AmbientWind"), 3);
                Assert.Equal(-144f, Db(mixer, "AmbientCity"), 3);
                town.MainCamera.transform.position = new Vector3(0f, 13.75f, 0f);
                Engine.Step();
                Assert.Equal(-6.02f, Db(mixer, "AmbientWind"), 2);
                Assert.Equal(-6.02f, Db(mixer, "AmbientCity"), 2);
            }
        }

        [Fact]
        public void ChannelsTheMixerLacksAreRefusedAndAListedTypeKeepsItsFirstClip()
        {
            using (new Stage())
            using (var ears = new Ears())
            {
                var mixer = UiSettingsTests.AudioScene(out var manager);
                AudioClip first = Clip("first"), second = Clip("second");
                AddClip(manager, Sound.SFX.Popup_Click, first);
                AddClip(manager, Sound.SFX.Popup_Click, second);
                AddClip(manager, Sound.Character.Wave, second);
                Engine.Step();

                Assert.True(CoreSandbox.Logged(LogType.Warning, "SoundType Popup_Click declared multiple times!"));
                manager.Play(Sound.SFX.Popup_Click);
                manager.Play(Sound.SFX.NewHighlight);
                manager.Play(Sound.Character.Wave);
                Assert.Equal(new[] { first, second }, ears.Heard.Select(h => h.clip));

                Assert.Equal(0f, manager.GetVolume("Reverb"));
                Assert.True(CoreSandbox.Logged(LogType.Warning, "Sound channel Reverb does not exist!"));
                manager.SetVolume("Reverb", 0.5f);
                Assert.False(mixer.GetFloat("Reverb", out _) || PlayerPrefs.HasKey("Reverb"));
                Assert.Equal(0.1f, PlayerPrefs.GetFloat("SFXVolume"), 3);
                manager.SetVolume("SFXVolume", 0f);
                Assert.Equal(-144f, Db(mixer, "SFXVolume"));
                Assert.Equal(0.1f, manager.ResetVolume("SFXVolume"), 3);
                Assert.Equal(-20f, Db(mixer, "SFXVolume"), 2);
            }
        }

        [Fact]
        public void StepsAmbientCallsAndFloatingVolumeFollowTheirSources()
        {
            using (new Stage())
            using (var ears = new Ears())
            {
                AudioClip left = Clip("left"), right = Clip("right"), bird = Clip("bird");
                var walker = Scene("Character", go =>
                {
                    var source = go.AddComponent<AudioSource>();
                    Set(Set(Set(go.AddComponent<StepSound>(), "left", left), "right", right), "source", source);
                    go.AddComponent<Animator>();
                    go.AddComponent<MovementFloatingSound>();
                });
                Scene("Birds", go =>
                {
                    go.AddComponent<AudioSource>();
                    var birds = go.AddComponent<Amb_rfx>();
                    birds.audioClipArray = new[] { bird };
                    birds.initialDelayTime = 1;
                    birds.rnd_max = 2;
                });
                walker.GetComponent<StepSound>().LeftStep();
                walker.GetComponent<StepSound>().RightStep();
                Assert.Equal(new[] { left, right }, ears.Heard.Select(h => h.clip));

                walker.GetComponent<Animator>().SetFloat("Speed", 0.4f);
                Engine.Step();
                Assert.Equal(0.4f, walker.GetComponent<AudioSource>().volume, 3);
                walker.GetComponent<Animator>().SetFloat("Speed", 3f);
                Engine.Step();
                Assert.Equal(1f, walker.GetComponent<AudioSource>().volume);

                // The first call after the initial delay, the clip's length and rnd_max; then every clip length + rnd_max.
                var heard = new List<int>();
                foreach (float wait in new[] { 3.8f, 0.4f, 2.7f, 0.4f })
                {
                    Engine.RunUntil(() => false, wait);
                    heard.Add(ears.Heard.Count(h => h.clip == bird));
                }
                Assert.Equal(new[] { 0, 1, 1, 2 }, heard);
            }
        }
    }
}
