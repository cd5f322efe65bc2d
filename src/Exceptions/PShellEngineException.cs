/*
 * Exception for engine operation failures that can carry an integer operation code alongside the
 * message and inner exception.
 */
namespace Miverel.PowershellClient.Exceptions
{
    internal class PShellEngineException : PowerShellClientExceptionBase
    {
        public virtual int OperationCode { get; }

        public PShellEngineException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// OperationCode stays 0 when the two-argument constructor is used, so zero cannot be told
        /// apart from an unset code.
        /// </summary>
        public PShellEngineException(string message, int operationCode, Exception inner)
            : base(message, inner)
        {
            OperationCode = operationCode;
        }


    }
}
