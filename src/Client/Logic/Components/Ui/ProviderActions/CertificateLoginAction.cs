using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks which certificate to sign in with, for a certificate provider. Interfaces see the
    /// certificates by thumbprint and answer with an index into them.
    /// </summary>
    public class CertificateLoginAction : LoginAction
    {
        public List<X509Certificate2> Certificates { get; set; } = new List<X509Certificate2>();

        public int SelectedCertificateIndex { get; set; }

        /// <summary>
        /// Null when the index is outside the certificates offered.
        /// </summary>
        public X509Certificate2 SelectedCertificate =>
            SelectedCertificateIndex >= 0 && SelectedCertificateIndex < Certificates.Count ? Certificates[SelectedCertificateIndex] : null;

        public override Type ContractType => typeof(LiveCertificateContract);

        public override LiveActionContract CreateContract(string id)
        {
            var contract = FillLoginContract(new LiveCertificateContract(), id);
            contract.Certificates = Certificates.Select(certificate => certificate.Thumbprint).ToArray();
            contract.SelectedCertificateIndex = SelectedCertificateIndex;
            return contract;
        }

        public override void SubmitResponse(LiveActionContract contract)
        {
            var response = ReadContract<LiveCertificateContract>(contract);
            if (response == null)
            {
                return;
            }

            SelectedCertificateIndex = response.SelectedCertificateIndex;
            SubmitLoginContract(response);
        }

        /// <summary>
        /// Offers only the configured authentication certificate and signs in with it.
        /// </summary>
        public override void ServiceResponse(IConfiguratorManager configuratorManager)
        {
            var name = configuratorManager.ServiceAuthenticationCertificateName;
            var certificate = string.IsNullOrEmpty(name) ? null : configuratorManager.GetAuthenticationCert(name);
            if (certificate == null)
            {
                throw new ProviderNotSupportedException("No authentication certificate is configured.");
            }

            Certificates = new List<X509Certificate2> { certificate };
            SelectedCertificateIndex = 0;
            Submit();
        }
    }
}
