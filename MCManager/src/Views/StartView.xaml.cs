using System;
using System.Windows;
using System.Windows.Controls;
using MCManager.Models;
using MCManager.ViewModels;

namespace MCManager.Views
{
    /// <summary>
    /// The page shown with no drive selected. At the program's start it connects the drives on
    /// its own when the user chose to scan automatically.
    /// </summary>
    public partial class StartView : UserControl
    {
        private static bool _bStarted;

        public StartView()
        {
            InitializeComponent();
            StartViewModel viewModel = new StartViewModel();
            DataContext = viewModel;
            Loaded += (sender, e) =>
            {
                if (!_bStarted)
                {
                    _bStarted = true;
                    if (true.Equals(ConfigurationManager.Instance.GetValue("AutomaticallyScanDevices")))
                    {
                        viewModel.OnConnect(null);
                    }
                }
            };
        }
    }
}
