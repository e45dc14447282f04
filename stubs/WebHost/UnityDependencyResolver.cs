// Stand-in for Unity.AspNet.WebApi, which NuGet does not serve here: Web API's dependency resolver over
// a Unity container. It builds what the container can build (controllers with their services) and
// answers null for what it cannot; its scope is a child container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;

namespace Unity.AspNet.WebApi
{
    public class UnityDependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer _container;

        public UnityDependencyResolver(IUnityContainer container)
        {
            _container = container;
        }

        public object GetService(Type serviceType)
        {
            if ((serviceType.IsAbstract || serviceType.IsInterface) && !_container.IsRegistered(serviceType))
            {
                return null;
            }

            try
            {
                return _container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return _container.ResolveAll(serviceType).ToList();
            }
            catch (ResolutionFailedException)
            {
                return Enumerable.Empty<object>();
            }
        }

        public IDependencyScope BeginScope() => new UnityDependencyResolver(_container.CreateChildContainer());

        public void Dispose() => _container.Dispose();
    }
}
