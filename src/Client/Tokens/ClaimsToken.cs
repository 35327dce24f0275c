namespace Shared.Client.Tokens
{
    /// <summary>
    /// A claims token as the controller issued it (Token, sent back verbatim) and as parsed
    /// (Info). The client cannot check its signature.
    /// </summary>
    public class ClaimsToken
    {
        public ClaimsToken(string token, ClaimsTokenInfo info)
        {
            Token = token;
            Info = info;
        }

        public string Token { get; }

        public ClaimsTokenInfo Info { get; }

        /// <summary>
        /// Leaves the raw token out.
        /// </summary>
        public override string ToString()
        {
            return $"Info: [{Info}]";
        }
    }
}
