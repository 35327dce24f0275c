/*
 * Supplies text-message communication over the TUN driver control channel rather than over the
 * given URL.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.TunDriver;
using Shared.Client.Logic.Components.TunDriver.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel.Factory
{
    public class TunDriverTextCommunicationFactory : ITextMessageCommunicationFactory
    {
        private readonly ITunDriverControlChannelCommunication _tunDriverControlChannelTransmitter;

        public TunDriverTextCommunicationFactory(ITunDriverControlChannelCommunication tunDriverControlChannel)
        {
            _tunDriverControlChannelTransmitter = tunDriverControlChannel;
        }

        /// <summary>
        /// Only id is used; url, certificate, SPA config, timeout and version are ignored. Each
        /// call wraps the one shared driver channel in a new TunDriverControlChannel.
        /// </summary>
        public ITextMessageCommunication CreateTextMessageCommunication(string id, Uri url, string validationCertificate, Client.Spa.SpaConfig spa, int connectionTimeout, int version)
        {
            return new Logic.Components.TunDriver.TunDriverControlChannel(_tunDriverControlChannelTransmitter, id);
        }
    }
}
