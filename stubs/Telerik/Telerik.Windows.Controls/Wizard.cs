// Stand-in for the Telerik WPF wizard and progress bar: RadWizard shows one of its pages with Back, Next and
// Finish buttons, raises PageLoaded when a page is shown (loaded) and Completed on Finish; RadProgressBar is the WPF one.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.Wizard;

namespace Telerik.Windows.Controls.Wizard
{
    public class WizardCompletedEventArgs : EventArgs
    {
    }

    public class PageEventArgs : EventArgs
    {
        public PageEventArgs(WizardPage page)
        {
            Page = page;
        }

        public WizardPage Page { get; private set; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadProgressBar : ProgressBar
    {
    }

    /// <summary>A page of a RadWizard; AllowNext and AllowFinish enable the buttons while it is shown.</summary>
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty AllowNextProperty = DependencyProperty.Register(
            "AllowNext", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnAllowChanged));

        public static readonly DependencyProperty AllowFinishProperty = DependencyProperty.Register(
            "AllowFinish", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnAllowChanged));

        public bool AllowNext
        {
            get { return (bool)GetValue(AllowNextProperty); }
            set { SetValue(AllowNextProperty, value); }
        }

        public bool AllowFinish
        {
            get { return (bool)GetValue(AllowFinishProperty); }
            set { SetValue(AllowFinishProperty, value); }
        }

        internal RadWizard Wizard { get; set; }

        private static void OnAllowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadWizard wizard = ((WizardPage)d).Wizard;
            if (wizard != null)
                wizard.UpdateButtons();
        }
    }

    public class WelcomeWizardPage : WizardPage
    {
    }

    public class CompletionWizardPage : WizardPage
    {
    }

    [ContentProperty("WizardPages")]
    public class RadWizard : Control
    {
        private readonly ObservableCollection<WizardPage> _pages = new ObservableCollection<WizardPage>();
        private readonly ContentPresenter _presenter = new ContentPresenter();
        private readonly Button _back = new Button { Content = "Back", Margin = new Thickness(4), MinWidth = 70 };
        private readonly Button _next = new Button { Content = "Next", Margin = new Thickness(4), MinWidth = 70 };
        private readonly Button _finish = new Button { Content = "Finish", Margin = new Thickness(4), MinWidth = 70 };
        private int _index = -1;

        /// <summary>
        /// The wizard offers only Back, Next and Finish here. Telerik's RadWizard also has Cancel
        /// and Help buttons.
        /// </summary>
        public RadWizard()
        {
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(_back);
            buttons.Children.Add(_next);
            buttons.Children.Add(_finish);
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_presenter);
            AddVisualChild(panel);
            AddLogicalChild(panel);
            Root = panel;
            _back.Click += (s, e) => SelectedPageIndex = _index - 1;
            _next.Click += (s, e) => SelectedPageIndex = _index + 1;
            _finish.Click += (s, e) => { if (Completed != null) Completed(this, new WizardCompletedEventArgs()); };
            _pages.CollectionChanged += (s, e) =>
            {
                foreach (WizardPage page in e.NewItems ?? new WizardPage[0])
                {
                    page.Wizard = this;
                    page.Loaded += OnPageLoaded;
                }
                if (_index < 0 && _pages.Count > 0)
                    SelectedPageIndex = 0;
                UpdateButtons();
            };
        }

        public event EventHandler<WizardCompletedEventArgs> Completed;

        public event EventHandler<PageEventArgs> PageLoaded;

        public ObservableCollection<WizardPage> WizardPages
        {
            get { return _pages; }
        }

        public WizardPage SelectedPage
        {
            get { return _index >= 0 && _index < _pages.Count ? _pages[_index] : null; }
        }

        public int SelectedPageIndex
        {
            get { return _index; }
            set
            {
                if (value < 0 || value >= _pages.Count)
                    return;
                _index = value;
                _presenter.Content = _pages[value];
                UpdateButtons();
            }
        }

        private FrameworkElement Root { get; set; }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return Root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Root.Measure(constraint);
            return Root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>PageLoaded is raised each time a page is shown.</summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (PageLoaded != null)
                PageLoaded(this, new PageEventArgs((WizardPage)sender));
        }

        internal void UpdateButtons()
        {
            WizardPage page = SelectedPage;
            _back.IsEnabled = _index > 0;
            _next.IsEnabled = page != null && page.AllowNext && _index < _pages.Count - 1;
            _finish.IsEnabled = page != null && page.AllowFinish;
        }
    }
}
