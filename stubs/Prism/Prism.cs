// Stand-in for Prism (Prism.Core and Prism.Unity), which NuGet does not serve here. It holds only
// what SylaNix's CommonModule and TelveRix's Bootstrapper use, over the served Unity container:
// UnityBootstrapper.Run builds the container, makes it the CommonServiceLocator, fills the module
// catalog and the container, then creates each catalogued module and lets it register its types.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Unity;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    public class ModuleInfo
    {
        public Type ModuleType { get; }

        public ModuleInfo(Type moduleType)
        {
            ModuleType = moduleType;
        }
    }

    public class ModuleCatalog
    {
        public List<ModuleInfo> Modules { get; } = new List<ModuleInfo>();

        public ModuleCatalog AddModule(ModuleInfo moduleInfo)
        {
            Modules.Add(moduleInfo);
            return this;
        }
    }
}

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; private set; }
        public ModuleCatalog ModuleCatalog { get; private set; }

        /// <summary>
        /// This stub ignores runWithDefaultConfiguration and sets up no default services or shell.
        /// In Prism, that argument decides whether the default types get registered.
        /// </summary>
        public void Run(bool runWithDefaultConfiguration)
        {
            Container = new UnityContainer();
            ModuleCatalog = new ModuleCatalog();
            var locator = new UnityServiceLocator(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
            ConfigureModuleCatalog();
            ConfigureContainer();

            var registry = new UnityContainerRegistry(Container);
            List<IModule> modules = ModuleCatalog.Modules.Select(m => (IModule)Container.Resolve(m.ModuleType)).ToList();
            // In this stub every module's RegisterTypes runs before any OnInitialized. Prism
            // instead calls both on one module before moving to the next.
            modules.ForEach(m => m.RegisterTypes(registry));
            modules.ForEach(m => m.OnInitialized(registry));
        }

        protected virtual void ConfigureContainer()
        {
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }
    }

    internal class UnityContainerRegistry : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer _container;

        public UnityContainerRegistry(IUnityContainer container)
        {
            _container = container;
        }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            _container.RegisterType<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            _container.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public object Resolve(Type type) => _container.Resolve(type);
    }

    internal class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
    }
}
