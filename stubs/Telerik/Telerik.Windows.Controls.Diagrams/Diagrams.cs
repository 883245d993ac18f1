// Stand-in for the Telerik WPF diagram (Telerik.Windows.Controls.Diagrams): a plain renderer that holds its shapes,
// connections and the shapes' connectors, and shows the shapes side by side as boxes (no positions, no lines drawn).
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>A point of a shape where connections attach; Offset is relative to the shape's size.</summary>
    public class RadDiagramConnector : Control
    {
        public Point Offset { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>Holds its shapes and connections as items, laid out left to right.</summary>
    public class RadDiagram : ItemsControl
    {
        public RadDiagram()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }
    }

    public class RadDiagramShape : ContentControl
    {
        private static readonly ControlTemplate BoxTemplate = CreateTemplate();
        private readonly ObservableCollection<RadDiagramConnector> _connectors = new ObservableCollection<RadDiagramConnector>();

        public RadDiagramShape()
        {
            Template = BoxTemplate;
        }

        public ObservableCollection<RadDiagramConnector> Connectors
        {
            get { return _connectors; }
        }

        public bool UseDefaultConnectors { get; set; }

        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.PaddingProperty, new Thickness(6, 3, 6, 3));
            border.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
            border.AppendChild(content);
            return new ControlTemplate(typeof(RadDiagramShape)) { VisualTree = border };
        }
    }

    public class RadDiagramTextShape : ContentControl
    {
    }

    /// <summary>A line between two shapes; the stand-in draws none.</summary>
    public class RadDiagramConnection : Control
    {
    }
}
