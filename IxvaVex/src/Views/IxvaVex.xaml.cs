/*
 * Lets a user pick motion programs from two trees, shows the chosen one through the shared view
 * model's ActiveProgram, and saves or reloads that choice and its settings as an XML file.
 * Selecting a tree item only changes which button panel is visible. Clicking a button assigns
 * ActiveProgram: application programs get a new view model, and expert programs get a cached one.
 * Home and Back read a value from the motion controller and, when it is non-zero, ask for
 * confirmation through a modal dialog whose answer comes back through the bIsOkPressed field. Load
 * maps the Program element's ID back to a button handler, zeroes a set of command registers, lets
 * the program read its settings, then hands a rewritten copy of the file to the shared Toolbar;
 * Save writes the ID and settings and then calls the Toolbar's save command on the same file.
 */
using System;
using System.Collections.Generic;
using IxvaVex.ViewModels;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using IxvaVex.Views;
using System.IO;
using Telerik.Windows.Controls;
using MCManager.Views;
using IxvaVex.Resources;
using System.Threading;
using MCManager.Models;
using MCManager.Models.Enums;

namespace IxvaVex.Views
{
    public partial class IxvaVex : UserControl, ICustomApp
    {
        // IDs for reload programs when a configuration file is loaded
        private const string VALVE_4_POSITIONS_ID = "Valve 4 Positions";
        /// <summary>
        /// Each ID is written as the Program element's ID attribute by GetProgramIdentifier and
        /// matched back in NavigateToProgram by exact, case-sensitive comparison, so changing any
        /// of these strings stops previously saved files from selecting a program.
        /// </summary>
        private const string VALVE_30_POSITIONS_ID = "Valve 30 Positions";
        private const string CONVEYOR_BELT_010V_ID = "ConveyorBelt 010 V";
        private const string CONVEYOR_BELT_PWM_ID = "ConveyorBelt PWM";
        private const string CLAMP_ID = "Clamp";
        private const string WORM_GEAR_ID = "Worm Gear";
        private const string WORM_GEAR_PROPORTIONAL_ID = "Worm Gear Proportional";
        private const string PERISTALTIC_PUMP_ID = "Peristaltic Pump";
        private const string SWING_DOOR_ID = "Swing door";
        /// <summary>
        /// The IDs from here on name expert programs, which NavigateToProgram maps to cached view
        /// models rather than new ones.
        /// </summary>
        private const string P101_ID = "P101";
        private const string P111_ID = "P111";
        private const string P201_ID = "P201";
        private const string P202_ID = "P202";
        private const string P304_ID = "P304";
        private const string V101_ID = "V101";
        private const string V102_ID = "V102";
        private const string V103_ID = "V103";
        private const string V104_ID = "V104";
        private const string V201_ID = "V201";
        private const string C101_ID = "C101";
        /// <summary>
        /// Used both as the label of the hardware-only expert tree entry and as the string compared
        /// in ExpertTreeView_SelectedItemChanged, so the entry and its panel match only through
        /// this constant.
        /// </summary>
        private const string PositionP300 = "Position P300";

        /// <summary>
        /// Created in the constructor and set as DataContext; every handler reads and writes
        /// ActiveProgram and MotionController through it.
        /// </summary>
        private IxvaVexViewModel _viewModel;

        // VARIABILE UTILIZZATE CON PreStop
        private Boolean bIsOkPressed = false;

        // VARIABLES TO EMULATE A SINGLETON
        private P101ViewModel p101vm;
        /// <summary>
        /// Each of these fields stays null until its button is first clicked and then keeps the
        /// same instance, so returning to that expert program reuses the earlier view model and its
        /// state.
        /// </summary>
        private P111ViewModel p111vm;
        private P201ViewModel p201vm;
        private P202ViewModel p202vm;
        private P304ViewModel p304vm;
        private V101ViewModel v101vm;
        private V102ViewModel v102vm;
        private V103ViewModel v103vm;
        private V104ViewModel v104vm;
        private V201ViewModel v201vm;
        private C101ViewModel c101vm;

        public IxvaVex()
        {
            this.InitializeComponent();

            // The view model exists before any button or tree handler can run, and assigning
            // DataContext after InitializeComponent replaces any context set for this control in
            // markup.
            _viewModel = new IxvaVexViewModel();
            this.DataContext = _viewModel;

            // Se viene fatta la navigazione back dal programma, deve essere visualizzato l'albero ApplicationTreeView, devono essere nascoste le
            // altre navigazioni con tasti di applicazione
            ValvePanel.Visibility = Visibility.Visible;
            ConveyorBeltPanel.Visibility = Visibility.Collapsed;
            MachinePanel.Visibility = Visibility.Collapsed;
            DosingPanel.Visibility = Visibility.Collapsed;
            AccessPanel.Visibility = Visibility.Collapsed;
            // All six expert panels start collapsed; in this class only
            // ExpertTreeView_SelectedItemChanged makes one of them visible.
            P100Panel.Visibility = Visibility.Collapsed;
            P200Panel.Visibility = Visibility.Collapsed;
            P300Panel.Visibility = Visibility.Collapsed;
            V100Panel.Visibility = Visibility.Collapsed;
            V200Panel.Visibility = Visibility.Collapsed;
            C100Panel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the application tree in code: one root whose children are TreeViewItems with
        /// localized resource strings as Header, the same strings the selection handler compares
        /// against.
        /// </summary>
        private void ApplicationTreeView_Loaded(Object sender, RoutedEventArgs e)
        {
            TreeViewItem ApplicationProgramsTreeViewItem = new TreeViewItem();
            // The root's own header matches none of the panel names, so selecting the root hides
            // every application panel.
            ApplicationProgramsTreeViewItem.Header = ResourceTexts.ApplicationPrograms;
            ApplicationProgramsTreeViewItem.ItemsSource = new TreeViewItem[]
            {
                new TreeViewItem() { Header = ResourceTexts.Valve, IsSelected = true },
                new TreeViewItem() { Header = ResourceTexts.ConveyorBelt },
                new TreeViewItem() { Header = ResourceTexts.Machine },
                new TreeViewItem() { Header = ResourceTexts.Dosing }
            };

            // Aggiungo l'albero di controlli
            TreeView TreeView = sender as TreeView;
            // The sender is cast with as, so this handler only works when attached to a TreeView;
            // any other sender gives null and the call throws.
            TreeView.Items.Add(ApplicationProgramsTreeViewItem);

            // Gives this tree keyboard focus once it has been filled.
            TreeView.Focus();
        }

        /// <summary>
        /// Shows at most one of the five application panels, chosen by comparing the selected
        /// item's Header text with the resource strings used to build the tree. Example: selecting
        /// the Dosing child gives Header equal to ResourceTexts.Dosing, so only DosingPanel becomes
        /// visible.
        /// </summary>
        private void ApplicationTreeView_SelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // handling di albero di controlli
            TreeView TreeView = sender as TreeView;

            if (TreeView.SelectedItem is TreeViewItem)
            {
                if ((TreeView.SelectedItem as TreeViewItem).Header.ToString() == ResourceTexts.Valve)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    ValvePanel.Visibility = Visibility.Visible;
                    ConveyorBeltPanel.Visibility = Visibility.Collapsed;
                    MachinePanel.Visibility = Visibility.Collapsed;
                    DosingPanel.Visibility = Visibility.Collapsed;
                    AccessPanel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as TreeViewItem).Header.ToString() == ResourceTexts.ConveyorBelt)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    ValvePanel.Visibility = Visibility.Collapsed;
                    ConveyorBeltPanel.Visibility = Visibility.Visible;
                    MachinePanel.Visibility = Visibility.Collapsed;
                    DosingPanel.Visibility = Visibility.Collapsed;
                    AccessPanel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as TreeViewItem).Header.ToString() == ResourceTexts.Machine)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    ValvePanel.Visibility = Visibility.Collapsed;
                    ConveyorBeltPanel.Visibility = Visibility.Collapsed;
                    MachinePanel.Visibility = Visibility.Visible;
                    DosingPanel.Visibility = Visibility.Collapsed;
                    AccessPanel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as TreeViewItem).Header.ToString() == ResourceTexts.Dosing)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    ValvePanel.Visibility = Visibility.Collapsed;
                    ConveyorBeltPanel.Visibility = Visibility.Collapsed;
                    MachinePanel.Visibility = Visibility.Collapsed;
                    DosingPanel.Visibility = Visibility.Visible;
                    AccessPanel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as TreeViewItem).Header.ToString() == "Access")
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    ValvePanel.Visibility = Visibility.Collapsed;
                    ConveyorBeltPanel.Visibility = Visibility.Collapsed;
                    MachinePanel.Visibility = Visibility.Collapsed;
                    DosingPanel.Visibility = Visibility.Collapsed;
                    AccessPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    // Reached for the root ApplicationPrograms item, whose header matches none of
                    // the names, so no application panel remains on screen.
                    ValvePanel.Visibility = Visibility.Collapsed;
                    ConveyorBeltPanel.Visibility = Visibility.Collapsed;
                    MachinePanel.Visibility = Visibility.Collapsed;
                    DosingPanel.Visibility = Visibility.Collapsed;
                    AccessPanel.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // A selection that is not a TreeViewItem also hides all five panels.
                ValvePanel.Visibility = Visibility.Collapsed;
                ConveyorBeltPanel.Visibility = Visibility.Collapsed;
                MachinePanel.Visibility = Visibility.Collapsed;
                DosingPanel.Visibility = Visibility.Collapsed;
                AccessPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the expert tree with plain strings rather than TreeViewItems, which is why the
        /// selection handler tests for String.
        /// </summary>
        private void ExpertTreeView_Loaded(Object sender, RoutedEventArgs e)
        {
            TreeViewItem ExpertProgramsTreeViewItem = new TreeViewItem();
            ExpertProgramsTreeViewItem.Header = ResourceTexts.ExpertPrograms;

            // The configuration value is unboxed with a direct cast, so a null or non-Boolean
            // value throws here instead of selecting the shorter list.
            if ((Boolean)ConfigurationManager.Instance.GetValue("HARDWARE_ENABLED") == true)
            {
                // Only this list contains the P300 entry, so P300Panel can be shown only when
                // HARDWARE_ENABLED is true.
                ExpertProgramsTreeViewItem.ItemsSource = new String[]
                {
                    ResourceTexts.PositionP100,
                    ResourceTexts.PositionP200,
                    PositionP300,
                    ResourceTexts.SpeedV100,
                    ResourceTexts.SpeedV200,
                    ResourceTexts.TorqueC100
                };
            }
            else
            {
                ExpertProgramsTreeViewItem.ItemsSource = new String[]
                {
                    ResourceTexts.PositionP100,
                    ResourceTexts.PositionP200,
                    ResourceTexts.SpeedV100,
                    ResourceTexts.SpeedV200,
                    ResourceTexts.TorqueC100
                };
            }

            // Aggiungo l'albero di controlli
            TreeView TreeView = sender as TreeView;
            TreeView.Items.Add(ExpertProgramsTreeViewItem);
        }

        /// <summary>
        /// Handles the six expert panels the same way the application tree handler handles its
        /// five: a selected string equal to one of the labels shows that panel and hides the rest.
        /// </summary>
        private void ExpertTreeView_SelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // handling di albero di controlli
            TreeView TreeView = sender as TreeView;

            // Child entries are plain strings, while the root ExpertPrograms node is a
            // TreeViewItem, so selecting the root skips to the final else.
            if (TreeView.SelectedItem is String)
            {
                if ((TreeView.SelectedItem as String) == ResourceTexts.PositionP100)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    P100Panel.Visibility = Visibility.Visible;
                    P200Panel.Visibility = Visibility.Collapsed;
                    P300Panel.Visibility = Visibility.Collapsed;
                    V100Panel.Visibility = Visibility.Collapsed;
                    V200Panel.Visibility = Visibility.Collapsed;
                    C100Panel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as String) == ResourceTexts.PositionP200)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    P100Panel.Visibility = Visibility.Collapsed;
                    P200Panel.Visibility = Visibility.Visible;
                    P300Panel.Visibility = Visibility.Collapsed;
                    V100Panel.Visibility = Visibility.Collapsed;
                    V200Panel.Visibility = Visibility.Collapsed;
                    C100Panel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as String) == PositionP300)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    P100Panel.Visibility = Visibility.Collapsed;
                    P200Panel.Visibility = Visibility.Collapsed;
                    P300Panel.Visibility = Visibility.Visible;
                    V100Panel.Visibility = Visibility.Collapsed;
                    V200Panel.Visibility = Visibility.Collapsed;
                    C100Panel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as String) == ResourceTexts.SpeedV100)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    P100Panel.Visibility = Visibility.Collapsed;
                    P200Panel.Visibility = Visibility.Collapsed;
                    P300Panel.Visibility = Visibility.Collapsed;
                    V100Panel.Visibility = Visibility.Visible;
                    V200Panel.Visibility = Visibility.Collapsed;
                    C100Panel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as String) == ResourceTexts.SpeedV200)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    P100Panel.Visibility = Visibility.Collapsed;
                    P200Panel.Visibility = Visibility.Collapsed;
                    P300Panel.Visibility = Visibility.Collapsed;
                    V100Panel.Visibility = Visibility.Collapsed;
                    V200Panel.Visibility = Visibility.Visible;
                    C100Panel.Visibility = Visibility.Collapsed;
                }
                else if ((TreeView.SelectedItem as String) == ResourceTexts.TorqueC100)
                {
                    // Sono stati visualizzati i controlli nell'apposito pannello, devono essere nascosti gli altri
                    P100Panel.Visibility = Visibility.Collapsed;
                    P200Panel.Visibility = Visibility.Collapsed;
                    P300Panel.Visibility = Visibility.Collapsed;
                    V100Panel.Visibility = Visibility.Collapsed;
                    V200Panel.Visibility = Visibility.Collapsed;
                    C100Panel.Visibility = Visibility.Visible;
                }
                else
                {
                    // An unknown string collapses all six expert panels.
                    P100Panel.Visibility = Visibility.Collapsed;
                    P200Panel.Visibility = Visibility.Collapsed;
                    P300Panel.Visibility = Visibility.Collapsed;
                    V100Panel.Visibility = Visibility.Collapsed;
                    V200Panel.Visibility = Visibility.Collapsed;
                    C100Panel.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                P100Panel.Visibility = Visibility.Collapsed;
                P200Panel.Visibility = Visibility.Collapsed;
                P300Panel.Visibility = Visibility.Collapsed;
                V100Panel.Visibility = Visibility.Collapsed;
                V200Panel.Visibility = Visibility.Collapsed;
                C100Panel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows a modal Yes/No dialog and returns the answer. The method relies on the Closed
        /// handler having stored the result in bIsOkPressed by the time ShowDialog returns, because
        /// it reads that field right after the call.
        /// </summary>
        private Boolean showWarningMessage()
        {
           
            String sTitle = "Program Running";
            // The text warns that leaving without stopping may lose parameters if another program
            // is loaded or motion mode is in use.
            String sMessage = "A program is running actually, are you sure you want to exit without stop it? \nExit without stop it could cause some parameters loss if another program is load or if motion mode is in use";

            UserInteractionWindow userInteractionWindow = new UserInteractionWindow(UserWindowType.YesNOAction, sTitle, sMessage, "", "");
            userInteractionWindow.Owner = this;
            userInteractionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The handler is attached before ShowDialog, so it is in place before the dialog can
            // close.
            userInteractionWindow.Closed += OnExitClosed;
            userInteractionWindow.ShowDialog();

            return bIsOkPressed;
        }

        /// <summary>
        /// Stores the dialog result in the shared field; a missing result counts as No.
        /// </summary>
        private void OnExitClosed(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult.HasValue)
                bIsOkPressed = e.DialogResult.Value;
            else
                bIsOkPressed = false;
        }

        /// <summary>
        /// Leaves the current program without confirmation when the value read into motorState is
        /// zero; otherwise it asks first and keeps the program if the answer is No.
        /// </summary>
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            MCObject motorState = _viewModel._motionController.getObjectByIndex("0x2C11", "0x00");
            // The object returned by getObjectByIndex is replaced by the one read from the
            // network, and only that returned object is tested.
            motorState = _viewModel._motionController.readMCObjectFromNetwork(motorState);
            if (DataConverter.getNumericValueU16(motorState.Value) == 0)
            {
                _viewModel.ActiveProgram = null;
                return;
            }

            if (showWarningMessage())
            {
                // After a Yes, Home always clears ActiveProgram, unlike Back, which may return to
                // a previous program.
                _viewModel.ActiveProgram = null;
                return;
            }
        }

        // Go back navigation
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Same zero test as HomeButton_Click: with a zero value ActiveProgram is cleared
            // directly, without returning to a previous program.
            MCObject motorState = _viewModel._motionController.getObjectByIndex("0x2C11", "0x00");
            motorState = _viewModel._motionController.readMCObjectFromNetwork(motorState);
            if (DataConverter.getNumericValueU16(motorState.Value) == 0)
            {
                _viewModel.ActiveProgram = null;
                return;
            }

            // After a Yes, the listed expert view model types return to PreviousActiveProgram when
            // it is set; every other program, or a null previous one, clears ActiveProgram. A No
            // answer leaves everything unchanged.
            if (showWarningMessage())
            {
                if (_viewModel.ActiveProgram is P101ViewModel || 
                    _viewModel.ActiveProgram is P111ViewModel || 
                    _viewModel.ActiveProgram is P201ViewModel || 
                    _viewModel.ActiveProgram is P202ViewModel || 
                    _viewModel.ActiveProgram is P304ViewModel || 
                    _viewModel.ActiveProgram is V101ViewModel || 
                    _viewModel.ActiveProgram is V102ViewModel || 
                    _viewModel.ActiveProgram is V103ViewModel || 
                    _viewModel.ActiveProgram is C101ViewModel)
                {
                    if (_viewModel.PreviousActiveProgram != null)
                    {
                        _viewModel.ActiveProgram = _viewModel.PreviousActiveProgram;
                        return;
                    }
                }

                _viewModel.ActiveProgram = null;
            }
        }

        /// <summary>
        /// Turns a saved ID back into a program by calling the matching button handler with null
        /// arguments, which those handlers do not read. Example: the ID "Clamp" runs
        /// ClampButton_Click, which creates a new ClampViewModel.
        /// </summary>
        private void NavigateToProgram(String id)
        {
            // Cleared first, so an unknown or null ID leaves ActiveProgram null, and
            // LoadConfigButton_Click then skips resetting registers and loading settings for that
            // element.
            _viewModel.ActiveProgram = null;

            if (id == VALVE_4_POSITIONS_ID)
            {
                Valve4PositionsButton_Click(null, null);
                return;
            }

            if (id == VALVE_30_POSITIONS_ID)
            {
                Valve30PositionsButton_Click(null, null);
                return;
            }

            if (id == CONVEYOR_BELT_010V_ID)
            {
                ConveyorBelt010VButton_Click(null, null);
                return;
            }

            if (id == CONVEYOR_BELT_PWM_ID)
            {
                ConveyorBeltPWMButton_Click(null, null);
                return;
            }

            if (id == CLAMP_ID)
            {
                ClampButton_Click(null, null);
                return;
            }

            if (id == WORM_GEAR_ID)
            {
                WormGearButton_Click(null, null);
                return;
            }

            if (id == WORM_GEAR_PROPORTIONAL_ID)
            {
                WormGearProportionalButton_Click(null, null);
                return;
            }

            if (id == PERISTALTIC_PUMP_ID)
            {
                PeristalticPumpButton_Click(null, null);
                return;
            }

            if (id == SWING_DOOR_ID)
            {
                AccessButton_Click(null, null);
                return;
            }

            // Expert IDs reuse the cached view model if one was created earlier in this control's
            // life, so loaded settings go into that existing instance.
            if (id == P101_ID)
            {
                P101Button_Click(null, null);
                return;
            }

            if (id == P111_ID)
            {
                P111Button_Click(null, null);
                return;
            }

            if (id == P201_ID)
            {
                P201Button_Click(null, null);
                return;
            }

            if (id == P202_ID)
            {
                P202Button_Click(null, null);
                return;
            }

            if (id == P304_ID)
            {
                P304Button_Click(null, null);
                return;
            }

            if (id == V101_ID)
            {
                V101Button_Click(null, null);
                return;
            }

            if (id == V102_ID)
            {
                V102Button_Click(null, null);
                return;
            }

            if (id == V103_ID)
            {
                V103Button_Click(null, null);
                return;
            }

            if (id == V104_ID)
            {
                V104Button_Click(null, null);
                return;
            }

            if (id == V201_ID)
            {
                V201Button_Click(null, null);
                return;
            }

            if (id == C101_ID)
            {
                C101Button_Click(null, null);
                return;
            }
        }

        // Go forward navigation
        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            // With no active program, Forward restores PreviousActiveProgram, which may itself be
            // null.
            if (_viewModel.ActiveProgram == null)
            {
                _viewModel.ActiveProgram = _viewModel.PreviousActiveProgram;
                return;
            }

            // From an application program, Forward moves to that program's
            // RelatedExpertProgramViewModel; from any other program it does nothing.
            if (_viewModel.ActiveProgram is ApplicativeProgramViewModel) _viewModel.ActiveProgram = ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).RelatedExpertProgramViewModel;
        }

        // Carica in memoria il programma Valve 4-positions
        private void Valve4PositionsButton_Click(Object sender, RoutedEventArgs e)
        {
            // Each click builds a fresh view model on the current MotionController and subscribes
            // to its NavigateToExpertProgram event, so the program can trigger the same move as
            // the Forward button.
            _viewModel.ActiveProgram = new Valve4PositionsViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }

        // Carica in memoria il programma Valve 30-positions
        private void Valve30PositionsButton_Click(Object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new Valve30PositionsViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }
        
        // Carica in memoria il programma ConveyorBelt 010V
        private void ConveyorBelt010VButton_Click(Object sender, RoutedEventArgs e)
        {
            // Like every application-program handler, this one does not reuse a previous instance,
            // so settings from an earlier one are not carried over.
            _viewModel.ActiveProgram = new ConveyorBelt010VViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }
        
        // Carica in memoria il programma ConveyorBelt PWM
        private void ConveyorBeltPWMButton_Click(Object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new ConveyorBeltPWMViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }

        // Carica in memoria il programma Clamp
        private void ClampButton_Click(Object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new ClampViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }

        // Carica in memoria il programma Worm Gear            
        private void WormGearButton_Click(Object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new WormGearViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }

        // Carica in memoria il programma Worm Gear Proportional
        private void WormGearProportionalButton_Click(Object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new WormGearProportionalViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }

        // Carica in memoria il programma Peristaltic Pump
        private void PeristalticPumpButton_Click(Object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new PeristalticPumpViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }

        // Carica in memoria il programma Swing door            
        private void AccessButton_Click(Object sender, RoutedEventArgs e)
        {
            // Despite its name, this handler loads the Swing door program, and NavigateToProgram
            // uses it for SWING_DOOR_ID.
            _viewModel.ActiveProgram = new SwingDoorViewModel(_viewModel.MotionController);
            ((ApplicativeProgramViewModel)_viewModel.ActiveProgram).NavigateToExpertProgram += this.IxvaVex_NavigateToExpertProgram;
        }

        // Evento nuovo, utilizzato per passare dalla visualizzazione di programmi Application Programs alla visualizzazione di programmi Expert
        private void IxvaVex_NavigateToExpertProgram()
        {
            // Moves according to whatever ActiveProgram is when the event is raised, exactly as
            // ForwardButton_Click does.
            ForwardButton_Click(null, null);
        }

        // Carica in memoria il Program P101
        private void P101Button_Click(object sender, RoutedEventArgs e)
        {
            // Created only on first use, so later clicks and NavigateToProgram return the same
            // P101ViewModel with its earlier state; no event is subscribed for expert programs.
            if (p101vm == null) p101vm = new P101ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = p101vm;
        }

        // Carica in memoria il Program P111
        private void P111Button_Click(object sender, RoutedEventArgs e)
        {
            if (p111vm == null) p111vm = new P111ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = p111vm;
        }

        // Carica in memoria il Program P201
        private void P201Button_Click(object sender, RoutedEventArgs e)
        {
            if (p201vm == null) p201vm = new P201ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = p201vm;
        }

        // Carica in memoria il Program P202
        private void P202Button_Click(object sender, RoutedEventArgs e)
        {
            if (p202vm == null) p202vm = new P202ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = p202vm;
        }

        // Carica in memoria il Program P304
        private void P304Button_Click(object sender, RoutedEventArgs e)
        {
            if (p304vm == null) p304vm = new P304ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = p304vm;
        }

        // Carica in memoria il Program V101
        private void V101Button_Click(object sender, RoutedEventArgs e)
        {
            if (v101vm == null) v101vm = new V101ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = v101vm;
        }

        // Carica in memoria il Program V102
        private void V102Button_Click(object sender, RoutedEventArgs e)
        {
            if (v102vm == null) v102vm = new V102ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = v102vm;
        }

        // Carica in memoria il Program V103
        private void V103Button_Click(object sender, RoutedEventArgs e)
        {
            if (v103vm == null) v103vm = new V103ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = v103vm;
        }

        // Carica in memoria il Program V104
        private void V104Button_Click(object sender, RoutedEventArgs e)
        {
            if (v104vm == null) v104vm = new V104ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = v104vm;
        }

        // Carica in memoria il Program V201
        private void V201Button_Click(object sender, RoutedEventArgs e)
        {
            if (v201vm == null) v201vm = new V201ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = v201vm;
        }

        // Carica in memoria il Program C101
        private void C101Button_Click(object sender, RoutedEventArgs e)
        {
            if (c101vm == null) c101vm = new C101ViewModel(_viewModel.MotionController);
            _viewModel.ActiveProgram = c101vm;
        }

        /// <summary>
        /// Copies the hovered element's Tag text into InformationText.
        /// </summary>
        private void ControlMouseEnter(Object sender, MouseEventArgs e)
        {
            try
            {
                if (sender is FrameworkElement)
                {
                    // An element without a Tag makes ToString throw, and the empty catch ignores
                    // that, so the previous text stays.
                    InformationText.Text = (sender as FrameworkElement).Tag.ToString();
                }
            }
            catch { }
        }

        /// <summary>
        /// Dispatches on the button's Text: LOAD, SAVE and MOTOR INFORMATION are handled here, and
        /// any other text runs the button's ToolbarCommand if it has one. The sender must be a
        /// Button whose Tag holds a ToolbarButton, or the casts throw.
        /// </summary>
        private void ToolbarButton_Click(Object sender, RoutedEventArgs e)
        {
            // Retrieve toolbar button data
            ToolbarButton toolbarButton = (ToolbarButton)((Button)sender).Tag;

            // manage LOAD and SAVE actions
            if (toolbarButton.Text == "LOAD")
            {
                // Manage LOAD button
                LoadConfigButton_Click(null, null);
            }
            else if (toolbarButton.Text == "SAVE")
            {
                // Manage SAVE button
                SaveConfigButton_Click(null, null);
            }
            else if (toolbarButton.Text == "MOTOR INFORMATION")
            {
                // Manage Motor Information window
                ShowMotorInformationWindow();
            }
            else
            {
                // Manage Motor Commands
                if (toolbarButton.ToolbarCommand != null)
                {
                    // The toolbar command is executed with a null parameter.
                    toolbarButton.ToolbarCommand.Execute(null);
                }
            }

        }

        /// <summary>
        /// Writes one object in four steps: look it up by index and subindex strings, set its Value
        /// text, send it with the confirmed network write, then pass it to
        /// setControllerNetworkValue.
        /// </summary>
        private void WriteRegister(MotionController _motionController, String index, String subindex, String value)
        {
            MCObject mcObject = _motionController.getObjectByIndex(index, subindex);
            mcObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(mcObject);
            _motionController.setControllerNetworkValue(mcObject);
        }

        /// <summary>
        /// Loads a saved configuration in two passes over the chosen file. The first pass uses the
        /// Program element to select and configure a program; the second hands a rewritten copy to
        /// the Toolbar's LoadFileCommand.
        /// </summary>
        private void LoadConfigButton_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // Loading is refused while the drive reports OperationEnabled, and no file dialog
                // is shown in that case.
                if (MCManager.Models.Statusbar.Instance.DriveStatus == StateMachine.OperationEnabled)
                {
                    MCManagerClass.ShowWarning("Load", "The motor must be disabled before load a configuration file.");
                }
                else
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.DefaultExt = ".xml";
                    openFileDialog.Filter = "Extensible Markup Language (.xml)|*.xml";
                    // ShowDialog returns false or null when the dialog is cancelled, so only true
                    // continues.
                    Nullable<Boolean> result = openFileDialog.ShowDialog();
                    if (result == true)
                    {
                        // Load application program
                        XmlReader xmlReader = XmlReader.Create(openFileDialog.FileName);
                        // Reads until a Program element is found and takes its first attribute by
                        // position, which SaveConfigButton_Click writes as ID. The loop stops
                        // after the first Program element that yields an active program, and the
                        // reader is still on that element when it is passed to
                        // LoadApplicationSettings.
                        while (xmlReader.Read())
                        {
                            // Search for Program section
                            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Program")
                            {
                                // Read attribute
                                String id = xmlReader.GetAttribute(0);

                                // Load program
                                NavigateToProgram(id);

                                // Load program settings
                                if (_viewModel.ActiveProgram != null)
                                {
                                    // Reset commands registers (otherwise during xml load CI command could resent to stop state an application)
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x01", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x02", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x03", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x04", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x05", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x06", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x07", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x08", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x09", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A10", "0x0a", "0");
                                    // Together with the ten 0x2A10 subindexes above, eighteen
                                    // writes of "0" are made before any setting is loaded.
                                    WriteRegister(_viewModel.MotionController, "0x2A11", "0x01", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A11", "0x02", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A11", "0x03", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A11", "0x04", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A11", "0x05", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A11", "0x06", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A11", "0x07", "0");
                                    WriteRegister(_viewModel.MotionController, "0x2A11", "0x08", "0");

                                    // Blocks the UI thread for one second between the register
                                    // resets and loading the settings.
                                    Thread.Sleep(1000);
                                    
                                    // The program's settings are read from the same reader,
                                    // starting at the Program element.
                                    _viewModel.ActiveProgram.LoadApplicationSettings(xmlReader);

                                    // Exit from iteration
                                    break;
                                }
                            }
                        }
                        // Closed before the file is opened again for copying and rewriting.
                        xmlReader.Close();

                        // Elimino il tag Program dal file XML che sarà passato alla toolbar
                        File.Copy(openFileDialog.FileName, openFileDialog.FileName + ".oldFile", true);

                        // The original file has just been copied to FileName + ".oldFile",
                        // overwriting any earlier copy. The StreamWriter below truncates that copy
                        // and rewrites it from the original.
                        try
                        {
                            // Fix del bug relativo all'importazione del file xml.
                            // L'importazione prevede l'utilizzo di un file con una sola root node alla fine del quale non devono essere presenti caratteri
                            // che normalmente indicherebbero la chiusura di un file. Siccome il file di configurazione del Selvito CAM PACK application è
                            // strutturato con quattro diverse root node, occorre modificare la struttura del file in modo tale da eliminare
                            // i caratteri di chiusura. Il fix consiste nel riscrivere un file di configurazione temporaneo, identico all'originale, ma privo
                            // del carattere di chiusura file
                            String currentLine = "";
                            StreamReader streamReader = new StreamReader(openFileDialog.FileName);
                            StreamWriter streamWriter = new StreamWriter(openFileDialog.FileName + ".oldFile");

                            // Stays false until the first line containing </Program> is found;
                            // lines before it, including the whole Program section, are not
                            // written.
                            Boolean bAlreadyClosed = false;

                            while (true)
                            {
                                currentLine = streamReader.ReadLine();

                                if (currentLine == null) break;

                                // Every line after the tag line is copied unchanged.
                                if (bAlreadyClosed == true)
                                {
                                    // Il tag di chiusura è già stato gestito, posso tranquillamente ricopiare le linee senza effettuare alcun tipo di fix
                                    streamWriter.WriteLine(currentLine);
                                }
                                else
                                {
                                    // Non è stato ancora gestito un tag di chiusura, occorre verificare la linea corrente di lettura
                                    if (currentLine.Contains(@"</Program>"))
                                    {
                                        bAlreadyClosed = true;

                                        // Removes the first ten characters of the line, the length
                                        // of </Program>, and keeps the rest. Example: the line
                                        // "</Program><Next>" becomes "<Next>".
                                        currentLine = currentLine.Remove(0, "</Program>".Length);
                                        streamWriter.WriteLine(currentLine);
                                    }
                                }
                            }

                            // Both streams are closed before the Toolbar reads the temporary file.
                            streamReader.Close();
                            streamWriter.Close();

                            // The Toolbar receives the path of the rewritten copy, not the
                            // original file.
                            Toolbar.Instance.LoadFileCommand.Execute(openFileDialog.FileName + ".oldFile");
                        }
                        catch
                        {
                            // Rethrows so the outer catch shows the error; the finally block
                            // removes the temporary copy in either case.
                            throw;
                        }
                        finally
                        {
                            // Delete the created file as soon as possible
                            File.Delete(openFileDialog.FileName + ".oldFile");
                        }
                    }
                }
            }
            catch
            {
                // Failures from every step above produce the same message, so the user is not told
                // which step failed.
                MCManagerClass.ShowError("Error loading configuration");
            }
        }

        /// <summary>
        /// Writes an indented XML file with one Program element holding the ID and the active
        /// program's settings, then passes the same path to the Toolbar's SaveFileCommand.
        /// </summary>
        private void SaveConfigButton_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = String.Empty;
                saveFileDialog.DefaultExt = ".xml";
                saveFileDialog.Filter = "Extensible Markup Language (.xml)|*.xml";
                Nullable<Boolean> result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                    xmlWriterSettings.Indent = true;

                    XmlWriter xmlWriter = XmlWriter.Create(saveFileDialog.FileName, xmlWriterSettings);
                    xmlWriter.WriteStartDocument();

                    // With no active program, only the XML declaration is written before the
                    // Toolbar call.
                    if (_viewModel.ActiveProgram != null)
                    {
                        xmlWriter.WriteStartElement(@"Program");
                        // The ID is the first and only attribute, which is what
                        // LoadConfigButton_Click reads by position.
                        xmlWriter.WriteAttributeString(@"ID", GetProgramIdentifier());
                        _viewModel.ActiveProgram.SaveApplicationSettings(xmlWriter);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                    }

                    xmlWriter.Flush();
                    xmlWriter.Close();

                    // Called only after the writer is closed, so the XML part of the file is
                    // complete on disk.
                    Toolbar.Instance.SaveFileCommand.Execute(saveFileDialog.FileName);
                }
            }
            catch
            {
                MCManagerClass.ShowError("Error saving configuration");
            }
        }

        /// <summary>
        /// Maps the active view model's type back to the ID constant that NavigateToProgram
        /// accepts. Example: an active C101ViewModel yields "C101".
        /// </summary>
        private String GetProgramIdentifier()
        {
            String id = String.Empty;

            // With no active program, or a type not in the list, the result stays String.Empty.
            if (_viewModel.ActiveProgram != null)
            {
                if (_viewModel.ActiveProgram is Valve4PositionsViewModel) id = VALVE_4_POSITIONS_ID;
                else if (_viewModel.ActiveProgram is Valve30PositionsViewModel) id = VALVE_30_POSITIONS_ID;
                else if (_viewModel.ActiveProgram is ConveyorBelt010VViewModel) id = CONVEYOR_BELT_010V_ID;
                else if (_viewModel.ActiveProgram is ConveyorBeltPWMViewModel) id = CONVEYOR_BELT_PWM_ID;
                else if (_viewModel.ActiveProgram is ClampViewModel) id = CLAMP_ID;
                else if (_viewModel.ActiveProgram is WormGearViewModel) id = WORM_GEAR_ID;
                else if (_viewModel.ActiveProgram is WormGearProportionalViewModel) id = WORM_GEAR_PROPORTIONAL_ID;
                else if (_viewModel.ActiveProgram is PeristalticPumpViewModel) id = PERISTALTIC_PUMP_ID;
                else if (_viewModel.ActiveProgram is SwingDoorViewModel) id = SWING_DOOR_ID;
                else if (_viewModel.ActiveProgram is P101ViewModel) id = P101_ID;
                else if (_viewModel.ActiveProgram is P111ViewModel) id = P111_ID;
                else if (_viewModel.ActiveProgram is P201ViewModel) id = P201_ID;
                else if (_viewModel.ActiveProgram is P202ViewModel) id = P202_ID;
                else if (_viewModel.ActiveProgram is P304ViewModel) id = P304_ID;
                else if (_viewModel.ActiveProgram is V101ViewModel) id = V101_ID;
                else if (_viewModel.ActiveProgram is V102ViewModel) id = V102_ID;
                else if (_viewModel.ActiveProgram is V103ViewModel) id = V103_ID;
                else if (_viewModel.ActiveProgram is V104ViewModel) id = V104_ID;
                else if (_viewModel.ActiveProgram is V201ViewModel) id = V201_ID;
                else if (_viewModel.ActiveProgram is C101ViewModel) id = C101_ID;
            }

            return id;
        }

        /// <summary>
        /// Opens the motor information dialog with the active program's ProjectName, or an empty
        /// string when there is none. It attaches the current MotionController, centers the dialog
        /// on the window that hosts this control and waits until it closes.
        /// </summary>
        private void ShowMotorInformationWindow()
        {
            MotorInformation motorInformation = new MotorInformation(_viewModel.ActiveProgram != null ? _viewModel.ActiveProgram.ProjectName : String.Empty);
            motorInformation.SetMotionController(_viewModel.MotionController);

            motorInformation.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            motorInformation.Owner = Window.GetWindow(this);
            motorInformation.ResizeMode = ResizeMode.NoResize;
            motorInformation.Header = String.Empty;
            motorInformation.ShowDialog();
        }

        // Metodi dell'interfaccia ICustomApp
        public void SetMotionController(MotionController motionController)
        {
            // Replaces the controller on the view model; view models created afterwards by the
            // button handlers receive this value.
            _viewModel.MotionController = motionController;
        }
        /// <summary>
        /// Does nothing; configuration files are read and written by LoadConfigButton_Click and
        /// SaveConfigButton_Click.
        /// </summary>
        public void LoadConfiguration(System.IO.StreamReader streamReader)
        {
        }
        public void Load()
        {
        }
        public void SaveConfiguration(System.IO.StreamWriter streamWriter)
        {
        }
        public void Unload()
        {
        }
    }
}
