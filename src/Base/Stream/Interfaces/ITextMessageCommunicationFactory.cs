using System;
using Shared.Client.Spa;

namespace Shared.Base.Stream.Interfaces
{
    /// <summary>
    /// Opens a text message channel to a gateway's control channel.
    /// </summary>
    public interface ITextMessageCommunicationFactory
    {
        /// <summary>
        /// id names the site; url is the gateway's control channel, validationCertificate the CA
        /// its certificate must chain to, connectionTimeout in seconds and version the API version
        /// the site speaks. Throws IOException when the channel cannot be opened.
        /// </summary>
        ITextMessageCommunication CreateTextMessageCommunication(string id, Uri url, string validationCertificate, SpaConfig spa,
            int connectionTimeout, int version);
    }
}
