namespace SylaNix.Services.VxSdk.Types
{
    /// <summary>
    /// Where and as whom a Vx session logs in. Equal values are equal and hash equal, so a session
    /// can be found again by GetHashCode.
    /// </summary>
    public class VxInfo
    {
        public string Host { get; set; }
        public uint Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AuthToken { get; set; }

        public override bool Equals(object obj) => obj is VxInfo other && Host == other.Host && Port == other.Port &&
                                                    Username == other.Username && Password == other.Password &&
                                                    AuthToken == other.AuthToken;

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                foreach (object value in new object[] { Host, Port, Username, Password, AuthToken })
                {
                    hash = hash * 31 + (value?.GetHashCode() ?? 0);
                }

                return hash;
            }
        }
    }
}
