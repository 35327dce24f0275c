namespace Shared.FIDO2
{
    /// <summary>
    /// The FIDO2 authenticator of the device. The client cannot reach one by itself; the platform
    /// supplies it (stubs/Native holds a software stand-in).
    /// </summary>
    public interface IFIDO2Communication
    {
        /// <summary>
        /// Answers the controller's challenge: registers a new credential when isRegistrationFlow,
        /// else signs with the registered one. Returns the text the controller takes as the
        /// one-time password; throws IOException when the authenticator cannot answer.
        /// </summary>
        string Respond(string challenge, bool isRegistrationFlow);
    }
}
