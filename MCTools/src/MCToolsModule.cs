/*
 * Prism module that makes three tool views available. The constructor keeps the injected Unity
 * container and region manager. Initialize, called by Prism when the module loads, registers each
 * view under a name and attaches it to its region with a factory that resolves the view from the
 * container.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using MCTools.Views;
using System;

namespace MCTools
{
    public class MCToolsModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public MCToolsModule(IUnityContainer container, IRegionManager regionManager)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            if (regionManager == null)
            {
                throw new ArgumentNullException("regionManager");
            }
            _container = container;
            _regionManager = regionManager;
        }
        public void Initialize()
        {
            // Registering each view as object under its own name lets name-based region navigation
            // resolve these views.
            _container.RegisterType<object, RegisterWatcherView>("RegisterWatcherView");
            _container.RegisterType<object, DriveFaultsView>("DriveFaultsView");
            _container.RegisterType<object, ErrorListView>("ErrorListView");

            _regionManager.RegisterViewWithRegion("RegisterWatcherRegion", () => _container.Resolve<RegisterWatcherView>());
            _regionManager.RegisterViewWithRegion("DriveFaultsRegion", () => _container.Resolve<DriveFaultsView>());
            _regionManager.RegisterViewWithRegion("ErrorListRegion", () => _container.Resolve<ErrorListView>());
        }
    }
}
