/*
 * A Unity panel that shows town statistics and sorts players into four lists by role. Start hides
 * it, and ToggleVisibility switches between Show and Hide based on the GameObject's own active
 * flag. All data is read inside Show, so the panel holds a snapshot taken when it opens and does
 * not update while it stays open.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SysaFen.Game.ViewerTown
{
	public class CityHallPanel : MonoBehaviour
    {
        /// <summary>
        /// The three statistic entries are optional: Show skips any that are left unassigned.
        /// </summary>
        [SerializeField] private CityHall_StatisticEntry citizens = null;
        [SerializeField] private CityHall_StatisticEntry talkers = null;
        [SerializeField] private CityHall_StatisticEntry buildings = null;
        [SerializeField] private CityHall_Playerlist moderatorList = null;
        [SerializeField] private CityHall_Playerlist subscriberList = null;
        [SerializeField] private CityHall_Playerlist followerList = null;
        [SerializeField] private CityHall_Playerlist viewerList = null;

        private void Start()
        {
            // The panel starts hidden and appears only through Show or ToggleVisibility.
            Hide();
        }

        public void ToggleVisibility()
        {
            if (this.gameObject.activeSelf)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void Show()
        {
            // ReferenceEquals tests only whether a reference was assigned, not Unity's overloaded
            // destroyed-object equality.
            if (!ReferenceEquals(citizens, null))
            {
                citizens.SetValue(SocietyManagement.Instance.CitizenCount.ToString());
            }

            if (!ReferenceEquals(talkers, null))
            {
                talkers.SetValue(SocietyManagement.Instance.ActivePlayerCount.ToString());
            }

            if (!ReferenceEquals(buildings, null))
            {
                buildings.SetValue(Municipality.Instance.BuildingCount.ToString());
            }

            //  populate player lists
            var players = SocietyManagement.Instance.Players;
            var mods = new List<Viewer>();
            var subscribers = new List<Viewer>();
            var followers = new List<Viewer>();
            var viewers = new List<Viewer>();
            // Each player goes into exactly one list, chosen by the first matching role in
            // priority order. For example, a moderator who also subscribes appears only under
            // moderators, and a player with none of the three flags goes to viewers.
            foreach (var player in players)
            {
                if (player.IsModerator)
                {
                    mods.Add(player);
                }
                else if (player.IsSubscriber)
                {
                    subscribers.Add(player);
                }
                else if (player.IsFollower)
                {
                    followers.Add(player);
                }
                else
                {
                    viewers.Add(player);
                }
            }
            moderatorList.SetPlayerList(mods);
            subscriberList.SetPlayerList(subscribers);
            followerList.SetPlayerList(followers);
            viewerList.SetPlayerList(viewers);

            // Activation comes last, so the panel becomes visible with its values and lists
            // already filled.
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}
