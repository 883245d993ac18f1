// Stand-in for the Telerik WPF controls: RadButton, a plain WPF button.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }
}
