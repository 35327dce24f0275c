/*
 * Tracks per-site tunnel status and turns controller, token and certificate changes into a
 * SiteConfig that it publishes through OnSiteConfigUpdated. Constructor subscriptions send each
 * DNS, token and VPN-certificate change into UpdateSiteConfig, which reads the certificates,
 * tokens and DNS settings under _internalLock. Status reports assigned to Sites raise connect and
 * disconnect events and translate error codes into actions. These include setting
 * CertificationForceUpdate on the certificate provider and marking entitlement tokens as expiring.
 * HasChangesToDeploy stops those certificate actions while a newly built config is still waiting
 * to be deployed.
 */
namespace Shared.Client.Logic.Provider
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Components.Controller;
    using Components.Controller.Types;
    using Components.Gateway.Types;
    using Components.Sites.Types;
    using Contracts;
    using DeviceClaims.Interfaces;
    using Debug;
    using IdentityProviders;
    using Interfaces;
    using Tokens;

    /// <summary>
    /// Dispose must be called to detach from the providers; otherwise their events keep calling
    /// into this instance.
    /// </summary>
    public class SiteStatusProvider : ISiteStatusProvider, IDisposable
    {
        /// <summary>
        /// Guards _sites, _disconnectedSites and config rebuilding, so status updates and config
        /// builds never interleave.
        /// </summary>
        private readonly object _internalLock = new object();
        private readonly ICertificateProvider _certificateProvider;
        private readonly ControllerUrl _controllerUrl;
        private readonly IdentityProvider _identityProvider;
        private readonly ITokenProvider _tokenProvider;
        private readonly ControllerApi _controllerApi;
        private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;
        private SiteConfig _siteConfig;

        private Sites _sites = new Sites();
        private List<DisconnectedGateway> _disconnectedSites = new List<DisconnectedGateway>();

        public bool FipsEnabled => _controllerApi.FipsEnabled;

        public event SiteConfigUpdated OnSiteConfigUpdated;
        public event VpndDisconnectedDelegate OnVpndDisconnected;
        public event VpndConnectedDelegate OnVpndConnected;
        public event FipsEnabledUpdated OnFipsEnabledUpdated;

        /// <summary>
        /// No config is built here. The first one is produced by the first token, DNS or
        /// VPN-certificate event, or by calling UpdateSiteConfig directly.
        /// </summary>
        public SiteStatusProvider(
            ControllerUrl controllerUrl,
            IdentityProvider identityProvider,
            ITokenProvider tokenProvider,
            ICertificateProvider certificateProvider,
            ControllerApi controllerApi,
            IUntrustedClaimsHandler untrustedClaimsHandler)
        {
            _controllerUrl = controllerUrl;
            _identityProvider = identityProvider;
            _tokenProvider = tokenProvider;
            _controllerApi = controllerApi;
            _certificateProvider = certificateProvider;
            _untrustedClaimsHandler = untrustedClaimsHandler;

            _controllerApi.OnDnsSettingsChanged += UpdateSiteConfig;
            _controllerApi.OnFipsEnabledChanged += HandleOnFipsEnabledUpdated;

            _tokenProvider.OnClaimsTokenUpdated += UpdateSiteConfig;
            _tokenProvider.OnEntitlementTokensUpdated += UpdateSiteConfig;
            _certificateProvider.OnVpnCertificateUpdated += UpdateSiteConfig;
            _certificateProvider.OnCaCertificateUpdated += HandleOnCaCertificateUpdated;
        }

        /// <summary>
        /// A new CA certificate only marks pending changes and does not rebuild the config.
        /// </summary>
        private void HandleOnCaCertificateUpdated() { HasChangesToDeploy = true; }

        public void Dispose()
        {
            lock (_internalLock)
            {
                _controllerApi.OnDnsSettingsChanged -= UpdateSiteConfig;
                _controllerApi.OnFipsEnabledChanged -= HandleOnFipsEnabledUpdated;

                _tokenProvider.OnClaimsTokenUpdated -= UpdateSiteConfig;
                _tokenProvider.OnEntitlementTokensUpdated -= UpdateSiteConfig;
                _certificateProvider.OnVpnCertificateUpdated -= UpdateSiteConfig;
                _certificateProvider.OnCaCertificateUpdated -= HandleOnCaCertificateUpdated;
            }
        }

        public SiteConfig SiteConfig
        {
            get => _siteConfig;
            // Assigning a value, including null, notifies subscribers immediately.
            set
            {
                _siteConfig = value;
                NotifyOnSiteConfigUpdated(value);
            }
        }

        /// <summary>
        /// When true, certificate-renewal and next-CA requests triggered by site errors are
        /// suppressed.
        /// </summary>
        public bool HasChangesToDeploy { private get; set; }

        public Sites Sites
        {
            get
            {
                lock (_internalLock)
                {
                    return _sites;
                }
            }
            // Compares the old and new status of each site, swaps in the new set, then handles
            // errors. Sites missing from the new set raise no event.
            set
            {
                lock (_internalLock)
                {
                    // Check for changes in connection state
                    foreach (var entry in _sites.Statuses)
                    {
                        var key = entry.Key;
                        var oldStatus = entry.Value;
                        if (!value.Statuses.ContainsKey(key))
                        {
                            continue;
                        }
                        var newStatus = value.Statuses[key];
                        if (oldStatus.SiteState == newStatus.SiteState)
                        {
                            continue;
                        }
                        // Leaving the default (zero) state counts as connected, and returning to
                        // it counts as disconnected.
                        if (oldStatus.SiteState != default(SiteState) && newStatus.SiteState == default(SiteState))
                        {
                            Log.Info($"TUN failure on site '{key}'. {newStatus.Error}");
                            OnVpndDisconnected?.Invoke(key);
                        }

                        if (oldStatus.SiteState == default(SiteState) && newStatus.SiteState != default(SiteState))
                        {
                            Log.Info($"TUN connected on site '{key}'. {newStatus.Error}");
                            OnVpndConnected?.Invoke(key);
                        }
                    }

                    _sites = value;

                    // Counts sites whose error code is expired, bad or revoked certificate.
                    var certErrors = _sites.Statuses.Count(status => NeedsVpnCertificateRenewal(status.Value));
                    if (certErrors > 0)
                    {
                        Log.Info($"{certErrors} sites require VPN certificate renewal.");
                        // Renewal is forced only when at least half the sites report certificate
                        // errors; with 3 sites, 2 errors are needed.
                        if (certErrors * 2 >= _sites.Statuses.Count && !HasChangesToDeploy)
                        {
                            Log.Info("VPN certificate is not compatible with at least half of the sites. Will renew the VPN certificate.");
                            Log.Info("Note to administrator: Check time synchronization (NTP) among your appliances.");
                            _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
                        }
                    }

                    // Connection to TG was rejected
                    if (_sites.Statuses.Any(status => status.Value.ErrorCode == (int)TunDriverError.InvalidCertificate) &&
                        !HasChangesToDeploy)
                    {
                        Log.Info("TUN driver rejected the gateway certificate. Will check for the next CA certificate.");
                        _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
                    }

                    // Connected on every site
                    if (_sites.Statuses.All(status => status.Value.SiteState == SiteState.Up))
                    {
                        Log.Info("Connected and logged into all sites.");
                    }

                    // Runs after every status update, including ones where the site state did not
                    // change.
                    ParseSiteErrors(_sites.Statuses.Values);
                }
            }
        }

        private void ParseSiteErrors(IEnumerable<SiteStatus> siteStatuses)
        {
            // Each error code is handled once per update, however many sites report it.
            foreach (var errorCode in siteStatuses.Select(status => status.ErrorCode).Distinct())
            {
                ParseSiteError(errorCode);
            }
        }

        private void ParseSiteError(int errorCode)
        {
            Log.Trace($"errorCode '{errorCode}'");
            switch (errorCode)
            {
                case (int)TunDriverError.IpChanged:
                    Log.Info("Device IP address has changed. Will update entitlement tokens.");
                    // Marking the tokens as expiring prompts a refresh, and a device claims update
                    // is scheduled alongside it.
                    _tokenProvider.EntitlementTokensValidity = TokenValidity.Expiring;
                    _untrustedClaimsHandler.StartScheduledDeviceClaimUpdate();
                    break;
                case (int)TunDriverError.IntegrityCheckFailed:
                    Log.Info("Integrity check failed. Client will reconnect.");
                    break;
            }
        }

        private void HandleOnFipsEnabledUpdated(bool fipsEnabled)
        {
            Log.Debug(fipsEnabled.ToString());
            // Only enabling FIPS is forwarded; a change to disabled is logged and otherwise
            // ignored.
            if (fipsEnabled)
            {
                OnFipsEnabledUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Returns true for exactly three error codes: certificate expired, bad certificate and
        /// certificate revoked.
        /// </summary>
        private bool NeedsVpnCertificateRenewal(SiteStatus status)
        {
            if (status.ErrorCode != (int)TunDriverError.CertificateExpired &&
                status.ErrorCode != (int)TunDriverError.BadCertificate &&
                status.ErrorCode != (int)TunDriverError.CertificateRevoked)
            {
                return false;
            }

            return true;
        }

        public void AddDisconnectedSites(DisconnectedGateway disconnectedGateway)
        {
            lock (_internalLock)
            {
                _disconnectedSites.Add(disconnectedGateway);
            }
        }

        /// <summary>
        /// Swaps in a fresh list under the lock. The caller takes the old list, and later additions
        /// go to the new one.
        /// </summary>
        public List<DisconnectedGateway> PopDisconnectedSites()
        {
            lock (_internalLock)
            {
                var disconnectedSites = _disconnectedSites;
                _disconnectedSites = new List<DisconnectedGateway>();

                return disconnectedSites;
            }
        }

        // Locking: This method is called within a lock statement.
        public bool WaitForTokenReAuthentication()
        {
            // Note: we need to validate if the IdP requires a UI First, because in the scenario where there are
            // external IdPs, together with Internal IdP, we want to wait for user interaction, before sending the update site config to the tg
            // to be able to reconnect using the updated tokens after the useraction
            return _tokenProvider.ClaimsTokenValidity == TokenValidity.Expired &&
                   _identityProvider != null && _identityProvider.RequireUiAction();
        }

        // ReSharper disable once UnusedMemberInSuper.Global
        // ReSharper disable once UnusedParameter.Local
        private void UpdateSiteConfig(object obj) { UpdateSiteConfig(); }

        /// <summary>
        /// Update the site config and inform the observers.
        /// </summary>
        public void UpdateSiteConfig()
        {
            lock (_internalLock)
            {
                // Without a claims token or authorization data there is nothing to build, and the
                // current config stays as it is.
                if (_tokenProvider.ClaimsToken == null ||
                    _tokenProvider.AuthorizationData == null ||
                    _controllerApi == null)
                {
                    return;
                }

                // Set before building, so site errors reported for the old config do not force
                // certificate changes.
                HasChangesToDeploy = true;
                var sites = new List<Site>();

                // While an interactive re-login is pending, the config is still published but with
                // no sites.
                if (!WaitForTokenReAuthentication())
                {
                    foreach (var token in _tokenProvider.AuthorizationData.Tokens)
                    {
                        var spa = _certificateProvider.GetSpa(token).ToSpaConfig();
                        var site = SiteParser.CreateSite(token, spa);
                        sites.Add(site);
                    }
                }

                var controllers = new List<string>();
                if (_controllerUrl != null)
                {
                    var host = _controllerUrl.Url.Host;
                    // IPv6 hosts get brackets so the port can be appended; host ::1 with port 8443
                    // gives "[::1]:8443".
                    if (host.Contains(":") && !host.Contains("["))
                    {
                        host = $"[{host}]";
                    }
                    host = $"{host}:{_controllerUrl.Url.Port}";
                    controllers.Add(host);
                }

                var ringfenceRules = new List<RingfenceContract>();
                // Each action becomes its own contract under the rule's name. When Ports is null,
                // Types is used instead.
                foreach (var rule in _tokenProvider.AuthorizationData.RingfenceRules)
                {
                    foreach (var action in rule.Actions)
                    {
                        ringfenceRules.Add(new RingfenceContract
                        {
                            Name = rule.Name,
                            Action = action.Action,
                            Direction = action.Direction,
                            Protocol = action.Protocol,
                            Hosts = action.Hosts,
                            Ports = action.Ports ?? action.Types
                        });
                    }
                }

                var siteConfig = new SiteConfig(sites)
                {
                    CaCert = _certificateProvider.CaCertificate,
                    ClientCertificateP12 = _certificateProvider.VpnCertificate,
                    DnsServers = _controllerApi.DnsSettings.DnsServers,
                    DnsSearchDomains = _controllerApi.DnsSettings.DnsSearchDomains,
                    BlockLocalDnsRequests = _controllerApi.DnsSettings.BlockLocalDnsRequests,
                    RingfenceRules = ringfenceRules,
                    VerifyFirewall = _tokenProvider.AuthorizationData.TamperProofing,
                    VerifyRoutes = _tokenProvider.AuthorizationData.TamperProofing,
                    Controllers = controllers
                };

                // The setter raises OnSiteConfigUpdated, so handlers run while _internalLock is
                // still held.
                SiteConfig = siteConfig;
            }
        }

        private void NotifyOnSiteConfigUpdated(SiteConfig siteConfig)
        {
            Log.Debug(siteConfig?.ToString());
            OnSiteConfigUpdated?.Invoke(siteConfig);
        }
    }
}
