/*
 * Delegate type for callbacks that take one CompassCommand and return nothing.
 */
using UnityEngine;

namespace SysaFen.Core.Commands {
   public delegate void CompassCommandHandler(CompassCommand command) ;
}
