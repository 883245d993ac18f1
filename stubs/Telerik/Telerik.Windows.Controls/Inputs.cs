// Stand-in for the Telerik WPF controls: combo box, watermark text box and list box, each the WPF control
// closest to it.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadComboBox : ComboBox
    {
    }

    public class RadWatermarkTextBox : TextBox
    {
    }

    public class RadListBox : ListBox
    {
    }

    public class RadListBoxItem : ListBoxItem
    {
    }
}
