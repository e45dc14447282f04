/*
 * Prism module that, when constructed, adds a process-wide TLS check accepting a server
 * certificate only when it has no policy errors, and that registers the shared services with the
 * container.
 */
using System.Net;
using System.Net.Security;
using Prism.Ioc;
using Prism.Modularity;

namespace SylaNix
{
    public class CommonModule : IModule
    {
        public CommonModule()
        {
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Crypto, cache and id manager are singletons shared by every consumer, while the RTSP
            // and VX SDK services below are transient, so each resolve gets a new instance.
            containerRegistry.RegisterSingleton<Services.Crypto.ICryptoSvc, Services.Crypto.CryptoSvc>();
            containerRegistry.RegisterSingleton<Services.Cache.ICacheSvc, Services.Cache.CacheSvc>();
            containerRegistry.RegisterSingleton<Services.IdManager.IIdManagerSvc, Services.IdManager.IdManagerSvc>();
            containerRegistry.Register<Services.Rtsp.IRtspSvc, Services.Rtsp.RtspSvc>();
            containerRegistry.Register<Services.VxSdk.IVxSdkSvc, Services.VxSdk.VxSdkSvc>();
        }
    }
}
