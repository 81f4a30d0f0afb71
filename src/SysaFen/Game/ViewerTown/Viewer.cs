using System;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// This class represents an actual Viewer of a stream. Many of those variables could also be 
    /// represented by System.DateTime.
    /// </summary>
    public class Viewer
    {
        /// <summary>
        /// This event is triggered when a viewer follows
        /// </summary>
        public static event Action<Viewer> OnNewFollower = (a) => { };
        /// <summary>
        /// This event is triggered whenever a viewer subscribes
        /// </summary>
        public static event Action<Viewer> OnNewSubscriber = (a) => { };
        /// <summary>
        /// This event is triggered whenever a viewer subscribes again
        /// </summary>
        public static event Action<Viewer> OnReSubscriber = (a) => { };

        /// <summary>
        /// Invoked whenever the avatar for this viewer is loaded.
        /// </summary>
        public event Action<Viewer> AvatarLoaded = (a) => { };

        /// <summary>
        /// Maximum age an event can have to be considered a newly occurring event. Not implemented
        /// as a setting because we don't expect the user to change this value.
        /// </summary>
        private static readonly TimeSpan MAX_EVENT_AGE = new TimeSpan(0, 10, 0);

        /// <summary>
        /// Create a new viewer.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="nickname"></param>
        /// <param name="avatarUrl"></param>
        /// <param name="followedAt"></param>
        /// <param name="subscribedAt"></param>
        /// <param name="bannedAt"></param>
        /// <param name="firstActionAt"></param>
        public Viewer(string id, string nickname, string avatarUrl, DateTime? followedAt, DateTime? subscribedAt, DateTime? moderatorAt, DateTime? bannedAt, DateTime? firstActionAt, int? numOfMonthSubscribed, string subscriptionTier) 
            : this(id, nickname, avatarUrl, followedAt, subscribedAt, moderatorAt, bannedAt, firstActionAt, numOfMonthSubscribed, subscriptionTier, false) { }
        /// <summary>
        /// Create a new viewer.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="nickname"></param>
        /// <param name="avatarUrl"></param>
        /// <param name="followedAt"></param>
        /// <param name="subscribedAt"></param>
        /// <param name="moderatorAt"></param>
        /// <param name="bannedAt"></param>
        /// <param name="firstActionAt"></param>
        /// <param name="isStreamer"></param>
        public Viewer(string id, string nickname, string avatarUrl, DateTime? followedAt, DateTime? subscribedAt, DateTime? moderatorAt, DateTime? bannedAt, DateTime? firstActionAt, int? numOfMonthSubscribed, string subscriptionTier, bool isStreamer)
        {
            Id = id;
            Nickname = nickname;
            AvatarUrl = avatarUrl;
            FollowedAt = followedAt;
            SubscribedAt = subscribedAt;
            ModeratorAt = moderatorAt;
            IsStreamer = isStreamer;
            BannedAt = bannedAt;
            FirstActionAt = firstActionAt;
            NumOfMonthSubscribed = numOfMonthSubscribed;
            SubscriptionTier = subscriptionTier;

            // Avatar loading starts only when a URL is given. AvatarManager must already exist
            // when a Viewer is built.
            if (!string.IsNullOrEmpty(avatarUrl))
            {
                AvatarManager.Instance.LoadAvatar(this);
            }
        }

        /// <summary>
        /// The id of the user. This should be the only unique value that represents the viewer. Nicknames can be changed on Twitch.
        /// </summary>
        public string Id { get; private set; } = "";
        /// <summary>
        /// The name shown in chat.
        /// </summary>
        public string Nickname { get; private set; } = "";
        /// <summary>
        /// Link to the viewers avatar.
        /// </summary>
        public string AvatarUrl { get; private set; } = "";
        /// <summary>
        /// The actual avatar of the viewer.
        /// </summary>
        public Sprite Avatar { get; private set; }
        /// <summary>
        /// Date and time the viewer followed.
        /// </summary>
        public DateTime? FollowedAt { get; private set; }
        /// <summary>
        /// Date and time the viewer subscribed.
        /// </summary>
        public DateTime? SubscribedAt { get; private set; }
        /// <summary>
        /// Date and time the user got a mod. Null if not a mod.
        /// </summary>
        public DateTime? ModeratorAt { get; private set; }
        /// <summary>
        /// Date and time the user got banned. Null if not banned.
        /// </summary>
        public DateTime? BannedAt { get; private set; }
        /// <summary>
        /// Time of the viewer's first command or chat message. Null means the viewer has not acted
        /// yet.
        /// </summary>
        public DateTime? FirstActionAt { get; private set; }

        /// <summary>
        /// Number of months the viewer has been subscribing.
        /// </summary>
        public int? NumOfMonthSubscribed { get; private set; }
        /// <summary>
        /// The tier of the subscription.
        /// </summary>
        public string SubscriptionTier { get; private set; }

        /// <summary>
        /// True if the viewer followed.
        /// </summary>
        public bool IsFollower => FollowedAt != null;
        /// <summary>
        /// True if the viewer subscribed.
        /// </summary>
        public bool IsSubscriber => SubscribedAt != null;
        /// <summary>
        /// True if the viewer got mod.
        /// </summary>
        public bool IsModerator => ModeratorAt != null;
        /// <summary>
        /// True if this viewer is the streamer.
        /// </summary>
        public bool IsStreamer { get; private set; }
        /// <summary>
        /// True if the viewer got banned.
        /// </summary>
        public bool IsBanned => BannedAt != null;
        /// <summary>
        /// True if the viewer sent a command or wrote something in chat.
        /// </summary>
        public bool IsActive => FirstActionAt != null;

        /// <summary>
        /// Update the avatar url and reload the avatar if it changed.
        /// </summary>
        public bool UpdateAvatarUrl(string avatarUrl)
        {
            // Leaves the avatar unchanged when the new URL is empty.
            if (string.IsNullOrEmpty(avatarUrl)) return false;
            // The avatar is reloaded only when the URL actually changes, so repeated updates with
            // the same URL cost nothing.
            if (!avatarUrl.Equals(AvatarUrl))
            {
                AvatarUrl = avatarUrl;
                AvatarManager.Instance.LoadAvatar(this);
                return true;
            }
            return false;
        }

        public void UpdateAvatar(Sprite avatar)
        {
            // Store the sprite before raising the event, so listeners read the new avatar.
            Avatar = avatar;
            AvatarLoaded(this);
        }

        /// <summary>
        /// Update all information about the follow status.
        /// </summary>
        /// <param name="followedAt"></param>
        /// <returns></returns>
        public bool UpdateFollowedAt(DateTime? followedAt)
        {
            // Nullable Equals treats two nulls as equal, so clearing an already-null date reports
            // no change.
            if (!FollowedAt.Equals(followedAt))
            {
                // Only a change from not following to following counts as a follow. Changing an
                // existing follow date raises no event.
                if (!IsFollower && followedAt != null)
                {
                    // Old follows loaded from history are not announced. A follow 9 minutes old
                    // raises the event, one 11 minutes old does not.
                    if (followedAt > DateTime.UtcNow - MAX_EVENT_AGE)
                    {
                        OnNewFollower(this);
                    }
                }
                // The date is stored even when no event is raised, including a change to null when
                // someone unfollows.
                FollowedAt = followedAt;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update all information about the subscribe status.
        /// </summary>
        /// <param name="subscribedAt"></param>
        /// <returns></returns>
        public bool UpdateSubscribedAt(DateTime? subscribedAt)
        {
            if (!SubscribedAt.Equals(subscribedAt))
            {
                // A first subscription raises the event no matter how old its date is, unlike
                // follows.
                if (!IsSubscriber && subscribedAt != null)
                {
                    OnNewSubscriber(this);
                }
                else if (subscribedAt != null && IsSubscriber)
                {
                    // A later subscription date than the stored one is treated as a
                    // resubscription. An earlier date changes the value silently.
                    if (subscribedAt > SubscribedAt)
                    {
                        OnReSubscriber(this);
                    }

                }
                // Assigned after the comparison above, because that comparison needs the old date.
                SubscribedAt = subscribedAt;
                return true;
            }
            return false;
        }

        public bool UpdateModeratorAt(DateTime? moderatorAt)
        {
            if (!ModeratorAt.Equals(moderatorAt))
            {
                ModeratorAt = moderatorAt;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates all information about the ban status.
        /// </summary>
        /// <param name="bannedAt"></param>
        /// <returns></returns>
        public bool UpdateBannedAt(DateTime? bannedAt)
        {
            if (!BannedAt.Equals(bannedAt))
            {
                BannedAt = bannedAt;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update all information about the first action.
        /// </summary>
        /// <param name="firstActionAt"></param>
        /// <returns></returns>
        public bool UpdateFirstActionAt(DateTime? firstActionAt)
        {
            if (!FirstActionAt.Equals(firstActionAt))
            {
                FirstActionAt = firstActionAt;
                return true;
            }
            return false;
        }

        public bool UpdateNumOfMonthSubscribed(int? numOfMonthSubscribed)
        {
            if (NumOfMonthSubscribed != numOfMonthSubscribed)
            {
                NumOfMonthSubscribed = numOfMonthSubscribed;
                return true;
            }
            return false;
        }

        public bool UpdateSubscriptionTier(string subscriptionTier)
        {
            if (SubscriptionTier != subscriptionTier)
            {
                SubscriptionTier = subscriptionTier;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Triggers events that this viewer meets the requirements.
        /// </summary>
        public void TriggerEvents()
        {
            // Raises at most one event, and subscriptions take precedence: a viewer who both
            // followed and subscribed within 10 minutes only raises OnNewSubscriber.
            if (SubscribedAt != null && (SubscribedAt > DateTime.UtcNow - MAX_EVENT_AGE))
            {
                OnNewSubscriber(this);
                return;
            }

            if (FollowedAt != null && (FollowedAt > DateTime.UtcNow - MAX_EVENT_AGE))
            {
                OnNewFollower(this);
                return;
            }
        }

        /// <summary>
        /// Prints all information in a readable form. Just used for debugging
        /// </summary>
        /// <returns></returns>
        public string Print()
        {
            // The dates are shown in the current culture's short date format.
            var follower = FollowedAt != null ? "a follower since " + FollowedAt.Value.ToShortDateString() : "no follower";
            var subscriber = SubscribedAt != null ? "a subscriber since " + SubscribedAt.Value.ToShortDateString() : "no subscriber";
            return "Viewer: " + Nickname + " (" + Id + ") is " + follower + " and is " + subscriber + ".";
        }
    }
}
