/*
 * An exception type that carries a message and, optionally, the exception that caused it.
 */
namespace SysaFen.Core.PlayerManagement
{
    public class StalePlayerException : System.Exception
    {
        public StalePlayerException(string message) : base(message)
        {
        }

        /// <summary>
        /// The cause is exposed to catchers through InnerException.
        /// </summary>
        public StalePlayerException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
