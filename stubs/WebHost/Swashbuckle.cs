// Stand-in for Swashbuckle.Core, which NuGet does not serve here. Writing Swagger generation would
// outgrow its callers, so this is a plain stand-in: swagger/docs/{apiVersion} answers a Swagger 2.0
// document with the version, title and basic-auth scheme that the configuration gives and one path
// per route of Web API's ApiExplorer with its methods, and swagger/ui/index a small HTML page that
// lists those operations. No schemas are described.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            var config = new SwaggerDocsConfig();
            configure(config);
            httpConfig.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null, new SwaggerHandler(config, false));
            return new SwaggerEnabledConfiguration(httpConfig, config);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _config;

        public SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig config)
        {
            _httpConfig = httpConfig;
            _config = config;
        }

        public void EnableSwaggerUi()
        {
            _httpConfig.Routes.MapHttpRoute("swagger_ui", "swagger/ui/{*assetPath}", null, null, new SwaggerHandler(_config, true));
        }
    }

    public class BasicAuthSchemeBuilder
    {
        internal string Name { get; }
        internal string Text { get; private set; }

        public BasicAuthSchemeBuilder(string name)
        {
            Name = name;
        }

        public BasicAuthSchemeBuilder Description(string description)
        {
            Text = description;
            return this;
        }
    }

    public class SwaggerDocsConfig
    {
        private bool _ignoreObsolete;
        private string _version;
        private string _title;
        private BasicAuthSchemeBuilder _basicAuth;

        public void IgnoreObsoleteActions() => _ignoreObsolete = true;

        public void SingleApiVersion(string version, string title)
        {
            _version = version;
            _title = title;
        }

        public BasicAuthSchemeBuilder BasicAuth(string name) => _basicAuth = new BasicAuthSchemeBuilder(name);

        /// <summary>
        /// No schemas are described, so there are no enums to describe.
        /// </summary>
        public void DescribeAllEnumsAsStrings(bool camelCase = false)
        {
        }

        internal JObject ToDocument(HttpRequestMessage request)
        {
            var paths = new JObject();
            foreach (ApiDescription api in request.GetConfiguration().Services.GetApiExplorer().ApiDescriptions)
            {
                if (_ignoreObsolete && api.ActionDescriptor.GetCustomAttributes<ObsoleteAttribute>().Any())
                {
                    continue;
                }

                string path = "/" + api.RelativePath.Split('?')[0];
                var item = (JObject)(paths[path] ?? (paths[path] = new JObject()));
                string controller = api.ActionDescriptor.ControllerDescriptor.ControllerName;
                // Each operation gets a single 200 response and no parameters, where Swashbuckle
                // describes the action's parameters and response types.
                item[api.HttpMethod.Method.ToLowerInvariant()] = new JObject
                {
                    ["tags"] = new JArray(controller),
                    ["operationId"] = controller + "_" + api.ActionDescriptor.ActionName,
                    ["responses"] = new JObject { ["200"] = new JObject { ["description"] = "OK" } }
                };
            }

            var document = new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = _version, ["title"] = _title },
                ["host"] = request.RequestUri.Authority,
                ["schemes"] = new JArray(request.RequestUri.Scheme),
                ["paths"] = paths
            };
            if (_basicAuth != null)
            {
                document["securityDefinitions"] = new JObject
                {
                    [_basicAuth.Name] = new JObject { ["type"] = "basic", ["description"] = _basicAuth.Text }
                };
            }

            return document;
        }
    }

    internal class SwaggerHandler : HttpMessageHandler
    {
        private readonly SwaggerDocsConfig _config;
        private readonly bool _ui;

        public SwaggerHandler(SwaggerDocsConfig config, bool ui)
        {
            _config = config;
            _ui = ui;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The apiVersion route value is never read, so any version yields this document;
            // Swashbuckle answers 404 for a version it was not configured with.
            JObject document = _config.ToDocument(request);
            if (!_ui)
            {
                return Task.FromResult(new HttpResponseMessage { Content = new StringContent(document.ToString(), Encoding.UTF8, "application/json") });
            }

            // Every assetPath under swagger/ui gets this same plain list, where Swashbuckle serves
            // the swagger-ui page and its script and style assets.
            var html = new StringBuilder($"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode((string)document["info"]["title"])}</title></head><body>");
            html.Append($"<h1>{WebUtility.HtmlEncode((string)document["info"]["title"])}</h1><ul>");
            foreach (JProperty path in document["paths"].Children<JProperty>())
            {
                foreach (JProperty method in ((JObject)path.Value).Properties())
                {
                    html.Append($"<li><b>{method.Name.ToUpperInvariant()}</b> {WebUtility.HtmlEncode(path.Name)}</li>");
                }
            }

            html.Append("</ul></body></html>");
            return Task.FromResult(new HttpResponseMessage { Content = new StringContent(html.ToString(), Encoding.UTF8, "text/html") });
        }
    }
}
