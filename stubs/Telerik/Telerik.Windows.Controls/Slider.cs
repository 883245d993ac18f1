// Stand-in for the Telerik WPF controls: RadSlider, a plain WPF slider.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadSlider : Slider
    {
    }
}
