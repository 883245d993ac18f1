// Stand-in for the Telerik WPF controls: the predefined confirm dialog of RadWindow and its parameters.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class DialogParameters
    {
        public ContentControl Owner { get; set; }
        public object Header { get; set; }
        public object Content { get; set; }
        public object OkButtonContent { get; set; }
        public object CancelButtonContent { get; set; }
        public EventHandler<WindowClosedEventArgs> Closed { get; set; }
    }

    public partial class RadWindow
    {
        /// <summary>Shows the content with OK and Cancel buttons; Closed gets DialogResult true for OK, false otherwise.</summary>
        public static void Confirm(DialogParameters parameters)
        {
            RadWindow window = new RadWindow { Header = parameters.Header, Owner = parameters.Owner, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            Button ok = new Button { Content = parameters.OkButtonContent ?? "OK", IsDefault = true, MinWidth = 70, Margin = new Thickness(5) };
            Button cancel = new Button { Content = parameters.CancelButtonContent ?? "Cancel", IsCancel = true, MinWidth = 70, Margin = new Thickness(5) };
            ok.Click += (s, e) => { window.DialogResult = true; window.Close(); };
            cancel.Click += (s, e) => { window.DialogResult = false; window.Close(); };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new ContentPresenter { Content = parameters.Content, Margin = new Thickness(5) });
            panel.Children.Add(buttons);
            window.Content = panel;
            window.Width = 360;
            if (parameters.Closed != null)
                window.Closed += parameters.Closed;
            window.ShowDialog();
        }
    }
}
