/*
 * A serializable user record with a token and language fixed at construction, plus a web URL that
 * starts empty and can be changed later.
 */
using System;

using SylaNix.Extensions;

namespace SylaNix.Serializable.Types
{
    [Serializable]
    public class UserInfo
    {
        public AuthToken Token { get; }

        public string Language { get; }

        public string LastKnownWebUrl { get; set; }

        public UserInfo(AuthToken token, string language)
        {
	        Token = token;
	        Language = language;
	        LastKnownWebUrl = string.Empty;
        }
    }
}
