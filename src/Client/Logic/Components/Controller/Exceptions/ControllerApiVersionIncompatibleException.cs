/*
 * Version mismatch error that carries the range of API versions the controller supports, copied
 * from its error body.
 */
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Exceptions;
using System;

namespace Shared.Client.Logic.Components.Controller.Exceptions
{
    public class ControllerApiVersionIncompatibleException : ApiVersionIncompatibleException
    {
        public int MaxVersion { get; set; }

        public int MinVersion { get; set; }

        /// <summary>
        /// errorContract is dereferenced at once, so a null value throws NullReferenceException;
        /// the message and inner exception are passed to the base.
        /// </summary>
        public ControllerApiVersionIncompatibleException(string message, Exception e, ControllerErrorContract errorContract) : base(message, e)
        {
            MaxVersion = errorContract.MaxSupportedVersion;
            MinVersion = errorContract.MinSupportedVersion;
        }
    }
}
