/*
 * Builds small scenes of the audio, video and help panels inside a Stage, then checks them through
 * their serialized fields and visible labels. AudioScene and AudioPanel set up the audio manager
 * and the three volume sliders. The audio test builds them twice, with an engine reset and a
 * PlayerPrefs reload in between, so saved volumes must survive a simulated restart. The video test
 * drives the dropdowns and the toggle and reads Screen and QualitySettings back. The help test
 * pages through three items and checks the counter, the buttons and the video player.
 */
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
using static Tests.Game.Stage;

namespace Tests.Game
{
    public class UiSettingsTests
    {
        /// <summary>The scene's AudioManager: a mixer exposing master 0 dB, music -6 dB, SFX -20 dB (and the given), an SFX source.</summary>
        internal static AudioMixer AudioScene(out AudioManager manager, params string[] more)
        {
            // -6.0206 dB is 20·log10(0.5) and -20 dB is 20·log10(0.1), which is why the sliders
            // read back 1, 0.5 and 0.1 after the first step.
            var parameters = new Dictionary<string, float> { { "MasterVolume", 0f }, { "AmbVol", -6.0206f }, { "SFXVolume", -20f } };
            foreach (var name in more)
            {
                // Extra parameters start at 0 dB, and a name already in the table is overwritten
                // with 0.
                parameters[name] = 0f;
            }
            var mixer = Assets.CreateAudioMixer("Mixer", parameters);
            manager = Scene("AudioManager", go =>
                Set(Set(go.AddComponent<AudioManager>(), "audioMixer", mixer), "sfxSource", go.AddComponent<AudioSource>()))
                .GetComponent<AudioManager>();
            return mixer;
        }

        private static AudioSettingsPanel AudioPanel(out OptionsSlider[] sliders)
        {
            // Field names on AudioSettingsPanel in the order master, music, SFX; the same index
            // picks the slider in the array handed back.
            var names = new[] { "masterVolumeSlider", "musicVolumeSlider", "sfxVolumeSlider" };
            var made = new OptionsSlider[3];
            var panel = Scene("AudioSettings", go =>
            {
                for (int i = 0; i < 3; i++)
                {
                    // Each OptionsSlider gets a child Slider and a value label, which the
                    // assertions read through GetComponentInChildren and Shown.
                    made[i] = Add<OptionsSlider>(go, names[i]);
                    Add<Slider>(made[i].gameObject, "Slider");
                    Set(made[i], "valueLabel", Add<TextMeshProUGUI>(made[i].gameObject, "Label"));
                }
                // The panel is added only after all three sliders exist, so each field can be
                // pointed at a built slider.
                var audio = go.AddComponent<AudioSettingsPanel>();
                for (int i = 0; i < 3; i++)
                {
                    Set(audio, names[i], made[i]);
                }
            }).GetComponent<AudioSettingsPanel>();
            sliders = made;
            return panel;
        }

        /// <summary>G10: the volume sliders drive the mixer, saved volumes come back after a restart, Reset restores the mixer's defaults.</summary>
        [Fact]
        public void AudioSlidersSetTheMixerAndSavedVolumesComeBackAfterARestart()
        {
            using (new Stage())
            {
                var mixer = AudioScene(out var manager);
                var panel = AudioPanel(out var sliders);
                // One step lets the panel read the mixer and move its sliders to match.
                Engine.Step();
                // Rounded to three places because converting decibels back to a linear value does
                // not land exactly on 0.5 or 0.1.
                Assert.Equal(new[] { 1f, 0.5f, 0.1f }, sliders.Select(s => (float)System.Math.Round(s.GetValue(), 3)));
                sliders[0].GetComponentInChildren<Slider>().value = 0.25f;
                sliders[1].GetComponentInChildren<Slider>().value = 0.456f;
                // 0.25 linear is 20·log10(0.25) ≈ -12.04 dB, and it reaches the mixer as soon as
                // the slider value changes, with no step.
                Assert.Equal(-12.04f, Db(mixer, "MasterVolume"), 2);
                Assert.Equal(0.25f, manager.GetVolume("MasterVolume"));
                // 0.456 shows as "45", so the label drops the fraction of the percentage rather
                // than rounding it to 46.
                Assert.Equal("45", Shown(sliders[1], "valueLabel"));
                panel.Ok();
                Assert.False(panel.gameObject.activeSelf);
                // Saving writes the volumes to PlayerPrefs; without it, the reload below would
                // bring back the mixer defaults.
                manager.SaveChanges();

                // Reset and reload act as a restart: the engine forgets the scene, and PlayerPrefs
                // are read back from the sandbox's working directory.
                Engine.Reset();
                PlayerPrefs.Reload();
                // The new manager starts from the mixer defaults and must apply the saved 0.25 and
                // 0.456 during the next step.
                mixer = AudioScene(out manager);
                Engine.Step();
                Assert.Equal(-12.04f, Db(mixer, "MasterVolume"), 2);
                Assert.Equal(0.456f, manager.GetVolume("AmbVol"), 3);
                // A panel built after the manager has stepped shows the saved master volume at
                // once.
                panel = AudioPanel(out sliders);
                Assert.Equal(0.25f, sliders[0].GetValue());
                // Reset goes back to the mixer's starting values, not the saved ones, so 0 dB
                // master shows as "100".
                panel.Reset();
                Assert.Equal(0f, Db(mixer, "MasterVolume"), 3);
                Assert.Equal(-6.02f, Db(mixer, "AmbVol"), 2);
                Assert.Equal("100", Shown(sliders[0], "valueLabel"));
            }
        }

        /// <summary>
        /// The screen starts at 1920x1080, full screen, on the highest quality level; the panel
        /// lists four resolutions and selects the current one.
        /// </summary>
        [Fact]
        public void VideoSettingsChangeResolutionQualityAndFullScreenAndResetToTheLast()
        {
            using (new Stage())
            {
                TMP_Dropdown resolution = null, quality = null;
                Toggle fullScreen = null;
                var panel = Scene("VideoSettings", go =>
                {
                    var video = go.AddComponent<VideoSettingsPanel>();
                    Set(video, "resolutionsDropdown", resolution = Add<TMP_Dropdown>(go, "Resolution"));
                    Set(video, "qualityDropdown", quality = Add<TMP_Dropdown>(go, "Quality"));
                    Set(video, "fullScreenToggle", fullScreen = Add<Toggle>(go, "FullScreen"));
                }).GetComponent<VideoSettingsPanel>();

                Assert.Equal("1920x1080", resolution.options[resolution.value].text);
                Assert.Equal(4, resolution.options.Count);
                Assert.Equal(QualitySettings.names[QualitySettings.GetQualityLevel()], quality.options[quality.value].text);
                Assert.True(fullScreen.isOn);

                // Setting a dropdown value fires its change handler: index 1 is a mode 768 pixels
                // high, and index 0 is 1280 wide.
                resolution.value = 1;
                quality.value = 2;
                // The click turns full screen off, and the later resolution change keeps the
                // window mode.
                Assert.True(Devices.Click(fullScreen.gameObject));
                Assert.Equal(768, Screen.height);
                Assert.Equal(2, QualitySettings.GetQualityLevel());
                Assert.False(Screen.fullScreen);
                resolution.value = 0;
                Assert.Equal(1280, Screen.width);
                Assert.False(Screen.fullScreen);

                // Reset brings back 1920 wide, the last quality level and full screen, and turns
                // the toggle back on as well.
                panel.Reset();
                Assert.Equal(1920, Screen.width);
                Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
                Assert.True(Screen.fullScreen && fullScreen.isOn);
            }
        }

        [Fact]
        public void HelpPagesWithoutWrappingAndRestartsOnShowWhileControlsOnlyHide()
        {
            using (new Stage())
            {
                // Only the first item has a clip, so the player should be running once page one is
                // shown.
                var items = new[]
                {
                    new HelpItem { title = "Move", helpGif = Assets.CreateVideoClip("move", 3.0) },
                    new HelpItem { title = "Look" },
                    new HelpItem { title = "Chat" }
                };
                VideoPlayer player = null;
                Button next = null, previous = null;
                var help = Scene("Help", go =>
                {
                    var panel = go.AddComponent<HelpPanel>();
                    Set(panel, "helpItems", items);
                    foreach (var field in new[] { "title", "description", "counter" })
                    {
                        Set(panel, field, Add<TextMeshProUGUI>(go, field));
                    }
                    Set(panel, "videoPlayer", player = go.AddComponent<VideoPlayer>());
                    Set(panel, "nextButton", next = Add<Button>(go, "Next"));
                    Set(panel, "previousButton", previous = Add<Button>(go, "Previous"));
                }).GetComponent<HelpPanel>();

                help.Show();
                Assert.Equal("Move", Shown(help, "title"));
                Assert.True(player.isPlaying);
                Assert.False(previous.gameObject.activeSelf);
                // Previous on page one does nothing, because the pages do not wrap around.
                help.ShowPrevious();
                Assert.Equal("1 / 3", Shown(help, "counter"));
                // Three Next calls from page one stop at page three instead of wrapping back to
                // page one.
                help.ShowNext();
                help.ShowNext();
                help.ShowNext();
                Assert.Equal("Chat", Shown(help, "title"));
                Assert.Equal("3 / 3", Shown(help, "counter"));
                Assert.False(next.gameObject.activeSelf);
                Assert.True(previous.gameObject.activeSelf);
                // Show always restarts at page one, wherever the last visit ended.
                help.Show();
                Assert.Equal("1 / 3", Shown(help, "counter"));
                help.Ok();
                Assert.False(player.isPlaying);
                Assert.False(help.gameObject.activeSelf);

                // The controls panel's Reset only has to hide it.
                var controls = Scene("Controls", go => go.AddComponent<ControlsPanel>()).GetComponent<ControlsPanel>();
                controls.Reset();
                Assert.False(controls.gameObject.activeSelf);
            }
        }
    }
}
