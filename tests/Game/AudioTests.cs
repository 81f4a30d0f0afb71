using System;
using System.Collections.Generic;
using System.Linq;
using SysaFen.Game.ViewerTown;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game
{
    public class AudioTests
    {
        private static AudioClip Clip(string name, float seconds = 1f)
        {
            return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
        }

        /// <summary>Adds entries to one of the AudioManager's inspector clip lists (e.g. "sfxClipList"), as the scene holds them.</summary>
        private static void AddClip<TEntry, TEnum>(AudioManager manager, string list, TEnum type, AudioClip clip) where TEntry : SoundTypeAudioClipG<TEnum>, new() where TEnum : Enum
        {
            var clips = (List<TEntry>)Stage.Get(Stage.Get(Stage.Get(manager, "audioclipManager"), list), "clips");
            clips.Add(new TEntry { type = type, clip = clip });
        }

        /// <summary>Records what the speakers play while the test runs.</summary>
        private sealed class Ears : IDisposable
        {
            public readonly List<(AudioSource source, AudioClip clip, bool oneShot)> Heard = new List<(AudioSource, AudioClip, bool)>();

            public Ears()
            {
                Speakers.Played += Hear;
            }

            private void Hear(AudioSource source, AudioClip clip, bool oneShot)
            {
                Heard.Add((source, clip, oneShot));
            }

            public void Dispose()
            {
                Speakers.Played -= Hear;
            }
        }

        /// <summary>G11: music starts looping, SFX and ambience fade in once the town is up, buttons and districts sound, ambience follows the camera height.</summary>
        [Fact]
        public void TheTownPlaysMusicFadesInSoundsButtonsAndMixesAmbienceByCameraHeight()
        {
            using (var town = new TownScene())
            using (var ears = new Ears())
            {
                Devices.Reset();
                var mixer = UnityEngine.StandIn.Assets.CreateAudioMixer("Mixer", new Dictionary<string, float>
                {
                    { "MasterVolume", 0f }, { "AmbVol", 0f }, { "SFXVolume", -6.0206f }, { "AmbientWind", 0f }, { "AmbientCity", 0f }
                });
                Stage.Set(town.Audio, "audioMixer", mixer);
                AudioClip click = Clip("click"), hover = Clip("hover"), district = Clip("district"), track = Clip("track", 60f);
                AddClip<AudioClipSFX, Sound.SFX>(town.Audio, "sfxClipList", Sound.SFX.ButtonClick, click);
                AddClip<AudioClipSFX, Sound.SFX>(town.Audio, "sfxClipList", Sound.SFX.ButtonHover, hover);
                AddClip<AudioClipSFX, Sound.SFX>(town.Audio, "sfxClipList", Sound.SFX.NewDistrict, district);
                AddClip<AudioClipMusic, Sound.Music>(town.Audio, "musicClipList", Sound.Music.Track01, track);
                var music = Stage.Scene("Music", go => go.AddComponent<AudioSource>().gameObject.AddComponent<MusicPlayer>()).GetComponent<AudioSource>();
                Stage.Scene("Audio", go =>
                {
                    go.AddComponent<FadeInOnStart>();
                    go.AddComponent<AmbientFade>();
                });
                var button = Stage.Scene("Button", go => go.AddComponent<Button>().gameObject.AddComponent<ButtonSound>());
                town.Start();

                Assert.True(music.isPlaying && music.loop);
                Assert.Same(track, music.clip);
                Assert.Contains(ears.Heard, h => h.clip == district && h.oneShot);
                mixer.GetFloat("SFXVolume", out float sfx);
                Assert.True(sfx < -30f, "not muted at start: " + sfx);
                Assert.True(Engine.RunUntil(() => mixer.GetFloat("SFXVolume", out sfx) && sfx > -6.03f, 2f), "no fade in: " + sfx);
                mixer.GetFloat("AmbVol", out float ambience);
                Assert.Equal(-6.02f, ambience, 2);

                Devices.PointerEnter(button);
                Devices.Click(button);
                Assert.Equal(new[] { hover, click }, ears.Heard.Skip(ears.Heard.Count - 2).Select(h => h.clip));
                Assert.Same(town.Audio.GetComponent<AudioSource>(), ears.Heard.Last().source);

                Engine.Step();
                mixer.GetFloat("AmbientWind", out float wind);
                mixer.GetFloat("AmbientCity", out float city);
                Assert.Equal(0f, wind, 3);
                Assert.Equal(-144f, city, 3);
                town.MainCamera.transform.position = new Vector3(0f, 13.75f, 0f);
                Engine.Step();
                mixer.GetFloat("AmbientWind", out wind);
                mixer.GetFloat("AmbientCity", out city);
                Assert.Equal(-6.02f, wind, 2);
                Assert.Equal(-6.02f, city, 2);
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
                AddClip<AudioClipSFX, Sound.SFX>(manager, "sfxClipList", Sound.SFX.Popup_Click, first);
                AddClip<AudioClipSFX, Sound.SFX>(manager, "sfxClipList", Sound.SFX.Popup_Click, second);
                AddClip<AudioClipCharacter, Sound.Character>(manager, "characterClipList", Sound.Character.Wave, second);
                Engine.Step();

                Assert.True(manager.Initialized);
                Assert.True(Stage.Logged(LogType.Warning, "SoundType Popup_Click declared multiple times!"));
                manager.Play(Sound.SFX.Popup_Click);
                manager.Play(Sound.SFX.NewHighlight);
                manager.Play(Sound.Character.Wave);
                Assert.Equal(new[] { first, second }, ears.Heard.Select(h => h.clip));
                Assert.False(manager.GetMusic(Sound.Music.Track01, out AudioClip none));
                Assert.Null(none);

                Assert.Equal(0f, manager.GetVolume("Reverb"));
                Assert.True(Stage.Logged(LogType.Warning, "Sound channel Reverb does not exist!"));
                manager.SetVolume("Reverb", 0.5f);
                Assert.False(mixer.GetFloat("Reverb", out _));
                Assert.False(PlayerPrefs.HasKey("Reverb"));
                Assert.Equal(0.1f, PlayerPrefs.GetFloat("SFXVolume"), 3);

                manager.SetVolume("SFXVolume", 0f);
                Assert.Equal(-144f, mixer.GetFloat("SFXVolume", out float muted) ? muted : 0f);
                Assert.Equal(0.1f, manager.ResetVolume("SFXVolume"), 3);
                Assert.Equal(-20f, mixer.GetFloat("SFXVolume", out float reset) ? reset : 0f, 2);
            }
        }

        [Fact]
        public void StepsAmbientCallsAndFloatingVolumeFollowTheirSources()
        {
            using (new Stage())
            using (var ears = new Ears())
            {
                AudioClip left = Clip("left"), right = Clip("right"), bird = Clip("bird", 1f);
                var steps = Stage.Scene("Character", go =>
                {
                    var step = go.AddComponent<StepSound>();
                    Stage.Set(step, "left", left);
                    Stage.Set(step, "right", right);
                    Stage.Set(step, "source", go.AddComponent<AudioSource>());
                    go.AddComponent<Animator>();
                    go.AddComponent<MovementFloatingSound>();
                });
                Stage.Scene("Birds", go =>
                {
                    go.AddComponent<AudioSource>();
                    var birds = go.AddComponent<Amb_rfx>();
                    birds.audioClipArray = new[] { bird };
                    birds.initialDelayTime = 1;
                    birds.rnd_max = 2;
                });
                steps.GetComponent<StepSound>().LeftStep();
                steps.GetComponent<StepSound>().RightStep();
                Assert.Equal(new[] { left, right }, ears.Heard.Select(h => h.clip));

                var animator = steps.GetComponent<Animator>();
                animator.SetFloat("Speed", 0.4f);
                Engine.Step();
                Assert.Equal(0.4f, steps.GetComponent<AudioSource>().volume, 3);
                animator.SetFloat("Speed", 3f);
                Engine.Step();
                Assert.Equal(1f, steps.GetComponent<AudioSource>().volume);

                // The first call after the initial delay plus the clip's length and rnd_max, then every clip length + rnd_max.
                Engine.RunUntil(() => false, 3.8f);
                Assert.Equal(2, ears.Heard.Count);
                Engine.RunUntil(() => false, 0.4f);
                Assert.Equal(3, ears.Heard.Count);
                Engine.RunUntil(() => false, 2.8f);
                Assert.Equal(3, ears.Heard.Count);
                Engine.RunUntil(() => false, 0.4f);
                Assert.Equal(bird, ears.Heard.Last().clip);
                Assert.Equal(4, ears.Heard.Count);
            }
        }
    }
}
