/*
 * Hosts the velocity tuning wizard in a window that creates its own VelocityTuningViewModel, binds
 * it as DataContext and gives the view model a reference back to the window. When the window
 * previews closing, the view model is told before base handling runs. Finishing the wizard or
 * double-clicking the icon image closes the window, and each wizard page load re-assigns three
 * view model properties to themselves.
 */
#region Using directives

using MCManager.Models;
using MCSettings.ViewModels.Autotuning;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Wizard;

#endregion // Using directives


namespace MCSettings.Views
{
    public partial class VelocityTuningWindow
    {
        #region Fields
        private VelocityTuningViewModel viewModel = null;
        #endregion
        #region Constructor

        public VelocityTuningWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the window's resources are loaded. If the key is
            // missing, the cast yields null.
            IconTemplate = this.Resources["WindowIconTemplate"] as DataTemplate;
            viewModel = new VelocityTuningViewModel();
            DataContext = viewModel;
            viewModel.Window = this;
        }
        #endregion // Constructor

        #region Events

        /// <summary>
        /// Same Enter handling as the tuning views: empty text gives null, and other text is
        /// converted by DataConverter. A thrown exception is swallowed and the key is left
        /// unhandled.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    ((sender as RadNumericUpDown).ChildrenOfType<TextBox>()).FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            // OnWindowClose runs first, during the preview stage and before base processing of the
            // close.
            viewModel.OnWindowClose();
            base.OnPreviewClosed(args);
        }

        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Toolbar.Instance.DocumentationCommand.Execute(null);
            }
            else if (e.Key == Key.F12)
            {
                Statusbar.Instance.PanicCommand.Execute(null);
            }
        }
        #endregion //Events

        #region Misc
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double click closes the window. Single clicks and other buttons
            // do nothing.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                this.Close();
            }
        }

        private void wizard_Completed(object sender, WizardCompletedEventArgs e)
        {
            this.Close();
        }

        private void wizard_PageLoaded(object sender, PageEventArgs e)
        {
            // Each setter receives the value it already holds, so whatever those setters do runs
            // again on every page load without the values changing.
            viewModel.DesiredBandwidth = viewModel.DesiredBandwidth;
            viewModel.VerificationSignalAmplitude = viewModel.VerificationSignalAmplitude;
            viewModel.SystemResponse = viewModel.SystemResponse;
        }
        #endregion
    }
}
