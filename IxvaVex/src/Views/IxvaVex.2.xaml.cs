/*
 * Hosts a WPF user control that lets the user pick a motion program from two trees and button
 * panels, then runs it as the view model's ActiveProgram. Each button handler builds a program
 * view model around the shared MotionController. The Home, Back and Forward handlers move between
 * that program, the previous one and the linked expert program. Load and Save go through XML files
 * whose Program element carries an ID from the string constants at the end of the class. The rest
 * of the file after that element is passed on to the shared Toolbar's load command. The motor
 * information dialog and the ICustomApp members complete the control's contract with its host.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using IxvaVex.ViewModels;
using MCManager.Models;

namespace IxvaVex.Views
{
    public partial class IxvaVex : UserControl, ICustomApp
    {
        #region ViewModel

        /// <summary>
        /// The single shared state of the control: every handler reads or replaces ActiveProgram,
        /// PreviousActiveProgram and MotionController on this instance.
        /// </summary>
        private IxvaVexViewModel _viewModel = null;

        #endregion

        #region Constructors

        public IxvaVex()
        {
            // Must run first, because it creates the named panels and trees from the XAML that the
            // lines below and all handlers use.
            InitializeComponent();

            _viewModel = new IxvaVexViewModel();
            // Bindings in the XAML resolve against the view model from here on, so program views
            // follow ActiveProgram as it changes.
            DataContext = _viewModel;

            // The start state matches the trees: Valve is the preselected application entry, and
            // no expert entry is selected, so every expert panel starts hidden.
            ValvePanel.Visibility = Visibility.Visible;
            ConveyorBeltPanel.Visibility = Visibility.Hidden;
            MachinePanel.Visibility = Visibility.Hidden;
            DosingPanel.Visibility = Visibility.Hidden;
            P100Panel.Visibility = Visibility.Hidden;
            P200Panel.Visibility = Visibility.Hidden;
            V100Panel.Visibility = Visibility.Hidden;
            V200Panel.Visibility = Visibility.Hidden;
            C100Panel.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Programs tree

        private void ApplicationTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the application tree in code: one root whose children are TreeViewItem
            // objects, so SelectedItem is always a TreeViewItem and is told apart by its Header
            // text.
            TreeViewItem root = new TreeViewItem();
            root.Header = global::IxvaVex.Resources.ResourceTexts.ApplicationPrograms;
            root.ItemsSource = new TreeViewItem[]
            {
                new TreeViewItem
                {
                    // Preselecting Valve keeps the tree in step with the Valve panel the
                    // constructor made visible.
                    Header = global::IxvaVex.Resources.ResourceTexts.Valve,
                    IsSelected = true
                },
                new TreeViewItem
                {
                    Header = global::IxvaVex.Resources.ResourceTexts.ConveyorBelt
                },
                new TreeViewItem
                {
                    Header = global::IxvaVex.Resources.ResourceTexts.Machine
                },
                new TreeViewItem
                {
                    Header = global::IxvaVex.Resources.ResourceTexts.Dosing
                }
            };
            // The handler assumes it is wired to a TreeView; any other sender would make this null
            // and the next line throw.
            TreeView tree = sender as TreeView;
            tree.Items.Add(root);
            // Gives the tree keyboard focus so the preselected item can be moved with the arrow
            // keys.
            tree.Focus();
        }

        /// <summary>
        /// Shows exactly one of the four application panels, chosen by comparing the selected
        /// item's header with the resource texts that built the tree. Because headers and
        /// comparisons use the same resource strings, this still works when those texts are
        /// localized. Only the four application panels are touched here; the expert panels keep
        /// whatever state the expert tree gave them.
        /// </summary>
        private void ApplicationTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tree = sender as TreeView;
            // Only TreeViewItem selections are matched; anything else hides all four panels.
            if (tree.SelectedItem is TreeViewItem)
            {
                // Header is compared as text, so two resource entries with the same text would
                // always resolve to the first branch that matches.
                if ((tree.SelectedItem as TreeViewItem).Header.ToString() == global::IxvaVex.Resources.ResourceTexts.Valve)
                {
                    ValvePanel.Visibility = Visibility.Visible;
                    ConveyorBeltPanel.Visibility = Visibility.Hidden;
                    MachinePanel.Visibility = Visibility.Hidden;
                    DosingPanel.Visibility = Visibility.Hidden;
                }
                else if ((tree.SelectedItem as TreeViewItem).Header.ToString() == global::IxvaVex.Resources.ResourceTexts.ConveyorBelt)
                {
                    ValvePanel.Visibility = Visibility.Hidden;
                    ConveyorBeltPanel.Visibility = Visibility.Visible;
                    MachinePanel.Visibility = Visibility.Hidden;
                    DosingPanel.Visibility = Visibility.Hidden;
                }
                else if ((tree.SelectedItem as TreeViewItem).Header.ToString() == global::IxvaVex.Resources.ResourceTexts.Machine)
                {
                    ValvePanel.Visibility = Visibility.Hidden;
                    ConveyorBeltPanel.Visibility = Visibility.Hidden;
                    MachinePanel.Visibility = Visibility.Visible;
                    DosingPanel.Visibility = Visibility.Hidden;
                }
                else if ((tree.SelectedItem as TreeViewItem).Header.ToString() == global::IxvaVex.Resources.ResourceTexts.Dosing)
                {
                    ValvePanel.Visibility = Visibility.Hidden;
                    ConveyorBeltPanel.Visibility = Visibility.Hidden;
                    MachinePanel.Visibility = Visibility.Hidden;
                    DosingPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    // Reached when the root itself is selected, since its header is the
                    // ApplicationPrograms text and matches none of the four entries.
                    ValvePanel.Visibility = Visibility.Hidden;
                    ConveyorBeltPanel.Visibility = Visibility.Hidden;
                    MachinePanel.Visibility = Visibility.Hidden;
                    DosingPanel.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                ValvePanel.Visibility = Visibility.Hidden;
                ConveyorBeltPanel.Visibility = Visibility.Hidden;
                MachinePanel.Visibility = Visibility.Hidden;
                DosingPanel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Builds the expert tree with plain strings as children instead of TreeViewItem objects,
        /// which is why its selection handler tests for string.
        /// </summary>
        private void ExpertTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            TreeViewItem root = new TreeViewItem();
            root.Header = global::IxvaVex.Resources.ResourceTexts.ExpertPrograms;
            root.ItemsSource = new string[]
            {
                global::IxvaVex.Resources.ResourceTexts.PositionP100,
                global::IxvaVex.Resources.ResourceTexts.PositionP200,
                global::IxvaVex.Resources.ResourceTexts.SpeedV100,
                global::IxvaVex.Resources.ResourceTexts.SpeedV200,
                global::IxvaVex.Resources.ResourceTexts.TorqueC100
            };
            (sender as TreeView).Items.Add(root);
        }

        /// <summary>
        /// Shows exactly one of the five expert panels, chosen by matching the selected string
        /// against the resource texts, and leaves the application panels alone.
        /// </summary>
        private void ExpertTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tree = sender as TreeView;
            // The root is a TreeViewItem, not a string, so selecting it hides all five panels
            // through the final else.
            if (tree.SelectedItem is string)
            {
                // String == compares values, so any string equal to the resource text matches, not
                // just the same instance.
                if (tree.SelectedItem as string == global::IxvaVex.Resources.ResourceTexts.PositionP100)
                {
                    P100Panel.Visibility = Visibility.Visible;
                    P200Panel.Visibility = Visibility.Hidden;
                    V100Panel.Visibility = Visibility.Hidden;
                    V200Panel.Visibility = Visibility.Hidden;
                    C100Panel.Visibility = Visibility.Hidden;
                }
                else if (tree.SelectedItem as string == global::IxvaVex.Resources.ResourceTexts.PositionP200)
                {
                    P100Panel.Visibility = Visibility.Hidden;
                    P200Panel.Visibility = Visibility.Visible;
                    V100Panel.Visibility = Visibility.Hidden;
                    V200Panel.Visibility = Visibility.Hidden;
                    C100Panel.Visibility = Visibility.Hidden;
                }
                else if (tree.SelectedItem as string == global::IxvaVex.Resources.ResourceTexts.SpeedV100)
                {
                    P100Panel.Visibility = Visibility.Hidden;
                    P200Panel.Visibility = Visibility.Hidden;
                    V100Panel.Visibility = Visibility.Visible;
                    V200Panel.Visibility = Visibility.Hidden;
                    C100Panel.Visibility = Visibility.Hidden;
                }
                else if (tree.SelectedItem as string == global::IxvaVex.Resources.ResourceTexts.SpeedV200)
                {
                    P100Panel.Visibility = Visibility.Hidden;
                    P200Panel.Visibility = Visibility.Hidden;
                    V100Panel.Visibility = Visibility.Hidden;
                    V200Panel.Visibility = Visibility.Visible;
                    C100Panel.Visibility = Visibility.Hidden;
                }
                else if (tree.SelectedItem as string == global::IxvaVex.Resources.ResourceTexts.TorqueC100)
                {
                    P100Panel.Visibility = Visibility.Hidden;
                    P200Panel.Visibility = Visibility.Hidden;
                    V100Panel.Visibility = Visibility.Hidden;
                    V200Panel.Visibility = Visibility.Hidden;
                    C100Panel.Visibility = Visibility.Visible;
                }
                else
                {
                    P100Panel.Visibility = Visibility.Hidden;
                    P200Panel.Visibility = Visibility.Hidden;
                    V100Panel.Visibility = Visibility.Hidden;
                    V200Panel.Visibility = Visibility.Hidden;
                    C100Panel.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                P100Panel.Visibility = Visibility.Hidden;
                P200Panel.Visibility = Visibility.Hidden;
                V100Panel.Visibility = Visibility.Hidden;
                V200Panel.Visibility = Visibility.Hidden;
                C100Panel.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region Navigation

        /// <summary>
        /// Clearing ActiveProgram returns to the home view; PreviousActiveProgram is left for
        /// Forward to restore.
        /// </summary>
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = null;
        }

        /// <summary>
        /// Back returns to the previous program only from the eight expert types listed below; from
        /// any other program, or with no previous program, it goes home.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // V104ViewModel and V201ViewModel are not in this list, so Back from either of them
            // goes straight home.
            if (_viewModel.ActiveProgram is P101ViewModel || _viewModel.ActiveProgram is P111ViewModel ||
                _viewModel.ActiveProgram is P201ViewModel || _viewModel.ActiveProgram is P202ViewModel ||
                _viewModel.ActiveProgram is V101ViewModel || _viewModel.ActiveProgram is V102ViewModel ||
                _viewModel.ActiveProgram is V103ViewModel || _viewModel.ActiveProgram is C101ViewModel)
            {
                if (_viewModel.PreviousActiveProgram != null)
                {
                    // The return skips the home assignment below; without it the restored program
                    // would be cleared at once.
                    _viewModel.ActiveProgram = _viewModel.PreviousActiveProgram;
                    return;
                }
            }
            _viewModel.ActiveProgram = null;
        }

        /// <summary>
        /// Opens the program whose saved ID matches by calling the same handler its button uses. An
        /// ID that matches no constant leaves ActiveProgram null.
        /// </summary>
        private void NavigateToProgram(String id)
        {
            // Clearing first means a failed match ends with no program, which
            // LoadConfigButton_Click relies on to keep scanning.
            _viewModel.ActiveProgram = null;

            if (id == VALVE_4_POSITIONS_ID)
            {
                // The click handlers ignore sender and event args, so passing null for both is
                // enough to reuse them here.
                Valve4PositionsButton_Click(null, null);
            }
            else if (id == VALVE_30_POSITIONS_ID)
            {
                Valve30PositionsButton_Click(null, null);
            }
            else if (id == CONVEYOR_BELT_010V_ID)
            {
                ConveyorBelt010VButton_Click(null, null);
            }
            else if (id == CONVEYOR_BELT_PWM_ID)
            {
                ConveyorBeltPWMButton_Click(null, null);
            }
            else if (id == CLAMP_ID)
            {
                ClampButton_Click(null, null);
            }
            else if (id == WORM_GEAR_ID)
            {
                WormGearButton_Click(null, null);
            }
            else if (id == WORM_GEAR_PROPORTIONAL_ID)
            {
                WormGearProportionalButton_Click(null, null);
            }
            else if (id == PERISTALTIC_PUMP_ID)
            {
                PeristalticPumpButton_Click(null, null);
            }
            else if (id == P101_ID)
            {
                P101Button_Click(null, null);
            }
            else if (id == P111_ID)
            {
                P111Button_Click(null, null);
            }
            else if (id == P201_ID)
            {
                P201Button_Click(null, null);
            }
            else if (id == P202_ID)
            {
                P202Button_Click(null, null);
            }
            else if (id == V101_ID)
            {
                V101Button_Click(null, null);
            }
            else if (id == V102_ID)
            {
                V102Button_Click(null, null);
            }
            else if (id == V103_ID)
            {
                V103Button_Click(null, null);
            }
            else if (id == V104_ID)
            {
                V104Button_Click(null, null);
            }
            else if (id == V201_ID)
            {
                V201Button_Click(null, null);
            }
            else if (id == C101_ID)
            {
                C101Button_Click(null, null);
            }
        }

        /// <summary>
        /// With no program open, Forward reopens the previous one. From an applicative program, it
        /// moves to that program's linked expert program. From an expert program it does nothing.
        /// </summary>
        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.ActiveProgram == null)
            {
                // If PreviousActiveProgram is also null, this just leaves the home view in place.
                _viewModel.ActiveProgram = _viewModel.PreviousActiveProgram;
            }
            else if (_viewModel.ActiveProgram is ApplicativeProgramViewModel)
            {
                // The cast cannot fail here because the is-check above already matched.
                _viewModel.ActiveProgram = (_viewModel.ActiveProgram as ApplicativeProgramViewModel).RelatedExpertProgramViewModel;
            }
        }

        #endregion

        #region Applicative applications

        /// <summary>
        /// Each applicative handler creates its program with the shared MotionController and
        /// subscribes to its NavigateToExpertProgram event. Through that event the program can
        /// trigger the same move as the Forward button.
        /// </summary>
        private void Valve4PositionsButton_Click(object sender, RoutedEventArgs e)
        {
            // A program created before SetMotionController runs gets whatever MotionController the
            // view model held at that moment.
            _viewModel.ActiveProgram = new Valve4PositionsViewModel(_viewModel.MotionController);
            (_viewModel.ActiveProgram as ApplicativeProgramViewModel).NavigateToExpertProgram += new NavigateToExpertProgramHandler(IxvaVex_NavigateToExpertProgram);
        }

        private void Valve30PositionsButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new Valve30PositionsViewModel(_viewModel.MotionController);
            (_viewModel.ActiveProgram as ApplicativeProgramViewModel).NavigateToExpertProgram += new NavigateToExpertProgramHandler(IxvaVex_NavigateToExpertProgram);
        }

        private void ConveyorBelt010VButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new ConveyorBelt010VViewModel(_viewModel.MotionController);
            (_viewModel.ActiveProgram as ApplicativeProgramViewModel).NavigateToExpertProgram += new NavigateToExpertProgramHandler(IxvaVex_NavigateToExpertProgram);
        }

        private void ConveyorBeltPWMButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new ConveyorBeltPWMViewModel(_viewModel.MotionController);
            (_viewModel.ActiveProgram as ApplicativeProgramViewModel).NavigateToExpertProgram += new NavigateToExpertProgramHandler(IxvaVex_NavigateToExpertProgram);
        }

        private void ClampButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new ClampViewModel(_viewModel.MotionController);
            (_viewModel.ActiveProgram as ApplicativeProgramViewModel).NavigateToExpertProgram += new NavigateToExpertProgramHandler(IxvaVex_NavigateToExpertProgram);
        }

        private void WormGearButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new WormGearViewModel(_viewModel.MotionController);
            (_viewModel.ActiveProgram as ApplicativeProgramViewModel).NavigateToExpertProgram += new NavigateToExpertProgramHandler(IxvaVex_NavigateToExpertProgram);
        }

        private void WormGearProportionalButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new WormGearProportionalViewModel(_viewModel.MotionController);
            (_viewModel.ActiveProgram as ApplicativeProgramViewModel).NavigateToExpertProgram += new NavigateToExpertProgramHandler(IxvaVex_NavigateToExpertProgram);
        }

        private void PeristalticPumpButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new PeristalticPumpViewModel(_viewModel.MotionController);
            (_viewModel.ActiveProgram as ApplicativeProgramViewModel).NavigateToExpertProgram += new NavigateToExpertProgramHandler(IxvaVex_NavigateToExpertProgram);
        }

        /// <summary>
        /// Routes a program's request for its expert program through ForwardButton_Click. When the
        /// event fires, ActiveProgram is an applicative program, so that takes the
        /// RelatedExpertProgramViewModel branch.
        /// </summary>
        private void IxvaVex_NavigateToExpertProgram()
        {
            ForwardButton_Click(null, null);
        }

        #endregion

        #region Selvito applications

        /// <summary>
        /// Expert program handlers only create the view model; they wire no navigation event, so
        /// Forward from these programs does nothing.
        /// </summary>
        private void P101Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new P101ViewModel(_viewModel.MotionController);
        }

        private void P111Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new P111ViewModel(_viewModel.MotionController);
        }

        private void P201Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new P201ViewModel(_viewModel.MotionController);
        }

        private void P202Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new P202ViewModel(_viewModel.MotionController);
        }

        private void V101Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new V101ViewModel(_viewModel.MotionController);
        }

        private void V102Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new V102ViewModel(_viewModel.MotionController);
        }

        private void V103Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new V103ViewModel(_viewModel.MotionController);
        }

        private void V104Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new V104ViewModel(_viewModel.MotionController);
        }

        private void V201Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new V201ViewModel(_viewModel.MotionController);
        }

        private void C101Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActiveProgram = new C101ViewModel(_viewModel.MotionController);
        }
        #endregion

        #region Mouse enter information

        /// <summary>
        /// Shows the Tag of whichever element the pointer enters in the information text. Every
        /// element wired to this handler therefore needs a non-null Tag, or ToString throws.
        /// </summary>
        private void ControlMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                InformationText.Text = (sender as FrameworkElement).Tag.ToString();
            }
        }

        #endregion

        #region Toolbar

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold a ToolbarButton; the direct cast throws on anything else,
            // and a non-Button sender makes the as-cast null.
            ToolbarButton tb = (ToolbarButton)(sender as Button).Tag;
            // Matching is by exact, case-sensitive text, so a ToolbarButton whose text differs in
            // case falls through to its command.
            if (tb.Text == "LOAD")
            {
                LoadConfigButton_Click(null, null);
            }
            else if (tb.Text == "SAVE")
            {
                SaveConfigButton_Click(null, null);
            }
            else if (tb.Text == "MOTOR INFORMATION")
            {
                ShowMotorInformationWindow();
            }
            else
            {
                // All other toolbar entries run their own command with a null parameter, or do
                // nothing when no command is set.
                if (tb.ToolbarCommand != null)
                {
                    tb.ToolbarCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Loads a saved configuration in two parts. The first Program element picks and opens the
        /// program, which reads its own settings from the reader. Everything after the closing
        /// Program tag is written to a temporary ".oldFile" next to the chosen file and passed to
        /// the toolbar's load command. Every failure, including one rethrown from the inner block,
        /// ends in the single error message below.
        /// </summary>
        private void LoadConfigButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = ".xml";
                dlg.Filter = "Extensible Markup Language (.xml)|*.xml";

                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                    // Scans forward until a Program element yields a program; elements whose ID
                    // matches nothing are skipped and the scan continues.
                    XmlReader xmlReader = XmlReader.Create(dlg.FileName);
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Program")
                        {
                            // Takes the first attribute by position, which is the ID attribute
                            // SaveConfigButton_Click writes first.
                            String id = xmlReader.GetAttribute(0);
                            NavigateToProgram(id);
                            if (_viewModel.ActiveProgram != null)
                            {
                                // The reader is handed over positioned on the Program element, so
                                // the program reads its settings from there; the scan stops after
                                // the first program that opens.
                                _viewModel.ActiveProgram.LoadApplicationSettings(xmlReader);
                                break;
                            }
                        }
                    }
                    // The reader is closed before the same file is opened again for the
                    // line-by-line pass below.
                    xmlReader.Close();
                    File.Copy(dlg.FileName, (dlg.FileName + ".oldFile"), true);
                    try
                    {
                        String line;
                        StreamReader fileToBeRead = new StreamReader(dlg.FileName);
                        StreamWriter fileToBeWritten = new StreamWriter(dlg.FileName + ".oldFile");
                        bool written = false;
                        // Copies only the text after the first line that contains the closing tag.
                        // For example, with lines "<Program ID="Clamp">", "</Program>" and
                        // "<Toolbar/>", the line "</Program>" becomes an empty line, then
                        // "<Toolbar/>" is copied, and nothing before it is kept. If no line
                        // contains the tag, the temporary file ends up empty.
                        while ((line = fileToBeRead.ReadLine()) != null)
                        {
                            if (written)
                            {
                                fileToBeWritten.WriteLine(line);
                            }
                            else
                            {
                                if (line.Contains("</Program>"))
                                {
                                    written = true;
                                    // Removes the first ten characters, the length of
                                    // "</Program>", which is the tag itself when it starts the
                                    // line. Any text after it on the same line is kept.
                                    line = line.Remove(0, "</Program>".Length);
                                    fileToBeWritten.WriteLine(line);
                                }
                            }
                        }
                        fileToBeRead.Close();
                        fileToBeWritten.Close();
                        // The toolbar reads the trimmed remainder from the temporary path while
                        // that file still exists; the finally block deletes it afterwards.
                        Toolbar.Instance.LoadFileCommand.Execute(dlg.FileName + ".oldFile");
                    }
                    catch (Exception)
                    {
                        // Rethrowing lets the finally block delete the temporary file first; the
                        // outer catch then reports the error.
                        throw;
                    }
                    finally
                    {
                        // Runs on success and on failure, so the temporary file never stays next
                        // to the user's configuration.
                        File.Delete(dlg.FileName + ".oldFile");
                    }
                }
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Error loading configuration");
            }
        }

        /// <summary>
        /// Saves the active program's settings inside a Program element with its ID attribute.
        /// After the writer is closed, the chosen file name is passed to the toolbar's save
        /// command. Any exception is reported as a single error message.
        /// </summary>
        private void SaveConfigButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                // Starting with an empty name makes the dialog propose no file name.
                dlg.FileName = string.Empty;
                dlg.DefaultExt = ".xml";
                dlg.Filter = "Extensible Markup Language (.xml)|*.xml";

                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    // Indented output puts the closing Program tag on a line of its own, which the
                    // line-based pass in LoadConfigButton_Click looks for.
                    XmlWriter xmlWriter = XmlWriter.Create(dlg.FileName, settings);
                    xmlWriter.WriteStartDocument();

                    // The Program element and end of document are written only when a program is
                    // open.
                    if (_viewModel.ActiveProgram != null)
                    {
                        xmlWriter.WriteStartElement("Program");
                        // The ID is written as the first attribute, because the loader reads the
                        // attribute at index 0.
                        xmlWriter.WriteAttributeString("ID", GetProgramIdentifier());
                        _viewModel.ActiveProgram.SaveApplicationSettings(xmlWriter);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                    }

                    // Flushing and closing before the save command runs ensures the XML part is
                    // fully on disk before the toolbar handles the same file.
                    xmlWriter.Flush();
                    xmlWriter.Close();
                    Toolbar.Instance.SaveFileCommand.Execute(dlg.FileName);
                }
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Error saving configuration");
            }
        }

        /// <summary>
        /// Maps the active program's type to its persisted ID by testing each type in turn; the
        /// first match wins. Returns an empty string when no program is open or the type matches
        /// none of the eighteen checks, and NavigateToProgram matches none of the constants for
        /// that value.
        /// </summary>
        private String GetProgramIdentifier()
        {
            String identifier = String.Empty;

            if (_viewModel.ActiveProgram != null)
            {
                if (_viewModel.ActiveProgram is Valve4PositionsViewModel)
                {
                    identifier = VALVE_4_POSITIONS_ID;
                }
                else if (_viewModel.ActiveProgram is Valve30PositionsViewModel)
                {
                    identifier = VALVE_30_POSITIONS_ID;
                }
                else if (_viewModel.ActiveProgram is ConveyorBelt010VViewModel)
                {
                    identifier = CONVEYOR_BELT_010V_ID;
                }
                else if (_viewModel.ActiveProgram is ConveyorBeltPWMViewModel)
                {
                    identifier = CONVEYOR_BELT_PWM_ID;
                }
                else if (_viewModel.ActiveProgram is ClampViewModel)
                {
                    identifier = CLAMP_ID;
                }
                else if (_viewModel.ActiveProgram is WormGearViewModel)
                {
                    identifier = WORM_GEAR_ID;
                }
                else if (_viewModel.ActiveProgram is WormGearProportionalViewModel)
                {
                    identifier = WORM_GEAR_PROPORTIONAL_ID;
                }
                else if (_viewModel.ActiveProgram is PeristalticPumpViewModel)
                {
                    identifier = PERISTALTIC_PUMP_ID;
                }
                else if (_viewModel.ActiveProgram is P101ViewModel)
                {
                    identifier = P101_ID;
                }
                else if (_viewModel.ActiveProgram is P111ViewModel)
                {
                    identifier = P111_ID;
                }
                else if (_viewModel.ActiveProgram is P201ViewModel)
                {
                    identifier = P201_ID;
                }
                 else if (_viewModel.ActiveProgram is P202ViewModel)
                {
                    identifier = P202_ID;
                }
                else if (_viewModel.ActiveProgram is V101ViewModel)
                {
                    identifier = V101_ID;
                }
                else if (_viewModel.ActiveProgram is V102ViewModel)
                {
                    identifier = V102_ID;
                }
                else if (_viewModel.ActiveProgram is V103ViewModel)
                {
                    identifier = V103_ID;
                }
                else if (_viewModel.ActiveProgram is V104ViewModel)
                {
                    identifier = V104_ID;
                }
                else if (_viewModel.ActiveProgram is V201ViewModel)
                {
                    identifier = V201_ID;
                }
                else if (_viewModel.ActiveProgram is C101ViewModel)
                {
                    identifier = C101_ID;
                }
            }

            return identifier;
        }

        /// <summary>
        /// Opens the motor information dialog for the open program's project name, or an empty name
        /// when no program is open. The shared MotionController is set on the dialog before it is
        /// shown.
        /// </summary>
        private void ShowMotorInformationWindow()
        {
            MotorInformation motorInformation = new MotorInformation(_viewModel.ActiveProgram != null ? _viewModel.ActiveProgram.ProjectName : string.Empty);
            motorInformation.SetMotionController(_viewModel.MotionController);
            motorInformation.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Owning the dialog by the window that hosts this control makes CenterOwner center it
            // over that window.
            motorInformation.Owner = System.Windows.Window.GetWindow(this);
            motorInformation.ResizeMode = System.Windows.ResizeMode.NoResize;
            motorInformation.Header = string.Empty;
            // ShowDialog blocks until the dialog closes, so the toolbar click finishes only after
            // that.
            motorInformation.ShowDialog();
        }

        #endregion

        #region MCManager.Models.CustomUserControl

        /// <summary>
        /// Programs created after this call receive this controller through their constructors;
        /// programs already open keep the one they were built with.
        /// </summary>
        public void SetMotionController(MotionController motionController)
        {
            _viewModel.MotionController = motionController;
        }

        /// <summary>
        /// Has no body, so the host's stream is neither read nor written here; configuration files
        /// go through the toolbar's Load and Save entries.
        /// </summary>
        public void LoadConfiguration(StreamReader streamReader)
        {
        }
        /// <summary>
        /// Has no body; the control does its setup in the constructor and the tree Loaded handlers.
        /// </summary>
        public void Load()
        {
        }

        /// <summary>
        /// Has no body, so nothing is written to the host's stream.
        /// </summary>
        public void SaveConfiguration(StreamWriter streamWriter)
        {
        }

        /// <summary>
        /// Has no body; the open program and its MotionController are left as they are.
        /// </summary>
        public void Unload()
        {
        }

        #endregion

        /// <summary>
        /// These strings are written as the ID attribute of saved files and compared again when
        /// loading. Changing one means files saved with the old text no longer open that program.
        /// </summary>
        private const String VALVE_4_POSITIONS_ID = "Valve 4 Positions";
        private const String VALVE_30_POSITIONS_ID = "Valve 30 Positions";
        private const String CONVEYOR_BELT_010V_ID = "ConveyorBelt 010 V";
        private const String CONVEYOR_BELT_PWM_ID = "ConveyorBelt PWM";
        private const String CLAMP_ID = "Clamp";
        private const String WORM_GEAR_ID = "Worm Gear";
        private const String WORM_GEAR_PROPORTIONAL_ID = "Worm Gear Proportional";
        private const String PERISTALTIC_PUMP_ID = "Peristaltic Pump";
        private const String P101_ID = "P101";
        private const String P111_ID = "P111";
        private const String P201_ID = "P201";
        private const String P202_ID = "P202";
        private const String V101_ID = "V101";
        private const String V102_ID = "V102";
        private const String V103_ID = "V103";
        private const String V104_ID = "V104";
        private const String V201_ID = "V201";
        private const String C101_ID = "C101";
    }
}
