/*
 * Base exception type for the client's errors, forwarding every constructor to Exception so
 * derived errors share one catchable type.
 */
using System.Runtime.Serialization;

namespace Miverel.PowershellClient.Exceptions
{
    /// <summary>
    /// The attribute and the protected serialization constructor below go together; derived types
    /// that add state, such as an operation code, need their own serialization handling for it.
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
        /// Restores message and inner exception from info through the base serialization
        /// constructor.
        /// </summary>
        protected PowerShellClientExceptionBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
