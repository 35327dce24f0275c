// Stand-in hosts (not the product's servers): what an administrator would set on a real
// controller, as the Hosts program's options and in-process tests give it.
using System;
using Newtonsoft.Json.Linq;

namespace StandIn.Hosts
{
    /// <summary>
    /// Read by the controller when it answers, so it may be set after construction; NextCa only
    /// at Start. Nothing in the reply members is interpreted.
    /// </summary>
    public class StandInOptions
    {
        /// <summary>
        /// Members added as they are to every claims reply (POST /authentication/ and the
        /// on-boarding and OTP replies), e.g. dnsServers, passwordWarning, onDemandClaims.
        /// </summary>
        public JObject AuthenticationReply { get; set; }

        /// <summary>
        /// Members added as they are to the GET /authorization/ reply, e.g. messageOfTheDay.
        /// </summary>
        public JObject AuthorizationReply { get; set; }

        /// <summary>
        /// The subject of a second CA made at start and served as the next CA; none when null.
        /// </summary>
        public string NextCa { get; set; }

        /// <summary>
        /// The second factor an unseen device on-boards with: "otp", "push" or "fido2"; no
        /// on-boarding when null.
        /// </summary>
        public string OnBoarding { get; set; }

        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
    }
}
