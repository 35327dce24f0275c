using System;

namespace Shared.Base.Exceptions
{
    /// <summary>
    /// A remote operation failed on the other side.
    /// </summary>
    public class OperationFailedException : Exception
    {
        public OperationFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
