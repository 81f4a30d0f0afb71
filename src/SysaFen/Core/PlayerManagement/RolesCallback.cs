/*
 * Delegate type that receives an IStreamPlayer and an IList of role strings.
 */
using System.Collections.Generic;

namespace SysaFen.Core.PlayerManagement {
   
   public delegate void RolesCallback(IStreamPlayer player, IList<string> roles);
}
