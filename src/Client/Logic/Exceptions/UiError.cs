using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Exceptions
{
    /// <summary>
    /// The two places a failed step is shown: the global error of the screen and the error
    /// beside the entered value.
    /// </summary>
    public class UiError
    {
        public UiError(ErrorMessage globalError, ErrorMessage localError)
        {
            GlobalError = globalError;
            LocalError = localError;
        }

        public ErrorMessage GlobalError { get; }
        public ErrorMessage LocalError { get; }
    }
}
