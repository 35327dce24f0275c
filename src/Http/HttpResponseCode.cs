/*
 * Wraps a numeric HTTP status code, decides whether it counts as success, and maps failures to
 * exception types. HttpConnection uses IsSuccess and ToException after each response. Success
 * means 101 or any code from 200 to 299, so 204 passes but 300 does not.
 */
using Shared.Http.Exceptions;
using Shared.Http.Header;

namespace Shared.Http
{
    public class HttpResponseCode
    {
        /// <summary>
        /// Named because IsHttpErrorInvalidInput and ToException both use it.
        /// </summary>
        public const int NotAuthorized = 401;
        public const int ServerInternalError = 500;

        public HttpResponseCode(int number)
        {
            Code = number;
        }

        public int Code { get; }

        public bool IsSuccess
        {
            // 101 is included so a protocol switch is not thrown as an error; 299 passes and 300
            // fails.
            get { return Code == 101 || (Code >= 200 && Code < 300); }
        }

        public override string ToString()
        {
            return string.Format("[HttpResponseCode: Code={0}, IsSuccess={1}]", Code, IsSuccess);
        }

        /// <summary>
        /// The message text and body go into each exception; only the default case also keeps this
        /// code and the message object.
        /// </summary>
        public HttpException ToException(HttpResponseMessage httpResponseMessage, HttpHeaderDictionary headers,
            string body)
        {
            switch (Code)
            {
                // A 303 also carries the Location header value so the caller can follow it.
                case 303:
                    string location = headers.Get("Location");
                    return new HttpSeeOtherException(httpResponseMessage.Message, body, location);
                case NotAuthorized:
                    return new HttpUnauthorizedException(httpResponseMessage.Message, body);
                case 402:
                    return new HttpLicenseException(httpResponseMessage.Message, body);
                case 403:
                    return new HttpForbiddenException(httpResponseMessage.Message, body);
                case 404:
                    return new HttpNotFoundException(httpResponseMessage.Message, body);
                case 405:
                    return new HttpNotAllowedException(httpResponseMessage.Message, body);
                case 406:
                    return new HttpNotAcceptableException(httpResponseMessage.Message, body);
                case 409:
                    return new HttpConflictException(httpResponseMessage.Message, body);
                case 412:
                    return new HttpPreconditionFailedException(httpResponseMessage.Message, body);
                case 422:
                    return new HttpUnprocessableEntityException(httpResponseMessage.Message, body);
                case ServerInternalError:
                    return new HttpInternalServerError(httpResponseMessage.Message, body);
                case 502:
                    return new HttpBadGatewayException(httpResponseMessage.Message, body);
                case 503:
                    return new HttpServiceUnavailableError(httpResponseMessage.Message, body);
                // Any code without its own case, such as 400 or 301, ends up here as a generic
                // HttpResponseException.
                default:
                    return new HttpResponseException(httpResponseMessage.Message, body, this, httpResponseMessage);
            }
        }

        /// <summary>
        /// True only for 401 and 422; for example, 403 gives false.
        /// </summary>
        public static bool IsHttpErrorInvalidInput(int statusCode)
        {
            return statusCode == NotAuthorized || statusCode == 422;
        }
    }
}
