using System.Runtime.Serialization;

namespace Miverel.PowershellClient.Exceptions
{
    /// <summary>
    /// Common base for the client's exceptions.
    /// </summary>
    [Serializable]
    public class PowerShellClientExceptionBase : Exception
    {
        public PowerShellClientExceptionBase()
        {
        }

        public PowerShellClientExceptionBase(string message)
            : base(message)
        {
        }

        public PowerShellClientExceptionBase(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// This serialization constructor does not call the base serialization constructor, so
        /// message and inner exception are not restored from info.
        /// </summary>
        protected PowerShellClientExceptionBase(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
