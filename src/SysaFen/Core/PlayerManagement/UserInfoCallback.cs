/*
 * Delegate type that receives an IStreamPlayer and a StreamAPIUtil UserInfo struct.
 */
using SysaFen.Core.StreamAPIUtil;

namespace SysaFen.Core.PlayerManagement {
   
   public delegate void UserInfoCallback(IStreamPlayer player, UserInfo userInfo);
}
