/*
 * Base class for the core's modules. It holds the shared engine helper and forwards logging to it,
 * and it declares the asynchronous lifecycle hooks that MelraVia calls during Initialize,
 * SoftReset and Destroy.
 */
using System.Threading.Tasks;

namespace SysaFen.Core
{
    public abstract class Module
    {
        protected IEngineHelper engineHelper;

        public Module(IEngineHelper engineHelper)
        {
            this.engineHelper = engineHelper;
        }

        /// <summary>
        /// The three hooks are internal, so only code in this assembly, such as MelraVia, can drive
        /// a module's lifecycle.
        /// </summary>
        internal abstract Task<bool> Initialize();

        internal abstract Task<bool> Destroy();

        internal abstract Task<bool> Reinitialize();

        protected void Log(object message)
        {
            engineHelper.Log(message);
        }

        protected void LogWarning(object message)
        {
            engineHelper.LogWarning(message);
        }

        protected void LogError(object message)
        {
            engineHelper.LogError(message);
        }
    }
}
