/*
 * Sends one HTTP request over an ICommunication and reads back the whole response. The same stream
 * feeds both the HttpRequestWriter and ReadResponse, so Request holds a lock across the write and
 * the read. Without it, two threads could interleave their requests or take each other's replies.
 * ReadResponse keeps pulling chunks into a single shared HttpResponseReader until it returns a
 * complete response. A non-success status becomes a typed exception through
 * HttpResponseCode.ToException. Dispose disposes the underlying stream.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Http.Header;

namespace Shared.Http
{
    public class HttpConnection : IDisposable
    {
        private readonly ICommunication _stream;
        private readonly HttpRequestWriter _writer;
        /// <summary>
        /// Shared by every request and only used under _requestLock, so it must be reset before
        /// each response is parsed.
        /// </summary>
        private readonly HttpResponseReader _responseReader = new HttpResponseReader();
        private readonly object _requestLock = new object();

        public HttpConnection(ICommunication communication, HttpHostname hostname)
        {
            _stream = communication;
            _writer = new HttpRequestWriter(communication, hostname);
            Hostname = hostname;
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        public HttpHostname Hostname { get; private set; }

        private HttpResponse ReadResponse(int extraTimeout = 0)
        {
            // Drops state left from the previous response so its bytes cannot merge into this one.
            _responseReader.CleanUp();

            bool reading = true;
            HttpResponse response = null;
            while (reading)
            {
                byte[] data = _stream.Read(extraTimeout);
                // FeedData returns null until enough chunks have arrived, so one response may take
                // several Reads.
                response = _responseReader.FeedData(data);

                if (response != null)
                {
                    reading = false;
                }
            }

            // Only 101 and 2xx pass; anything else is thrown with its status text, headers and
            // body.
            if (!response.Code.IsSuccess)
            {
                throw response.Code.ToException(new HttpResponseMessage(response.CodeText), response.Headers,
                    response.Body);
            }

            return response;
        }

        public HttpResponse Request(HttpMethod method, HttpUri uri, HttpMimeType mimeType, byte[] data,
            HttpHeaderDictionary dictionary, int extraTimeout = 0)
        {
            lock (_requestLock)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[Request: method {method}, uri {uri}, mimeType {mimeType}]");
                }

                _writer.WriteBinary(method, uri, mimeType, data, dictionary);
                return ReadResponse(extraTimeout);
            }
        }
    }
}
