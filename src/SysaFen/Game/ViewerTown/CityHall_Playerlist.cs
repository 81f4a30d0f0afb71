/*
 * Fills the city hall list with one PlayerButton per viewer, stacked downward from the prefab's
 * position, and shows the player count in brackets. Each call removes the previous buttons first,
 * so the list never doubles up.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class CityHall_Playerlist : MonoBehaviour
    {
        [SerializeField]
        private PlayerButton playerButtonPrefab;
        [SerializeField]
        private TextMeshProUGUI numPlayersText;
        [SerializeField]
        private GameObject playerListPanel;

        private List<PlayerButton> playerButtons = new List<PlayerButton>();

        /// <summary>
        /// Each button sits one prefab height below the previous one: with a 40 unit prefab, the
        /// third button is moved 80 down. Three players show "(3)".
        /// </summary>
        public void SetPlayerList(List<Viewer> players)
        {
            Reset();

            numPlayersText.SetText("(" + players.Count.ToString() + ")");

            float buttonHeight = playerButtonPrefab.GetComponent<RectTransform>().rect.height;
            float offsetY = 0;

            foreach (var player in players)
            {
                var playerButton = Instantiate(playerButtonPrefab, playerListPanel.transform);
                playerButton.transform.localPosition = playerButton.transform.localPosition - new Vector3(0, offsetY, 0);

                offsetY = offsetY + buttonHeight;

                playerButton.Init(player);
                playerButtons.Add(playerButton);
            }
        }

        /// <summary>
        /// Destroys every button this list created and empties the count text. SetPlayerList also
        /// calls it before building a new list.
        /// </summary>
        public void Reset()
        {
            numPlayersText.SetText(string.Empty);

            foreach (var playerButton in playerButtons)
            {
                Destroy(playerButton.gameObject);
            }

            playerButtons.Clear();
        }
    }
}
