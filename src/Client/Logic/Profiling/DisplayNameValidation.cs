using System.Linq;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Profiling
{
    /// <summary>
    /// Checks the display name a user enters: surrounding white space is dropped, and what
    /// remains must be non-empty and free of control characters.
    /// </summary>
    public static class DisplayNameValidation
    {
        public static bool Validate(string input, out string normalized, out ErrorMessage error)
        {
            normalized = input?.Trim();
            if (string.IsNullOrEmpty(normalized) || normalized.Any(char.IsControl))
            {
                normalized = null;
                error = new ErrorMessage(DisplayMessages.InvalidDisplayName);
                return false;
            }

            error = null;
            return true;
        }
    }
}
