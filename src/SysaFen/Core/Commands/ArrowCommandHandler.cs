/*
 * Delegate type for callbacks that take one ArrowCommand and return nothing.
 */
using UnityEngine;

namespace SysaFen.Core.Commands {
   public delegate void ArrowCommandHandler(ArrowCommand command);
}
