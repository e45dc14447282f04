/*
 * Adds VxAuthMiddleware to the OWIN pipeline, with the builder and options for
 * Const.VxAuthenticationType.
 */
using Owin;
using TelveRix.Services.WebServer.Types;

namespace TelveRix.Extensions
{
    public static class AppBuilderExtensions
    {
        public static IAppBuilder UseVxAuthentication(this IAppBuilder me)
        {
            return me.Use(typeof(VxAuthMiddleware), me, new VxAuthOptions(Const.VxAuthenticationType));
        }
    }
}
