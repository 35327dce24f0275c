/*
 * Login action of type certificate, carrying certificate strings and the selected certificate's
 * index on top of the inherited login fields.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    public class LiveCertificateContract : LiveLoginContract
    {
        [DataMember(Name = "certificates")]
        public string[] Certificates;

        [DataMember(Name = "selectedCertificateIndex")]
        public int SelectedCertificateIndex;

        public override string Type => "certificate";
    }
}
