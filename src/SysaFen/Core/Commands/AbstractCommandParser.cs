namespace SysaFen.Core.Commands
{
    /// <summary>
    /// A command parser transforms raw interaction messages into commands.
    /// </summary>
    public abstract class AbstractCommandParser
    {
        /// <summary>
        /// The command manager.
        /// </summary>
        private CommandManager manager;

        /// <summary>
        /// This method is called whenever a new interaction arrives.
        /// Override this method to create anc parse custom commands.
        /// nickName is the full name of the message sender, or null if not available.
        /// message contains the trimmed and normalized message.
        /// </summary>
        public abstract void ParseCommand(string nickName, string message);

        /// <summary>
        /// Registers the command manager and called as soon as the command parser is add to the command manager.
        /// </summary>
        internal void RegisterManager(CommandManager manager)
        {
            // Until this runs, or after Dispose, NewCommand discards commands silently.
            this.manager = manager;
        }

        /// <summary>
        /// Call this method to free up memory.
        /// </summary>
        public void Dispose()
        {
            manager = null;
        }

        /// <summary>
        /// Creates a new command and sends it to the command manager.
        /// </summary>
        protected void NewCommand(ICommand command)
        {
            // Commands from a parser without a manager, or after Dispose, are dropped.
            if (manager != null)
            {
                manager.NewCommand(command, this.GetType());
            }
        }
    }
}
