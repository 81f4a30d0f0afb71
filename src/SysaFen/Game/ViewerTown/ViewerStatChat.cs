/*
 * A tab of the viewer panel that shows the chat history of the selected character's viewer, and
 * rewrites the text whenever ChatHistoryManager reports a change for that same viewer.
 */
using TMPro;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Displays the chat history of a viewer.
    /// </summary>
    public class ViewerStatChat : ViewerStatBase
    {
        [SerializeField]
        private TextMeshProUGUI chatHistory;

        public override void Enable(CharacterManager viewer)
        {
            base.Enable(viewer);

            // Removing before adding keeps a single subscription on the static event when Enable
            // runs repeatedly without Disable.
            ChatHistoryManager.OnHistoryChanged -= ViewerMessagesChanged;
            ChatHistoryManager.OnHistoryChanged += ViewerMessagesChanged;

            ViewerMessagesChanged(viewer.Viewer);
        }

        public override void Disable()
        {
            ChatHistoryManager.OnHistoryChanged -= ViewerMessagesChanged;

            base.Disable();
        }

        /// <summary>
        /// The event is static, so the handler is also removed on destroy; otherwise the event
        /// would keep this destroyed component referenced.
        /// </summary>
        private void OnDestroy()
        {
            ChatHistoryManager.OnHistoryChanged -= ViewerMessagesChanged;
        }

        /// <summary>
        /// The messages of this viewer changed. Refresh
        /// </summary>
        /// <param name="messagedViewer"></param>
        private void ViewerMessagesChanged(Viewer messagedViewer)
        {
            if (viewer != null && viewer.Viewer == messagedViewer)
            {
                chatHistory.text = ChatHistoryManager.GetChatHistoryAsStringFromViewer(messagedViewer, true);
            }
        }
    }
}
