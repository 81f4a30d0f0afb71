/*
 * Runs the info panel for one selected character. SetViewer binds a CharacterManager and fills in
 * the name, role, avatar and current activity, and it enables the action buttons only when a
 * Viewer is attached. It subscribes to the character's activity changes and, while the avatar is
 * still loading, to the viewer's AvatarLoaded event. Reset, and a switch to another character in
 * SetViewer, remove both subscriptions so the old character stops updating the panel. Hide resets
 * and hides the panel, while Show only activates it. The camera methods use the bound character,
 * so SetViewer must have run first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SysaFen.Game.ViewerTown;

public class ViewerPanel : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI title = default;
    [SerializeField] TextMeshProUGUI subtitle = default;
    [SerializeField] Image avatar = default;
    [SerializeField] RectTransform infoPanel = default;
    [SerializeField] Button houseButton = default, 
        locateButton = default, 
        badgesButton = default, 
        chatButton = default,
        camButton = default; 
    [SerializeField] ViewerStatsPanel viewerStatsPanel = default;
    [SerializeField] Sprite defaultAvatar = default;
    [SerializeField] TextMeshProUGUI currentAbility = default;

    /// <summary>
    /// This is null until SetViewer runs and again after Reset or Hide, and GetCurrentViewer and
    /// the camera methods dereference it.
    /// </summary>
    private CharacterManager currentViewer;

    public bool IsVisible => infoPanel.gameObject.activeSelf;

    // Start is called before the first frame update
    void Start()
    {
        // The panel starts hidden and unbound.
        Hide();
    }

    internal void SetViewer(CharacterManager character)
    {
        // Selecting the same character again is skipped, which avoids a second subscription and a
        // second click count.
        if (currentViewer == character)
            return;
        if (currentViewer != null)
        {
            currentViewer.OnActivityChanged -= ActivityChanged;
            if(currentViewer.Viewer != null)
            {
                currentViewer.Viewer.AvatarLoaded -= AvatarLoaded;
            }
        }
        currentViewer = character;

        // The character is dereferenced here, so callers must pass a non-null one.
        Viewer viewer = character.Viewer;
        currentViewer.OnActivityChanged += ActivityChanged;
        // Shows the current ability now instead of waiting for the event.
        ActivityChanged(currentViewer.GetCurrentAbility());

        if (viewer != null)
        {
            title.text = viewer.Nickname;
            // The first matching flag wins, so a moderator who also subscribes shows as Moderator,
            // and Streamer ranks below Follower.
            subtitle.text = viewer.IsModerator ? "Moderator" : 
                viewer.IsSubscriber ? "Subscriber" :  
                viewer.IsFollower ? "Follower" : 
                viewer.IsStreamer ? "Streamer" : "Viewer";

            locateButton.interactable = badgesButton.interactable = chatButton.interactable = camButton.interactable = true;
            // The house button is enabled only when the municipality has a plot for this viewer.
            houseButton.interactable = Municipality.Instance.HasViewerPlot(viewer);


            // The default sprite stays until the avatar arrives; then AvatarLoaded swaps it in and
            // unsubscribes itself.
            if (viewer.Avatar == null)
            {
                avatar.sprite = defaultAvatar;
                viewer.AvatarLoaded += AvatarLoaded;
            }
            else
            {
                avatar.sprite = viewer.Avatar;
            }
            // A click is counted only for a known viewer and only when the selected character
            // changes.
            character.Statistics.IncreaseClickedOn();

            viewerStatsPanel.Show();
        }
        else
        {
            // A character with no Viewer gets every action disabled and no stats panel.
            houseButton.interactable = locateButton.interactable = badgesButton.interactable = chatButton.interactable = camButton.interactable = false;
            title.text = "Unknown Viewer";
            subtitle.text = "Chat to identify";
            avatar.sprite = defaultAvatar;

            viewerStatsPanel.Hide();
        }
    }

    private void ActivityChanged(Ability ability)
    {
        // A null ability means the character is idle.
        if (ability == null)
            currentAbility.SetText("Just chilling");
        else
            currentAbility.SetText(ability.GetDescription());
    }

    internal Viewer GetCurrentViewer()
    {
        // This throws when no character is bound.
        return currentViewer.Viewer;
    }

    internal CharacterManager GetCurrentCharacter()
    {
        return currentViewer;
    }

    internal void Reset()
    {
        title.text = subtitle.text = "";
        avatar.sprite = null;

        if (currentViewer != null)
        {
            currentViewer.OnActivityChanged -= ActivityChanged;
            if (currentViewer.Viewer != null)
            {
                currentViewer.Viewer.AvatarLoaded -= AvatarLoaded;
            }
        }

        currentViewer = null;

        viewerStatsPanel.Reset();
    }

    internal void Show()
    {
        infoPanel.gameObject.SetActive(true);
    }

    internal void Hide()
    {
        // Reset runs first, so the hidden panel keeps no subscriptions to the last character.
        Reset();
        infoPanel.gameObject.SetActive(false);
        viewerStatsPanel.Hide();
    }

    public void MoveCameraToViewer()
    {
        // Follows the panel's character, not whatever target a highlight set last.
        CameraMovementManager.Instance.LockSpySatelliteOnInhabitant(currentViewer);
        CameraMovementManager.Instance.StartFollowCam();
    }

    public void MoveCameraToHouse()
    {
        DevelopablePlot house;
        // Nothing happens if the viewer has no plot.
        if (Municipality.Instance.GetViewerPlot(currentViewer.Viewer, out house))
        {
            var targetPos = house.transform.position;
            targetPos += Vector3.up * 4f;
            // The target is 4 units above the house, and the offset is 7 along the house's forward
            // axis plus 2 along its up axis.
            var camPosOffset = house.transform.forward * 7 + house.transform.up * 2;
            CameraMovementManager.Instance.GotoTransform(targetPos, camPosOffset);
        }
    }

    private void AvatarLoaded(Viewer viewer)
    {
        avatar.sprite = viewer.Avatar;
        // The handler is one-shot and removes its own subscription after the first load.
        viewer.AvatarLoaded -= AvatarLoaded;
    }
}
