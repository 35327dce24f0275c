/*
 * Maps the controller's authorization answer: the sites the client may reach, ringfence rules and
 * the device ringfence flag, tamper proofing, a client update address and a message of the day.
 */
using Shared.Extensions;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class AuthorizationResponseContract
    {
        [DataMember(Name = "sites")]
        public List<SiteInfoContract> Sites { get; set; }

        /// <summary>
        /// Starts as an empty list, so a newly built instance can be enumerated without a null
        /// check.
        /// </summary>
        [DataMember(Name = "ringfenceRules")]
        public List<RingfenceRuleContract> RingfenceRules { get; set; } = new List<RingfenceRuleContract>();

        [DataMember(Name = "deviceRingfence")]
        public bool DeviceRingfence { get; set; }

        /// <summary>
        /// A newly built instance starts at true, so tamper proofing stays on unless the value is
        /// set to false.
        /// </summary>
        [DataMember(Name = "tamperProofing")]
        public bool TamperProofing { get; set; } = true;

        [DataMember(Name = "clientUpdateUrl")]
        public string ClientUpdateUrl { get; set; }

        [DataMember(Name = "messageOfTheDay")]
        public string MessageOfTheDay { get; set; }

        /// <summary>
        /// Formats every field on one line for logging.
        /// </summary>
        public override string ToString()
        {
            return $"Sites: {Sites.ToArrayString()}, RingfenceRules: {RingfenceRules.ToArrayString()}, DeviceRingfence: " +
                   $"{DeviceRingfence}, TamperProofing: {TamperProofing}, ClientUpdateUrl: {ClientUpdateUrl}, " +
                   $"MessageOfTheDay: {MessageOfTheDay}";
        }
    }
}
