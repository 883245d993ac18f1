/*
 * Hosts the plugin UI as an ICustomApp. It creates the view model as the DataContext and passes
 * the host's calls on to it: assigning the controller, starting and stopping polling, and saving
 * and loading the configuration as two text lines, target velocity first and then the auto-send
 * flag.
 */
using MCManager.Models;
using Plugin1.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Plugin1.Views
{
    /// <summary>
    /// Interaction logic for Plugin1.xaml
    /// </summary>
    public partial class Plugin1 : UserControl, ICustomApp
    {
        private Plugin1ViewModel _viewModel;

        public Plugin1()
        {
            InitializeComponent();
            
            _viewModel = new Plugin1ViewModel();
            DataContext = _viewModel;
        }

        public void SetMotionController(MotionController motionController)
        {
            _viewModel.MotionController = motionController;
        }

        public void LoadConfiguration(StreamReader streamReader)
        {
            // Reads in the order SaveConfiguration writes. TargetVelocity is set before
            // AutoSendVelocity, so the loaded value is sent only if auto-send was already on. A
            // missing or malformed line makes Parse throw.
            _viewModel.TargetVelocity = double.Parse(streamReader.ReadLine());
            _viewModel.AutoSendVelocity = Boolean.Parse(streamReader.ReadLine());
        }

        public void Load()
        {
            _viewModel.Load();
        }

        public void SaveConfiguration(StreamWriter streamWriter)
        {
            // Written in user units, so a later load converts it back with whatever units the
            // controller uses at that time.
            streamWriter.WriteLine(_viewModel.TargetVelocity);
            streamWriter.WriteLine(_viewModel.AutoSendVelocity);
        }

        public void Unload()
        {
            _viewModel.Unload();
        }
    }
}
