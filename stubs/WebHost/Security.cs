// Stand-in for Microsoft.Owin.Security, which NuGet does not serve here: authentication options and
// tickets, and the middleware and handler base classes. For each request the middleware gets a
// handler, authenticates (a ticket's identity becomes the request's user), invokes the next
// middleware, then applies the response grant and then the challenge. AuthenticationProperties and
// AuthenticationResponseChallenge come from the served Microsoft.Owin.
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        Active,
        Passive
    }

    public abstract class AuthenticationOptions
    {
        protected AuthenticationOptions(string authenticationType)
        {
            AuthenticationType = authenticationType;
        }

        public string AuthenticationType { get; set; }

        public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Active;
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; }

        public AuthenticationProperties Properties { get; }
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    public abstract class AuthenticationMiddleware<TOptions> : OwinMiddleware where TOptions : AuthenticationOptions
    {
        protected AuthenticationMiddleware(OwinMiddleware next, TOptions options) : base(next)
        {
            Options = options;
        }

        public TOptions Options { get; set; }

        public override async Task Invoke(IOwinContext context)
        {
            AuthenticationHandler<TOptions> handler = CreateHandler();
            await handler.Initialize(Options, context);
            await Next.Invoke(context);
            await handler.Teardown();
        }

        protected abstract AuthenticationHandler<TOptions> CreateHandler();
    }

    public abstract class AuthenticationHandler<TOptions> where TOptions : AuthenticationOptions
    {
        public TOptions Options { get; private set; }

        protected IOwinContext Context { get; private set; }

        protected IOwinRequest Request => Context.Request;

        protected IOwinResponse Response => Context.Response;

        protected SecurityHelper Helper { get; private set; }

        internal async Task Initialize(TOptions options, IOwinContext context)
        {
            Options = options;
            Context = context;
            Helper = new SecurityHelper(context);

            AuthenticationTicket ticket = await AuthenticateCoreAsync();
            if (ticket?.Identity != null)
            {
                Context.Request.User = new ClaimsPrincipal(ticket.Identity);
            }
        }

        internal async Task Teardown()
        {
            await ApplyResponseGrantAsync();
            await ApplyResponseChallengeAsync();
        }

        protected abstract Task<AuthenticationTicket> AuthenticateCoreAsync();

        protected virtual Task ApplyResponseGrantAsync() => Task.CompletedTask;

        protected virtual Task ApplyResponseChallengeAsync() => Task.CompletedTask;
    }

    public struct SecurityHelper
    {
        private readonly IOwinContext _context;

        public SecurityHelper(IOwinContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The response's challenge when it names this authentication type; for an Active handler,
        /// the challenge or a new empty one; otherwise null.
        /// </summary>
        public AuthenticationResponseChallenge LookupChallenge(string authenticationType, AuthenticationMode authenticationMode)
        {
            AuthenticationResponseChallenge challenge = _context.Authentication.AuthenticationResponseChallenge;
            if (challenge?.AuthenticationTypes != null && Array.IndexOf(challenge.AuthenticationTypes, authenticationType) >= 0)
            {
                return challenge;
            }

            return authenticationMode == AuthenticationMode.Active
                ? challenge ?? new AuthenticationResponseChallenge(new string[0], new AuthenticationProperties())
                : null;
        }
    }
}
