/*
 * Edits one drive's motion threshold settings and shows which edited values differ from the values
 * last synced with the drive. OnNavigatedTo must run with an ID parameter before any value, unit
 * or availability getter is read, because it selects the drive (_myMC), subscribes to the drive's
 * units and motion settings, and binds the two shared threshold models through GetParameters.
 * Toolbar read and write callbacks, unit changes and model changes all lead back to
 * PropertyChanged notifications, so the view re-reads the getters. Value getters and setters
 * convert between drive units and user units. OnNavigatedFrom writes the edits to the dictionary,
 * removes every handler and callback, and drops the models.
 */
using MCManager;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;
using MCLIB_NET;
using MCManager.ResourceNames;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using System.Linq;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Edits the motion threshold settings of one drive. _control holds the edited values and
    /// _controlSynch the values last synced with the drive, so any field that differs between the
    /// two is drawn with the modified brush.
    /// </summary>
    public class ThresholdsSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Constructor & Destructor

        /// <summary>
        /// Binds no drive and no model, so _myMC, _control and _controlSynch stay null until
        /// OnNavigatedTo runs with an ID parameter.
        /// </summary>
        public ThresholdsSettingsViewModel()
        {
            this._regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Both model fields are still null here, so this call detaches nothing and only leaves
            // them null.
            this.ResetLocalModelSettingsVariables();

            // Each command ignores its argument and opens a modal diagram window; the three
            // handlers differ only in the image and the header.
            this.ShowDiagram1Command = new DelegateCommand<object>(this.OnShowDiagram1);
            this.ShowDiagram2Command = new DelegateCommand<object>(this.OnShowDiagram2);
            this.ShowDiagram3Command = new DelegateCommand<object>(this.OnShowDiagram3);
        }

        #endregion Constructor & Destructor

        #region Properties

        /// <summary>
        /// Collapsed when DocumentationLinks reports no section links, Visible otherwise; no
        /// notification is raised for it, so it is read once per binding.
        /// </summary>
        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The file name goes in as the converter parameter with null value, target type and
        /// culture, and the result is cast to string.
        /// </summary>
        public string HeaderImage
        {
            get { return (string)ImageConverter.Convert(null, null, "thresholds_48.png", null); }
        }

        public string InfoImage
        {
            get { return (string)ImageConverter.Convert(null, null, "info_32.png", null); }
        }

        #region Position

        /// <summary>
        /// The setter raises nothing itself; the view sees the change only through the model's
        /// PropertyChanged, which _settings_PropertyChanged forwards together with
        /// ErrorWindowColor.
        /// </summary>
        public double ErrorWindow
        {
            get
            {
                // The model keeps drive units; the getter and setter convert through
                // UnitsConverter, so the shown value follows the current user unit.
                return _myMC.UnitsConverter.GetPositionUserValue(this._control.ErrorWindow);
            }
            set
            {
                // The entered user value is converted to drive units before it is stored, so
                // _control always holds drive units whatever unit is shown.
                this._control.ErrorWindow = _myMC.UnitsConverter.GetPositionDriveValue(value);
            }
        }

        public Brush ErrorWindowColor
        {
            get
            {
                // Compares the raw drive values rather than the converted user values, so a change
                // of units alone never marks the field as modified.
                if (_control.ErrorWindow != _controlSynch.ErrorWindow)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// No unit conversion; the value is stored as entered, and the ushort type limits it to
        /// 0..65535.
        /// </summary>
        public ushort ErrorTimeout
        {
            get { return this._control.ErrorTimeout; }
            set
            {
                this._control.ErrorTimeout = value;
            }
        }

        public Brush ErrorTimeoutColor
        {
            get
            {
                if (_control.ErrorTimeout != _controlSynch.ErrorTimeout)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Same pattern as ErrorWindow: position conversion on the way out and on the way in.
        /// </summary>
        public double PositionWindow
        {
            get
            {
                return _myMC.UnitsConverter.GetPositionUserValue(this._control.PositionWindow);
            }
            set
            {
                this._control.PositionWindow = _myMC.UnitsConverter.GetPositionDriveValue(value);
            }
        }

        /// <summary>
        /// Turns back to the base brush as soon as the edited drive value equals the synced one
        /// again.
        /// </summary>
        public Brush PositionWindowColor
        {
            get
            {
                if (this._control.PositionWindow != this._controlSynch.PositionWindow)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public ushort PositionWindowTime
        {
            get { return this._control.PositionWindowTime; }
            set
            {
                this._control.PositionWindowTime = value;
            }
        }

        public Brush PositionWindowTimeColor
        {
            get
            {
                if (this._control.PositionWindowTime != this._controlSynch.PositionWindowTime)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion Position

        #region Velocity

        /// <summary>
        /// Velocity fields use the velocity pair of UnitsConverter methods rather than the position
        /// pair.
        /// </summary>
        public double VelocityWindow
        {
            get
            {
                return _myMC.UnitsConverter.GetVelocityUserValue(this._control.VelocityWindow);
            }
            set
            {
                this._control.VelocityWindow = _myMC.UnitsConverter.GetVelocityDriveValue(value);
            }
        }

        public Brush VelocityWindowColor
        {
            get
            {
                if (_control.VelocityWindow != _controlSynch.VelocityWindow)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public ushort VelocityWindowTime
        {
            get { return this._control.VelocityWindowTime; }
            set
            {
                this._control.VelocityWindowTime = value;
            }
        }

        public Brush VelocityWindowTimeColor
        {
            get
            {
                if (this._control.VelocityWindowTime != this._controlSynch.VelocityWindowTime)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Converted with the same velocity methods as VelocityWindow; the time field below it is
        /// stored unconverted.
        /// </summary>
        public double VelocityThreshold
        {
            get
            {
                return _myMC.UnitsConverter.GetVelocityUserValue(this._control.VelocityThreshold);
            }
            set
            {
                this._control.VelocityThreshold = _myMC.UnitsConverter.GetVelocityDriveValue(value);
            }
        }

        public Brush VelocityThresholdColor
        {
            get
            {
                if (this._control.VelocityThreshold != this._controlSynch.VelocityThreshold)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public ushort VelocityThresholdTime
        {
            get { return this._control.VelocityThresholdTime; }
            set
            {
                this._control.VelocityThresholdTime = value;
            }
        }

        public Brush VelocityThresholdTimeColor
        {
            get
            {
                if (this._control.VelocityThresholdTime != this._controlSynch.VelocityThresholdTime)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion Velocity

        #region Torque

        /// <summary>
        /// Reads the motor type on each get; UpdateParameterValues raises this name so the title
        /// changes after a read, a write or a unit change.
        /// </summary>
        public string TorqueWindowTitle
        {
            get
            {
                // Linear motors get the force wording; every other motor type gets the torque
                // wording.
                if (!SettingsMotor.IsLinear(_myMC.ConfigHelper.MotorSettings.MotorType))
                    return "Torque Thresholds".ToUpperInvariant();

                return "Force Thresholds".ToUpperInvariant();
            }
        }

        /// <summary>
        /// The label text is supplied by the model, so any change to the wording belongs to
        /// SettingsThresholds rather than to this class.
        /// </summary>
        public string TorqueWindowText
        {
            get
            {
                return _control.TorqueWindowText;
            }
        }

        public string TorqueWindowTimeText
        {
            get
            {
                return _control.TorqueWindowTimeText;
            }
        }

        /// <summary>
        /// Converted through the torque pair of UnitsConverter methods, in the unit that
        /// TorqueUnits reports.
        /// </summary>
        public double TorqueWindow
        {
            get
            {
                return _myMC.UnitsConverter.GetTorqueUserValue(this._control.TorqueWindow);
            }
            set
            {
                this._control.TorqueWindow = _myMC.UnitsConverter.GetTorqueDriveValue(value);
            }
        }

        public Brush TorqueWindowColor
        {
            get
            {
                if (this._control.TorqueWindow != this._controlSynch.TorqueWindow)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public double TorqueWindowTime
        {
            // The model stores this time as an integer in tenths of the shown unit; for example,
            // 25 is shown as 2.5.
            get { return Math.Round(this._control.TorqueWindowTime / 10.0, 1); }
            set
            {
                // Scales by 10 and rounds, then clamps to 0..65535 so the ushort cast cannot wrap;
                // 2.54 becomes 25, -1 becomes 0 and 7000 becomes 65535.
                this._control.TorqueWindowTime = (ushort)Math.Min(Math.Max(Math.Round(value * 10, 0), 0), ushort.MaxValue);
            }
        }

        /// <summary>
        /// Compares the stored tenths, so typing 2.54 where 2.5 was synced stores 25 in both models
        /// and the field keeps the base brush.
        /// </summary>
        public Brush TorqueWindowTimeColor
        {
            get
            {
                if (this._control.TorqueWindowTime != this._controlSynch.TorqueWindowTime)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion Torque

        #region Units

        /// <summary>
        /// Unit strings come from the converter on each get; UnitsConverter_PropertyChanged raises
        /// them again through UpdateParameterValues.
        /// </summary>
        public string PositionUnits
        {
            get { return _myMC.UnitsConverter.PositionUnit; }
        }

        public string VelocityUnits
        {
            get { return _myMC.UnitsConverter.VelocityUnit; }
        }

        /// <summary>
        /// Uses the static GetTorqueUnits with the drive, unlike the position and velocity units,
        /// which are instance properties of the converter.
        /// </summary>
        public string TorqueUnits
        {
            get { return UnitsConverter.GetTorqueUnits(_myMC); }
        }

        /// <summary>
        /// Raised along with the values by UpdateParameterValues, so bindings that use these flags
        /// follow a change of user unit.
        /// </summary>
        public bool IsIntegerPosition
        {
            get { return _myMC.UnitsConverter.IsIntegerPosition(); }
        }

        public bool IsIntegerVelocity
        {
            get { return _myMC.UnitsConverter.IsIntegerVelocity(); }
        }

        public bool IsIntegerTorque
        {
            get { return _myMC.UnitsConverter.IsIntegerTorque(); }
        }

        #endregion Units

        #region ConfigurationMessages

        public Visibility PositionUnitsWarningVisibility
        {
            get
            {
                // The warning is shown while the drive configuration holds at least one
                // position-unit warning message.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.PositionUnitsCannotBeEstimatedFromFeedback).Count() > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public string PositionUnitsWarningMessage
        {
            // Casting to Enum lets the GetLocalizedDescription extension produce the localized
            // text of the warning.
            get { return (MessageContent.PositionUnitsCannotBeEstimatedFromFeedback as Enum).GetLocalizedDescription(); }
        }

        public string PositionUnitsWarningImage
        {
            // The image follows the severity that DriveConfigurationMessage assigns to this
            // message content.
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.PositionUnitsCannotBeEstimatedFromFeedback); }
        }

        /// <summary>
        /// Mirrors the position warning with the velocity message content; Count scans the whole
        /// warning list on each get.
        /// </summary>
        public Visibility VelocityUnitsWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.VelocityUnitsCannotBeEstimatedFromFeedback).Count() > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public string VelocityUnitsWarningMessage
        {
            get { return (MessageContent.VelocityUnitsCannotBeEstimatedFromFeedback as Enum).GetLocalizedDescription(); }
        }

        public string VelocityUnitsWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.VelocityUnitsCannotBeEstimatedFromFeedback); }
        }

        #endregion ConfigurationMessages

        #region Motion Parameters Visibility

        /// <summary>
        /// Each availability flag asks MotionParametersHelper about the bound drive on every get;
        /// nothing is cached here.
        /// </summary>
        public bool IsPositionWindowAvailable
        {
            get { return MotionParametersHelper.IsPositionWindowConfigurable(_myMC); }
        }

        public bool IsPositionWindowTimeAvailable
        {
            get { return MotionParametersHelper.IsPositionWindowTimeConfigurable(_myMC); }
        }

        public bool ArePositionWindowSettingsAvailable
        {
            // A group is shown when either of its two fields can be configured, and the parent
            // section is shown when either of its groups can be.
            get { return (IsPositionWindowAvailable || IsPositionWindowTimeAvailable); }
        }

        /// <summary>
        /// Following-error fields map onto ErrorWindow and ErrorTimeout in the view; both flags
        /// form one group below.
        /// </summary>
        public bool IsFollowingErrorWindowAvailable
        {
            get { return MotionParametersHelper.IsFollowingErrorWindowConfigurable(_myMC); }
        }

        public bool IsFollowingErrorTimeoutAvailable
        {
            get { return MotionParametersHelper.IsFollowingErrorTimeoutConfigurable(_myMC); }
        }

        public bool AreFollowingErrorSettingsAvailable
        {
            get { return (IsFollowingErrorWindowAvailable || IsFollowingErrorTimeoutAvailable); }
        }

        /// <summary>
        /// True when any of the four position fields can be configured, since it ORs the two group
        /// flags.
        /// </summary>
        public bool ArePositionSettingsAvailable
        {
            get { return (ArePositionWindowSettingsAvailable || AreFollowingErrorSettingsAvailable); }
        }

        public bool IsVelocityWindowAvailable
        {
            get { return MotionParametersHelper.IsVelocityWindowConfigurable(_myMC); }
        }

        public bool IsVelocityWindowTimeAvailable
        {
            get { return MotionParametersHelper.IsVelocityWindowTimeConfigurable(_myMC); }
        }

        public bool AreVelocityWindowSettingsAvailable
        {
            get { return (IsVelocityWindowAvailable || IsVelocityWindowTimeAvailable); }
        }

        public bool IsVelocityThresholdAvailable
        {
            get { return MotionParametersHelper.IsVelocityThresholdConfigurable(_myMC); }
        }

        public bool IsVelocityThresholdTimeAvailable
        {
            get { return MotionParametersHelper.IsVelocityThresholdTimeConfigurable(_myMC); }
        }

        public bool AreVelocityThresholdSettingsAvailable
        {
            get { return (IsVelocityThresholdAvailable || IsVelocityThresholdTimeAvailable); }
        }

        /// <summary>
        /// Same two-level OR as the position section: two groups of two fields each.
        /// </summary>
        public bool AreVelocitySettingsAvailable
        {
            get { return (AreVelocityWindowSettingsAvailable || AreVelocityThresholdSettingsAvailable); }
        }

        public bool IsTorqueWindowAvailable
        {
            get { return MotionParametersHelper.IsTorqueWindowConfigurable(_myMC); }
        }

        public bool IsTorqueWindowTimeAvailable
        {
            get { return MotionParametersHelper.IsTorqueWindowTimeConfigurable(_myMC); }
        }

        /// <summary>
        /// Torque has only one pair of fields, so its section flag is a single OR with no group
        /// level.
        /// </summary>
        public bool AreTorqueSettingsAvailable
        {
            get { return (IsTorqueWindowAvailable || IsTorqueWindowTimeAvailable); }
        }

        #endregion Motion Parameters Visibility

        #region Local Model Settings Variables

        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Null until OnNavigatedTo receives an ID; almost every getter dereferences it.
        /// </summary>
        MotionController _myMC;

        /// <summary>
        /// Edited values; the same object the drive's ConfigHelper holds, shared rather than
        /// copied.
        /// </summary>
        private SettingsThresholds _control;
        /// <summary>
        /// Values last synced with the drive, from ConfigHelperSync; only read here, for the color
        /// comparisons.
        /// </summary>
        private SettingsThresholds _controlSynch;

        #endregion Local Model Settings Variables

        #endregion Properties

        #region Interface Implementation

        /// <summary>
        /// Returning true lets Prism reuse an instance that is already in the region for any
        /// request, whatever its parameters.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Runs only when an ID parameter is present; without it no drive is bound and the
            // getters, which dereference _myMC, must not be read.
            if (navigationContext.Parameters["ID"] != null)
            {
                // Setting CurrentDriveInfo.Name selects the drive for other views too, such as the
                // phase check dialog, which binds to whichever drive this name points to.
                String driveName = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = driveName;

                // The drive object found here is used by every handler and getter until
                // OnNavigatedFrom.
                _myMC = MCManagerClass.Instance.getOnlineMCByName(driveName);

                // Unsubscribes before subscribing, so navigating to the page again for the same
                // drive never adds a second handler.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // This subscription lets MotionSettings_PropertyChanged refresh the availability
                // flags when the operation mode changes.
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged += MotionSettings_PropertyChanged;

                // Binds the models and subscribes to their changes before the toolbar callbacks
                // are set, so a read or write has models to refresh.
                GetParameters();

                // The toolbar holds one delegate for each slot, so this assignment replaces
                // whatever callback was there before; OnNavigatedFrom sets both back to null.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                //When a model gets updated with the new parameters from the drive, check if there are
                //any settings that are not in sync with the dictionary. 
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.MotionThresholds, _myMC);

                // Refreshes again after the dictionary sync, which may have changed the model
                // values or their sync state.
                AfterReadWriteParameters();
            }
        }

        /// <summary>
        /// Writes the edits back to the dictionary and updates the tree's not-synced marker only
        /// while the drive is connected, then always detaches handlers and toolbar callbacks so a
        /// page that is not kept alive leaves no references behind.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Null when the page was shown without an ID, in which case there are no handlers to
            // remove.
            if (_myMC != null)
            {
                // With the connection lost, the dictionary write and the tree update are skipped,
                // but the handlers below are still removed.
                if (!_myMC.ConnectionLost)
                {
                    // Copies the edited MotionThresholds values into the dictionary before the
                    // tree checks that category's not-synced state on the next line.
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.MotionThresholds, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.MotionThresholds, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
            }

            // Cleared even when no drive was bound, so no toolbar callback can reach this instance
            // after it leaves.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // Runs last, after the category write above has used the models.
            ResetLocalModelSettingsVariables();
        }

        /// <summary>
        /// False tells Prism to remove the view from the region once it is navigated away from.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                // The page is rebuilt on every navigation, so its state always comes from
                // OnNavigatedTo.
                return false;
            }
        }

        #endregion Interface Implementation

        #region Commands

        public ICommand ShowDiagram1Command { get; private set; }
        /// <summary>
        /// ShowDialog blocks until the window is closed; the main window is set as owner so the
        /// diagram stays centred and on top of it.
        /// </summary>
        public void OnShowDiagram1(object arg)
        {
            ImageWindow window = new ImageWindow("../Resources/motionsettings_1.png");
            window.Header = "Following Error Window Diagram";
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        public ICommand ShowDiagram2Command { get; private set; }
        /// <summary>
        /// Same as OnShowDiagram1 with the position window image and header.
        /// </summary>
        public void OnShowDiagram2(object arg)
        {
            ImageWindow window = new ImageWindow("../Resources/motionsettings_2.png");
            window.Header = "Position Window Diagram";
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        public ICommand ShowDiagram3Command { get; private set; }
        /// <summary>
        /// Same as OnShowDiagram1 with the velocity window image and header.
        /// </summary>
        public void OnShowDiagram3(object arg)
        {
            ImageWindow window = new ImageWindow("../Resources/motionsettings_3.png");
            window.Header = "Velocity Window Diagram";
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        #endregion Commands

        #region Functions

        /// <summary>
        /// Notifies availability first, then values, warnings and colors, so the view rebinds every
        /// dependent field after a read or write.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateMotionParametersVisibility();
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// Forwards a model change under the same property name, plus the matching "Color"
        /// property. This relies on the view-model properties having the same names as the model
        /// properties.
        /// </summary>
        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Example: a change of TorqueWindowTime in either model raises TorqueWindowTime and
            // TorqueWindowTimeColor, so a sync from the drive recolors the field as well.
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
        }

        /// <summary>
        /// A change of user units changes only the shown values and unit strings, never the colors,
        /// which compare drive values.
        /// </summary>
        private void UnitsConverter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Skips refreshing when the drive is gone, because the getters read through the
            // converter and settings of _myMC.
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }

        private void MotionSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of operation mode changes which threshold parameters can be
            // configured.
            if (e.PropertyName == "OperationMode")
            {
                // Raises every availability flag, the group and section flags included, since any
                // of them may depend on the mode.
                UpdateMotionParametersVisibility();
            }
        }

        /// <summary>
        /// Detaches from both models before dropping them, so a model that lives on with the drive
        /// does not keep this page alive.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            // Removing a handler that was never added does nothing in .NET events, so this works
            // whether or not GetParameters ran.
            if (_control != null)
                _control.PropertyChanged -= this._settings_PropertyChanged;

            if (_controlSynch != null)
                _controlSynch.PropertyChanged -= this._settings_PropertyChanged;

            _control = null;
            _controlSynch = null;
        }

        private void UpdateParameterValues()
        {
            // Each string must match a property name exactly; renaming a property needs the same
            // change here or the view keeps its old value.
            OnPropertyChanged("ErrorWindow");
            OnPropertyChanged("ErrorTimeout");
            OnPropertyChanged("PositionWindow");
            OnPropertyChanged("PositionWindowTime");
            OnPropertyChanged("VelocityWindow");
            OnPropertyChanged("VelocityWindowTime");
            OnPropertyChanged("VelocityThreshold");
            OnPropertyChanged("VelocityThresholdTime");
            OnPropertyChanged("TorqueWindowTitle");
            OnPropertyChanged("TorqueWindowText");
            OnPropertyChanged("TorqueWindowTimeText");
            OnPropertyChanged("TorqueWindow");
            OnPropertyChanged("TorqueWindowTime");
            OnPropertyChanged("PositionUnits");
            OnPropertyChanged("IsIntegerPosition");
            OnPropertyChanged("VelocityUnits");
            OnPropertyChanged("IsIntegerVelocity");
            OnPropertyChanged("TorqueUnits");
            OnPropertyChanged("IsIntegerTorque");
            OnPropertyChanged("UpdateTooltips");
            OnPropertyChanged("DisableTooltips");
        }

        private void UpdateVisibilities()
        {
            // Only the two unit warnings depend on the drive's warning list, so these are the only
            // visibilities raised.
            OnPropertyChanged("PositionUnitsWarningVisibility");
            OnPropertyChanged("VelocityUnitsWarningVisibility");
        }

        private void UpdateParameterColors()
        {
            // One Color name for each editable field, ten in all, matching the Color getters
            // above.
            OnPropertyChanged("ErrorWindowColor");
            OnPropertyChanged("ErrorTimeoutColor");
            OnPropertyChanged("PositionWindowColor");
            OnPropertyChanged("PositionWindowTimeColor");
            OnPropertyChanged("VelocityWindowColor");
            OnPropertyChanged("VelocityWindowTimeColor");
            OnPropertyChanged("VelocityThresholdColor");
            OnPropertyChanged("VelocityThresholdTimeColor");
            OnPropertyChanged("TorqueWindowColor");
            OnPropertyChanged("TorqueWindowTimeColor");
        }

        private void UpdateMotionParametersVisibility()
        {
            // Raised in the order fields, groups, sections, so each OR flag is re-read together
            // with the flags it is built from.
            OnPropertyChanged("IsPositionWindowAvailable");
            OnPropertyChanged("IsPositionWindowTimeAvailable");
            OnPropertyChanged("ArePositionWindowSettingsAvailable");
            OnPropertyChanged("IsFollowingErrorWindowAvailable");
            OnPropertyChanged("IsFollowingErrorTimeoutAvailable");
            OnPropertyChanged("AreFollowingErrorSettingsAvailable");
            OnPropertyChanged("ArePositionSettingsAvailable");
            OnPropertyChanged("IsVelocityWindowAvailable");
            OnPropertyChanged("IsVelocityWindowTimeAvailable");
            OnPropertyChanged("AreVelocityWindowSettingsAvailable");
            OnPropertyChanged("IsVelocityThresholdAvailable");
            OnPropertyChanged("IsVelocityThresholdTimeAvailable");
            OnPropertyChanged("AreVelocityThresholdSettingsAvailable");
            OnPropertyChanged("AreVelocitySettingsAvailable");
            OnPropertyChanged("IsTorqueWindowAvailable");
            OnPropertyChanged("IsTorqueWindowTimeAvailable");
            OnPropertyChanged("AreTorqueSettingsAvailable");
        }

        #region Read Parameters

        /// <summary>
        /// Binds both drive-owned models to this page and refreshes the view once they are in
        /// place.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // Both models belong to the drive and are shared, not copied; this page only
                // subscribes to them. Any exception is shown to the user and the page stays
                // unbound.
                _control = _myMC.ConfigHelper.ThresholdsSettings;
                // If reading the first model throws, nothing is subscribed; if the second throws,
                // _control is already bound and subscribed.
                _control.PropertyChanged += this._settings_PropertyChanged;

                _controlSynch = _myMC.ConfigHelperSync.ThresholdsSettings;
                _controlSynch.PropertyChanged += this._settings_PropertyChanged;

                // Refreshes every binding now that both models are set; OnNavigatedTo refreshes
                // once more after the dictionary sync.
                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                // The exception is only reported, and OnNavigatedTo goes on to set the toolbar
                // callbacks and refresh.
                MCManagerClass.ShowError(ex.Message);
            }
        }

        #endregion Read Parameters

        #endregion Functions
    }
}
