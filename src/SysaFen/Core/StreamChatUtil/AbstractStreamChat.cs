/*
 * Base class for chat clients that delivers their messages to a StreamChatManager and, on request,
 * to raw message handlers. Subclasses report parsed messages through NewChatMessage and every raw
 * line through EmitRawMessage. Raw lines are buffered under a lock and reach the handlers only
 * when Update drains the buffer. Dispose detaches the manager and the handlers, after which
 * NewChatMessage does nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SysaFen.Core.StreamChatUtil {
    public abstract class AbstractStreamChat {
        private StreamChatManager manager;
        protected IEngineHelper engineHelper;

        /// <summary>
        /// False until the first handler registers, and false again once only the initial no-op is
        /// left.
        /// </summary>
        private bool emitRawMessages;
        private Queue<string> rawMessageBuffer = new Queue<string>();
        /// <summary>
        /// Starts as a no-op so it is never null before Dispose, and so an invocation list of
        /// length one means no real handler remains.
        /// </summary>
        private ChatRawMessageHandler rawMessageDelegate = (string a) => { };

        // Platform dependent initialize and cleanup.
        internal abstract Task<bool> Connect();
        internal abstract Task<bool> Disconnect();

        // Public Chat interaction
        public abstract bool SendChatMessage(string message);

        public AbstractStreamChat(StreamChatManager manager, IEngineHelper engineHelper) {
            this.manager = manager;
            this.engineHelper = engineHelper;
        }

        protected void NewChatMessage(string nickName, string message) {
            if (this.manager != null) {
                this.manager.NewChatMessage(nickName, message);
            }
        }

        // Dispose gets called when object gets destroyed so we don't call the delegates afterwards anymore
        internal void Dispose() {
            this.rawMessageDelegate = null;
            this.manager = null;
        }

        /// <summary>
        /// Lines that arrive while no handler is registered are dropped, not buffered.
        /// </summary>
        protected void EmitRawMessage(string rawMessage) {

            if (emitRawMessages) {
                lock (this.rawMessageBuffer) {
                    this.rawMessageBuffer.Enqueue(rawMessage);
                }
            }
        }

        public void RegisterRawMessageHandler(ChatRawMessageHandler handler) {
            this.rawMessageDelegate += handler;
            this.emitRawMessages = true;
        }

        /// <summary>
        /// The length check relies on the no-op delegate staying first in the list; removing the
        /// last real handler leaves exactly that one entry.
        /// </summary>
        public void UnregisterRawMessageHandler(ChatRawMessageHandler handler) {
            this.rawMessageDelegate -= handler;
            if (this.rawMessageDelegate.GetInvocationList().Length == 1) {
                this.emitRawMessages = false;
            }
        }



        /// <summary>
        /// Handlers run on the thread calling Update while the buffer lock is held, so socket
        /// callbacks that emit lines wait until the drain ends.
        /// </summary>
        internal virtual void Update(float elapsed) {
            if (this.emitRawMessages) {
                lock (this.rawMessageBuffer) {
                    while (this.rawMessageBuffer.Count > 0) {
                        var rawMessage = this.rawMessageBuffer.Dequeue();
                        this.rawMessageDelegate(rawMessage);
                    }
                }
            }
        }
    }
}
