/*
 * Minimal command contract that exposes a read-only NickName string.
 */
namespace SysaFen.Core.Commands {

   public interface ICommand {

      string NickName { get; }
   }
}
