// Stand-in for the UseWebApi extension of the OWIN Web API host, written against the Owin stand-in's
// IAppBuilder: it adds the served HttpMessageHandlerAdapter (Microsoft.AspNet.WebApi.Owin) with an
// HttpServer over the configuration, so Request.GetOwinContext() and [Authorize] with the OWIN user
// work through the served package. A GetOwinContext that hands on to the served one is here too, for
// callers that build without the served assembly: its own UseWebApi takes the signed Owin's IAppBuilder.
using System.Threading;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(typeof(HttpMessageHandlerAdapter), new HttpMessageHandlerOptions
            {
                MessageHandler = new HttpServer(configuration),
                BufferPolicySelector = new OwinBufferPolicySelector(),
                ExceptionLogger = ExceptionServices.GetLogger(configuration),
                ExceptionHandler = ExceptionServices.GetHandler(configuration),
                AppDisposing = CancellationToken.None
            });
        }
    }
}

namespace System.Net.Http
{
    /// <summary>
    /// Hands on to the served GetOwinContext for callers that build without the served assembly.
    /// </summary>
    public static class HttpRequestMessageOwinExtensions
    {
        public static Microsoft.Owin.IOwinContext GetOwinContext(this HttpRequestMessage request) =>
            OwinHttpRequestMessageExtensions.GetOwinContext(request);
    }
}
