// Stand-in for the Telerik WPF controls of the settings pages: combo box items, expander, tool tip, and the
// value-changed arguments of the range controls.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadComboBoxItem : ComboBoxItem
    {
    }

    public class RadRangeBaseValueChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>An expander whose Expanded and Collapsed events carry RadRoutedEventArgs.</summary>
    public class RadExpander : Expander
    {
        public static new readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent(
            "Expanded", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadExpander));

        public static new readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent(
            "Collapsed", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadExpander));

        public new event RadRoutedEventHandler Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }

        public new event RadRoutedEventHandler Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        protected override void OnExpanded()
        {
            base.OnExpanded();
            RaiseEvent(new RadRoutedEventArgs(ExpandedEvent, this));
        }

        protected override void OnCollapsed()
        {
            base.OnCollapsed();
            RaiseEvent(new RadRoutedEventArgs(CollapsedEvent, this));
        }
    }

    public class RadToolTip : ToolTip
    {
    }
}
