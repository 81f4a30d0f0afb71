/*
 * In Awake, fills a resolution dropdown from the screen's supported sizes and a quality dropdown
 * from QualitySettings, then selects the entries that match the current state. While the panel is
 * enabled, listeners apply each change straight to Screen or QualitySettings. Dropdown indices map
 * one to one onto the resolutions list and the qualities array, so all of them must keep the order
 * they were filled in. Ok only hides the panel, and Reset selects the last resolution and the last
 * quality and turns fullscreen on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Extends the settings panel with options regarding video output quality, resolution and shadows
    /// </summary>
    public class VideoSettingsPanel : SettingsPanel
    {
        /// <summary>
        /// Distinct width and height pairs, kept in the order Screen.resolutions reports them.
        /// </summary>
        private List<(int width, int height)> resolutions = new();

        [SerializeField]
        private TMP_Dropdown resolutionsDropdown;

        [SerializeField]
        private TMP_Dropdown qualityDropdown;

        [SerializeField]
        private Toggle fullScreenToggle;

        private string[] qualities;

        private void OnEnable()
        {
            resolutionsDropdown?.onValueChanged.AddListener(ResolutionChanged);
            qualityDropdown?.onValueChanged.AddListener(QualityChanged);
            fullScreenToggle?.onValueChanged.AddListener(FullScreenChanged);
        }

        private void OnDisable()
        {
            resolutionsDropdown?.onValueChanged.RemoveListener(ResolutionChanged);
            qualityDropdown?.onValueChanged.RemoveListener(QualityChanged);
            fullScreenToggle?.onValueChanged.RemoveListener(FullScreenChanged);
        }

        private void Awake()
        {
            // Fetch screen resolutions
            foreach (var r in Screen.resolutions)
            {
                // Entries that differ only in refresh rate collapse into one, so 1920x1080 at 60
                // Hz and at 144 Hz give a single (1920, 1080) option.
                if (!resolutions.Contains((r.width, r.height)))
                {
                    resolutions.Add((r.width, r.height));
                }
            }

            // fetch graphics qualities
            qualities = QualitySettings.names;

            // Load resolutions and qualities
            if (resolutionsDropdown != null)
            {
                resolutionsDropdown.options.Clear();
                foreach (var (width, height) in resolutions)
                {
                    TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData($"{width}x{height}");
                    resolutionsDropdown.options.Add(option);
                }
            }

            if (qualityDropdown != null)
            {
                qualityDropdown.options.Clear();
                foreach (var quality in qualities)
                {
                    TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(quality);
                    qualityDropdown.options.Add(option);
                }
            }

            // Set current resolution
            var curRes = Screen.currentResolution;
            if (resolutionsDropdown)
            {
                // Selects the option whose size matches the monitor's current resolution.
                resolutionsDropdown.value = resolutions.FindIndex(x => x.width == curRes.width && x.height == curRes.height);
            }
            if (fullScreenToggle)
            {
                fullScreenToggle.isOn = Screen.fullScreen;
            }
            if (qualityDropdown)
            {
                qualityDropdown.value = QualitySettings.GetQualityLevel();
            }
        }

        private void ResolutionChanged(int index)
        {
            var (width, height) = resolutions[index];

            Screen.SetResolution(width, height, Screen.fullScreen);   
        }

        private void QualityChanged(int index)
        {
            var quality = qualities[index];

            QualitySettings.SetQualityLevel(index);
        }

        private void FullScreenChanged(bool toggle)
        {
            Screen.fullScreen = toggle;
        }

        public override void Ok()
        {
            Hide();
        }

        public override void Reset()
        {
            // Setting a dropdown value fires its event only when the value actually changes. The
            // handler is therefore also called directly, so the setting is applied even when the
            // last entry was already selected.
            int resIndex = resolutions.Count - 1;
            if (resIndex >= 0)
            {
                resolutionsDropdown.value = resIndex;
                ResolutionChanged(resIndex);
            }

            int quality = qualities.Length - 1;
            qualityDropdown.value = quality;
            QualityChanged(quality);

            fullScreenToggle.isOn = true;
            FullScreenChanged(true);
        }
    }
}
