/*
 * Registers the navigation shell's three views with their Prism regions when the module loads. The
 * toolbar, tree and status bar views each go to a named region, and the container builds each view
 * only when its region asks for it.
 */
namespace NavigationManager
{
	using System;
	using Microsoft.Practices.Prism.Modularity;
	using Microsoft.Practices.Prism.Regions;
	using Unity;
	using NavigationManager.Views;

	public class NavigationManagerModule : IModule
	{
		private readonly IUnityContainer _container;
		private readonly IRegionManager _regionManager;

		/// <summary>
		/// Both dependencies are required, so a null one fails here at construction rather than
		/// later inside Initialize.
		/// </summary>
		public NavigationManagerModule(IUnityContainer container, IRegionManager regionManager)
		{
			if (container == null)
			{
				throw new ArgumentNullException("container");
			}

			if (regionManager == null)
			{
				throw new ArgumentNullException("regionManager");
			}

			this._container = container;
			this._regionManager = regionManager;
		}

		public void Initialize()
		{
			this._regionManager.RegisterViewWithRegion("ToolbarRegion", () => this._container.Resolve<ToolbarView>());
			this._regionManager.RegisterViewWithRegion("TreeRegion", () => this._container.Resolve<TreeView>());
			this._regionManager.RegisterViewWithRegion("StatusbarRegion", () => this._container.Resolve<StatusbarView>());
		}
	}
}
