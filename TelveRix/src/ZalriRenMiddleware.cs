using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading.Tasks;

using SylaNix.Extensions;

using TelveRix.Services.Manager;

using NLog;
using Unity;

namespace TelveRix
{
    /// <summary>
    /// Represents a Windows service
    /// </summary>
    public class ZalriRenMiddleware : ServiceBase
    {
        /// <summary>
        /// Class logger
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Configuration service
        /// </summary>
        private IManagerSvc _manager;

        /// <summary>
        /// Designer components
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Initialization
        /// </summary>
        public ZalriRenMiddleware()
        {
            // Sets ServiceName, which the service controller needs before the service is run.
            InitializeComponent();
        }

        /// <summary>
        /// Runs when a Start command is sent to the service by the service controller
        /// </summary>
        /// <param name="args">Data passed by the start command</param>
        protected override void OnStart(string[] args)
        {
            // Log
            Log.Info("Starting service");

            // Set up Unity
            var bootstrapper = new Bootstrapper();
            // Run must finish before Container is read, since the bootstrapper builds the
            // container and its registrations during Run.
            bootstrapper.Run();

            // Create sub-services
            _manager = bootstrapper.Container.Resolve<IManagerSvc>();

            // Start the service
            new Func<Task>(_manager.Start).RunSync();

            // Done
            Log.Info("Started service");
        }

        /// <summary>
        /// Runs when a Stop command is sent to the service by the service controller
        /// </summary>
        protected override void OnStop()
        {
            // Log
            Log.Info("Stopping service");

            // Stop the manager
            new Func<Task>(_manager.Stop).RunSync();

            // Done
            Log.Info("Stopped service");

            // Comes last because it flushes and closes the NLog targets, so anything logged after
            // it may not be written. OnDebugStart also ends here through OnStop.
            LogManager.Shutdown();
        }

        /// <summary>
        /// Release resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on the Dispose path, not from the finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Always called so ServiceBase releases its own resources.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer initialized service component
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // ZalriRenMiddleware
            // 
            ServiceName = "ZalriRenMiddleware";
        }

        /// <summary>
        /// Starts the service for development purposes
        /// </summary>
        public void OnDebugStart()
        {
            // Start
            OnStart(null);

            // Wait a bit
            Task.Delay(3600000).Wait();

            // Stop
            OnStop();
        }
    }
}
