using MCManager.Models;
using MCManager.ViewModels;
using Telerik.Windows.Controls;

namespace MCManager.Views
{
    /// <summary>
    /// The current drive's units; its closing is told through the drive, so the windows manager
    /// opens it anew next time.
    /// </summary>
    public partial class UnitsConverterView : RadWindow
    {
        public UnitsConverterView()
        {
            InitializeComponent();
            MotionController mc = MCManagerClass.Instance.getOnlineMCByName(MCManagerClass.Instance.CurrentDriveInfo.Name);
            DataContext = new UnitsConverterViewModel(mc);
            Closed += (sender, e) =>
            {
                if (mc != null)
                {
                    mc.OnWindowClosed("UNITSCONVERTER");
                }
            };
        }
    }
}
