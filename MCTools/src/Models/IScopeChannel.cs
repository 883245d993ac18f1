/*
 * Describes what a chart needs from one scope channel: its points as a Telerik observable
 * collection, register type and units, colour and brush, hidden and enabled flags, its target
 * chart, and delete state with a command.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Data;

namespace MCTools.Models {
    public interface IScopeChannel {
        String DisplayName { get; }
        string ChannelType { get; }


        RadObservableCollection<ScopeChartPoint> ChartPoints { get; set; }

        
        RegisterType Type { get; }
        string Units { get; set; }
        string TimeUnits { get; set; }
        
        Color Color { get; set; }
        
        SolidColorBrush ChannelBrush { get; }
        Boolean IsHidden { get; set; }
        Visibility Visible { get; }
        
        Boolean ChannelEnabled { get; set; }
        
        String SelectedChart { get; set; }
        
        string DeleteImage { get; }
        Boolean DeleteEnabled { get; set; }
        ICommand CallChartViewDelegateCommand { get; set; }
    }
}
