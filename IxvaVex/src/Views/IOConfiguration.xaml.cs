using System.Windows;
using System.Windows.Controls;


namespace IxvaVex.Views
{
    /// <summary>
    /// Interaction logic for IOConfiguration.xaml
    /// </summary>
    public partial class IOConfiguration : GroupBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IOConfiguration"/> class.
        /// </summary>
        public IOConfiguration()
        {
            // Adds no logic of its own; its DataContext is assigned from outside.
            InitializeComponent();
        }
    }
}
