/*
 * Runs the client's main loop and its login life cycle as a state machine over IInternalState
 * objects (IdleState, LoggingInState, LoggedInState, DisconnectingState), each built with this
 * instance. Start calls Process once per tick with the time since start and then sleeps, until a
 * shutdown clears _keepRunning. Most event handlers from the action center, controller, TUN driver
 * and idle logic only record a request in _queuedState or in flags, and Process applies it at the
 * start of the next tick. PrepareState builds the login components or the per-session components
 * when a state is entered, and DiscardState releases them in stages as states are left. Connection
 * status, sites, tokens and settings are pushed to the action center provider, whose
 * ShouldNotifyConsumer flag is switched off and on around bulk changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.App.Connection;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.TunDriver;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserApproval;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Logic.Provider.Types;
using Shared.Client.Logic.Profiling;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Client.Vpn;
using Shared.Debug;
using Shared.Utility.Version;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Holds every sub-logic for the client session and decides which of them run on each tick,
    /// depending on the current internal state.
    /// </summary>
    public class BusinessLogic
    {
        /// <summary>
        /// Unlike the factories, this is replaced for each logged-in session and set back to null
        /// when LoggedInState is discarded.
        /// </summary>
        private ControllerLogic _controllerLogic;
        private readonly UserActionLogicFactory _userActionLogicFactory;
        private readonly ControllerLogicFactory _controllerLogicFactory;
        private readonly SitesLogicFactory _sitesLogicFactory;
        private readonly SiteStatusProviderFactory _siteStatusProviderFactory;
        private readonly LoginLogicFactory _loginLogicFactory;
        private readonly TunDriverLogicFactory _tunDriverLogicFactory;
        private readonly ClientIdleLogicFactory _clientIdleLogicFactory;
        private readonly ClientAppsFactory _clientAppsFactory;
        private readonly UserApprovalLogic _userApprovalLogic;
        private readonly IVersionUpdateLogic _versionUpdateLogic;
        private readonly ITokenProvider _tokenProvider;
        private readonly IActionCenterProvider _actionCenterProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly ISystemInformationProvider _systemInformationProvider;
        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;
        private readonly IPlatformTools _platformTools;

        /// <summary>
        /// The fields below are created per state in PrepareState and set to null in DiscardState,
        /// so they are null whenever their state is not active.
        /// </summary>
        private LoginLogic _loginLogic;
        private TunDriverLogic _tunDriverLogic;
        private UserActionLifeCycleLogic _userActionLifeCycleLogic;
        private SitesLogic _sitesLogic;
        private SiteStatusProvider _siteStatusProvider;
        private IClientIdleLogic _clientIdleLogic;
        private ClientAppLogic _clientAppLogic;

        /// <summary>
        /// Sleep time between loop ticks in milliseconds, read once from the timeout settings at
        /// construction.
        /// </summary>
        private readonly int _processLoopWait;
        /// <summary>
        /// Passed to the login logic factory. HandleOnReady overwrites it and Logout clears it, so
        /// the login that follows a logout does not log in automatically.
        /// </summary>
        private bool _shouldAutoLogin = true;

        /// <summary>
        /// The last site list sent to the action center, used to skip sending a list that has not
        /// changed.
        /// </summary>
        private List<Site> _currentSites = new List<Site>();

        private bool _disposing;
        private bool _keepRunning = true;
        private bool _removeCredentialsOnLogout;
        private bool _updateConnectionStatus;

        /// <summary>
        /// _internalState is the active state. _queuedState is a pending transition set by event
        /// handlers and applied by UpdateToQueuedState at the start of the next Process call.
        /// </summary>
        private IInternalState _internalState;
        private IInternalState _queuedState;
        /// <summary>
        /// Set with a logout request and handed to the login logic exactly once on the next
        /// ProcessLoggingIn call, then cleared.
        /// </summary>
        private ErrorMessage _logoutErrorMessage;

        private LoginData _loginData;
        /// <summary>
        /// A MIME login URL that arrived while no login logic existed. It is consumed when the next
        /// LoggingInState is prepared.
        /// </summary>
        private string _mimeUrl;

        /// <summary>
        /// Result of GetConnectedSites, comparing connected sites with all known sites.
        /// </summary>
        public enum ConnectedSitesStatus
        {
            None,
            Partially,
            All
        }

        /// <summary>
        /// Returns Idle only when all three sub-logics report Idle. For example, Idle, Working,
        /// Idle gives Idle, then Working, then Working, because a pair is Idle only if both members
        /// are. It reads the TUN driver, controller and sites logic directly, so it needs all three
        /// to exist, which holds only between preparing LoggedInState and discarding it.
        /// </summary>
        public LogicStatus Status
        {
            get
            {
                IReadOnlyList<LogicStatus> statuses = new[] {
                    _tunDriverLogic.Status,
                    _controllerLogic.Status,
                    _sitesLogic.Status
                };
                return statuses.Aggregate(LogicStatus.Idle, (acc, status) => new[] { acc, status }.All(s => s == LogicStatus.Idle) ? LogicStatus.Idle : LogicStatus.Working);
            }
        }
        
        /// <summary>
        /// Takes the settings manager, secure storage and platform tools from the app configuration
        /// and forwards everything to the main constructor.
        /// </summary>
        public BusinessLogic(
            LoginLogicFactory loginLogicFactory,
            TunDriverLogicFactory tunDriverLogicFactory,
            UserActionLogicFactory userActionLogicFactory,
            ControllerLogicFactory controllerLogicFactory,
            SitesLogicFactory sitesLogicFactory,
            SiteStatusProviderFactory siteStatusProviderFactory,
            ClientIdleLogicFactory clientIdleLogicFactory,
            ClientAppsFactory clientAppsFactory,
            AppConfiguration appConfig,
            UserApprovalLogic userApprovalLogic,
            IVersionUpdateLogic versionUpdateLogic,
            ITokenProvider tokenProvider,
            IActionCenterProvider actionCenterProvider,
            ICertificateProvider certificateProvider,
            ISystemInformationProvider systemInformationProvider,
            bool waitForReady = true)
            : this(loginLogicFactory,
                tunDriverLogicFactory,
                userActionLogicFactory,
                controllerLogicFactory,
                sitesLogicFactory,
                siteStatusProviderFactory,
                clientIdleLogicFactory,
                clientAppsFactory,
                appConfig.SettingsManager,
                appConfig.SecureStorage,
                appConfig.PlatformTools,
                userApprovalLogic,
                versionUpdateLogic,
                tokenProvider,
                actionCenterProvider,
                certificateProvider,
                systemInformationProvider,
                waitForReady)
        {
        }


        /// <summary>
        /// Stores the dependencies, subscribes to token and action center events, publishes the
        /// initial app settings and enters the first state.
        /// </summary>
        public BusinessLogic(
            LoginLogicFactory loginLogicFactory,
            TunDriverLogicFactory tunDriverLogicFactory,
            UserActionLogicFactory userActionLogicFactory,
            ControllerLogicFactory controllerLogicFactory,
            SitesLogicFactory sitesLogicFactory,
            SiteStatusProviderFactory siteStatusProviderFactory,
            ClientIdleLogicFactory clientIdleLogicFactory,
            ClientAppsFactory clientAppsFactory,
            ISettingsManager settingsManager,
            ISecureStorage secureStorage,
            IPlatformTools platformTools,
            UserApprovalLogic userApprovalLogic,
            IVersionUpdateLogic versionUpdateLogic,
            ITokenProvider tokenProvider,
            IActionCenterProvider actionCenterProvider,
            ICertificateProvider certificateProvider,
            ISystemInformationProvider systemInformationProvider,
            bool waitForReady = true)
        {
            _loginLogicFactory = loginLogicFactory;
            _tunDriverLogicFactory = tunDriverLogicFactory;
            _userActionLogicFactory = userActionLogicFactory;
            _controllerLogicFactory = controllerLogicFactory;
            _sitesLogicFactory = sitesLogicFactory;
            _siteStatusProviderFactory = siteStatusProviderFactory;
            _clientIdleLogicFactory = clientIdleLogicFactory;
            _userApprovalLogic = userApprovalLogic;
            _clientAppsFactory = clientAppsFactory;
            _versionUpdateLogic = versionUpdateLogic;
            _tokenProvider = tokenProvider;
            _actionCenterProvider = actionCenterProvider;
            _certificateProvider = certificateProvider;
            _systemInformationProvider = systemInformationProvider;
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
            _platformTools = platformTools;
            // An initial IdleState gives UpdateInternalState a current state whose DoTransition
            // can be asked at the end of the constructor.
            _internalState = new IdleState(this);
            _loginData = new LoginData(systemInformationProvider.DeviceInfo);
            _processLoopWait = _settingsManager.TimeoutSettings.LogicTimeout;

            // Every subscription made here is removed again in Dispose.
            tokenProvider.OnClaimsTokenUpdated += TokenProviderOnClaimsTokenUpdated;
            tokenProvider.OnEntitlementTokensUpdated += TokenProviderOnEntitlementTokenUpdated;

            actionCenterProvider.OnShutdown += HandleOnShutdown;
            actionCenterProvider.OnLogout += HandleOnLogout;
            actionCenterProvider.OnReady += HandleOnReady;
            actionCenterProvider.OnWipeData += HandleOnWipeData;
            actionCenterProvider.OnSettingsUpdated += HandleOnSettingsUpdate;
            actionCenterProvider.OnEncodedMimeUrlInvoked += HandleOnEncodedMimeUrlInvoked;
            actionCenterProvider.OnLocaleInvoked += HandleOnLocaleInvoked;
            actionCenterProvider.OnReinitializeConnections += HandleOnReinitializeConnections;
            actionCenterProvider.OnConfirmVersionUpdateInvoked += HandleOnConfirmVersionUpdateInvoked;
            actionCenterProvider.OnCleanUpState += ActionCenterProviderOnCleanUpState;

            actionCenterProvider.AppSettings = new App.AppSettings
            {
                AutoStart = settingsManager.AutoStart,
                Profile = ClientProfile.CreateFromDefault(_settingsManager),
                ClientType = actionCenterProvider.ClientType
            };

            // With waitForReady the logic waits in IdleState until HandleOnReady queues
            // LoggingInState. Without it, login starts at once.
            UpdateInternalState(waitForReady ? (IInternalState)new IdleState(this) : new LoggingInState(this));
        }

        /// <summary>
        /// A null claims token is ignored and leaves the displayed name unchanged.
        /// </summary>
        private void TokenProviderOnClaimsTokenUpdated(ClaimsToken claimsToken)
        {
            if (claimsToken != null)
            {
                UpdateDisplayName(claimsToken.Info.FirstName, claimsToken.Info.LastName, claimsToken.Info.Username);
            }
        }

        /// <summary>
        /// Builds "first last" when both names are present. A first name alone keeps a trailing
        /// space ("A "), a last name alone gives "B", and when both are empty the username is used.
        /// ClearLoginSettings passes three empty strings, which sets the display name to empty.
        /// </summary>
        private void UpdateDisplayName(string firstName, string lastName, string username)
        {
            var displayName = "";
            var hasFirstName = !(string.IsNullOrEmpty(firstName));
            var hasLastName = !(string.IsNullOrEmpty(lastName));

            if (hasFirstName)
            {
                displayName += firstName + " ";
            }

            if (hasLastName)
            {
                displayName += lastName;
            }

            if (displayName == string.Empty)
            {
                displayName = username;
            }

            _actionCenterProvider.DisplayName = displayName;
        }

        /// <summary>
        /// Turns the message of the day and any pending password warning into consumables for the
        /// user action logic. It does nothing outside LoggedInState because the controller and user
        /// action logic exist only then.
        /// </summary>
        private void HandleTokenConsumables(AuthorizationData authorizationData)
        {
            if (!(_internalState is LoggedInState))
            {
                return;
            }

            var consumables = new List<IConsumable>();
            if (!string.IsNullOrEmpty(authorizationData.MessageOfTheDay))
            {
                consumables.Add(new MotdConsumable(authorizationData.MessageOfTheDay));
            }

            // The warning is cleared on the controller after being queued, so the next token
            // update does not add the same warning again unless the controller sets one.
            if (_controllerLogic.PasswordWarning != null)
            {
                consumables.Add(new PasswordWarningConsumable(
                    _controllerLogic.PasswordWarning.Message,
                    _controllerLogic.PasswordWarning.Expires));

                _controllerLogic.ClearPasswordWarning();
            }

            _userActionLifeCycleLogic.Consume(consumables, null);
        }
        
        /// <summary>
        /// Handles every entitlement token update. Consumables are queued first, then ringfence
        /// rules and entitlement infos are published, and finally a client update is started if a
        /// URL is given. A null update is ignored completely.
        /// </summary>
        private void TokenProviderOnEntitlementTokenUpdated(AuthorizationData authorizationData)
        {
            if (authorizationData == null)
            {
                return;
            }

            HandleTokenConsumables(authorizationData);

            // Device ringfencing is reported as on when at least one ringfence rule is present.
            _actionCenterProvider.DeviceRingfence = authorizationData.RingfenceRules.Count > 0;
            _actionCenterProvider.RingfenceRules = authorizationData.RingfenceRules;
            _actionCenterProvider.EntitlementTokens = authorizationData.UiInfos;

            Log.Trace($"Client auto-update URL '{authorizationData.ClientUpdateUrl}'");

            if (string.IsNullOrEmpty(authorizationData.ClientUpdateUrl))
            {
                return;
            }

            // Dispose sets _disposing first, so token updates that arrive during teardown do not
            // start an update.
            if (_disposing)
            {
                Log.Debug("Skipping auto-update because disposing");
                return;
            }

            Log.Debug($"Found client update URL '{authorizationData.ClientUpdateUrl}'");

            _versionUpdateLogic.TriggerVersionUpdate(authorizationData.ClientUpdateUrl);
        }

        /// <summary>
        /// Marks the logic as disposing, releases any components that exist, stops the loop and
        /// unsubscribes from all events. The null-conditional calls allow Dispose in any state,
        /// including before login.
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Begin dispose");
            _disposing = true;
            _logoutErrorMessage = null;

            _tunDriverLogic?.Dispose();
            _controllerLogic?.Dispose();
            _loginLogic?.Dispose();
            _sitesLogic?.Dispose();
            _siteStatusProvider?.Dispose();

            Shutdown();

            _tokenProvider.OnClaimsTokenUpdated -= TokenProviderOnClaimsTokenUpdated;
            _tokenProvider.OnEntitlementTokensUpdated -= TokenProviderOnEntitlementTokenUpdated;
            _actionCenterProvider.OnShutdown -= HandleOnShutdown;
            _actionCenterProvider.OnLogout -= HandleOnLogout;
            _actionCenterProvider.OnReady -= HandleOnReady;
            _actionCenterProvider.OnWipeData -= HandleOnWipeData;
            _actionCenterProvider.OnSettingsUpdated -= HandleOnSettingsUpdate;
            _actionCenterProvider.OnEncodedMimeUrlInvoked -= HandleOnEncodedMimeUrlInvoked;
            _actionCenterProvider.OnLocaleInvoked -= HandleOnLocaleInvoked;
            _actionCenterProvider.OnReinitializeConnections -= HandleOnReinitializeConnections;
            _actionCenterProvider.OnConfirmVersionUpdateInvoked -= HandleOnConfirmVersionUpdateInvoked;
            _actionCenterProvider.OnCleanUpState -= ActionCenterProviderOnCleanUpState;

            Log.Debug("Dispose finished");
        }

        /// <summary>
        /// Resets the session data held by this class and the provider: no sites, no tokens, no
        /// entitlements and no ringfence rules. It also turns off auto-login for the next login
        /// attempt.
        /// </summary>
        private void Logout()
        {
            Log.Info("Logging out from gateways and cleaning up.");
            _shouldAutoLogin = false;
            _currentSites.Clear();
            _actionCenterProvider.Sites = _currentSites;
            _tokenProvider.CleanUp();
            _actionCenterProvider.EntitlementTokens = new List<LiveEntitlementsInfo>();
            _actionCenterProvider.RingfenceRules = new List<RingfenceRuleContract>();
            Log.Info("Logout done.");
        }

        /// <summary>
        /// Stops the loop after the current tick, because Start checks _keepRunning only between
        /// ticks. The login logic is disposed in case the loop is currently in the login phase.
        /// </summary>
        public void Shutdown()
        {
            _keepRunning = false;
            _loginLogic?.Dispose();
        }

        /// <summary>
        /// Blocks the calling thread until Shutdown, HandleOnShutdown or Dispose clears
        /// _keepRunning.
        /// </summary>
        public void Start()
        {
            Log.Info("Process starting.");
            Log.Info("ApplicationVersion: " + ApplicationVersion.Current()?.Version);
            Log.Info("OSVersion: " + Environment.OSVersion);
            Log.Info("RuntimeVersion: " + Environment.Version);

            while (_keepRunning)
            {
                var currentTime = Time.GetTimeInSecondsSinceStart();
                Process(currentTime);
                System.Threading.Thread.Sleep(_processLoopWait);
            }
        }

        /// <summary>
        /// One tick: apply a pending transition, let the active state do its work, then push the
        /// connection status only if RefreshConnectionStatus asked for it since the last push.
        /// </summary>
        private void Process(Time currentTime)
        {
            // Applying the queued state here means transitions requested by events always happen
            // on the loop thread, between state processing calls.
            UpdateToQueuedState();

            _internalState.Process(currentTime);
            if (!_updateConnectionStatus)
            {
                return;
            }

            _actionCenterProvider.ConnectionStatus = _internalState.ConnectionStatus;
            _updateConnectionStatus = false;
        }

        /// <summary>
        /// Builds the components for the state being entered. LoggingInState gets a fresh profile,
        /// fresh LoginData and a new login logic. LoggedInState reuses the LoginData filled during
        /// login to build the session components.
        /// </summary>
        internal void PrepareState(IInternalState internalState)
        {
            Log.Debug($"Prepare state '{internalState.GetType()}'");

            if (internalState is LoggingInState)
            {
                _actionCenterProvider.AppSettings.Profile = ClientProfile.CreateFromDefault(_settingsManager);

                _loginData = new LoginData(_systemInformationProvider.DeviceInfo);
                string mimeLoginUrl = null;

                // The stored MIME URL is handed to only one login logic and then forgotten.
                if (!string.IsNullOrEmpty(_mimeUrl))
                {
                    mimeLoginUrl = _mimeUrl;
                    _mimeUrl = null;
                }

                _loginLogic = _loginLogicFactory.Create(_loginData, _shouldAutoLogin, mimeLoginUrl);
            }

            if (internalState is LoggedInState)
            {
                // The creation order follows the dependencies: the site status provider feeds the
                // TUN driver and sites logic, and the user action logic feeds sites and client
                // apps. Login consumables are queued as soon as their consumer exists.
                _siteStatusProvider = _siteStatusProviderFactory.Create(_loginData);
                _tunDriverLogic = _tunDriverLogicFactory.Create(_siteStatusProvider);
                _tunDriverLogic.OnTunDriverSettingsChanged += HandleOnTunDriverSettingsChanged;
                _userActionLifeCycleLogic = _userActionLogicFactory.Create(_loginData);
                _userActionLifeCycleLogic.Consume(_loginData.Consumables, null);

                _sitesLogic = _sitesLogicFactory.Create(_siteStatusProvider, _userActionLifeCycleLogic);
                _clientAppLogic = _clientAppsFactory.Create(_sitesLogic, _userActionLifeCycleLogic);

                // Entitlement tokens that arrived before login finished are already held by the
                // provider and are parsed here for the new client app logic.
                _clientAppLogic.ParseEntitlementToken(_actionCenterProvider.EntitlementTokens);

                _controllerLogic = _controllerLogicFactory.Create(_loginData);
                _controllerLogic.OnLogout += HandleOnLogout;
                _clientIdleLogic = _clientIdleLogicFactory.Create();
                _clientIdleLogic.OnTrigger += SignOutAfterIdle;

                _siteStatusProvider.UpdateSiteConfig();
            }
        }

        private void HandleOnTunDriverSettingsChanged(LiveTunServiceContract settings)
        {
            _actionCenterProvider.TunServiceSettings = settings;
        }
        
        /// <summary>
        /// Releases components in stages. Leaving LoggedInState drops the controller, idle and user
        /// action logic. The TUN driver, site status provider, sites, client apps and LoginData
        /// stay until DisconnectingState is discarded, so disconnect work can still use them, for
        /// example the controller URL read by ClearLoginSettings.
        /// </summary>
        internal void DiscardState(IInternalState internalState)
        {
            Log.Debug($"Discard state '{internalState.GetType()}'");

            if (internalState is LoggingInState)
            {
                // The login logic reference is only dropped here, not disposed. From now on
                // HandleOnEncodedMimeUrlInvoked stores URLs in _mimeUrl instead of restarting a
                // login.
                _loginLogic = null;
            }

            if (internalState is LoggedInState)
            {
                _tunDriverLogic.OnTunDriverSettingsChanged -= HandleOnTunDriverSettingsChanged;
                _userActionLifeCycleLogic = null;
                _controllerLogic.OnLogout -= HandleOnLogout;
                _controllerLogic.Dispose();
                _controllerLogic = null;
                _clientIdleLogic.OnTrigger -= SignOutAfterIdle;
                _clientIdleLogic = null;
            }

            if (internalState is DisconnectingState)
            {
                _tunDriverLogic.Dispose();
                _tunDriverLogic = null;
                _siteStatusProvider.Dispose();
                _siteStatusProvider = null;
                _sitesLogic.Dispose();
                _sitesLogic = null;
                _clientAppLogic.Dispose();
                _clientAppLogic = null;
                _loginData = null;
            }
        }
        
        /// <summary>
        /// One pass over the logged-in components. It is skipped entirely when the platform reports
        /// that the client should not be running.
        /// </summary>
        internal void ProcessSubLogic(Time currentTime)
        {
            if (!_platformTools.ShouldIBeRunning)
            {
                return;
            }

            _clientIdleLogic.Process(currentTime);
            _userActionLifeCycleLogic.Process(currentTime);
            _controllerLogic.Process(currentTime);
            ProcessTunDriver(currentTime);

            // Sites are synchronized after the TUN driver has run, and UpdateAvailableSites comes
            // last, so the list that is sent reflects this tick's state.
            _sitesLogic.SynchronizeSites(_siteStatusProvider.Sites, currentTime);
            _clientAppLogic.Process();

            UpdateAvailableSites();
        }

        /// <summary>
        /// Runs the login logic with any pending logout error message, which is cleared whatever
        /// the result. On success, while still running, it enters LoggedInState without a UI
        /// update, runs one full pass of the session components with consumer notifications
        /// suppressed, and only then announces the new state.
        /// </summary>
        internal void ProcessLoggingIn(Time currentTime)
        {
            var successful = _loginLogic.Process(_logoutErrorMessage);
            _logoutErrorMessage = null;
            if (!(successful && _keepRunning))
            {
                return;
            }

            UpdateInternalState(new LoggedInState(this, _settingsManager.TimeoutSettings.ConnectingStatusTimeout), false);

            // We are not at the UI consumers, that is why we need to suppress the notification.
            var notifyConsumer = _actionCenterProvider.ShouldNotifyConsumer;
            _actionCenterProvider.ShouldNotifyConsumer = false;
            try
            {
                ProcessTunDriver(currentTime);
                ProcessSubLogic(currentTime);
            }
            finally
            {
                // Restoring in finally keeps notifications from staying off if the first pass
                // throws.
                _actionCenterProvider.ShouldNotifyConsumer = notifyConsumer;
            }

            NotifyNewState(_internalState);
        }

        /// <summary>
        /// Runs with notifications off. When credentials are to be removed, it clears the display
        /// name, VPN certificate and stored credentials, and turns remember-me off for providers
        /// that support it. It then logs out, returns to LoggingInState, clears the provider and
        /// sends the full current state once.
        /// </summary>
        internal void ProcessDisconnecting()
        {
            Log.Info("Disconnecting.");
            _actionCenterProvider.ShouldNotifyConsumer = false;
            if (_removeCredentialsOnLogout)
            {
                ClearLoginSettings();

                var identityProvider = _settingsManager.GetSelectedProvider();
                if (identityProvider is IRememberMe identityProviderWithRememberMe)
                {
                    identityProviderWithRememberMe.SetRememberMe(false);
                    // The provider is saved back after the change so that the remember-me setting
                    // persists.
                    _settingsManager.SetSelectedProvider(identityProvider);
                }
            }
            Logout();

            UpdateInternalState(new LoggingInState(this));
            _actionCenterProvider.CleanUp();
            _actionCenterProvider.ShouldNotifyConsumer = true;
            _actionCenterProvider.SendCurrentState();
            Log.Debug($"[ProcessLogic: disconnect complete, internalstate '{_internalState}']");
        }

        /// <summary>
        /// An incompatible driver API is only logged and the session continues. A driver
        /// malfunction queues a logout that keeps credentials and carries the error text to the
        /// next login attempt.
        /// </summary>
        public void ProcessTunDriver(Time currentTime)
        {
            try
            {
                _tunDriverLogic.Process(currentTime);
            }
            catch (ApiVersionIncompatibleException e)
            {
                Log.Error($"Incompatible TUN driver detected. Details: {e.Message}");
            }
            catch (TunDriverMalfunctionException e)
            {
                Log.Error($"Error in TUN driver. Error: {e.Message}");
                HandleOnLogout(false, new ErrorMessage(e.Message));
            }
        }

        /// <summary>
        /// Applies and clears the pending transition. A pending DisconnectingState first clears the
        /// action center provider. _queuedState is cleared even if the transition is rejected.
        /// </summary>
        private void UpdateToQueuedState()
        {
            if (_queuedState == null)
            {
                return;
            }

            Log.Debug($"Queued state '{_queuedState}']");

            if (_queuedState is DisconnectingState)
            {
                _actionCenterProvider.CleanUp();
            }

            UpdateInternalState(_queuedState);
            _queuedState = null;
        }
        /// <summary>
        /// Called when a UI connects. User approval is checked first. From IdleState, login is
        /// queued. In any other state, notifications are turned back on and the full current state
        /// is sent, so the UI catches up with the running session.
        /// </summary>
        private void HandleOnReady(ReadyParams readyParams)
        {
            Log.Info("UI connected.");
            _userApprovalLogic.ShowUserApprovalIfNeeded();
            _shouldAutoLogin = readyParams.AutoLogin;
            if (_internalState is IdleState)
            {
                _queuedState = new LoggingInState(this);
            }
            else
            {
                _actionCenterProvider.ShouldNotifyConsumer = true;
                _actionCenterProvider.SendCurrentState();
            }
        }

        /// <summary>
        /// Drops any pending transition and turns consumer notifications back on.
        /// </summary>
        private void ActionCenterProviderOnCleanUpState()
        {
            _actionCenterProvider.ShouldNotifyConsumer = true;
            _queuedState = null;
        }

        /// <summary>
        /// Shared by UI logout, controller logout, TUN driver malfunction and idle sign-out.
        /// Notifications stop at once, and a later request in the same tick overwrites an earlier
        /// one, including its credential flag and error message.
        /// </summary>
        private void HandleOnLogout(bool removeCredentials, ErrorMessage errorMessage)
        {
            _actionCenterProvider.ShouldNotifyConsumer = false;
            Log.Debug($"Logout request with '{removeCredentials}'");
            _removeCredentialsOnLogout = removeCredentials;
            _queuedState = new DisconnectingState(this);
            _logoutErrorMessage = errorMessage;
        }

        /// <summary>
        /// Has the same effect as Shutdown.
        /// </summary>
        private void HandleOnShutdown()
        {
            Log.Debug("Shutdown requested");
            _keepRunning = false;
            _loginLogic?.Dispose();
        }

        /// <summary>
        /// Erases secure storage and stored settings. The in-memory session is not changed here.
        /// </summary>
        private void HandleOnWipeData()
        {
            _secureStorage.Wipe();
            _settingsManager.Wipe();
        }
        /// <summary>
        /// Only the auto-start flag and the profile display name are saved from the incoming
        /// settings.
        /// </summary>
        private void HandleOnSettingsUpdate(AppSettings settings)
        {
            _settingsManager.AutoStart = settings.AutoStart;
            _settingsManager.DisplayName = settings.Profile.DisplayName;
        }
        /// <summary>
        /// Restarts an active login with the URL. Otherwise the URL is kept for the next
        /// LoggingInState, and a URL received earlier is overwritten.
        /// </summary>
        private void HandleOnEncodedMimeUrlInvoked(string url)
        {
            if (_loginLogic == null)
            {
                _mimeUrl = url;
                return;
            }
            _loginLogic.Restart(url);
        }

        private void HandleOnLocaleInvoked(string locale)
        {
            Log.Info($"Setting locale to {locale}.");
            I18NHelper.SetLanguageFromLocale(locale);
        }

        /// <summary>
        /// Calls the TUN driver only if one exists and resets the connecting timeout only in
        /// LoggedInState. The state is then announced directly from the event rather than through
        /// the queue.
        /// </summary>
        private void HandleOnReinitializeConnections()
        {
            Log.Info("Site connections will be reinitialized.");

            _tunDriverLogic?.ReinitializeConnections();
            (_internalState as LoggedInState)?.ResetTimeout(_settingsManager.TimeoutSettings.ConnectingStatusTimeout);
            NotifyNewState(_internalState);
        }

        private void HandleOnConfirmVersionUpdateInvoked()
        {
            _versionUpdateLogic.ConfirmVersionUpdate();
        }

        /// <summary>
        /// Only sets a flag. The status is pushed on the next Process call.
        /// </summary>
        public void RefreshConnectionStatus()
        {
            _updateConnectionStatus = true;
        }

        /// <summary>
        /// The current state decides through DoTransition whether the change is allowed. A refused
        /// change leaves the state as it was and sends no notification. ProcessLoggingIn passes
        /// updateUi false so it can announce the state later itself.
        /// </summary>
        private void UpdateInternalState(IInternalState newState, bool updateUi = true)
        {
            if (!_internalState.DoTransition(newState))
            {
                return;
            }

            Log.Debug($"[UpdateInternalState: newLogicState '{newState}', prev '{_internalState}']");
            _internalState = newState;
            if (!updateUi)
            {
                return;
            }

            NotifyNewState(newState);
        }

        private void NotifyNewState(IInternalState state)
        {
            var sendToConsumer = _actionCenterProvider.ShouldNotifyConsumer;
            try
            {
                // Notification is forced on for this one status update and the previous setting
                // restored, even if setting the status throws; a failing consumer is logged and
                // does not stop the logic's loop.
                _actionCenterProvider.ShouldNotifyConsumer = true;
                _actionCenterProvider.ConnectionStatus = state.ConnectionStatus;
            }
            catch (Exception e)
            {
                Log.Error($"Could not send the connection status '{state.ConnectionStatus}' to the consumers: {e.Message}");
            }

            _actionCenterProvider.ShouldNotifyConsumer = sendToConsumer;
        }

        /// <summary>
        /// Needs LoginData to be present, because the certificate is removed for its controller
        /// URL.
        /// </summary>
        private void ClearLoginSettings()
        {
            UpdateDisplayName(string.Empty, string.Empty, string.Empty);

            Log.Info("Removing VPN certificate.");
            _certificateProvider.RemoveClientCertificate(_loginData.ControllerUrl);
            Log.Info("Removing credentials.");
            _secureStorage.RemoveCredentials();
        }

        /// <summary>
        /// Counts connected sites among those reported by the sites logic. With 3 sites and 2
        /// connected the result is Partially, with 3 of 3 it is All, and an empty list gives None
        /// because the zero check comes first.
        /// </summary>
        public ConnectedSitesStatus GetConnectedSites()
        {
            var sites = _sitesLogic.GetSites(_tunDriverLogic.TunSettings.Connected);
            var connectedSites = sites.Count(site => site.Connected);

            if (connectedSites == 0)
            {
                return ConnectedSitesStatus.None;
            }

            return connectedSites == sites.Count
                ? ConnectedSitesStatus.All
                : ConnectedSitesStatus.Partially;
        }

        /// <summary>
        /// Sends the site list to the provider only when it differs from the last one, but always
        /// keeps the newest list for the next comparison.
        /// </summary>
        private void UpdateAvailableSites()
        {
            var newSites = _sitesLogic.GetSites(_tunDriverLogic.TunSettings.Connected);
            if (!Site.AreSitesEqual(newSites, _currentSites))
                _actionCenterProvider.Sites = newSites;
            _currentSites = newSites;
        }

        /// <summary>
        /// Signs out through the normal logout path, keeping credentials and showing a localized
        /// idle warning at the next login.
        /// </summary>
        private void SignOutAfterIdle()
        {
            Log.Info("Signing out after staying idle.");
            HandleOnLogout(false, new ErrorMessage(I18NHelper.Localize("Warning.SignOutAfterIdle")));
        }
    }
}
