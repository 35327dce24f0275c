using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps.Remedies
{
    /// <summary>
    /// The kind of a remedy, named by the gateway's control-channel call that asks the same of
    /// the user. A method with another name is of no known kind.
    /// </summary>
    public class RemedyType
    {
        public const string DisplayMessage = "on_display_message";
        public const string Otp = "on_otp_authentication";
        public const string EnterPassword = "on_password_authentication";
        public const string Reason = "on_reason";

        private RemedyType(string method)
        {
            Method = method;
        }

        public string Method { get; }

        public static RemedyType GetRemedyType(ClientAppRemedy remedy)
        {
            return new RemedyType(remedy.Method);
        }

        public bool IsDisplayMessage()
        {
            return Method == DisplayMessage;
        }
    }
}
