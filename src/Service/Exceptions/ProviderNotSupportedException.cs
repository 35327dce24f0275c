using System;

namespace Shared.Service.Exceptions
{
    /// <summary>
    /// Message-only exception that ServiceUiHandler catches around login service responses.
    /// </summary>
    public class ProviderNotSupportedException : Exception
    {
        public ProviderNotSupportedException(string message) : base(message)
        {
        }
    }
}
