/*
 * Steps through a list of help pages, each with a title, a description and an optional video clip.
 * Show returns to the first page. The next and previous buttons move one page at a time and are
 * hidden at the ends. Ok and Reset stop the video before hiding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// One help page, as set up in the Inspector.
    /// </summary>
    [System.Serializable]
    public class HelpItem
    {
        [SerializeField]
        public VideoClip helpGif;
        [SerializeField]
        public string title = "";
        [SerializeField, Multiline]
        public string description = "";
    }

    public class HelpPanel : SettingsPanel
    {
        [SerializeField]
        private HelpItem[] helpItems;
        [SerializeField]
        private TextMeshProUGUI title;
        [SerializeField]
        private TextMeshProUGUI description;
        [SerializeField]
        private TextMeshProUGUI counter;
        [SerializeField]
        private VideoPlayer videoPlayer;
        [SerializeField]
        private Button nextButton;
        [SerializeField]
        private Button previousButton;

        /// <summary>
        /// Index into helpItems of the page on screen. ShowNext and ShowPrevious keep it between 0
        /// and Length - 1.
        /// </summary>
        private int currentIdx = 0;

        public void ShowNext()
        {
            if (currentIdx < helpItems.Length - 1)
            {
                currentIdx++;
                UpdateInfo();
            }
        }

        public void ShowPrevious()
        {
            if (currentIdx > 0)
            {
                currentIdx--;
                UpdateInfo();
            }
        }

        /// <summary>
        /// Opening always starts on the first page, even if the panel was closed on a later one.
        /// </summary>
        public override void Show()
        {
            base.Show();
            currentIdx = 0;
            UpdateInfo();
        }

        public override void Ok()
        {
            videoPlayer.Stop();
            Hide();
        }

        public override void Reset()
        {
            videoPlayer.Stop();
            Hide();
        }


        /// <summary>
        /// With no pages nothing is updated, so the text, counter and buttons keep their scene
        /// values.
        /// </summary>
        private void UpdateInfo()
        {
            if (helpItems == null || helpItems.Length == 0)
            {
                return;
            }

            LoadItem(currentIdx);
            HandleButtons(currentIdx);
            UpdateCounter();
        }

        private void UpdateCounter()
        {
            // Counts from 1 for display, so index 1 of 5 pages shows "2 / 5".
            counter.SetText($"{(currentIdx + 1)} / {helpItems.Length}");
        }

        private void LoadItem(int index)
        {
            if (index < helpItems.Length && index >= 0)
            {
                var item = helpItems[index];
                title.SetText(item.title);
                description.SetText(item.description);
                videoPlayer.clip = item.helpGif;
                // Play is called only when the page has a clip.
                if (videoPlayer.clip != null)
                {
                    videoPlayer.Play();
                }
            }
        }

        private void HandleButtons(int index)
        {
            // With a single page, both buttons are hidden.
            nextButton.gameObject.SetActive(index < helpItems.Length - 1);
            previousButton.gameObject.SetActive(index > 0);
        }
    }
}
