// Stand-in for the Telerik WPF controls: RadSlider, a plain WPF slider that also keeps a selection range.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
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
}
