/*
 * Shows the homing settings and a looping instructional video that the user restarts by hand. The
 * constructor creates the view model, uses it as DataContext, listens for its property changes and
 * starts the player. The play button is visible only while the video is stopped at its end:
 * MediaOpened and a HomingVideo change hide it, MediaEnded shows it. A click on the canvas or the
 * button then rewinds and replays. Links to I/O and actuator configuration run navigation commands
 * on the view model, and numeric fields commit their text on Enter.
 */
using MCManager;
using MCManager.Models;
using MCSettings.ViewModels;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using System.ComponentModel;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for HomingSettingsView.xaml
    /// </summary>
    public partial class HomingSettingsView : UserControl
    {
        private HomingSettingsViewModel _vm;

        public HomingSettingsView()
        {
            InitializeComponent();
            _vm = new HomingSettingsViewModel();

            this.DataContext = _vm;
            // Subscribed so a change of video can hide the play button.
            _vm.PropertyChanged += _vm_PropertyChanged;

            // Playback starts as soon as the view is built.
            Player.Play();
        }

        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched against the property name as a plain string.
            if (e.PropertyName== "HomingVideo")
            {
                PlayButton.Visibility = Visibility.Hidden;
            }
        }

        #region Event Handlers
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            PlayButton.Visibility = Visibility.Visible;
        }

        private void Player_MediaOpened(object sender, RoutedEventArgs e)
        {
            PlayButton.Visibility = Visibility.Hidden;
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only restarts when the button is showing, i.e. after the video has ended; clicks
            // during playback do nothing.
            if (PlayButton.Visibility == Visibility.Visible)
            {
                // Rewinds to zero because a finished MediaElement stays at its end position.
                Player.Position = TimeSpan.FromSeconds(0);
                Player.Play();
                PlayButton.Visibility = Visibility.Hidden;
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Canvas_MouseUp never reads its arguments, so both are passed as null.
            Canvas_MouseUp(null, null);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Empty text clears Value to null; otherwise the converted number is written
                    // and the text selected.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    ((sender as RadNumericUpDown).ChildrenOfType<TextBox>()).FirstOrDefault().SelectAll();
                    // Stops Enter from travelling further once handled.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(DocumentationLinks.sCHoming);
        }

        private void ConfigureIO_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Runs the view model's navigation command with no parameter.
            _vm.IONavigationCommand.Execute(null);
        }

        private void ConfigureActuator_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.ActuatorNavigationCommand.Execute(null);
        }
        #endregion
    }
}
