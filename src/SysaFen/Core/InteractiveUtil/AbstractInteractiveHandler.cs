/*
 * Base class for each platform's interactive handler. InteractiveManager creates a handler, calls
 * Connect, and forwards mode, group, scene, cooldown and progress requests to the abstract
 * members. At teardown it calls Disconnect and then Dispose. Subclasses report viewer input back
 * up through NewInteraction.
 */
using System.Threading.Tasks;

namespace SysaFen.Core.InteractiveUtil
{
    public abstract class AbstractInteractiveHandler
    {

        private InteractiveManager manager;
        protected IEngineHelper engineHelper;

        internal abstract Task<bool> Connect();
        internal abstract Task<bool> Disconnect();

        internal abstract void Update(float elapsed);

        public abstract void SetInteractiveMode(InteractiveMode mode);
        public abstract void SetCustomInteractiveMode(string customMode);
        public abstract void AddGroup(string groupName);
        public abstract void AssignGroup(string userName, string groupName);
        public abstract void SetSceneForGroup(string groupName, string sceneId);
        public abstract void TriggerCooldown(string controlId, float cooldown);
        public abstract void SetProgress(string controlId, float progress);

        public AbstractInteractiveHandler(InteractiveManager manager, IEngineHelper engineHelper)
        {
            this.manager = manager;
            this.engineHelper = engineHelper;
        }

        /// <summary>
        /// Passes one viewer input to the owning manager. After Dispose has cleared the manager,
        /// the call is dropped without error.
        /// </summary>
        protected void NewInteraction(string nickName, string message)
        {
            if (this.manager != null)
            {
                this.manager.NewInteraction(nickName, message);
            }
        }

        /// <summary>
        /// Clears references only. InteractiveManager.Destroy awaits Disconnect on the handler
        /// before calling this.
        /// </summary>
        internal void Dispose()
        {
            this.manager = null;
            this.engineHelper = null;
        }
    }
}
