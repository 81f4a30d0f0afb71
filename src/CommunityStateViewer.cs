/*
 * Holds one viewer's community state as public fields; timestamps and months subscribed are
 * nullable, so a missing value stays null.
 */
using UnityEngine;

public class CommunityStateViewer
{

    public string id;

    public string nickname;

    public string avatar;

    public long? followedAt;

    public long? subscribedAt;

    public long? moderatorAt;

    public long? bannedAt;

    public long? firstActionAt;

    public int? monthSubscribed;

    public string subscriptionTier;

    /// <summary>
    /// Returns true at the first field that differs. Strings compare by value; nullable fields
    /// treat null as equal to null and unequal to any number. other must not be null.
    /// </summary>
    public bool Differs(CommunityStateViewer other)
    {
        if (this.id != other.id) return true;
        if (this.nickname != other.nickname) return true;
        if (this.firstActionAt != other.firstActionAt) return true;
        if (this.followedAt != other.followedAt) return true;
        if (this.subscribedAt != other.subscribedAt) return true;
        if (this.moderatorAt != other.moderatorAt) return true;
        if (this.bannedAt != other.bannedAt) return true;
        if (this.avatar != other.avatar) return true;
        if (this.monthSubscribed != other.monthSubscribed) return true;
        if (this.subscriptionTier != other.subscriptionTier) return true;

        return false;
    }
}
