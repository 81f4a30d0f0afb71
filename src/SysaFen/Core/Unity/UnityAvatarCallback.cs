/*
 * Avatar callback variant that passes a Unity Texture2D instead of a web response.
 */
using Microsoft.Mixer;
using UnityEngine;
using SysaFen.Core.PlayerManagement;

namespace SysaFen.Core.Unity {
   public delegate void UnityAvatarCallback(IStreamPlayer player, Texture2D avatar);
}
