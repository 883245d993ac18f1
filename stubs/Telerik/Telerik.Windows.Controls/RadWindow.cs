// Stand-in for the Telerik WPF controls: RadWindow, a control that hosts itself in a real WPF Window while it
// is open, and RadWindowInteropHelper.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.Navigation;

namespace Telerik.Windows.Controls
{
    public partial class RadWindow : HeaderedContentControl
    {
        // Shows the content under the icon template's content: the host window's title bar carries the header.
        private static readonly ControlTemplate ContentOnlyTemplate = CreateTemplate();

        private Window _host;
        private bool _closing;
        private WindowState _windowState = WindowState.Normal;
        private ResizeMode _resizeMode = ResizeMode.CanResize;
        private double _left = double.NaN;
        private double _top = double.NaN;

        public RadWindow()
        {
            Template = ContentOnlyTemplate;
            CanMove = true;
        }

        private DataTemplate _iconTemplate;

        /// <summary>Shown above the content (the host's title bar cannot show it), with the window's DataContext.</summary>
        public DataTemplate IconTemplate
        {
            get { return _iconTemplate; }
            set
            {
                _iconTemplate = value;
                ContentPresenter icon = GetTemplateChild("PART_Icon") as ContentPresenter;
                if (icon != null)
                {
                    icon.ContentTemplate = value;
                    icon.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        public WindowStartupLocation WindowStartupLocation { get; set; }

        /// <summary>A Window, or a RadWindow or other element inside one; the host window is owned by that window.</summary>
        public ContentControl Owner { get; set; }

        /// <summary>Kept for the callers; the host window's own title bar always moves it.</summary>
        public bool CanMove { get; set; }

        public bool? DialogResult { get; set; }

        public bool IsOpen { get { return _host != null; } }

        public WindowState WindowState
        {
            get { return _host != null ? _host.WindowState : _windowState; }
            set { _windowState = value; if (_host != null) _host.WindowState = value; }
        }

        public ResizeMode ResizeMode
        {
            get { return _resizeMode; }
            set { _resizeMode = value; if (_host != null) _host.ResizeMode = value; }
        }

        /// <summary>Both hidden: the host window has a close button only.</summary>
        public bool HideMaximizeButton { get; set; }

        /// <summary>False: the user cannot close the window; only Close() does.</summary>
        public bool CanClose { get; set; } = true;

        public bool HideMinimizeButton { get; set; }

        public double Left
        {
            get { return _host != null ? _host.Left : _left; }
            set { _left = value; if (_host != null) _host.Left = value; }
        }

        public double Top
        {
            get { return _host != null ? _host.Top : _top; }
            set { _top = value; if (_host != null) _host.Top = value; }
        }

        public event EventHandler<WindowClosedEventArgs> Closed;

        public event EventHandler LocationChanged;

        public event EventHandler WindowStateChanged;

        public void Show()
        {
            Open().Show();
        }

        public void ShowDialog()
        {
            // Blocks until the host window closes, as WPF's Window.ShowDialog does. Telerik's
            // RadWindow.ShowDialog returns at once and leaves the window modal.
            Open().ShowDialog();
        }

        /// <summary>Closes the window, unless OnPreviewClosed cancels it.</summary>
        public void Close()
        {
            if (_host != null)
            {
                _closing = true;
                try { _host.Close(); }
                finally { _closing = false; }
            }
        }

        public void BringToFront()
        {
            if (_host != null)
                _host.Activate();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            IconTemplate = _iconTemplate;
        }

        /// <summary>Called before the window closes; setting args.Cancel to true keeps it open.</summary>
        protected virtual void OnPreviewClosed(WindowPreviewClosedEventArgs args) { }

        /// <summary>Called before the window closes; returns false to keep it open (OnPreviewClosed(args) cancelled).</summary>
        protected virtual bool OnPreviewClosed()
        {
            WindowPreviewClosedEventArgs args = new WindowPreviewClosedEventArgs();
            OnPreviewClosed(args);
            return args.Cancel != true;
        }

        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory icon = new FrameworkElementFactory(typeof(ContentPresenter), "PART_Icon");
            icon.SetValue(DockPanel.DockProperty, Dock.Top);
            icon.SetValue(VisibilityProperty, Visibility.Collapsed);
            icon.SetBinding(ContentPresenter.ContentProperty, new Binding("DataContext") { RelativeSource = RelativeSource.TemplatedParent });
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(icon);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            return new ControlTemplate(typeof(RadWindow)) { VisualTree = panel };
        }

        internal void ApplyInteropSettings()
        {
            if (_host == null)
                return;
            _host.ShowInTaskbar = RadWindowInteropHelper.GetShowInTaskbar(this) ?? false;
            string title = RadWindowInteropHelper.GetTitle(this);
            if (title != null)
                _host.Title = title;
            else
                _host.SetBinding(Window.TitleProperty, new Binding("Header") { Source = this });
        }

        private Window Open()
        {
            if (_host != null)
                return _host;
            _host = new Window
            {
                Content = this,
                WindowStartupLocation = WindowStartupLocation,
                WindowState = _windowState,
                ResizeMode = _resizeMode,
                SizeToContent = double.IsNaN(Width) && double.IsNaN(Height) ? SizeToContent.Manual : SizeToContent.WidthAndHeight
            };
            if (!double.IsNaN(_left) && !double.IsNaN(_top))
            {
                _host.WindowStartupLocation = WindowStartupLocation.Manual;
                _host.Left = _left;
                _host.Top = _top;
            }
            // Only both flags together hide anything here, by making a tool window. Telerik's
            // RadWindow hides each of the two buttons on its own.
            if (HideMaximizeButton && HideMinimizeButton)
                _host.WindowStyle = WindowStyle.ToolWindow;
            _host.LocationChanged += (s, e) => { if (LocationChanged != null) LocationChanged(this, e); };
            _host.StateChanged += (s, e) => { if (WindowStateChanged != null) WindowStateChanged(this, e); };
            Window owner = Owner as Window ?? (Owner != null ? Window.GetWindow(Owner) : null);
            if (owner != null && owner != _host)
                _host.Owner = owner;
            ApplyInteropSettings();
            _host.Closing += OnHostClosing;
            _host.Closed += OnHostClosed;
            return _host;
        }

        private void OnHostClosing(object sender, CancelEventArgs e)
        {
            if ((!CanClose && !_closing) || !OnPreviewClosed())
                e.Cancel = true;
        }

        private void OnHostClosed(object sender, EventArgs e)
        {
            Window host = _host;
            _host = null;
            _windowState = host.WindowState;
            host.Content = null;
            EventHandler<WindowClosedEventArgs> handler = Closed;
            if (handler != null)
                handler(this, new WindowClosedEventArgs { DialogResult = DialogResult });
        }
    }

    public class WindowClosedEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }
    }

    public class WindowPreviewClosedEventArgs : EventArgs
    {
        public bool? Cancel { get; set; }
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    /// <summary>Taskbar and title settings that a RadWindow gives to its host window.</summary>
    public static class RadWindowInteropHelper
    {
        public static readonly DependencyProperty ShowInTaskbarProperty = DependencyProperty.RegisterAttached(
            "ShowInTaskbar", typeof(bool?), typeof(RadWindowInteropHelper), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached(
            "Title", typeof(string), typeof(RadWindowInteropHelper), new PropertyMetadata(null, OnChanged));

        public static bool? GetShowInTaskbar(DependencyObject obj) { return (bool?)obj.GetValue(ShowInTaskbarProperty); }

        public static void SetShowInTaskbar(DependencyObject obj, bool? value) { obj.SetValue(ShowInTaskbarProperty, value); }

        public static string GetTitle(DependencyObject obj) { return (string)obj.GetValue(TitleProperty); }

        public static void SetTitle(DependencyObject obj, string value) { obj.SetValue(TitleProperty, value); }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadWindow window = d as RadWindow;
            if (window != null)
                window.ApplyInteropSettings();
        }
    }
}
