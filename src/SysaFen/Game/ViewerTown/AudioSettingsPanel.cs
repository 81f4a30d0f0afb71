/*
 * Binds three option sliders to the master, music and SFX volume channels of AudioManager. Awake
 * gives each slider its channel and loads the stored volume. While the panel is enabled, every
 * slider change is written straight back to AudioManager, so Ok only has to hide the panel. Reset
 * restores the default volume of each channel and reloads the sliders so they show the defaults.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SysaFen.Game.ViewerTown
{
    public class AudioSettingsPanel : SettingsPanel
    {
        [SerializeField]
        private OptionsSlider masterVolumeSlider;
        [SerializeField]
        private OptionsSlider musicVolumeSlider;
        [SerializeField]
        private OptionsSlider sfxVolumeSlider;

        public override void Ok()
        {
            Hide();
        }

        void Awake()
        {
            LoadValues();
        }

        public override void Reset()
        {
            var audio = AudioManager.Instance;

            // These channels must match the ones assigned in LoadValues. The music slider
            // uses the Music channel.
            audio.ResetVolume(GameStatics.Audio.Volume.Master);
            audio.ResetVolume(GameStatics.Audio.Volume.Music);
            audio.ResetVolume(GameStatics.Audio.Volume.SFX);

            LoadValues();
        }

        /// <summary>
        /// Assigns the channel each slider controls and fills the slider with that channel's
        /// current volume from AudioManager. Awake and Reset both rely on this.
        /// </summary>
        void LoadValues()
        {
            var audio = AudioManager.Instance;

            masterVolumeSlider.ChannelName = GameStatics.Audio.Volume.Master;
            musicVolumeSlider.ChannelName = GameStatics.Audio.Volume.Music;
            sfxVolumeSlider.ChannelName = GameStatics.Audio.Volume.SFX;

            masterVolumeSlider.LoadValue(audio.GetVolume(GameStatics.Audio.Volume.Master));
            musicVolumeSlider.LoadValue(audio.GetVolume(GameStatics.Audio.Volume.Music));
            sfxVolumeSlider.LoadValue(audio.GetVolume(GameStatics.Audio.Volume.SFX));
        }

        /// <summary>
        /// Handlers are added on enable and removed on disable, so a disabled panel stops
        /// forwarding slider changes.
        /// </summary>
        void OnEnable()
        {
            masterVolumeSlider.OnValueChanged += VolumeChanged;
            musicVolumeSlider.OnValueChanged += VolumeChanged;
            sfxVolumeSlider.OnValueChanged += VolumeChanged;
        }

        void OnDisable()
        {
            masterVolumeSlider.OnValueChanged -= VolumeChanged;
            musicVolumeSlider.OnValueChanged -= VolumeChanged;
            sfxVolumeSlider.OnValueChanged -= VolumeChanged;
        }


        /// <summary>
        /// A change with a null or empty channel name is dropped and never reaches
        /// AudioManager.SetVolume.
        /// </summary>
        void VolumeChanged(string channelName, float newVolume)
        {
            if (!string.IsNullOrEmpty(channelName))
            {
                AudioManager.Instance.SetVolume(channelName, newVolume);
            }
        }


    }
}
