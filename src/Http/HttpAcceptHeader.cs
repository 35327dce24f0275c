/*
 * Carries one Accept header value as a plain settable string.
 */
namespace Shared.Http
{
    public class HttpAcceptHeader
    {
        public string Accept { get; set; }
    }
}
