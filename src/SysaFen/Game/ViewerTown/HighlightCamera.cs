/*
 * Shows a queued pop-up with a close-up camera whenever a viewer follows, subscribes or
 * resubscribes. Show queues the event and starts one coroutine if none is running. The coroutine
 * plays each queued highlight for showDuration seconds or until it is dismissed, then hides the
 * panel and camera. MoveCameraToCurrentHighlight lets the main camera take over the highlighted
 * character and skips to the next entry.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{

    public class HighlightCamera : MonoBehaviour
    {
        [SerializeField] private float showDuration = 5f;
        [SerializeField] private RectTransform highlightPanel = null;

        [SerializeField] private TextMeshProUGUI text = null;
        [SerializeField] private TextMeshProUGUI nameText = null;

        private struct Highlight
        {
            public Viewer viewer;
            public string title;
        }

        private Queue<Highlight> highlights = new Queue<Highlight>();
        private Coroutine coroutine;
        
        private bool dismissCurrentHighlight = false;
        private CharacterManager currentCharacter = null;

        void Awake()
        {
            // These are static events on Viewer, so OnDestroy must unsubscribe or the handlers
            // would still be called on a destroyed component.
            Viewer.OnNewFollower += NewFollower;
            Viewer.OnNewSubscriber += OnNewSubscriber;
            Viewer.OnReSubscriber += OnReSubscriber;

            highlightPanel.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            Viewer.OnNewFollower -= NewFollower;
            Viewer.OnNewSubscriber -= OnNewSubscriber;
            Viewer.OnReSubscriber -= OnReSubscriber;
        }

        private void OnNewSubscriber(Viewer viewer)
        {
            Debug.Log("New Subscriber: " + viewer.Nickname);
            Show(viewer, "New Subscriber");
        }

        private void NewFollower(Viewer viewer)
        {
            Debug.Log("New Follower: " + viewer.Nickname);
            Show(viewer, "New Follower");
        }
        
        private void OnReSubscriber(Viewer viewer)
        {
            Debug.Log("New Resubscriber: " + viewer.Nickname);
            Show(viewer, "New Resubscriber");
        }

        private void Show(Viewer viewer, string title)
        {
            Highlight highlight = new Highlight
            {
                title = title,
                viewer = viewer
            };

            highlights.Enqueue(highlight);

            // The coroutine drains the whole queue, so events that arrive while it runs are picked
            // up without a second coroutine.
            if (coroutine == null)
                coroutine = StartCoroutine(ShowHighlight());
        }

        public void DismissCurrentHighlight()
        {
            dismissCurrentHighlight = true;
        }

        IEnumerator ShowHighlight()
        {
            var highlightCam = CameraMovementManager.Instance.GetHighlightCamera();

            highlightPanel.gameObject.SetActive(true);
            // The open and hide sounds play once per run through the queue, not once per
            // highlight.
            AudioManager.Instance.Play(Sound.SFX.NewHighlight);

            while (highlights.Count > 0)
            {
                // Cleared before each entry so that a dismissal skips only the highlight that was
                // showing.
                dismissCurrentHighlight = false;

                Highlight highlight = highlights.Dequeue();

                text.SetText(highlight.title);
                nameText.SetText(highlight.viewer.Nickname);

                if (SocietyManagement.Instance.GetCharacterManager(highlight.viewer, out CharacterManager character))
                {
                    currentCharacter = character;

                    // Parented to the character so the shot moves with it; it sits 5 units in
                    // front and 2 up, looking back at the character's position.
                    highlightCam.transform.parent = character.transform;
                    highlightCam.transform.position = character.transform.position + character.transform.forward * 5f + character.transform.up * 2f;
                    highlightCam.transform.LookAt(character.transform.position);
                    highlightCam.enabled = true;
                    highlightPanel.gameObject.SetActive(true);
                }
                else
                {
                    // Without a character the camera and panel are hidden, yet the loop still
                    // waits the full duration before the next entry.
                    Debug.Log("Couldn't find CharManager of Viewer: " + highlight.viewer.Nickname);

                    highlightCam.enabled = false;
                    highlightCam.transform.parent = null;
                    highlightPanel.gameObject.SetActive(false);
                }

                float hideAt = Time.time + showDuration;
                // E.g. with showDuration 5, an entry stays up to 5 seconds, or ends on the first
                // frame after DismissCurrentHighlight.
                yield return new WaitUntil(() => dismissCurrentHighlight || Time.time > hideAt);
            }

            AudioManager.Instance.Play(Sound.SFX.HideHighlight);


            highlightCam.enabled = false;
            // Detached so the camera is not destroyed together with the last character.
            highlightCam.transform.parent = null;
            highlightPanel.gameObject.SetActive(false);
            coroutine = null;
        }
        public void MoveCameraToCurrentHighlight()
        {
            // currentCharacter is not cleared when the queue ends, so this can still target the
            // last highlighted character; a destroyed character compares equal to null and is
            // skipped.
            if (currentCharacter == null)
                return;

            var panel = CanvasManager.Instance.ViewerPanel;

            panel.SetViewer(currentCharacter);
            panel.Show();

            CameraMovementManager.Instance.LockSpySatelliteOnInhabitant(currentCharacter);
            CameraMovementManager.Instance.StartFollowCam();

            DismissCurrentHighlight();

        }
    }
}
