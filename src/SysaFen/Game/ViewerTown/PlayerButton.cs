using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// A list entry for one viewer. Clicking it opens the viewer panel on that viewer's character.
    /// </summary>
    public class PlayerButton : MonoBehaviour
    {
        private Viewer viewer;

        [SerializeField]
        private Button button;

        [SerializeField]
        private TextMeshProUGUI playerName;

        public void Init(Viewer player)
        {
            viewer = player;
            // The serialized references are overwritten by the first matching children, so the
            // prefab must have the intended Button and label first in hierarchy order. Inactive
            // ones count: the city hall fills its lists while it is still hidden.
            button = GetComponentInChildren<Button>(true);
            playerName = GetComponentInChildren<TextMeshProUGUI>(true);

            playerName.SetText(player.Nickname);
        }

        private void OnEnable()
        {
            button.onClick.AddListener(Clicked);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(Clicked);
        }

        private void Clicked()
        {
            ViewerPanel panel = CanvasManager.Instance.ViewerPanel;
            if (viewer != null)
            {
                // A viewer without a character in the town leaves the panel untouched.
                SocietyManagement.Instance.GetCharacterManager(viewer, out CharacterManager character);
                if (character != null)
                {
                    panel.SetViewer(character);
                    panel.Show();
                }
            }
        }
    }
}
