namespace Shared.Client.Logic.Components.Ui.Types
{
    /// <summary>
    /// A message shown to the user for a failed step; it carries no code, only the text.
    /// </summary>
    public class ErrorMessage
    {
        public ErrorMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }

        /// <summary>
        /// True only for an error that has text to show; null counts as no error.
        /// </summary>
        public static bool HasError(ErrorMessage errorMessage)
        {
            return errorMessage != null && !string.IsNullOrEmpty(errorMessage.Message);
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
