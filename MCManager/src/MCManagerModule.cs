/*
 * Prism module that, on Initialize, registers both start views in Unity as Object under their own
 * names so navigation can resolve them by key. It then attaches the start view to MainRegion.
 */
using System;
using MCManager.Views;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace MCManager
{
    /// <summary>
    /// The core's module: registers the start pages as navigation targets and shows the start
    /// page in the main region.
    /// </summary>
    public class MCManagerModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public MCManagerModule(IUnityContainer container, IRegionManager regionManager)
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
            _container.RegisterType<Object, StartView>("StartView");
            _container.RegisterType<Object, OnlineStartView>("OnlineStartView");
            // The registration above must come first, because this factory resolves "StartView" by
            // name when the region fills, getting a new instance each time.
            _regionManager.RegisterViewWithRegion("MainRegion", () => _container.Resolve<Object>("StartView"));
        }
    }
}
