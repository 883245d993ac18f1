using System;
using System.Collections.Generic;
using System.Reflection;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Xunit;

namespace Tests
{
    // The main region as the program's code sees it: it records the pages asked for. Installed as the
    // service locator's region manager with Install().
    internal class MainRegion : IRegionManager, IRegionCollection, IRegion
    {
        public readonly List<string> Targets = new List<string>();
        public IRegionCollection Regions { get { return this; } }
        public IRegion this[string regionName] { get { Assert.Equal("MainRegion", regionName); return this; } }
        public object Context { get; set; }
        public void RequestNavigate(string target) { Targets.Add(target); }

        /// <summary>The navigation to a drive's page, as the region hands it on: "ID=" and the drive's name.</summary>
        public static NavigationContext Nav(string sDrive)
        {
            return (NavigationContext)Activator.CreateInstance(typeof(NavigationContext), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "ID=" + sDrive }, null);
        }

        public MainRegion Install()
        {
            ServiceLocator.SetLocatorProvider(() => new Locator(this));
            return this;
        }

        private class Locator : ServiceLocatorImplBase
        {
            private readonly object _regionManager;
            public Locator(object regionManager) { _regionManager = regionManager; }
            protected override object DoGetInstance(Type serviceType, string key) { return serviceType == typeof(IUnityContainer) ? new UnityContainer() : _regionManager; }
            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) { yield return _regionManager; }
        }
    }
}
