/*
 * Backs a homing settings page for one motion controller inside a Prism region. OnNavigatedTo
 * takes the controller named by the "ID" parameter and subscribes to its units converter and
 * warning list. GetParameters then attaches to the controller's editable and synchronised
 * SettingsHoming objects, and the toolbar read and write callbacks are registered. OnNavigatedFrom
 * copies values back while connected and detaches all of it. Value properties convert between
 * stored drive units and displayed user units, each Color property compares the editable copy with
 * the synchronised one, and visibilities follow the chosen homing method and the controller's
 * configuration warnings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MCManager;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ResourceNames;
using MCManager.ViewModels;
using Telerik.Windows;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// The view model holds no settings of its own; it reads and writes the controller's shared
    /// objects, so every getter that touches _homing, _homingSynch or _myMC needs a completed
    /// OnNavigatedTo first.
    /// </summary>
    public class HomingSettingsViewModel : Telerik.Windows.Controls.ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Controller chosen by the navigation ID; null until the first OnNavigatedTo.
        /// OnNavigatedFrom leaves it set and clears only the two settings fields.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Editable homing settings taken from the controller's ConfigHelper; bound setters write
        /// straight into this object.
        /// </summary>
        private SettingsHoming _homing;
        /// <summary>
        /// Homing settings from ConfigHelperSync, used only as the reference that each Color getter
        /// compares against; nothing here writes to it.
        /// </summary>
        private SettingsHoming _homingSynch;

        public HomingSettingsViewModel()
        {
            // Fetched through the global service locator, which lets the constructor take no
            // arguments.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Starts with no settings attached; they are attached later, when navigation supplies
            // a controller.
            ResetLocalModelSettingsVariables();

            // Both handlers read _myMC.NavInfo when executed, so the commands need a controller
            // attached by OnNavigatedTo before they run.
            IONavigationCommand = new DelegateCommand<object>(OnIONavigate);
            ActuatorNavigationCommand = new DelegateCommand<object>(OnActuatorNavigate);
        }

        #region General

        public Visibility AreSectionLinksAvailable
        {
            // Maps the static DocumentationLinks flag to Visible or Collapsed so the view can hide
            // its section links.
            get { return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed; }
        }
        public string HeaderImage
        {
            // ImageConverter is called as a plain method with only the parameter argument set; the
            // file name is all it receives, and the result is cast directly to string.
            get { return (string)ImageConverter.Convert(null, null, "homing_48.png", null); }
        }
        public string InfoImage
        {
            get { return (string) ImageConverter.Convert(null, null, "info_32.png", null); }
        }

        /// <summary>
        /// No unit conversion for the method. A change reaches the picture, video, text and
        /// visibilities only when the model raises HomingMethod and _settings_PropertyChanged runs.
        /// </summary>
        public MCManager.Models.Enums.HomingMethods HomingMethod
        {
            get { return _homing.HomingMethod; }
            set { _homing.HomingMethod = value; }
        }
        /// <summary>
        /// Shows the modified brush when the edited method differs from the one held in the
        /// synchronised settings; the other Color properties follow the same rule for their own
        /// value.
        /// </summary>
        public Brush HomingMethodColor
        {
            // Example: the drive holds one method and the user selects another in the view;
            // _homing.HomingMethod then differs from _homingSynch.HomingMethod and ModifiedBrush
            // is returned.
            get { return _homing.HomingMethod != _homingSynch.HomingMethod ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }

        /// <summary>
        /// The model stores drive units; the getter converts to user units for display and the
        /// setter converts back, so the bound value and the stored value may differ in scale.
        /// </summary>
        public double HomingOffset
        {
            // Each read converts again, so after a unit change UnitsConverter_PropertyChanged only
            // has to re-raise the name for the value to show in the new scale.
            get { return _myMC.UnitsConverter.GetPositionUserValue(_homing.HomingOffset); }
            set { _homing.HomingOffset = _myMC.UnitsConverter.GetPositionDriveValue(value); }
        }
        public Brush HomingOffsetColor
        {
            // Compares the stored drive-unit values, not the converted ones, so the colour does
            // not depend on the unit currently displayed.
            get { return _homing.HomingOffset != _homingSynch.HomingOffset ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }        

        public double HomingAcceleration
        {
            // Same drive-to-user pattern as HomingOffset, using the acceleration conversions in
            // both directions.
            get { return _myMC.UnitsConverter.GetAccelerationUserValue(_homing.HomingAcceleration); }
            set  {  _homing.HomingAcceleration = _myMC.UnitsConverter.GetAccelerationDriveValue(value); }
        }
        public Brush HomingAccelerationColor
        {
            get { return _homing.HomingAcceleration != _homingSynch.HomingAcceleration ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public string HomingAccelerationTooltipText
        {
            // Built on every read. The fixed English heading is joined with the localized
            // description of HomePosition, the single method excluded here.
            get { return         
                        "Applies to all homing methods except:" + Environment.NewLine + Environment.NewLine                     
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.HomePosition); }
        }

        /// <summary>
        /// Timeout is passed through without unit conversion, unlike offset, acceleration, speeds
        /// and torque.
        /// </summary>
        public uint HomingTimeout
        {
            get { return _homing.HomingTimeout; }
            set { _homing.HomingTimeout = value; }
        }
        public Brush HomingTimeoutColor
        {
            get { return _homing.HomingTimeout != _homingSynch.HomingTimeout ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public string HomingTimeoutTooltipText
        {
            // Same text as HomingAccelerationTooltipText; HomePosition is again the only
            // exclusion.
            get     { return
                        "Applies to all homing methods except:" + Environment.NewLine + Environment.NewLine 
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.HomePosition); }
        }

        public double SpeedSwitchSearch
        {
            // Both search speeds go through the velocity conversions, so they share VelocityUnits
            // and IsIntegerVelocity.
            get { return _myMC.UnitsConverter.GetVelocityUserValue(_homing.SpeedSwitchSearch); }
            set { _homing.SpeedSwitchSearch = _myMC.UnitsConverter.GetVelocityDriveValue(value); }
        }
        public Brush SpeedSwitchSearchColor
        {
            get { return _homing.SpeedSwitchSearch != _homingSynch.SpeedSwitchSearch ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public string SpeedSearchingLimitTooltipText
        {
            // Serves the SpeedSwitchSearch field despite the different name. It excludes the two
            // IndexPulse methods and HomePosition, one localized description per line.
            get { return 
                        "Applies to all homing methods except:" + Environment.NewLine + Environment.NewLine
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.IndexPulsePositive) + Environment.NewLine
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.IndexPulseNegative) + Environment.NewLine
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.HomePosition); }
        }

        public double SpeedIndexSearch
        {
            get { return _myMC.UnitsConverter.GetVelocityUserValue(_homing.SpeedIndexSearch); }
            set { _homing.SpeedIndexSearch = _myMC.UnitsConverter.GetVelocityDriveValue(value); }
        }
        public Brush SpeedIndexSearchColor
        {
            get { return _homing.SpeedIndexSearch != _homingSynch.SpeedIndexSearch ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public string SpeedSearchingIndexTooltipText
        {
            get
            {
                // Tooltip for SpeedIndexSearch; it excludes five methods:
                // FollowingErrorPositiveSpeed, FollowingErrorNegativeSpeed, the two
                // CurrentThreshold speed values without IndexPulse in their names, and
                // HomePosition.
                return
                    "Applies to all homing methods except:" + Environment.NewLine + Environment.NewLine
                    + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.FollowingErrorPositiveSpeed) + Environment.NewLine
                    + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.FollowingErrorNegativeSpeed) + Environment.NewLine
                    + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.CurrentThresholdPositiveSpeed) + Environment.NewLine
                    + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.CurrentThresholdNegativeSpeed) + Environment.NewLine
                    + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.HomePosition);
            }
        }

        public double TorqueLimit
        {
            // Torque goes through the controller's torque conversions in both directions, like the
            // other scaled values.
            get { return _myMC.UnitsConverter.GetTorqueUserValue(_homing.TorqueLimit); }
            set { _homing.TorqueLimit = _myMC.UnitsConverter.GetTorqueDriveValue(value); }
        }
        public Brush TorqueLimitColor
        {
            get { return _homing.TorqueLimit != _homingSynch.TorqueLimit ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public string TorqueThresholdTooltipText
        {
            // Unlike the other tooltips, this one is an inclusion list: the four CurrentThreshold
            // methods, with and without IndexPulse.
            get { return "Only applies to the following homing methods:" + Environment.NewLine + Environment.NewLine
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.CurrentThresholdPositiveSpeed) + Environment.NewLine
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.CurrentThresholdNegativeSpeed) + Environment.NewLine
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.CurrentThresholdPositiveSpeedIndexPulse) + Environment.NewLine
                        + MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MCManager.Models.Enums.HomingMethods.CurrentThresholdNegativeSpeedIndexPulse); }
        }

        public string HomingImage
        {
            // Reads HomingMethod, so it needs _homing. SettingsHoming picks a file name for the
            // method, and ImageConverter resolves it like the fixed images above.
            get { return (string)ImageConverter.Convert(null, null, SettingsHoming.GetHomingMethodImage(HomingMethod), null); }
        }
        public string HomingVideo
        {
            // Same lookup as HomingImage, through GetHomingMethodVideo; both are re-raised
            // together whenever the method changes.
            get { return (string)ImageConverter.Convert(null, null, SettingsHoming.GetHomingMethodVideo(HomingMethod), null); }
        }
        /// <summary>
        /// Returns an empty string for every method whose case sets no text, including NoHoming and
        /// the reserved values, so the bound text shows nothing for them.
        /// </summary>
        public string HomingMethodDescription
        {
            get
            {
                // Starts empty; a case that only breaks leaves it that way.
                string aux = string.Empty;

                // No default branch, so a value that matches no case also returns the empty
                // string. Every case ends in break, so no text carries into the next case.
                switch (HomingMethod)
                {
                    // The four FollowingError cases leave the text empty, as do the other
                    // bare-break cases below.
                    case HomingMethods.FollowingErrorPositiveSpeed:
                        break;
                    case HomingMethods.FollowingErrorNegativeSpeed:
                        break;
                    case HomingMethods.FollowingErrorPositiveSpeedIndexPulse:
                        break;
                    case HomingMethods.FollowingErrorNegativeSpeedIndexPulse:
                        break;
                    case HomingMethods.CurrentThresholdPositiveSpeed:
                        aux = "This method starts the movement in a positive direction (to the right n the figure) until a mechanical limit is detected. The system considers that a mechanical limit has been reached when the Torque actual value exceed the Torque limit of the Homing extra parameters register.\nThe whole homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.CurrentThresholdNegativeSpeed:
                        aux = "This method starts the movement in a negative direction (to the left in the figure) until a mechanical limit is detected. The system considers that a mechanical limit has been reached when the Torque actual value exceed the Torque limit of the Homing extra parameters register.\nThe whole homing process should be done within the time specified by the Homing timeout register, otherwise the Homing processis aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.CurrentThresholdPositiveSpeedIndexPulse:
                        aux = "This method starts the movement in a positive direction (to the right in the figure) until a mechanical limit is detected. The home position is the first index pulse to the left of this position. The system considers that a mechanical limit has been reached when the Torque actual value exceed the Torque limit of the Homing extra parameters register.\nThe whole homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.CurrentThresholdNegativeSpeedIndexPulse:
                        aux = "This method starts the movement in a negative direction (to the left in the figure) until a mechanical limit is detected. The home position is the first index pulse to the right of this position. The system considers that a mechanical limit has been reached when the Torque actual value exceed the Torque limit of the Homing extra parameters register.\nThe whole homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.NoHoming:
                        break;
                    case HomingMethods.NegativeLimitSwitch:
                        aux = "This method starts the movement in a negative direction (to the left in the figure). The home position is the first index pulse to the right of the position where the negative limit switch is inactive.";
                        break;
                    case HomingMethods.PositiveLimitSwitch:
                        aux = "This method starts the movement in a positive direction (to the right in the figure). The home position is the first index pulse to the left of the position where the positive limit switch is inactive.";
                        break;
                    case HomingMethods.HomeSwitchNegativeSpeedPositiveSwitch:
                        // The four HomeSwitch…Switch methods below share this one text, so
                        // switching among them still raises HomingMethodDescription but shows the
                        // same words.
                        aux = "By using these methods, the initial movement direction depends on the state of the home switch. The home position is the first index pulse to the left or right of the position where the home switch changes status.";
                        break;
                    case HomingMethods.HomeSwitchPositiveSpeedPositiveSwitch:
                        aux = "By using these methods, the initial movement direction depends on the state of the home switch. The home position is the first index pulse to the left or right of the position where the home switch changes status.";
                        break;
                    case HomingMethods.HomeSwitchPositiveSpeedNegativeSwitch:
                        aux = "By using these methods, the initial movement direction depends on the state of the home switch. The home position is the first index pulse to the left or right of the position where the home switch changes status.";
                        break;
                    case HomingMethods.HomeSwitchNegativeSpeedNegativeSwitch:
                        aux = "By using these methods, the initial movement direction depends on the state of the home switch. The home position is the first index pulse to the left or right of the position where the home switch changes status.";
                        break;
                    case HomingMethods.HomeSwitchPositiveLimit1:
                        break;
                    case HomingMethods.HomeSwitchPositiveLimit2:
                        break;
                    case HomingMethods.HomeSwitchPositiveLimit3:
                        break;
                    case HomingMethods.HomeSwitchPositiveLimit4:
                        break;
                    case HomingMethods.HomeSwitchNegativeLimit1:
                        break;
                    case HomingMethods.HomeSwitchNegativeLimit2:
                        break;
                    case HomingMethods.HomeSwitchNegativeLimit3:
                        break;
                    case HomingMethods.HomeSwitchNegativeLimit4:
                        break;
                    case HomingMethods.Reserved15:
                        break;
                    case HomingMethods.Reserved16:
                        break;
                    case HomingMethods.NegativeLimitSwitchOnly:
                        aux = "This method is similar to method 1, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.PositiveLimitSwitchOnly:
                        aux = "This method is similar to method 2, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    // The …SwitchOnly methods reuse their texts in pairs: the two
                    // PositiveSwitchOnly home methods share one, and the two NegativeSwitchOnly
                    // ones share another.
                    case HomingMethods.HomeSwitchNegativeSpeedPositiveSwitchOnly:
                        aux = "These methods are similar to methods 3 and 4, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.HomeSwitchPositiveSpeedPositiveSwitchOnly:
                        aux = "These methods are similar to methods 3 and 4, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.HomeSwitchPositiveSpeedNegativeSwitchOnly:
                        aux = "These methods are similar to methods 5 and 6, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.HomeSwitchNegativeSpeedNegativeSwitchOnly:
                        aux = "These methods are similar to methods 5 and 6, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.HomeSwitchPositiveLimit1NoIndex:
                        break;
                    case HomingMethods.HomeSwitchPositiveLimit2NoIndex:
                        break;
                    case HomingMethods.HomeSwitchPositiveLimit3NoIndex:
                        break;
                    case HomingMethods.HomeSwitchPositiveLimit4NoIndex:
                        break;
                    case HomingMethods.HomeSwitchNegativeLimit1NoIndex:
                        break;
                    case HomingMethods.HomeSwitchNegativeLimit2NoIndex:
                        break;
                    case HomingMethods.HomeSwitchNegativeLimit3NoIndex:
                        break;
                    case HomingMethods.HomeSwitchNegativeLimit4NoIndex:
                        break;
                    case HomingMethods.Reserved31:
                        break;
                    case HomingMethods.Reserved32:
                        break;
                    case HomingMethods.IndexPulseNegative:
                        // IndexPulseNegative and IndexPulsePositive return identical text, which
                        // describes both directions.
                        aux = "By using methods 33 and 34, the homing direction is negative or positive respectively. The home position will be the first index pulse found in the selected direction.\nThe homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.IndexPulsePositive:
                        aux = "By using methods 33 and 34, the homing direction is negative or positive respectively. The home position will be the first index pulse found in the selected direction.\nThe homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.HomePosition:
                        aux = "In method 35, the current position will be used as home position.";
                        break;
                }

                return aux;
            }
        }

        //Controller units
        public string PositionUnits
        {
            // Unit labels and integer flags are read live from the controller's converter each
            // time; UpdateParameterValues re-raises all eight together.
            get { return _myMC.UnitsConverter.PositionUnit; }
        }
        public bool IsIntegerPosition
        {
            get { return _myMC.UnitsConverter.IsIntegerPosition(); }
        }  
        public string VelocityUnits
        {
            get { return _myMC.UnitsConverter.VelocityUnit; }
        }
        public bool IsIntegerVelocity
        {
            get { return _myMC.UnitsConverter.IsIntegerVelocity(); }
        }
        public string AccelerationUnits
        {
            get { return _myMC.UnitsConverter.AccelerationUnit; }
        }
        public bool IsIntegerAcceleration
        {
            get { return _myMC.UnitsConverter.IsIntegerAcceleration(); }
        }
        public string TorqueUnits
        {
            // The torque label is the one unit obtained through a static helper that is given the
            // whole controller, instead of a property of _myMC.UnitsConverter.
            get { return UnitsConverter.GetTorqueUnits(_myMC); }
        }
        public bool IsIntegerTorque
        {
            get { return _myMC.UnitsConverter.IsIntegerTorque(); }
        }
        #endregion


        #region IO related properties        
        public Visibility IsPositiveModeVisibility
        {
            // Collapsed unless SettingsHoming reports that the selected method uses the positive
            // switch. Because it reads HomingMethod, _settings_PropertyChanged re-raises it on
            // every method change.
            get { return !SettingsHoming.HomingMethodUsesPositiveSwitch(HomingMethod) ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility IsPositiveSwitchConfiguredVisibility
        {
            get
            {
                // Visible when no "positive limit not configured" warning exists; the negative and
                // home switch properties below apply the same rule to their own warnings.
                return _myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.PositiveSwitchNotConfiguredToAnyGPI).Count() == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public string PositiveSwitchWarningMessage
        {
            // The text and image use the same MessageContent value that
            // IsPositiveSwitchConfiguredVisibility searches for, so a warning and its condition
            // stay paired.
            get { return MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MessageContent.PositiveSwitchNotConfiguredToAnyGPI); }
        }
        public string PositiveSwitchWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.PositiveSwitchNotConfiguredToAnyGPI); }
        }
        public string PositiveSwitch
        {
            // Looks up the GPI index the controller maps to the positive switch, then turns that
            // index into display text through SettingsIO.
            get { return SettingsIO.GetSwitchValueFromIndex(SettingsIO.GetGPIMappingParameterIndex(_myMC, GPIMappingParameter.PositiveSwitch)); }
        }
       
        public Visibility IsNegativeModeVisibility
        {
            // Negative-switch counterpart of IsPositiveModeVisibility, driven by
            // HomingMethodUsesNegativeSwitch.
            get { return !SettingsHoming.HomingMethodUsesNegativeSwitch(HomingMethod) ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility IsNegativeSwitchConfiguredVisibility
        {
            get
            {
                return _myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.NegativeSwitchNotConfiguredToAnyGPI).Count() == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public string NegativeSwitchWarningMessage
        {
            // Paired with the NegativeSwitchNotConfiguredToAnyGPI check in
            // IsNegativeSwitchConfiguredVisibility.
            get { return MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MessageContent.NegativeSwitchNotConfiguredToAnyGPI); }
        }
        public string NegativeSwitchWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.NegativeSwitchNotConfiguredToAnyGPI); }
        }
        public string NegativeSwitch
        {
            // Same GPI lookup as PositiveSwitch, for the negative switch mapping.
            get { return SettingsIO.GetSwitchValueFromIndex(SettingsIO.GetGPIMappingParameterIndex(_myMC, GPIMappingParameter.NegativeSwitch)); }
        }

        public Visibility IsHomeModeVisibility
        {
            // Home-switch counterpart. UpdateParameterVisibilities raises all three mode
            // visibilities together.
            get { return !SettingsHoming.HomingMethodUsesHomeSwitch(HomingMethod) ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility IsHomeSwitchConfiguredVisibility
        {
            get
            {
                return _myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.HomeSwitchNotConfiguredToAnyGPI).Count() == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public string HomeSwitchWarningMessage
        {
            get { return MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MessageContent.HomeSwitchNotConfiguredToAnyGPI); }
        }
        public string HomeSwitchWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.HomeSwitchNotConfiguredToAnyGPI); }
        }
        public string HomeSwitch
        {
            // Same GPI lookup as PositiveSwitch, for the home switch mapping.
            get { return SettingsIO.GetSwitchValueFromIndex(SettingsIO.GetGPIMappingParameterIndex(_myMC, GPIMappingParameter.HomeSwitch)); }
        }

        public Visibility IsHomingIndexPulseWarningVisibility
        {
            get
            {
                // Opposite sense to the switch checks: this one is visible only when an index
                // pulse warning is present.
                return _myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.NoDigitalEncoderWithIndexPulseConfigured).Count() > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public string HomingIndexPulseWarningMessage
        {
            // The message and image use the index pulse MessageContent that
            // IsHomingIndexPulseWarningVisibility checks.
            get { return MCManager.ViewModels.ViewHelpers.EnumExtender.GetLocalizedDescription(MessageContent.NoDigitalEncoderWithIndexPulseConfigured); }
        }
        public string HomingIndexPulseWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.NoDigitalEncoderWithIndexPulseConfigured); }
        }
        #endregion


        #region Navigation

        public string IOResume
        {
            get
            {
                // Summary text for the IO category of this controller. It is computed on read and
                // is not re-raised by the update methods here.
                return CategoryHelper.GetResumeCategoryInfo(MCManager.Models.Category.IO, _myMC);
            }
        }
        public string IOImage
        {
            get { return (string)ImageConverter.Convert(null, null, "io_24.png", null); }
        }

        public string ActuatorResume
        {
            get
            {
                // Same summary lookup, for the actuator category.
                return CategoryHelper.GetResumeCategoryInfo(MCManager.Models.Category.Actuator, _myMC);
            }
        }
        public string ActuatorImage
        {
            get { return (string)ImageConverter.Convert(null, null, "actuator_24.png", null); }
        }

        #endregion


        #region INavigationAware & IRegionMemberLifetime implementation

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true accepts any navigation request for this view, whatever its ID.
            // OnNavigatedTo therefore reloads the controller from the parameter each time instead
            // of relying on the previous one.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is loaded, _homing stays null and any binding that
            // reads a homing property will throw.
            if (navigationContext.Parameters["ID"] != null)
            {
                var id = navigationContext.Parameters["ID"];

                // The same ID value is stored as the current drive name on the global
                // MCManagerClass instance and then used as the controller lookup key.
                MCManager.Models.MCManagerClass.Instance.CurrentDriveInfo.Name = id;

                // The subscriptions that follow dereference the result, so the ID must name a
                // controller that is online.
                _myMC = MCManager.Models.MCManagerClass.Instance.getOnlineMCByName(id);
                // Unsubscribing before subscribing keeps a single handler attached when the page
                // is reached again for the same controller, so each units change raises one
                // refresh, not one per visit.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // Same unsubscribe-then-subscribe pattern as the units converter, so a repeated
                // visit never stacks warning handlers.
                _myMC.ConfigHelper.Warnings.CollectionChanged -= Warnings_CollectionChanged;
                _myMC.ConfigHelper.Warnings.CollectionChanged += Warnings_CollectionChanged;

                // GetParameters must run before anything reads a property: every value and colour
                // getter dereferences _homing and _homingSynch, which are null until this call
                // attaches them.
                GetParameters();                

                // Plain assignment replaces whatever delegates another page left on the singleton
                // toolbar, so only the page last navigated to reacts to read and write
                // completions.
                MCManager.Models.Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                MCManager.Models.Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                // The model is refreshed from the dictionary after the toolbar delegates are set,
                // then AfterReadWriteParameters raises every notification again, so bindings see
                // the values produced by this update and not the ones read inside GetParameters.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(MCManager.Models.Category.Homing, _myMC);
                
                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // _myMC may still be null if the page was left without ever receiving an "ID", so
            // every use of it is guarded here.
            if (_myMC != null)
            {
                // Values are copied back to the dictionary and the tree's not-synchronised marker
                // is refreshed only while the connection is up.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(MCManager.Models.Category.Homing, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(MCManager.Models.Category.Homing, _myMC), _myMC);
                }

                // Handlers are removed even after a lost connection, so the controller's converter
                // and warning list keep no reference to this instance.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;                
                _myMC.ConfigHelper.Warnings.CollectionChanged -= Warnings_CollectionChanged;
            }

            // The toolbar delegates are cleared unconditionally so a later read or write never
            // calls back into this page once it is gone.
            MCManager.Models.Toolbar.Instance.AfterReadParametersDelegate = null;
            MCManager.Models.Toolbar.Instance.AfterWriteParametersDelegate = null;
            
            // Detaching from the settings objects last means no property change from the shared
            // models reaches this instance after it leaves the region.
            ResetLocalModelSettingsVariables();
        }


        /// <summary>
        /// Returning false makes the region drop this view when navigating away, so a new instance
        /// and a fresh OnNavigatedTo run on every visit.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }
        #endregion


        #region Other methods
        /// <summary>
        /// Order is values, then visibilities, then colours. Toolbar read and write completions
        /// call this so the page reflects the drive afterwards.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateParameterVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// Shared handler for both the edited and the synchronised settings. It relies on this
        /// class exposing a property with the same name as each model property and a matching
        /// "&lt;name&gt;Color" brush, e.g. a change to "TorqueLimit" refreshes TorqueLimit and
        /// TorqueLimitColor.
        /// </summary>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raised for changes in either copy. An edit in _homing and a change in _homingSynch
            // both refresh the value and its colour, since the colour depends on both.
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");

            // A new method changes the picture, video and text and which switch rows apply, so
            // those are refreshed too.
            if (e.PropertyName == "HomingMethod")
            {
                OnPropertyChanged("HomingImage");
                // The expression overload takes the name "HomingVideo" from the lambda, with the
                // same effect as the string form used on the neighbouring lines.
                this.OnPropertyChanged(() => HomingVideo);
                OnPropertyChanged("HomingMethodDescription");
                UpdateParameterVisibilities();                
            }
        }

        private void Warnings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Warnings drive the switch and index pulse visibilities, so any change to the
            // collection re-evaluates them.
            UpdateParameterVisibilities();
        }

        /// <summary>
        /// Unit changes re-raise the converted values and unit labels; skipped while the connection
        /// is lost.
        /// </summary>
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Colours are not raised here: they compare stored drive-unit values, which this
            // handler does not change.
            if (_myMC != null)
                if (!_myMC.ConnectionLost)
                    UpdateParameterValues();
        }
        #endregion

        #region Commands

        /// <summary>
        /// Public getter and setter; the constructor assigns it once, wired to OnIONavigate.
        /// </summary>
        public ICommand IONavigationCommand { set; get; }

        /// <summary>
        /// Keeps the current controller's type and object id and swaps only the page, then selects
        /// the matching tree node so the tree follows the navigation.
        /// </summary>
        public void OnIONavigate(object arg)
        {
            MCManager.Models.NavigationInfo newnavInfo = new MCManager.Models.NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(MCManager.Models.Category.IO)
            };

            // Navigation is requested first, and the IO node is selected afterwards. Both go
            // through the singleton tree, and the node path is built from the same controller.
            MCManager.Models.Tree.Instance.RequestNavigate(newnavInfo);
            MCManager.Models.Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(MCManager.Models.Category.IO, _myMC));
        }

        /// <summary>
        /// Actuator counterpart of IONavigationCommand, wired to OnActuatorNavigate in the
        /// constructor.
        /// </summary>
        public ICommand ActuatorNavigationCommand { set; get; }

        /// <summary>
        /// Same steps as OnIONavigate, with the Actuator category used for both the page URI and
        /// the tree node path.
        /// </summary>
        public void OnActuatorNavigate(object arg)
        {
            MCManager.Models.NavigationInfo newnavInfo = new MCManager.Models.NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(MCManager.Models.Category.Actuator)
            };

            MCManager.Models.Tree.Instance.RequestNavigate(newnavInfo);
            MCManager.Models.Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(MCManager.Models.Category.Actuator, _myMC));
        }

        #endregion

        #region Model values update

        /// <summary>
        /// Detaches from both settings objects before nulling them, so the shared models keep no
        /// reference to this view model. Safe to call when they are already null, as in the
        /// constructor.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (_homing != null)
            {
                _homing.PropertyChanged -= _settings_PropertyChanged;
            }            
            if (_homingSynch != null)
            {
                _homingSynch.PropertyChanged -= _settings_PropertyChanged;
            }          

            // After this, the value and colour getters cannot be read until GetParameters attaches
            // new objects.
            _homing = null;            
            _homingSynch = null;
        }

        private void UpdateParameterValues()
        {
            // Raises every value and unit label the page binds; colours and visibilities are
            // raised separately by AfterReadWriteParameters.
            OnPropertyChanged("HomingMethod");
            OnPropertyChanged("HomingMethodDescription");
            OnPropertyChanged("HomingOffset");
            OnPropertyChanged("HomingAcceleration");            
            // Timeout has no unit label or integer flag among these notifications, because it is
            // passed through unconverted.
            OnPropertyChanged("HomingTimeout");
            OnPropertyChanged("SpeedSwitchSearch");
            OnPropertyChanged("SpeedIndexSearch");
            OnPropertyChanged("TorqueLimit");
            // Image and video follow HomingMethod, so they are raised along with the values.
            OnPropertyChanged("HomingImage");
            this.OnPropertyChanged(() => HomingVideo);
            OnPropertyChanged("PositionUnits");
            OnPropertyChanged("IsIntegerPosition");
            OnPropertyChanged("VelocityUnits");
            OnPropertyChanged("IsIntegerVelocity");
            OnPropertyChanged("AccelerationUnits");
            OnPropertyChanged("IsIntegerAcceleration");
            OnPropertyChanged("TorqueUnits");
            OnPropertyChanged("IsIntegerTorque");       
        }

        /// <summary>
        /// Mode visibilities depend on HomingMethod and the configured ones on the warning list;
        /// both groups are raised whichever of the two caused the call.
        /// </summary>
        private void UpdateParameterVisibilities()
        {
            OnPropertyChanged("IsPositiveModeVisibility");
            OnPropertyChanged("IsNegativeModeVisibility");
            OnPropertyChanged("IsHomeModeVisibility");
            //IO related properties
            OnPropertyChanged("IsPositiveSwitchConfiguredVisibility");
            OnPropertyChanged("IsNegativeSwitchConfiguredVisibility");
            OnPropertyChanged("IsHomeSwitchConfiguredVisibility");
            OnPropertyChanged("IsHomingIndexPulseWarningVisibility");            
        }

        /// <summary>
        /// Each name is a value property plus "Color", the same pattern _settings_PropertyChanged
        /// builds. A new setting needs its value raised in UpdateParameterValues and its colour
        /// here.
        /// </summary>
        private void UpdateParameterColors()
        {
            OnPropertyChanged("HomingMethodColor");
            OnPropertyChanged("HomingOffsetColor");
            OnPropertyChanged("HomingAccelerationColor");            
            OnPropertyChanged("HomingTimeoutColor");
            OnPropertyChanged("SpeedSwitchSearchColor");
            OnPropertyChanged("SpeedIndexSearchColor");
            OnPropertyChanged("TorqueLimitColor");
        }

        /// <summary>
        /// _homing is the editable copy and _homingSynch the copy matching the drive; every "Color"
        /// getter compares the two. Any exception is reported to the user instead of propagating,
        /// which leaves either field possibly null.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // Bound edits go to whatever object ConfigHelper.HomingSettings returns. The view
                // model keeps that reference until ResetLocalModelSettingsVariables drops it.
                _homing = _myMC.ConfigHelper.HomingSettings;
                // Paired with the removal in ResetLocalModelSettingsVariables; the same handler is
                // added to _homingSynch below, so both copies feed one handler.
                _homing.PropertyChanged += _settings_PropertyChanged;

                _homingSynch = _myMC.ConfigHelperSync.HomingSettings;
                _homingSynch.PropertyChanged += _settings_PropertyChanged;

                // Raises everything once both fields are set. OnNavigatedTo raises it again after
                // the dictionary update.
                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                // Only the message is shown. OnNavigatedTo then goes on to set the toolbar
                // delegates and update the model, whatever happened here.
                MCManager.Models.MCManagerClass.ShowError(ex.Message);
            }
        }
        #endregion
    }
}
