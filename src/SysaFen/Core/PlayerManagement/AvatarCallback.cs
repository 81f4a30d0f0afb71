/*
 * Delegate type that pairs an IStreamPlayer with a WebRequestTextureResponse.
 */
using UnityEngine;

namespace SysaFen.Core.PlayerManagement {
   public delegate void AvatarCallback(IStreamPlayer player, WebRequestTextureResponse texture);
}
