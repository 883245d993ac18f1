/*
 * Code-behind for the toolbar view. It binds to the Toolbar singleton and sends each toolbar
 * button press through one action, which either opens a named tool window for the toolbar's
 * current drive or runs the button's own command. The same action is handed to the Toolbar model,
 * so clicks simulated from the model take the same path as real clicks. The view also commits
 * typed numbers in numeric up-down fields when Enter is pressed.
 */
namespace NavigationManager.Views
{
    using Microsoft.Practices.Prism.Regions;
    using CommonServiceLocator;
    using Unity;
    using MCManager.Models;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    using System.Windows.Input;
    using System.Linq;
    using NavigationManager.Models;

	/// <summary>
	/// Interaction logic for ToolbarView.xaml
	/// </summary>
	public partial class ToolbarView : UserControl
	{

        /// <summary>
        /// Built once in the constructor and shared by real clicks and the model's simulated
        /// clicks.
        /// </summary>
        private Action<ToolbarButton> _toolbarButtonAction;
        /// <summary>
        /// Creates a new instance of the <see cref="ToolbarView"/> class.
        /// </summary>
        public ToolbarView()
        {
            this.InitializeComponent();
            DataContext = MCManager.Models.Toolbar.Instance;

            // Button names map to window keys for WindowsManager, and CurrentDrive is read at
            // click time. A name not listed falls through to the button's ToolbarCommand, and a
            // button with neither does nothing. Adding a tool window means adding a branch here.
            _toolbarButtonAction = (ToolbarButton toolbarItem) =>
            {
                if (toolbarItem.Name == "ScopeButton")
                {
                    WindowsManager.Instance.createWindow("SCOPE", Toolbar.Instance.CurrentDrive);
                }
                else if (toolbarItem.Name == "MotionButton")
                {
                    WindowsManager.Instance.createWindow("MOTION", Toolbar.Instance.CurrentDrive);
                }
                else if (toolbarItem.Name == "ComposerButton")
                {
                    WindowsManager.Instance.createWindow("COMPOSER", Toolbar.Instance.CurrentDrive);
                }
                else if (toolbarItem.Name == "UnitsButton")
                {
                    WindowsManager.Instance.createWindow("UNITSCONVERTER", Toolbar.Instance.CurrentDrive);
                }
                else if (toolbarItem.Name == "GuidedTuningButton")
                {
                    WindowsManager.Instance.createWindow("GUIDEDTUNING", Toolbar.Instance.CurrentDrive);
                }
                else if (toolbarItem.Name == "OptionsButton")
                {
                    WindowsManager.Instance.createWindow("OPTIONS", Toolbar.Instance.CurrentDrive);
                }
                else if (toolbarItem.Name == "ParametersButton")
                {
                    WindowsManager.Instance.createWindow("PARAMETERS", Toolbar.Instance.CurrentDrive);
                }
                else if (toolbarItem.Name == "CustomApp1Button")
                {
                    WindowsManager.Instance.createWindow("CUSTOMAPP1", Toolbar.Instance.CurrentDrive);
                }
                else if (toolbarItem.Name == "CustomApp2Button")
                {
                    WindowsManager.Instance.createWindow("CUSTOMAPP2", Toolbar.Instance.CurrentDrive);
                }
                else
                {
                    if (toolbarItem.ToolbarCommand != null)
                    {
                        toolbarItem.ToolbarCommand.Execute(null);
                    }
                }
            };

            // Registered after the action is assigned, so the model receives a non-null callback.
            MCManager.Models.Toolbar.Instance.SetSimulateToolbarItemClickCallback(_toolbarButtonAction);
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the ToolbarButton model from the button's Tag; the casts throw if sender is
            // not a Button or the Tag holds another type.
            ToolbarButton item = (ToolbarButton)((Button)sender).Tag;
            _toolbarButtonAction(item);
        }

        /// <summary>
        /// On Enter, commits the typed text at once: empty text sets Value to null, otherwise the
        /// text is parsed as a double in the current culture, so "2.5" sets Value to 2.5. The inner
        /// text box is then fully selected for the next entry and the key is marked handled. If
        /// parsing fails, Value is left as it was and no exception escapes.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = Convert.ToDouble((sender as RadNumericUpDown).ContentText);
                    }
                    ((RadNumericUpDown)sender).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();

                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
