using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SysaFen.Core.InteractiveUtil;

namespace SysaFen.Core.Commands
{
    /// <summary>
    /// A CommandManager redirects select interactions to CommandParsers, where they
    /// get converted into a specific type of command. CommandParsers get invoked in
    /// key order, meaning, while you can register listeners on the same CommandParser,
    /// it will never receive the same command twice.
    /// </summary>
    public class CommandManager : Module, ICommandManager
    {
        // When new interactions arrive, it will try to parse a command in each parser sequentially

        public event CoordinateCommandHandler OnCoordinateCommand = delegate { };
        /// <summary>
        /// These default to empty delegates so raising them needs no null check; Destroy sets them
        /// to null.
        /// </summary>
        public event ArrowCommandHandler OnArrowCommand = delegate { };
        public event CompassCommandHandler OnCompassCommand = delegate { };

        public event Action<Type> OnNewCommandParser = delegate { };

        /// <summary>
        /// The two dictionaries are keyed by parser type and kept in step; registration and removal
        /// update both.
        /// </summary>
        private Dictionary<Type, AbstractCommandParser> commandParsers = new Dictionary<Type, AbstractCommandParser>();
        private Dictionary<Type, CommandHandler> commandEventDict = new Dictionary<Type, CommandHandler>();

        public CommandManager(IEngineHelper engineHelper) : base(engineHelper)
        {        
        }

        internal override Task<bool> Initialize()
        {
            commandParsers = new Dictionary<Type, AbstractCommandParser>();
            commandEventDict = new Dictionary<Type, CommandHandler>();

            // Both chat and interactive input feed the same handler, so a message is parsed alike
            // from either source. Unsubscribing first keeps a Reinitialize from subscribing twice.
            MelraVia.StreamChat.OnChatMessage -= InteractionHandler;
            MelraVia.StreamChat.OnChatMessage += InteractionHandler;

            if (MelraVia.Interactive != null)
            {
                MelraVia.Interactive.OnInteraction -= InteractionHandler;
                MelraVia.Interactive.OnInteraction += InteractionHandler;
            }


            RegisterCommandParser<ArrowCommandParser>();
            // Each built-in listener casts the command to its parser's type, so a parser must only
            // emit that one command type.
            RegisterCommandListener<ArrowCommandParser>((rawCommand) => OnArrowCommand((ArrowCommand)rawCommand));

            RegisterCommandParser<CoordinateCommandParser>();
            RegisterCommandListener<CoordinateCommandParser>((rawCommand) => OnCoordinateCommand((CoordinateCommand)rawCommand));

            RegisterCommandParser<CompassCommandParser>();
            RegisterCommandListener<CompassCommandParser>((rawCommand) => OnCompassCommand((CompassCommand)rawCommand));

            return Task.FromResult(true);
        }

        /// <summary>
        /// Reinitialize resets the events and then calls Initialize again, which rebuilds the
        /// dictionaries and re-subscribes InteractionHandler.
        /// </summary>
        internal override async Task<bool> Reinitialize()
        {
            foreach (AbstractCommandParser parser in commandParsers.Values)
            {
                parser.Dispose();
            }

            OnCoordinateCommand = delegate { };
            OnArrowCommand = delegate { };
            OnCompassCommand = delegate { };
            OnNewCommandParser = delegate { };

            await Initialize();

            return true;
        }

        internal override Task<bool> Destroy()
        {
            MelraVia.StreamChat.OnChatMessage -= InteractionHandler;
            if (MelraVia.Interactive != null)
            {
                MelraVia.Interactive.OnInteraction -= InteractionHandler;
            }

            OnCoordinateCommand = null;
            OnArrowCommand = null;
            OnCompassCommand = null;
            OnNewCommandParser = null;

            foreach (AbstractCommandParser parser in commandParsers.Values)
            {
                parser.Dispose();
            }

            commandParsers = null;
            commandEventDict = null;

            return Task.FromResult(true);
        }

        /// <summary>
        /// This is a convenience method for SetInteractionMode in the InteractionManager.
        /// </summary>
        public void SetInteractionMode(InteractiveMode mode)
        {
            if (MelraVia.Interactive != null)
            {
                MelraVia.Interactive.SetInteractionMode(mode);
            }
        }

        /// <summary>
        /// Call this method to register a new command parser.
        /// </summary>
        public void RegisterCommandParser<T>() where T : AbstractCommandParser, new()
        {
            // Registration is checked against commandEventDict, so a type stays registered once
            // until unregistered.
            if (commandEventDict.ContainsKey(typeof(T))) {
                engineHelper.LogWarning("[CommandManager] Parser already registered!");
                return;
            }

            AbstractCommandParser parser = new T();

            commandParsers[typeof(T)] = parser;
            // Starts with an empty handler so NewCommand can invoke it before any listener exists.
            commandEventDict[typeof(T)] = (ICommand a) => { };

            parser.RegisterManager(this);
            OnNewCommandParser(typeof(T));
        }

        /// <summary>
        /// Call this method to remove an existing command parser.
        /// </summary>
        public void UnregisterCommandParser<T>() where T : AbstractCommandParser, new()
        {
            if (!commandEventDict.ContainsKey(typeof(T)))
            {
                engineHelper.Log("[CommandManager] Parser to unregister does not exist");
                return;
            }

            // The parser is removed without Dispose, so it still holds this manager and can still
            // send commands.
            commandParsers.Remove(typeof(T));
            commandEventDict.Remove(typeof(T));
        }


        /// <summary>
        /// Internal method that associates new commands to commmand parsers.
        /// </summary>
        internal void NewCommand(ICommand command, Type source)
        {
            // Throws if the source type is no longer registered.
            commandEventDict[source](command);
        }

        /// <summary>
        /// Retrieves a list of all currently registered command parsers.
        /// </summary>
        public IList<Type> GetAllCommandParsers()
        {
            return new List<Type>(commandEventDict.Keys);
        }

        /// <summary>
        /// You can register a listener on a callback point that invokes the listener everytime the attached command parser emits a new command.
        /// Sources needs to be registered as command parsers before listeners can be attached.
        /// </summary>
        /// <param name="listener">The callback function.</param>
        /// <param name="source">The command parser to listen to.</param>
        public void RegisterCommandListener(CommandHandler listener, Type source)
        {
            if (!commandEventDict.ContainsKey(source))
            {
                engineHelper.LogWarning("[CommandManager] Unknown CommandParser! Try registering the CommandParser first with RegisterCommandParser<CommandParser>().");
                return;
            }

            // Adding the same listener twice makes it run twice per command.
            commandEventDict[source] += listener;
        }


        /// <summary>
        /// Overload of RegisterCommandListener(CommandHandler, Type) to reduce the need to manually pass Parser Types.
        /// </summary>
        public void RegisterCommandListener<T>(CommandHandler listener) where T : AbstractCommandParser
        {
            RegisterCommandListener(listener, typeof(T));
        }


        /// <summary>
        /// Unregisters a listener on a command parser.
        /// </summary>
        /// <param name="listener">The listener to unregister.</param>
        public void UnregisterCommandListener<T>(CommandHandler listener) where T : AbstractCommandParser
        {
            if (!commandEventDict.ContainsKey(typeof(T)))
            {
                engineHelper.LogWarning("[CommandManager] Unknown CommandParser! Try registering the CommandParser first with RegisterCommandParser<CommandParser>().");
                return;
            }

            commandEventDict[typeof(T)] -= listener;
        }

        /// <summary>
        /// This method is registered to invoked everytime a new interaction occurs.
        /// </summary>
        private void InteractionHandler(string nickName, string message)
        {
            // Each message reaches every registered parser; a parser ignores messages it doesn't
            // recognise.
            foreach (AbstractCommandParser parser in commandParsers.Values)
            {
                parser.ParseCommand(nickName, message);
            }
        }
    }
}
