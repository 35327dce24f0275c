/*
 * Immutable pair of an error type and a message. The new() constraint requires the type argument
 * to have a parameterless constructor.
 */
namespace Shared.Service
{
    public class ServiceError<TErrorEnum> where TErrorEnum : new()
    {
        public TErrorEnum ErrorType { get; }
        public string ErrorMessage { get; }

        public ServiceError(TErrorEnum errorType, string errorMessage)
        {
            ErrorType = errorType;
            ErrorMessage = errorMessage;
        }
    }
}
