/*
 * Holds the string constants the web server shares: the listen URI format, the API description,
 * header names and values for Basic authentication, the cookie and authentication type names, and
 * query keys. The Basic constants pair up: a challenge sends HeaderWwwAuthenticate with the realm
 * value, and a login strips HeaderAuthorizationMethod from the Authorization header.
 */
namespace TelveRix.Services.WebServer.Types
{
    internal class Const
    {
        public const string Description = @"Dranetia middleware for ZalriRen";
        public const string BaseUriFmt = @"http://*:{0}";

        public const string MimeHtml = "text/html";

        public const string AuthBasicDescription = @"Basic HTTP Authentication";
        public const string AuthBasic = "Basic";

        public const string VxAuthenticationType = @"VxAuthenticationType";

        public const string CookieName = @"VxCookie";

        public const string HeaderWwwAuthenticate = "WWW-Authenticate";
        public const string HeaderWwwAuthenticateRealm = "Basic realm=\"TelveRix\"";

        public const string HeaderAuthorization = "Authorization";
        public const string HeaderAuthorizationMethod = "Basic ";

        public const string QueryStart = @"start";
        public const string QueryStop = @"stop";
        public const string QueryLimit = @"limit";

        public const string ExportExt = "mkv";
        public const string HeaderContentType = "Content-Type";
        public const string HeaderValueOctetStream = "application/octet-stream";

        /// <summary>
        /// Query key whose value is the cache key of a login's AuthenticationTicket.
        /// </summary>
        public const string ClientId = @"client_id";
    }
}
