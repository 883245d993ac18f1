// Stand-in for the Telerik WPF controls: RadButton and RadToggleButton, WPF buttons that also raise Telerik's
// Activate event when clicked.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
        public static readonly RoutedEvent ActivateEvent = EventManager.RegisterRoutedEvent(
            "Activate", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadButton));

        public event RadRoutedEventHandler Activate
        {
            add { AddHandler(ActivateEvent, value); }
            remove { RemoveHandler(ActivateEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ActivateEvent, this));
        }
    }

    public class RadToggleButton : ToggleButton
    {
        public static readonly RoutedEvent ActivateEvent = RadButton.ActivateEvent.AddOwner(typeof(RadToggleButton));

        public event RadRoutedEventHandler Activate
        {
            add { AddHandler(ActivateEvent, value); }
            remove { RemoveHandler(ActivateEvent, value); }
        }

        /// <summary>Raised after the click has toggled IsChecked.</summary>
        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ActivateEvent, this));
        }
    }
}
