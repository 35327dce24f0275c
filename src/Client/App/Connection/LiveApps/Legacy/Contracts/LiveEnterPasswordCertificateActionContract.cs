/*
 * Remedy action of type enterPasswordCertificate that sets the inherited ShowSuccessfulCheck flag,
 * which stays false unless the caller asks for it.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    [DataContract]
    public class LiveEnterPasswordCertificateActionContract : LiveRemedyActionContract
    {
        public override string Type => "enterPasswordCertificate";

        public LiveEnterPasswordCertificateActionContract(string message, bool showSuccessfulCheck = false) : base(message)
        {
            ShowSuccessfulCheck = showSuccessfulCheck;
        }
    }
}
