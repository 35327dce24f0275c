namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// The "zip" field of a token header: DEF means the payload is DEFLATE-compressed; None is
    /// what a header without the field reads as.
    /// </summary>
    public enum Zip
    {
        None,
        DEF
    }
}
