// Stand-in hosts (not the product's servers): the stand-in controller and gateway together, as
// the program and in-process tests start them.
using System;

namespace StandIn.Hosts
{
    /// <summary>
    /// A stand-in controller and gateway on 127.0.0.1 sharing one CA and token key, made fresh
    /// for each instance. Port 0 lets the system pick; ControllerPort, ControllerUrl and Gateway.Port
    /// are known after Start. The controller accepts only the username and password given here.
    /// </summary>
    public class StandInHosts : IDisposable
    {
        private readonly StandInAuthority _authority = new StandInAuthority();
        private readonly StandInController _controller;

        public StandInHosts(string username, string password, int controllerPort = 0, int gatewayPort = 0, StandInOptions options = null)
        {
            Options = options ?? new StandInOptions();
            Gateway = new StandInGateway(_authority, gatewayPort);
            _controller = new StandInController(_authority, username, password, controllerPort, () => Gateway.Port, Options);
        }

        public StandInGateway Gateway { get; }

        public int ControllerPort => _controller.Port;

        /// <summary>
        /// https://localhost:port/, the address the client signs in to.
        /// </summary>
        public Uri ControllerUrl => new Uri($"https://localhost:{ControllerPort}/");

        /// <summary>
        /// The CA (PEM) that both servers' certificate and the signed client certificates chain to.
        /// </summary>
        public string CaCertificate => _authority.CaCertificatePem;

        /// <summary>
        /// The id of the controller's only identity provider, "local".
        /// </summary>
        public Guid ProviderId => _controller.ProviderId;

        /// <summary>
        /// Reply members, next CA, on-boarding and token lifetime; set before Start.
        /// </summary>
        public StandInOptions Options { get; }

        /// <summary>
        /// A PKCS#12 file (password: the one given here) of a certificate for the user given here,
        /// which the controller's "certificate" provider takes.
        /// </summary>
        public byte[] CreateUserCertificate() => _controller.SignInProviders.CreateUserCertificate();

        public void Start()
        {
            Gateway.Start();
            _controller.Start();
        }

        public void Dispose()
        {
            _controller.Dispose();
            Gateway.Dispose();
        }
    }
}
