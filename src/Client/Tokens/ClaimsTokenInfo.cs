namespace Shared.Client.Tokens
{
    /// <summary>
    /// What the client reads from a claims token. The names come from the payload's plainClaims
    /// entries "firstName", "lastName" and "username"; they are null when absent.
    /// </summary>
    public class ClaimsTokenInfo
    {
        public ClaimsTokenInfo(string tokenId, string distinguishedName, string firstName, string lastName, string username)
        {
            TokenId = tokenId;
            DistinguishedName = distinguishedName;
            FirstName = firstName;
            LastName = lastName;
            Username = username;
        }

        public string TokenId { get; }

        public string DistinguishedName { get; }

        public string FirstName { get; }

        public string LastName { get; }

        public string Username { get; }

        public override string ToString()
        {
            return $"TokenId: {TokenId}, DistinguishedName: {DistinguishedName}, Username: {Username}";
        }
    }
}
