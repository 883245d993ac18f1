// Stand-in for Prism 4 (Microsoft.Practices.Prism.Regions): region manager, regions on ContentControls,
// view registration and navigation by key ("Key?ID=x").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using CommonServiceLocator;

[assembly: XmlnsDefinition("http://www.codeplex.com/prism", "Microsoft.Practices.Prism.Regions")]

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public interface IRegionCollection
    {
        /// <summary>The region of that name; KeyNotFoundException when no such region was created.</summary>
        IRegion this[string regionName] { get; }
    }

    public interface IRegion
    {
        /// <summary>Free value shared through the region.</summary>
        object Context { get; set; }

        /// <summary>Shows the view registered under the key before '?', passing the query as parameters.</summary>
        void RequestNavigate(string target);
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public class NavigationContext
    {
        internal NavigationContext(string query)
        {
            Parameters = new UriQuery(query);
        }

        /// <summary>
        /// Only the parsed query is carried here; Prism's NavigationContext also exposes the
        /// navigation Uri and the NavigationService.
        /// </summary>
        public UriQuery Parameters { get; private set; }
    }

    public class UriQuery
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        internal UriQuery(string query)
        {
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                // A repeated key keeps only its last value here, whereas Prism's UriQuery stores
                // every pair and its indexer gives the first match.
                _values[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }

        /// <summary>The value of the parameter, or null.</summary>
        public string this[string key]
        {
            get
            {
                string value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
        }
    }

    public static class RegionManagerExtensions
    {
        /// <summary>The view made by getContentDelegate is added to the region when it is created, or at once if it exists.</summary>
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Func<object> getContentDelegate)
        {
            ((RegionManager)regionManager).RegisterView(regionName, getContentDelegate);
            return regionManager;
        }

        public static void RequestNavigate(this IRegionManager regionManager, string regionName, string source)
        {
            regionManager.Regions[regionName].RequestNavigate(source);
        }
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        public static void SetRegionName(DependencyObject regionTarget, string regionName) { regionTarget.SetValue(RegionNameProperty, regionName); }

        public static string GetRegionName(DependencyObject regionTarget) { return (string)regionTarget.GetValue(RegionNameProperty); }

        public static void SetRegionManager(DependencyObject target, IRegionManager value) { target.SetValue(RegionManagerProperty, value); }

        public static IRegionManager GetRegionManager(DependencyObject target) { return (IRegionManager)target.GetValue(RegionManagerProperty); }

        // Elements named as regions whose region manager was not found yet (weakly held).
        private static readonly List<WeakReference> _pending = new List<WeakReference>();

        private readonly RegionCollection _regions = new RegionCollection();
        private readonly Dictionary<string, List<Func<object>>> _registry = new Dictionary<string, List<Func<object>>>();

        public IRegionCollection Regions { get { return _regions; } }

        internal void RegisterView(string regionName, Func<object> getContentDelegate)
        {
            if (!_registry.ContainsKey(regionName))
                _registry[regionName] = new List<Func<object>>();
            _registry[regionName].Add(getContentDelegate);
            Region region = _regions.Find(regionName);
            if (region != null)
                region.Add(getContentDelegate(), null);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            _pending.Add(new WeakReference(d));
            UpdateRegions();
        }

        /// <summary>Creates the regions of the named elements that now have a region manager above them.</summary>
        internal static void UpdateRegions()
        {
            foreach (WeakReference entry in _pending.ToArray())
            {
                // Any named element that is not a ContentControl is dropped from the pending list
                // and never gets a region here, whereas Prism also adapts ItemsControl and
                // Selector hosts.
                ContentControl host = entry.Target as ContentControl;
                RegionManager manager = host == null ? null : FindRegionManager(host) as RegionManager;
                if (host == null || manager != null)
                    _pending.Remove(entry);
                if (manager != null)
                    manager.CreateRegion(GetRegionName(host), host);
            }
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                IRegionManager manager = GetRegionManager(element);
                if (manager != null)
                    return manager;
                element = LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
            }
            return null;
        }

        private void CreateRegion(string regionName, ContentControl host)
        {
            Region region = new Region(host);
            // A second host with the same region name silently replaces the first region here,
            // whereas Prism refuses a duplicate region name with an exception.
            _regions.Set(regionName, region);
            List<Func<object>> views;
            if (_registry.TryGetValue(regionName, out views))
                foreach (Func<object> getContent in views)
                    region.Add(getContent(), null);
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, Region> _byName = new Dictionary<string, Region>();

            public IRegion this[string regionName]
            {
                get
                {
                    Region region = Find(regionName);
                    if (region == null)
                        throw new KeyNotFoundException("The region manager does not contain the " + regionName + " region.");
                    return region;
                }
            }

            internal Region Find(string regionName)
            {
                Region region;
                return _byName.TryGetValue(regionName, out region) ? region : null;
            }

            internal void Set(string regionName, Region region) { _byName[regionName] = region; }
        }
    }

    /// <summary>A region shown by a ContentControl: one active view at a time, the first view added becomes active.</summary>
    internal class Region : IRegion
    {
        // Typed DependencyObject (not ContentControl) so that registering views loads without PresentationFramework.
        private readonly DependencyObject _host;
        // Each view with the navigation key it was made for (null for views registered with the region).
        private readonly List<KeyValuePair<object, string>> _views = new List<KeyValuePair<object, string>>();
        private object _activeView;

        internal Region(DependencyObject host)
        {
            _host = host;
        }

        public object Context { get; set; }

        internal void Add(object view, string key)
        {
            _views.Add(new KeyValuePair<object, string>(view, key));
            if (_activeView == null)
                Activate(view);
        }

        public void RequestNavigate(string target)
        {
            try
            {
                int q = target.IndexOf('?');
                string key = q < 0 ? target : target.Substring(0, q);
                NavigationContext context = new NavigationContext(q < 0 ? "" : target.Substring(q + 1));

                object view = _views.Where(v => v.Value == key || v.Key.GetType().Name == key || v.Key.GetType().FullName == key)
                    .Select(v => v.Key).FirstOrDefault(v => NavigationAwares(v).All(n => n.IsNavigationTarget(context)));
                if (view == null)
                {
                    view = ServiceLocator.Current.GetInstance<object>(key);
                    _views.Add(new KeyValuePair<object, string>(view, key));
                }

                if (_activeView != null)
                    foreach (INavigationAware aware in NavigationAwares(_activeView))
                        aware.OnNavigatedFrom(context);
                Activate(view);
                foreach (INavigationAware aware in NavigationAwares(view))
                    aware.OnNavigatedTo(context);
            }
            catch (Exception e)
            {
                // Like Prism, a failed navigation does not throw to the caller.
                Trace.TraceError("Navigation to " + target + " failed: " + e);
            }
        }

        private void Activate(object view)
        {
            if (_activeView == view)
                return;
            object previous = _activeView;
            _activeView = view;
            _host.SetValue(ContentControl.ContentProperty, view);
            if (previous != null && !KeepAlive(previous))
                _views.RemoveAll(v => v.Key == previous);
        }

        // The view and its DataContext, where they implement INavigationAware.
        private static IEnumerable<INavigationAware> NavigationAwares(object view)
        {
            FrameworkElement element = view as FrameworkElement;
            return new[] { view, element != null ? element.DataContext : null }.OfType<INavigationAware>();
        }

        private static bool KeepAlive(object view)
        {
            FrameworkElement element = view as FrameworkElement;
            IRegionMemberLifetime lifetime = view as IRegionMemberLifetime ?? (element != null ? element.DataContext as IRegionMemberLifetime : null);
            return lifetime == null || lifetime.KeepAlive;
        }
    }
}
