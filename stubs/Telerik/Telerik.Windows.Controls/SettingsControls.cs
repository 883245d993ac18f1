// Stand-in for the Telerik WPF controls of the settings pages: combo box items, expander, slider with a selection
// range, tool tip, and the value-changed arguments of the range controls.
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

    /// <summary>
    /// A slider that shows a selection range (SelectionStart..SelectionEnd); moving the thumb moves the nearer end of
    /// the range to the thumb. SelectionChanged is raised when either end changes.
    /// </summary>
    public class RadSlider : Slider
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadSlider));

        public event RadRoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (!IsSelectionRangeEnabled)
                return;
            if (System.Math.Abs(newValue - SelectionStart) <= System.Math.Abs(newValue - SelectionEnd))
                SetCurrentValue(SelectionStartProperty, newValue);
            else
                SetCurrentValue(SelectionEndProperty, newValue);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectionStartProperty || e.Property == SelectionEndProperty)
                RaiseEvent(new RadRoutedEventArgs(SelectionChangedEvent, this));
        }
    }

    public class RadToolTip : ToolTip
    {
    }
}
