/*
 * Manages the lifetime of a web server, a pipe server and an id manager, and reacts to settings
 * sent over the pipe. Start brings up the web server, then the pipe server, then loads ids. Stop
 * shuts down both servers in the same order and then saves ids. IsStarted makes a repeated Start
 * or Stop return without doing anything. A settings event from the pipe server restarts the web
 * server and then clears the cache.
 */
using SylaNix.Services.Cache;
using SylaNix.Services.IdManager;
using TelveRix.Services.PipeServer;
using TelveRix.Services.PipeServer.Types;
using TelveRix.Services.WebServer;
using NLog;
using System;
using System.Threading.Tasks;

namespace TelveRix.Services.Manager
{
    internal class ManagerSvc: IManagerSvc
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IWebServerSvc _webServer;
        private readonly IPipeServerSvc _pipeServer;
        private readonly ICacheSvc _cache;
        private readonly IIdManagerSvc _idManager;

        public bool IsStarted { get; private set; }

        public ManagerSvc(IWebServerSvc webServer, IPipeServerSvc pipeServer, ICacheSvc cache, IIdManagerSvc idManager)
        {
            _webServer = webServer;
            _pipeServer = pipeServer;
            _cache = cache;
            _idManager = idManager;

            // The handler is attached once, at construction, so settings events are handled
            // whether or not Start has run.
            _pipeServer.OnSet += PipeServer_OnSet;
        }

        public async Task Start()
        {
            if (IsStarted)
            {
                return;
            }
            await _webServer.Start();
            await _pipeServer.Start();
            await _idManager.Load();
            // The flag is set only after all three awaited steps complete.
            IsStarted = true;
        }

        public async Task Stop()
        {
            if (!IsStarted)
            {
                return;
            }
            await _webServer.Stop();
            await _pipeServer.Stop();
            await _idManager.Save();
            IsStarted = false;
        }

        /// <summary>
        /// This handler is async void, so no caller awaits it. The catch below logs a failed
        /// restart or cache clear instead of letting the exception escape the event.
        /// </summary>
        private async void PipeServer_OnSet(object sender, EventArgs e)
        {
            if (e is SetSettingsEventArgs)
            {
                try
                {
                    // The cache is cleared only after the web server is back up. If the restart
                    // throws, the clear is skipped.
                    await _webServer.Stop();
                    await _webServer.Start();
                    await _cache.Clear();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Threw while applying the new settings");
                }
            }
        }
    }
}
