namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// The tunnel's state of one site: through which gateway it is connected and why it failed.
    /// </summary>
    public class SiteStatus
    {
        public SiteState SiteState { get; set; }

        /// <summary>
        /// A TunDriverError number, or 0 when there is none.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// What went wrong, as text; empty when nothing did.
        /// </summary>
        public string Error { get; set; } = "";

        /// <summary>
        /// The state in words: "disconnected", "connecting" or "connected".
        /// </summary>
        public string Status { get; set; } = "disconnected";

        /// <summary>
        /// The id of the gateway the tunnel is open to, or null.
        /// </summary>
        public string Gateway { get; set; }

        /// <summary>
        /// The gateway's host name, or "" when it was reached by address.
        /// </summary>
        public string Host { get; set; }

        public string Ip { get; set; }

        /// <summary>
        /// The tunnel protocol version the gateway agreed to.
        /// </summary>
        public int ProtocolVersion { get; set; }
    }
}
