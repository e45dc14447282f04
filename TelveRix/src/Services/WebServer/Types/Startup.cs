/*
 * Builds the OWIN pipeline for the Web API host that WebServerSvc starts. Controllers are resolved
 * from a child of the application's Unity container, JSON output is configured, Swagger documents
 * the API with Basic authentication, and routes are mapped. VxAuthentication is added before Web
 * API, so it runs ahead of the controllers in the pipeline.
 */
namespace TelveRix.Services.WebServer.Types
{
    using System.Net.Http.Headers;
    using System.Web.Http;
    using TelveRix.Extensions;
    using Microsoft.Owin.Security;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Serialization;
    using Owin;
    using Swashbuckle.Application;
    using Unity;
    using Unity.AspNet.WebApi;

    /// <summary>
    /// OWIN Startup class.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Configures the App builder.
        /// </summary>
        /// <param name="app"> The app builder. </param>
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();

            // The child container still resolves the singletons the Bootstrapper registered, such
            // as IWebServerSvc.
            var container = CommonServiceLocator.ServiceLocator.Current.GetInstance<Unity.IUnityContainer>().CreateChildContainer();
            config.DependencyResolver = new UnityDependencyResolver(container);

            // Lets the JSON formatter answer requests that accept text/html, such as a browser's
            // default Accept header, so they get JSON.
            config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue(Const.MimeHtml));
            // Enums are written as camel-cased strings, and the true argument also accepts integer
            // values when reading.
            config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(
                new StringEnumConverter(new CamelCaseNamingStrategy(), true));
            config.Formatters.JsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;

            config.EnableSwagger(c =>
            {
                c.IgnoreObsoleteActions();
                c.SingleApiVersion("v1", Const.Description);
                c.BasicAuth(Const.AuthBasic).Description(Const.AuthBasicDescription);

                c.DescribeAllEnumsAsStrings(false);
            }).EnableSwaggerUi();

            // Conventional route made of the controller name alone, named with the description
            // string; attribute routes are mapped after it.
            config.Routes.MapHttpRoute(Const.Description, "{controller}");
            config.MapHttpAttributeRoutes();

            app.UseVxAuthentication();
            app.UseWebApi(config);
        }
    }
}
