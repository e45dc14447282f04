// Stand-in for Microsoft.Owin.Hosting (and its HttpListener server), which NuGet does not serve here.
// WebApp.Start creates the startup class, runs its Configuration on an app builder whose Use entries
// become a chain of OwinMiddleware, and serves the url with System.Net.HttpListener: each request
// becomes an OWIN environment for the served OwinContext, runs through the chain, and its buffered
// response goes back to the client. Disposing the returned object stops listening.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            object startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { app });
            return new ListenerServer(url, (OwinMiddleware)app.Build(typeof(OwinMiddleware)));
        }
    }

    internal class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> _middleware = new List<Tuple<Type, object[]>>();

        /// <summary>
        /// Properties starts empty and nothing here fills it, whereas Katana's host adds entries
        /// such as host.Addresses and server.Capabilities before Configuration runs.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            // Only a middleware Type is accepted: this cast throws InvalidCastException for a
            // delegate or a middleware instance, both of which Katana's AppBuilder takes.
            _middleware.Add(Tuple.Create((Type)middleware, args));
            return this;
        }

        /// <summary>
        /// Each middleware is built from the next one and its args; the last one's next answers 404.
        /// </summary>
        public object Build(Type returnType)
        {
            OwinMiddleware next = new NotFoundMiddleware();
            for (int i = _middleware.Count - 1; i >= 0; i--)
            {
                object[] args = new object[] { next }.Concat(_middleware[i].Item2).ToArray();
                next = (OwinMiddleware)Activator.CreateInstance(_middleware[i].Item1, args);
            }

            return next;
        }

        public IAppBuilder New() => new AppBuilder();
    }

    internal class NotFoundMiddleware : OwinMiddleware
    {
        public NotFoundMiddleware() : base(null)
        {
        }

        public override Task Invoke(IOwinContext context)
        {
            context.Response.StatusCode = 404;
            return Task.CompletedTask;
        }
    }

    internal class ListenerServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly OwinMiddleware _app;
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();

        public ListenerServer(string url, OwinMiddleware app)
        {
            _app = app;
            _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext listenerContext)
        {
            HttpListenerRequest request = listenerContext.Request;
            HttpListenerResponse response = listenerContext.Response;
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in request.Headers.AllKeys)
            {
                requestHeaders[name] = request.Headers.GetValues(name);
            }

            var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            // The whole body is buffered here and sent only after the chain returns, with
            // Content-Length set from its length and any Content-Length header the app set
            // dropped; Katana's HttpListener server writes the body to the client as the app
            // produces it.
            var body = new MemoryStream();
            var environment = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["owin.Version"] = "1.0",
                ["owin.RequestMethod"] = request.HttpMethod,
                ["owin.RequestScheme"] = request.Url.Scheme,
                ["owin.RequestPathBase"] = string.Empty,
                ["owin.RequestPath"] = Uri.UnescapeDataString(request.Url.AbsolutePath),
                ["owin.RequestQueryString"] = request.Url.Query.TrimStart('?'),
                ["owin.RequestProtocol"] = "HTTP/" + request.ProtocolVersion,
                ["owin.RequestHeaders"] = requestHeaders,
                ["owin.RequestBody"] = request.InputStream,
                ["owin.ResponseHeaders"] = responseHeaders,
                ["owin.ResponseBody"] = body,
                ["owin.CallCancelled"] = _stopping.Token,
                ["server.RemoteIpAddress"] = request.RemoteEndPoint?.Address.ToString(),
                ["server.LocalPort"] = request.Url.Port.ToString(),
                ["server.IsLocal"] = request.IsLocal
            };

            var context = new OwinContext(environment);
            try
            {
                await _app.Invoke(context);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
                body.SetLength(0);
            }

            try
            {
                response.StatusCode = context.Response.StatusCode;
                if (context.Response.ReasonPhrase != null)
                {
                    response.StatusDescription = context.Response.ReasonPhrase;
                }

                foreach (KeyValuePair<string, string[]> header in responseHeaders)
                {
                    if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    foreach (string value in header.Value)
                    {
                        response.AppendHeader(header.Key, value);
                    }
                }

                response.ContentLength64 = body.Length;
                body.Position = 0;
                await body.CopyToAsync(response.OutputStream);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        public void Dispose()
        {
            _stopping.Cancel();
            _listener.Stop();
            _listener.Close();
        }
    }
}
