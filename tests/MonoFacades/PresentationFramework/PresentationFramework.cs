/*
 * Declares classes, interfaces and enums under the WPF namespace names with matching base-class
 * chains and almost no members. Where a member returns something the result is fixed:
 * Application.Current, its Dispatcher, CollectionViewSource.GetDefaultView and
 * CommonDialog.ShowDialog all return null, while IStyleConnector and the file dialogs' properties
 * keep only their shapes.
 */
namespace System.Windows
{
    public class FrameworkElement : DependencyObject { }
    public class Application
    {
        /// <summary>
        /// Callers of Application.Current get null, so code that goes on to its Dispatcher throws
        /// NullReferenceException.
        /// </summary>
        public static Application Current { get { return null; } }
        public System.Windows.Threading.Dispatcher Dispatcher { get { return null; } }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }
    public class ContentControl : Control { }
    public class HeaderedContentControl : ContentControl { public object Header { get; set; } }
    public class ItemsControl : Control { }
    public class DataGrid : Primitives.MultiSelector { }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl { public object SelectedItem { get; set; } }
    public class MultiSelector : Selector { }
}

namespace System.Windows.Data
{
    public interface IValueConverter { }
}

namespace System.Windows
{
    public abstract class FrameworkTemplate { }
    public class DataTemplate : FrameworkTemplate { }
    public class Window : Controls.ContentControl { }
    /// <summary>
    /// No explicit values, so Normal, Minimized and Maximized are 0, 1 and 2.
    /// </summary>
    public enum WindowState { Normal, Minimized, Maximized }
    public enum ResizeMode { NoResize, CanMinimize, CanResize, CanResizeWithGrip }
    public enum WindowStartupLocation { Manual, CenterScreen, CenterOwner }
}

namespace System.Windows.Controls
{
    public class UserControl : ContentControl { }
    public class ControlTemplate : FrameworkTemplate { }
    public class Panel : FrameworkElement { }
    public class DockPanel : Panel { }
    public class TabControl : Primitives.Selector { }
    public class TabItem : HeaderedContentControl { }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl { }
    public class ToggleButton : ButtonBase { }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector { void Connect(int connectionId, object target); }
}

namespace System.Windows.Data
{
    public class CollectionViewSource { public static System.ComponentModel.ICollectionView GetDefaultView(object source) { return null; } }
}

namespace Microsoft.Win32
{
    /// <summary>
    /// null is neither true nor false, so a check for ShowDialog() == true treats every dialog as
    /// cancelled.
    /// </summary>
    public abstract class CommonDialog { public bool? ShowDialog() { return null; } }
    public abstract class FileDialog : CommonDialog { public string DefaultExt { get; set; } public string Filter { get; set; } public string FileName { get; set; } }
    public sealed class OpenFileDialog : FileDialog { }
    public sealed class SaveFileDialog : FileDialog { }
}

namespace System.Windows
{
    /// <summary>
    /// Several names share one value, as Hand, Stop and Error do at 16, so converting a value back
    /// to a name cannot tell them apart.
    /// </summary>
    public enum MessageBoxImage { None = 0, Hand = 16, Stop = 16, Error = 16, Question = 32, Exclamation = 48, Warning = 48, Asterisk = 64, Information = 64 }
}

namespace System.Windows.Controls
{
    public class Button : Primitives.ButtonBase { }
    public class TextBlock : FrameworkElement { }
    public class TreeView : ItemsControl { }
}
