/*
 * Hosts the main window. The constructor maximizes the window, passes its docking control to a
 * ShellViewModel, binds two pane headers and shows the window. Any close goes through
 * OnPreviewClosed, which shows a modal question dialog. That dialog's Closed handler writes
 * bCancelCloseWindow, and the flag is copied into args.Cancel only after the dialog returns. On a
 * confirmed exit, the view model saves the layout. The preview key handler maps F1, F12 and Left
 * Alt plus a letter to toolbar and status bar actions. When enabled, it also matches typed keys
 * against member names to open an image window.
 */
using MCManager.Models;
using MCManager.Views;
using MotionLab.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;
using System.Runtime;

namespace MotionLab.Views
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : RadWindow
    {
        private ShellViewModel _vm;
        /// <summary>
        /// Written by OnExitClosed while the exit dialog is open, then read back in OnPreviewClosed
        /// after ShowDialog returns.
        /// </summary>
        private Boolean bCancelCloseWindow;
        /// <summary>
        /// Gates the name-matching code in ShellView_PreviewKeyDown; the constructor sets it to
        /// false.
        /// </summary>
        private Boolean enabledEasterEgg;

        /// <summary>
        /// Constructor
        /// </summary>
        public Shell()
        {
            // Initializes components
            InitializeComponent();

            // Get and Set the Jallanex Icon for the Shell
            this.IconTemplate = this.Resources["WindowIconTemplate"] as DataTemplate;

            // Force to maximize
            this.WindowState = System.Windows.WindowState.Maximized;
            
            #region ViewModel
            // Send the DockableControl as a parameter to the ViewModel
            _vm = new ShellViewModel();
            // Assigning Dock also runs onLoad, which restores the saved docking layout from
            // isolated storage, so this must come after InitializeComponent has created
            // ShellDocking.
            _vm.Dock = this.ShellDocking;

            // The ShellView DockableControl.Header will be bind to a control embended in the SHELLViewModel
            Binding b_drivefaults = new Binding("CurrentDriveInfo") { Source = MCManagerClass.Instance };
            // Both pane headers share one binding to the singleton's CurrentDriveInfo, so they
            // always show the same value.
            DriveFaultsPane.SetBinding(HeaderedContentControl.HeaderProperty, b_drivefaults);
            ErrorList.SetBinding(HeaderedContentControl.HeaderProperty, b_drivefaults);

            #endregion ViewModel
          
          enabledEasterEgg = false;

            // Show the MainWindow
            this.Show();
        }

        protected override void OnPreviewClosed(Telerik.Windows.Controls.WindowPreviewClosedEventArgs args)
        {
            // Reset on every close attempt so that a cancel from an earlier attempt does not carry
            // over.
            bCancelCloseWindow = false;
            this.BringToFront();

            string title = "Exit " + (string)ConfigParametersManager.Instance.GetValue("app_name_text");
            string message = "Are you sure you want to exit " + (string)ConfigParametersManager.Instance.GetValue("app_name_text") + "?";
            string button_left_text = "";
            string button_right_text = "";

            UserInteractionWindow win = new UserInteractionWindow(UserWindowType.Question, title, message, button_left_text, button_right_text);
            win.Owner = App.Current.MainWindow;
            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            win.Closed += OnExitClosed;
            // ShowDialog blocks until the dialog closes, so OnExitClosed has already set
            // bCancelCloseWindow when the next line reads it.
            win.ShowDialog();

            args.Cancel = bCancelCloseWindow;

            base.OnPreviewClosed(args);

            // Only on a confirmed exit: mark the manager as closing, then let the view model save
            // the layout and remove all controllers.
            if (!bCancelCloseWindow)
            {
                MCManagerClass.Instance.IsApplicationClosing = true;
                _vm.onWindowClosed();
            }
        }

        /// <summary>
        /// Check the response to know if we are sure to close the app
        /// </summary>
        private void OnExitClosed(object sender, WindowClosedEventArgs e)
        {
            // A dialog dismissed without an answer (DialogResult null) counts as a cancel;
            // otherwise true means exit and false keeps the window open.
            if (!e.DialogResult.HasValue)
            {
                bCancelCloseWindow = true;
                return;
            }

            bCancelCloseWindow = !e.DialogResult.Value;
        }

        /// <summary>
        /// Set shortcuts to access user interface
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShellView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the documentation and F12 runs the panic command. Alt shortcuts arrive as
            // Key.System with the letter in SystemKey, and only Left Alt is checked.
            if (e.Key == Key.F1)
            {
                Toolbar.Instance.DocumentationCommand.Execute(null);
            }
            else if (e.Key == Key.F12)
            {
                Statusbar.Instance.PanicCommand.Execute(null);
            }
            else if((e.SystemKey == Key.M) && (e.Key == Key.System) && (e.KeyboardDevice.IsKeyDown(Key.LeftAlt)))
            {
                Toolbar.Instance.SimulateMotionToolbarItemClick();
            }
            else if ((e.SystemKey == Key.S) && (e.Key == Key.System) && (e.KeyboardDevice.IsKeyDown(Key.LeftAlt)))
            {
                Toolbar.Instance.SimulateScopeToolbarItemClick();
            }
            else if ((e.SystemKey == Key.C) && (e.Key == Key.System) && (e.KeyboardDevice.IsKeyDown(Key.LeftAlt)))
            {
                Toolbar.Instance.SimulateComposerToolbarItemClick();
            }
            else if ((e.SystemKey == Key.U) && (e.Key == Key.System) && (e.KeyboardDevice.IsKeyDown(Key.LeftAlt)))
            {
                Toolbar.Instance.SimulateUnitsToolbarItemClick();
            }
            else if ((e.SystemKey == Key.O) && (e.Key == Key.System) && (e.KeyboardDevice.IsKeyDown(Key.LeftAlt)))
            {
                Toolbar.Instance.SimulateOptionsToolbarItemClick();
            }
            else if ((e.SystemKey == Key.A) && (e.Key == Key.System) && (e.KeyboardDevice.IsKeyDown(Key.LeftAlt)))
            {
                Toolbar.Instance.SimulateAboutToolbarItemClick();
            }
            else if ((e.SystemKey == Key.I) && (e.Key == Key.System) && (e.KeyboardDevice.IsKeyDown(Key.LeftAlt)))
            {
                App.Current.MainWindow.Activate();
            }

            // Each member tracks its own progress: a letter key's enum name (Key.J gives "J") is
            // compared, case-insensitively, with the character at RequiredIndex. A match advances
            // the index, and a miss resets it to 0. For a four-letter name, four matching keys in
            // a row bring the index to 4, which resets it and opens that member's image window.
            if (enabledEasterEgg)
            {
                // The empty catch swallows errors from both the character lookup and the opening
                // of the window.
                try
                {
                    foreach (JallanexMember member in JallanexMemberHelper.JallanexMembers)
                    {
                        if (e.Key.ToString().ToUpperInvariant() == member.Name[member.RequiredIndex].ToString().ToUpperInvariant())
                        {
                            member.RequiredIndex++;
                            if (member.RequiredIndex == member.Name.Length)
                            {
                                member.RequiredIndex = 0;
                                JallanexMemberWindow window = new JallanexMemberWindow(member.Image);
                                window.Owner = App.Current.MainWindow;
                                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                window.ShowDialog();
                            }
                        }
                        else
                            member.RequiredIndex = 0;
                    }
                }
                catch { }
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left double-click on the image closes the shell, which still passes through the
            // exit confirmation in OnPreviewClosed.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                // Close the SHELL
                this.Close();
            }
        }
    }
}
