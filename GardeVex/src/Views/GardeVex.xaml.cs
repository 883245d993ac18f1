/*
 * Hosts the firmware-update screen as an ICustomApp, creating GardeVexViewModel as its DataContext
 * and forwarding the motion controller and load calls to it; no configuration is read or written.
 */
using GardeVex.ViewModels;
using MCManager.Models;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace GardeVex.Views
{
    /// <summary>
    /// Interaction logic for GardeVex.xaml
    /// </summary>
    public partial class GardeVex : UserControl, ICustomApp
    {
        private GardeVexViewModel _viewModel;

        public GardeVex()
        {
            InitializeComponent();

            _viewModel = new GardeVexViewModel();

            this.DataContext = _viewModel;
        }

        public void SetMotionController(MotionController motionController)
        {
            _viewModel.MotionController = motionController;
        }

        public void LoadConfiguration(StreamReader streamReader)
        {
        }

        public void Load()
        {
            // Each Load rescans devices and rebuilds the device and baud-rate lists through
            // OnLoad.
            _viewModel.OnLoad();
        }

        public void SaveConfiguration(StreamWriter streamWriter)
        {
        }

        public void Unload()
        {
            
        }
    }
}
