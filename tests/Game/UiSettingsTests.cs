using System.Collections.Generic;
using System.Linq;
using SysaFen.Game.ViewerTown;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Tests.Game
{
    public class UiSettingsTests
    {
        /// <summary>The scene's AudioManager: a mixer exposing the three volume channels (master 0 dB, music -6 dB, SFX -20 dB) and an SFX source.</summary>
        internal static AudioMixer AudioScene(out AudioManager manager, params string[] moreParameters)
        {
            var parameters = new Dictionary<string, float> { { "MasterVolume", 0f }, { "AmbVol", -6.0206f }, { "SFXVolume", -20f } };
            foreach (var name in moreParameters)
            {
                parameters[name] = 0f;
            }
            var mixer = Assets.CreateAudioMixer("Mixer", parameters);
            manager = Stage.Scene("AudioManager", go =>
            {
                Stage.Set(go.AddComponent<AudioManager>(), "audioMixer", mixer);
                Stage.Set(go.GetComponent<AudioManager>(), "sfxSource", go.AddComponent<AudioSource>());
            }).GetComponent<AudioManager>();
            return mixer;
        }

        private static AudioSettingsPanel AudioPanel(out OptionsSlider[] sliders)
        {
            var made = new OptionsSlider[3];
            var panel = Stage.Scene("AudioSettings", go =>
            {
                var names = new[] { "masterVolumeSlider", "musicVolumeSlider", "sfxVolumeSlider" };
                for (int i = 0; i < 3; i++)
                {
                    var option = Stage.Child(go, names[i], typeof(OptionsSlider));
                    Stage.Child(option, "Slider", typeof(Slider));
                    made[i] = option.GetComponent<OptionsSlider>();
                    Stage.Set(made[i], "valueLabel", Stage.Child(option, "Label", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
                }
                var audioPanel = go.AddComponent<AudioSettingsPanel>();
                for (int i = 0; i < 3; i++)
                {
                    Stage.Set(audioPanel, names[i], made[i]);
                }
            }).GetComponent<AudioSettingsPanel>();
            sliders = made;
            return panel;
        }

        private static float Db(AudioMixer mixer, string name)
        {
            Assert.True(mixer.GetFloat(name, out float value), name);
            return value;
        }

        /// <summary>G10: the volume sliders drive the mixer, the saved volumes come back after a restart, Reset restores the mixer's defaults.</summary>
        [Fact]
        public void AudioSlidersSetTheMixerAndSavedVolumesComeBackAfterARestart()
        {
            using (new Stage())
            {
                var mixer = AudioScene(out var manager);
                var panel = AudioPanel(out var sliders);
                Engine.Step();
                Assert.Equal(new[] { 1f, 0.5f, 0.1f }, sliders.Select(s => (float)System.Math.Round(s.GetValue(), 3)));
                Assert.Equal("50", Text(sliders[1]));

                sliders[0].GetComponentInChildren<Slider>().value = 0.25f;
                sliders[1].GetComponentInChildren<Slider>().value = 0.456f;
                Assert.Equal(-12.04f, Db(mixer, "MasterVolume"), 2);
                Assert.Equal(0.25f, manager.GetVolume("MasterVolume"));
                Assert.Equal("45", Text(sliders[1]));
                panel.Ok();
                Assert.False(panel.gameObject.activeSelf);
                manager.SaveChanges();

                Engine.Reset();
                PlayerPrefs.Reload();
                mixer = AudioScene(out manager);
                Engine.Step();
                Assert.Equal(-12.04f, Db(mixer, "MasterVolume"), 2);
                Assert.Equal(0.456f, manager.GetVolume("AmbVol"), 3);
                panel = AudioPanel(out sliders);
                Assert.Equal(0.25f, sliders[0].GetValue());

                panel.Reset();
                Assert.Equal(0f, Db(mixer, "MasterVolume"), 3);
                Assert.Equal(-6.02f, Db(mixer, "AmbVol"), 2);
                Assert.Equal(1f, sliders[0].GetValue(), 3);
                Assert.Equal("100", Text(sliders[0]));
            }
        }

        private static string Text(OptionsSlider slider)
        {
            return ((TMP_Text)Stage.Get(slider, "valueLabel")).text;
        }

        [Fact]
        public void VideoSettingsChangeResolutionQualityAndFullScreenAndResetToTheLast()
        {
            using (new Stage())
            {
                TMP_Dropdown resolution = null, quality = null;
                Toggle fullScreen = null;
                var panel = Stage.Scene("VideoSettings", go =>
                {
                    var video = go.AddComponent<VideoSettingsPanel>();
                    Stage.Set(video, "resolutionsDropdown", resolution = Stage.Child(go, "Resolution", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
                    Stage.Set(video, "qualityDropdown", quality = Stage.Child(go, "Quality", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
                    Stage.Set(video, "fullScreenToggle", fullScreen = Stage.Child(go, "FullScreen", typeof(Toggle)).GetComponent<Toggle>());
                }).GetComponent<VideoSettingsPanel>();

                Assert.Equal(new[] { "1280x720", "1366x768", "1600x900", "1920x1080" }, resolution.options.Select(o => o.text));
                Assert.Equal(3, resolution.value);
                Assert.Equal(QualitySettings.names, quality.options.Select(o => o.text));
                Assert.Equal(QualitySettings.GetQualityLevel(), quality.value);
                Assert.True(fullScreen.isOn);

                resolution.value = 1;
                quality.value = 2;
                Assert.True(Devices.Click(fullScreen.gameObject));
                Assert.Equal(1366, Screen.width);
                Assert.Equal(768, Screen.height);
                Assert.Equal(2, QualitySettings.GetQualityLevel());
                Assert.False(Screen.fullScreen);
                resolution.value = 0;
                Assert.Equal(1280, Screen.width);
                Assert.False(Screen.fullScreen);

                panel.Reset();
                Assert.Equal(1920, Screen.width);
                Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
                Assert.True(Screen.fullScreen && fullScreen.isOn);
                panel.Ok();
                Assert.False(panel.gameObject.activeSelf);
            }
        }

        [Fact]
        public void HelpPagesWithoutWrappingAndRestartsOnShowWhileControlsOnlyHide()
        {
            using (new Stage())
            {
                var clip = Assets.CreateVideoClip("move", 3.0);
                var items = new[]
                {
                    new HelpItem { title = "Move", description = "WASD", helpGif = clip },
                    new HelpItem { title = "Look", description = "Right mouse" },
                    new HelpItem { title = "Chat", description = "!goto" }
                };
                VideoPlayer player = null;
                Button next = null, previous = null;
                var help = Stage.Scene("Help", go =>
                {
                    var panel = go.AddComponent<HelpPanel>();
                    Stage.Set(panel, "helpItems", items);
                    foreach (var field in new[] { "title", "description", "counter" })
                    {
                        Stage.Set(panel, field, Stage.Child(go, field, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
                    }
                    Stage.Set(panel, "videoPlayer", player = go.AddComponent<VideoPlayer>());
                    Stage.Set(panel, "nextButton", next = Stage.Child(go, "Next", typeof(Button)).GetComponent<Button>());
                    Stage.Set(panel, "previousButton", previous = Stage.Child(go, "Previous", typeof(Button)).GetComponent<Button>());
                }).GetComponent<HelpPanel>();
                string Shown(string field) => ((TMP_Text)Stage.Get(help, field)).text;

                help.Hide();
                help.Show();
                Assert.Equal("Move", Shown("title"));
                Assert.Equal("1 / 3", Shown("counter"));
                Assert.True(player.isPlaying);
                Assert.False(previous.gameObject.activeSelf);
                help.ShowPrevious();
                Assert.Equal("1 / 3", Shown("counter"));
                help.ShowNext();
                Assert.Null(player.clip);
                help.ShowNext();
                help.ShowNext();
                Assert.Equal("Chat", Shown("title"));
                Assert.Equal("!goto", Shown("description"));
                Assert.Equal("3 / 3", Shown("counter"));
                Assert.False(next.gameObject.activeSelf);
                Assert.True(previous.gameObject.activeSelf);
                help.Show();
                Assert.Equal("1 / 3", Shown("counter"));
                help.Ok();
                Assert.False(player.isPlaying);
                Assert.False(help.gameObject.activeSelf);

                var controls = Stage.Scene("Controls", go => go.AddComponent<ControlsPanel>()).GetComponent<ControlsPanel>();
                controls.Reset();
                Assert.False(controls.gameObject.activeSelf);
            }
        }
    }
}
