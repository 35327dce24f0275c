namespace Shared.Client.Tokens
{
    /// <summary>
    /// The addresses an entitlement token allocates to the device; either may be null.
    /// </summary>
    public class EntitlementInfo
    {
        public EntitlementInfo(string allocatedIpv4, string allocatedIpv6)
        {
            AllocatedIpv4 = allocatedIpv4;
            AllocatedIpv6 = allocatedIpv6;
        }

        public string AllocatedIpv4 { get; }

        public string AllocatedIpv6 { get; }
    }
}
