/*
 * Delegate type for callbacks that take one CoordinateCommand and return nothing.
 */
using UnityEngine;

namespace SysaFen.Core.Commands {
   public delegate void CoordinateCommandHandler(CoordinateCommand command);
}
