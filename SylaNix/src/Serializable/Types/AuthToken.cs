/*
 * A serializable pair of credentials and an identifier, both set once through the constructor.
 */
using System;

namespace SylaNix.Serializable.Types
{
    [Serializable]
    public class AuthToken
    {
        public Credentials Credentials { get; }
        public string Id { get; }

        public AuthToken(Credentials credentials, string id)
        {
            Credentials = credentials;
            Id = id;
        }
    }
}
