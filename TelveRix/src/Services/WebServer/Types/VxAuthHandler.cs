/*
 * Authenticates API requests against Vx using HTTP Basic credentials and a client_id query token.
 * AuthenticateCoreAsync looks up the AuthenticationTicket cached under client_id, and
 * ApplyResponseGrantAsync sets 401 unless the ticket's Sid claim maps to a cached VxSdk session.
 * On a 401, ApplyResponseChallengeAsync calls Login, which decodes the Authorization header,
 * reuses or creates a VxSdk session, caches the ticket under a new GUID and the session under
 * several keys, and redirects to the same URI with that GUID as client_id. Without a login it
 * sends a Basic challenge instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using SylaNix.Extensions;
using SylaNix.Services.Cache;
using SylaNix.Services.VxSdk;
using SylaNix.Services.VxSdk.Types;
using SylaNix.Types;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using NLog;
using CacheConst = SylaNix.Services.Cache.Types.Const;
using VxConst = SylaNix.Services.VxSdk.Types.Const;

namespace TelveRix.Services.WebServer.Types
{
    /// <summary>
    /// Handler class that will authenticate and login against VxSdk
    /// </summary>
    class VxAuthHandler : AuthenticationHandler<VxAuthOptions>
    {
        /// <summary>
        /// Instance of the logger.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The cache holding tickets and VxSdk sessions.
        /// </summary>
        private readonly ICacheSvc _cache;

        /// <summary>
        /// Serializes logins against Vx.
        /// </summary>
        private static readonly object VxLock = new object();

        /// <summary>
        /// Constructor that will take a CacheSvc
        /// </summary>
        /// <param name="cache"></param>
        public VxAuthHandler(ICacheSvc cache)
        {
            _cache = cache;
        }

        /// <summary>
        /// Implementation that will check the Cache if a client_id is present and
        ///    we are logged in already. 
        /// </summary>
        /// <returns></returns>
        protected override async Task<AuthenticationTicket> AuthenticateCoreAsync()
        {
            AuthenticationTicket ticket = null;

            // When client_id is absent, FirstOrDefault yields a default pair whose Key is null.
            var clientId = Request.Query.FirstOrDefault(kv => kv.Key == Const.ClientId);         

            if (clientId.Key.IsValid())
            {
                // Only the first value is used when the parameter repeats;
                // ?client_id=a&client_id=b uses a.
                var val = clientId.Value.First();

                // The value is the GUID that Login stored the ticket under; a null ticket leaves
                // the request without an identity.
                ticket = await _cache.Get<AuthenticationTicket>(val);
            }

            return ticket;
        }

        /// <summary>
        /// Responds to a non-authenticated request with the standard Basic HTTP Auth Challenge
        ///    or will respond with a redirect using the newly acquired client_id for the log in
        ///    session as a query parameter.  The client_id query cannot be reserved for something
        ///    else in the api.
        /// </summary>
        /// <returns></returns>
        protected override async Task ApplyResponseChallengeAsync()
        {
            // Only 401 responses are challenged, and ApplyResponseGrantAsync sets 401 for requests
            // without a cached session.
            if (Response.StatusCode == 401)
            {
                // A null result means no challenge applies to this authentication type, so the 401
                // is sent unchanged.
                AuthenticationResponseChallenge challenge =
                    Helper.LookupChallenge(Const.VxAuthenticationType, AuthenticationMode.Active);

                if (challenge != null)
                {
                    // Login does all its work synchronously and returns a completed task.
                    var clientId = await Login();
                    if (clientId.IsValid())
                    {
                        // Rebuilds the request URI with client_id added or replaced and the other
                        // query parameters kept; /cameras?limit=5 becomes
                        // /cameras?limit=5&client_id=<guid>.
                        var redirectUriBuilder = new UriBuilder(Request.Uri);
                        var query = HttpUtility.ParseQueryString(redirectUriBuilder.Query);
                        query[Const.ClientId] = clientId;

                        redirectUriBuilder.Query = query.ToString();

                        var redirectUri = redirectUriBuilder.ToString();

                        // The client follows the redirect with client_id, and
                        // AuthenticateCoreAsync then finds the cached ticket.
                        Response.Redirect(redirectUri);
                    }
                    else
                    {
                        // Without valid credentials the 401 carries a Basic realm challenge, which
                        // prompts the client to send an Authorization header.
                        Response.Headers.Append(Const.HeaderWwwAuthenticate, Const.HeaderWwwAuthenticateRealm);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a 401 status unless the user has a cached VxSdk session.
        /// </summary>
        /// <returns></returns>
        protected override async Task ApplyResponseGrantAsync()
        {
            bool allowed = false;

            // User can be null when no identity was set, hence the null-conditional.
            var sid = Context.Authentication.User?.FindFirst(ClaimTypes.Sid);
            if (sid != null)
            {
                // Login caches the session under user.Id, the same value as the Sid claim, so this
                // lookup ties a ticket to its session.
                var vxSdk = await _cache.Get<IVxSdkSvc>(sid.Value);
                allowed = vxSdk != null;
            }

            if( !allowed )
            {
                Response.StatusCode = 401;
            }
        }

        /// <summary>
        /// Adds the Respond situation to VxSdk when it is not present yet, because VxSdk does
        ///    not have the information available.
        ///    
        /// This function calls the synchronous methods because we want to make sure it's added BEFORE
        ///    we try to post an event with it!
        /// </summary>
        /// <param name="vxSdk"></param>
        private void EnsureRespondSituationIsPresent( IVxSdkSvc vxSdk )
        {
            try
            {
                if (vxSdk.GetSituationByType(VxConst.RespondSituationType).RunSync() == null)
                {
                    Log.Info("Adding Respond situation");

                    // Snooze intervals in minutes: 60, 300 and 600, that is one, five and ten
                    // hours.
                    int snoozeMinutesLow = 60;
                    int snoozeMinutesMid = 300;
                    int snoozeMinutesHigh = 600;

                    List<int> snoozeIntervals = new List<int> { snoozeMinutesLow, snoozeMinutesMid, snoozeMinutesHigh };

                    var situation = new CPPCli.NewSituation
                    {
                        IsAckNeeded = false,
                        AudibleLoopDelay = 0,
                        ShouldAudiblyNotify = false,
                        AudiblePlayCount = 0,
                        AutoAcknowledge = 0,
                        ShouldExpandBanner = false,
                        ShouldLog = true,
                        Name = VxConst.RespondSituationName,
                        ShouldNotify = true,
                        Severity = 5,
                        Type = VxConst.RespondSituationType,
                        SnoozeIntervals = snoozeIntervals
                    };
                    vxSdk.AddSituation(situation).RunSync();
                }
            }
            catch( Exception e)
            {
                // Errors are logged and not rethrown, so Login continues after a failure here.
                Log.Error(e, "Threw in EnsureRespondSituationIsPresent" );
            }
        }

        /// <summary>
        /// Function that will log us into Vx if necessary
        /// </summary>
        /// <returns></returns>
        private Task<string> Login()
        {
            // An empty result tells ApplyResponseChallengeAsync to send the Basic challenge
            // instead of a redirect.
            string clientId = string.Empty;

            if (Request.Headers.ContainsKey(Const.HeaderAuthorization))
            {
                IVxSdkSvc vx = null;
                VxInfo vxInfo = null;

                string authHeader = Request.Headers[Const.HeaderAuthorization];
                // Removes the prefix by its length, so "Basic <b64>" leaves "<b64>"; a header
                // shorter than the prefix gives an empty string.
                string b64Auth = authHeader != null && authHeader.Length >= Const.HeaderAuthorizationMethod.Length
                    ? authHeader.Substring(Const.HeaderAuthorizationMethod.Length)
                    : string.Empty;
                if (b64Auth.IsValid())
                {
                    try
                    {
                        var basicAuth = Utils.I.FromBase64(b64Auth);
                        // Splits at the first colon, so the password may contain colons: "id:a:b"
                        // gives id "id" and password "a:b". An empty id or an empty password fails
                        // the check, and no login happens.
                        int splitPoint = basicAuth.IndexOf(':');
                        if (splitPoint > 0 && splitPoint + 1 < basicAuth.Length)
                        {
                            var id = basicAuth.Substring(0, splitPoint);
                            var pw = basicAuth.Substring(splitPoint + 1);

                            // Holding the lock keeps two concurrent logins from both missing the
                            // cache and each creating a session.
                            lock (VxLock)
                            {
                                var settings = Utils.I.GetSettingsInfo();
                                vxInfo = new VxInfo
                                {
                                    Host = settings.VxHost,
                                    Port = settings.VxPort,
                                    Username = id,
                                    Password = pw
                                };

                                // Sessions are cached under the text of vxInfo.GetHashCode(), so a
                                // later login whose VxInfo hashes to the same value reuses that
                                // session.
                                vx = _cache.Get<IVxSdkSvc>(vxInfo.GetHashCode().ToString()).RunSync();

                                if (vx == null)
                                {
                                    // On a cache miss a new IVxSdkSvc comes from the service
                                    // locator, and RunSync blocks until its login finishes.
                                    vx = CommonServiceLocator.ServiceLocator.Current.GetInstance<IVxSdkSvc>();
                                    vx.Login(vxInfo).RunSync();
                                }
                                

                                // If the session is not logged in, no ticket is made and clientId
                                // stays empty.
                                if (vx != null && vx.IsLoggedIn)
                                {
                                    AuthenticationTicket ticket = null;

                                    if( vx != null && vx.IsLoggedIn )
                                    {
                                        VxUser user = vx.GetUser().RunSync();

                                        ClaimsIdentity identity = new ClaimsIdentity(Const.VxAuthenticationType);
                                        // The Sid claim holds the Vx user id, which is also the
                                        // cache key of the session.
                                        identity.AddClaim(new Claim(ClaimTypes.Sid, user.Id, ClaimValueTypes.String));
                                        identity.AddClaim(new Claim(ClaimTypes.Name, user.Name, ClaimValueTypes.String));
                                        identity.AddClaim(new Claim(ClaimTypes.GivenName, user.FullName, ClaimValueTypes.String));
                                        identity.AddClaim(new Claim(ClaimTypes.Email, user.Email, ClaimTypes.Email));

                                        ticket = new AuthenticationTicket(identity, new AuthenticationProperties { IsPersistent = false });

                                        // The GUID becomes the client_id handed back to the client
                                        // and is the only key for the ticket.
                                        string guid = Guid.NewGuid().ToString();
                                        _cache.AddOrUpdate(guid, ticket).RunSync();
                                        // The session is stored under three keys: the user id for
                                        // per-request lookups, the credential hash for reuse by
                                        // later logins, and the Respond key without expiration,
                                        // which each login overwrites.
                                        _cache.AddOrUpdate(user.Id, vx).RunSync();

                                        _cache.AddOrUpdate(vxInfo.GetHashCode().ToString(), vx).RunSync();
                                        _cache.AddOrUpdateNoExpiration(CacheConst.RespondVxSdkCacheKey, vx ).RunSync();

                                        clientId = guid;
                                    }

                                    // Runs on every logged-in session, including one taken from
                                    // the cache.
                                    EnsureRespondSituationIsPresent(vx);
                                }
                            }
                        }
                    }
                    catch( Exception e)
                    {
                        Log.Error(e, "Threw while attempting to login to VX");
                    }
                }
            }

            // The work is synchronous, so the result is wrapped in a completed Task.
            return Task.FromResult(clientId);
        }
    }
}
