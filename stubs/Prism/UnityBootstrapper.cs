// Stand-in for Prism 4 (Microsoft.Practices.Prism.UnityExtensions): the Unity bootstrapper and the service
// locator adapter over Unity.
using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        private IUnityContainer _container;

        protected DependencyObject Shell { get; set; }

        protected IModuleCatalog ModuleCatalog { get; set; }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell() { }

        protected virtual void ConfigureModuleCatalog() { }

        /// <summary>
        /// Module catalog, container (with the catalog and the region manager), service locator, shell and its
        /// regions, then each module built through the container and initialized.
        /// </summary>
        public void Run()
        {
            ModuleCatalog = new ModuleCatalog();
            ConfigureModuleCatalog();

            _container = new UnityContainer();
            RegionManager regionManager = new RegionManager();
            _container.RegisterInstance<IModuleCatalog>(ModuleCatalog);
            _container.RegisterInstance<IRegionManager>(regionManager);
            UnityServiceLocatorAdapter locator = new UnityServiceLocatorAdapter(_container);
            ServiceLocator.SetLocatorProvider(() => locator);

            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, regionManager);
                RegionManager.UpdateRegions();
                InitializeShell();
            }

            foreach (Type moduleType in ModuleCatalog.Modules)
                ((IModule)_container.Resolve(moduleType, null)).Initialize();
        }
    }

    internal class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            // Unity would build a plain instance for any name; a named request must meet a registration.
            if (key != null && !_container.IsRegistered(serviceType, key))
                throw new KeyNotFoundException("Nothing is registered as " + serviceType.Name + " under the name " + key + ".");
            return _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _container.ResolveAll(serviceType);
        }
    }
}
