namespace Shared.Client.Tokens
{
    /// <summary>
    /// A username and password as typed or configured; the password is held in clear text.
    /// </summary>
    public class Credentials
    {
        public Credentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Leaves the password out.
        /// </summary>
        public override string ToString()
        {
            return $"Username: {Username}";
        }
    }
}
