using TelveRix.Extensions;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Owin;

namespace TelveRix.Services.WebServer.Types
{
    /// <summary>
    /// ClassBase that contains Microsoft.Owin and Microsoft.Owin.Security.Infrastructure
    ///    AuthenticationOptions for VxSdk
    /// </summary>
    class VxAuthOptions : AuthenticationOptions
    {
        /// <summary>
        /// Constructs an instance of VxOptions using the base constructor.
        /// </summary>
        /// <param name="authenticationType"></param>
        public VxAuthOptions(string authenticationType) 
            : base(authenticationType)
        {
        }
    }

    /// <summary>
    /// Middleware class that will create handlers and is used to attach our VxSdk object to the app
    /// </summary>
    class VxAuthMiddleware : AuthenticationMiddleware<VxAuthOptions>
    {
        public VxAuthMiddleware(OwinMiddleware next, IAppBuilder app, VxAuthOptions options)
            : base(next, options)
        {
        }

        // Resolves the handler that authenticates each request.
        protected override AuthenticationHandler<VxAuthOptions> CreateHandler()
        {
            // OWIN asks for a handler on every request, and handlers hold per-request state, so
            // this registration must not return one shared instance.
            return CommonServiceLocator.ServiceLocator.Current.GetInstance<VxAuthHandler>();
        }
    }
}
