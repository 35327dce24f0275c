namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// Which certificate the controller flow must fetch again on its next pass, if any.
    /// </summary>
    public enum CertificationForceUpdate
    {
        NoUpdate,
        VpnCert,
        NextCaCert
    }
}
