using System;
using System.Collections.Concurrent;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.TunDriver.Contracts;
using Shared.Client.Logic.Components.TunDriver.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.TunDriver
{
    /// <summary>
    /// One site's control channel carried by the tunnel: messages go out inside the site's tunnel
    /// and the site's incoming messages are read in arrival order. A message the tunnel reports
    /// as not sent (its tunnel is down) fails that Send with IOException and the channel stays,
    /// so a later message goes once the tunnel is back; a send error reported outside a Send ends
    /// the channel, as does Dispose; after that Read and Send throw IOException. It cannot tell
    /// which gateway of the site answers.
    /// </summary>
    public class TunDriverControlChannel : ITextMessageCommunication
    {
        // Dates stay strings, so the message goes out as it was written.
        private static readonly JsonSerializerSettings ParseSettings = new JsonSerializerSettings {DateParseHandling = DateParseHandling.None};

        private readonly ITunDriverControlChannelCommunication _transmitter;
        private readonly string _siteName;
        private readonly BlockingCollection<string> _received = new BlockingCollection<string>();
        private bool _sending, _sendFailed;

        public TunDriverControlChannel(ITunDriverControlChannelCommunication transmitter, string id)
        {
            _transmitter = transmitter;
            _siteName = id;
            _transmitter.OnControlChannelMessageReceived += HandleMessageReceived;
            _transmitter.OnControlChannelErrorReceived += HandleErrorReceived;
        }

        /// <summary>
        /// message is one JSON-RPC message.
        /// </summary>
        public void Send(string message)
        {
            if (_received.IsAddingCompleted)
            {
                throw new IOException($"The control channel of site '{_siteName}' is closed.");
            }

            var contract = new TunDriverControlChannelMessageContract {SiteId = _siteName, Message = JsonConvert.DeserializeObject<JToken>(message, ParseSettings)};
            _sendFailed = false;
            _sending = true;
            try
            {
                // The tunnel reports a message it could not send through the error event, during
                // this call.
                _transmitter.SendToServer(contract);
            }
            catch (Exception e)
            {
                Close();
                throw new IOException($"The tunnel of site '{_siteName}' did not take the message: {e.Message}", e);
            }
            finally
            {
                _sending = false;
            }

            if (_sendFailed)
            {
                throw new IOException($"The tunnel of site '{_siteName}' could not send the message.");
            }
        }

        public string Read()
        {
            try
            {
                return _received.Take();
            }
            catch (InvalidOperationException)
            {
                throw new IOException($"The control channel of site '{_siteName}' is closed.");
            }
        }

        public void Dispose()
        {
            _transmitter.OnControlChannelMessageReceived -= HandleMessageReceived;
            _transmitter.OnControlChannelErrorReceived -= HandleErrorReceived;
            Close();
        }

        private void HandleMessageReceived(string site, object jsonMessage)
        {
            if (site != _siteName)
            {
                return;
            }

            var text = jsonMessage is JToken token ? token.ToString(Formatting.None) : JsonConvert.SerializeObject(jsonMessage);
            try
            {
                _received.Add(text);
            }
            catch (InvalidOperationException)
            {
                Log.Debug($"Message for the closed control channel of site '{_siteName}' dropped.");
            }
        }

        private void HandleErrorReceived(string siteId)
        {
            if (siteId != _siteName)
            {
                return;
            }

            if (_sending)
            {
                _sendFailed = true;
                return;
            }

            Log.Warn($"The tunnel could not send a control channel message to site '{_siteName}'. The channel is closed.");
            Close();
        }

        private void Close()
        {
            _received.CompleteAdding();
        }
    }
}
