namespace TelveRix
{
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using SylaNix;
    using TelveRix.Services.Exporter;
    using TelveRix.Services.Manager;
    using TelveRix.Services.Matroska;
    using TelveRix.Services.PipeServer;
    using TelveRix.Services.WebServer;
    using Prism.Modularity;
    using Prism.Unity;
    using Unity;

    /// <summary>
    /// The main bootstrapper.
    /// </summary>
    internal class Bootstrapper : UnityBootstrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Bootstrapper" /> class.
        /// </summary>
        public Bootstrapper()
        {
        }

        /// <summary>
        /// Run function to bypass normal bootstrapper Run logic.
        /// </summary>
        public void Run()
        {
            // Container is only set after the first run, so calling this again does nothing
            // instead of building a second container.
            if (Container == null)
            {
                Run(runWithDefaultConfiguration: true);
            }
        }

        /// <summary>
        /// Configure container-specific items.
        /// </summary>
        protected override void ConfigureContainer()
        {
            // The base call sets up the Prism defaults before the service registrations below are
            // added.
            base.ConfigureContainer();

            // Each service is a singleton, so every resolve, including from the web server's child
            // container, gets the same instance.
            this.Container.RegisterSingleton<IWebServerSvc, WebServerSvc>();
            this.Container.RegisterSingleton<IPipeServerSvc, PipeServerSvc>();
            this.Container.RegisterSingleton<IManagerSvc, ManagerSvc>();
            this.Container.RegisterSingleton<IMatroskaSvc, MatroskaSvc>();
            this.Container.RegisterSingleton<IExporterSvc, ExporterSvc>();
        }

        /// <summary>
        /// The configure module catalog.
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();
            this.ModuleCatalog.AddModule(new ModuleInfo(typeof(CommonModule)));
        }
    }
}
