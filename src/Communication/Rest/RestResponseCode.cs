namespace Shared.Communication.Rest
{
    /// <summary>
    /// Outcome of a REST call that returned; failures arrive as exceptions instead.
    /// </summary>
    public enum RestResponseCode
    {
        Success
    }
}
