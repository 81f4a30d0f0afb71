/*
 * Viewer interactivity contract: OnInteraction delivers a nickname and message. Callers switch
 * between fixed InteractiveMode values or a custom mode string, manage groups and their scenes,
 * and set cooldowns and progress per control id.
 */
namespace SysaFen.Core.InteractiveUtil {
   public delegate void InteractiveHandler(string nickName, string message);

   public enum InteractiveMode {
      Default,
      Coordinates,
      Compass,
      Arrow,
      Custom
   }

   public interface IInteractive {

      event InteractiveHandler OnInteraction;
      void SetInteractionMode(InteractiveMode mode);
      void SetCustomInteractionMode(string customMode);

      void AddGroup(string groupName);

      void AssignGroup(string userName, string groupName);

      void SetSceneForGroup(string groupName, string sceneId);

      void TriggerCooldown(string controlId, float cooldown);

      void SetProgress(string controlId, float progress);
   }
}
