/*
 * Plays the homing video on load and shows a replay button whenever playback has stopped. The
 * first MediaOpened attaches a handler to the data context's PropertyChanged, and a flag stops
 * later openings from attaching it again; a HomingVideo change then hides the button. MediaEnded
 * shows the button, and a click on the canvas or on the button restarts the video from the
 * beginning.
 */
using MCManager.Models;
using MCTools.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;


namespace MCTools.Views
{
    /// <summary>
    /// Interaction logic for HomingView.xaml
    /// </summary>
    public partial class HomingView : UserControl
    {
        #region Constructors
        private bool _isSubscribedToPropertyChanged;

        public HomingView()
        {
            this.InitializeComponent();
            _isSubscribedToPropertyChanged = false;

            Player.Play();
        }

        #endregion // Constructors

        #region Private Methods

        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HomingVideo")
            {
                PlayButton.Visibility = Visibility.Hidden;
            }
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            PlayButton.Visibility = Visibility.Visible;
        }

        private void Player_MediaOpened(object sender, RoutedEventArgs e)
        {
            // The data context must be a Telerik ViewModelBase by the time media first opens, or
            // the cast throws.
            if (!_isSubscribedToPropertyChanged)
            {
                _isSubscribedToPropertyChanged = true;
                ((Telerik.Windows.Controls.ViewModelBase)(DataContext)).PropertyChanged +=
                    new PropertyChangedEventHandler(_vm_PropertyChanged);
            }

            PlayButton.Visibility = Visibility.Hidden;
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Replays only while the button is showing, which is after the video has ended, so
            // clicks during playback don't rewind it.
            if (PlayButton.Visibility == Visibility.Visible)
            {
                Player.Position = System.TimeSpan.FromSeconds(0);
                Player.Play();
                PlayButton.Visibility = Visibility.Hidden;
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Canvas_MouseUp reads neither of its arguments, so passing nulls is enough to trigger
            // a replay.
            Canvas_MouseUp(null, null);
        }

        #endregion // Private Methods

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Return commits ContentText through DataConverter.getNumericValueDouble (empty
                // text sets null) and reselects the text; if anything throws, Value stays as it
                // was and the key isn't marked handled.
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty(((RadNumericUpDown)sender).ContentText))
                    {
                        ((RadNumericUpDown)sender).Value = null;
                    }
                    else
                    {
                        ((RadNumericUpDown)sender).Value = DataConverter.getNumericValueDouble(((RadNumericUpDown)sender).ContentText);
                    }

                    ((RadNumericUpDown)sender).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {/*ignore*/}
        }
    }
}
