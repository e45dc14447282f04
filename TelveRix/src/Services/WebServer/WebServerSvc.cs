namespace TelveRix.Services.WebServer
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using SylaNix.Types;
    using TelveRix.Services.WebServer.Types;
    using Const = TelveRix.Services.WebServer.Types.Const;
    using Microsoft.Owin.Hosting;
    using NLog;

    /// <summary>
    /// Main web server object.
    /// </summary>
    internal class WebServerSvc : IWebServerSvc
    {
        /// <summary>
        /// Instance of the logger.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Represents the _server instance.
        /// </summary>
        private IDisposable _server;

        /// <summary>
        /// Gets a value indicating whether has been started.
        /// </summary>
        public bool IsStarted => _server != null;

        /// <summary>
        /// Starts the web server. No Task was truly needed, but it allows the user to wait if needed for startup.
        /// </summary>
        /// <returns> The Task asynchronously starting the web server. </returns>
        public async Task Start()
        {
            Log.Info($"{nameof(WebServerSvc)}::Start");

            if (this.IsStarted)
            {
                Log.Info($"{nameof(WebServerSvc)}::Started Previously");
                return;
            }

            SettingsInfo settings = Utils.I.GetSettingsInfo();
            string startupOptions = string.Format(Const.BaseUriFmt, settings.WebPort);

            try
            {
                Log.Info($"{nameof(WebServerSvc)}::Starting - {startupOptions}");

                CancellationTokenSource cts = new CancellationTokenSource();
                cts.CancelAfter(TimeSpan.FromSeconds(5));

                this._server = await Task.Run(() => WebApp.Start<Startup>(startupOptions), cts.Token);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while starting");
                throw;
            }

            Log.Info($"{nameof(WebServerSvc)}::Started");
        }

        /// <summary>
        /// Stops the web server.
        /// </summary>
        /// <returns> Task. </returns>
        public async Task Stop()
        {
            if (!this.IsStarted)
            {
                return;
            }

            await Task.Run(() => this._server.Dispose());
            this._server = null;
        }
    }
}
