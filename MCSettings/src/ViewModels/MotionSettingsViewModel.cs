/*
 * Backs a motion settings page for one connected controller, picked by the "ID" navigation
 * parameter. OnNavigatedTo binds four settings objects: editable and synced copies of the motion
 * settings and of the loop configuration. Bindable properties read and write the editable copies.
 * Each matching Color property compares the editable copy with the synced one, and many read-only
 * flags and labels shape a block diagram from MotionParametersHelper answers and the operation
 * mode. Change events from the settings objects, the units converter, motor settings and toolbar
 * read/write callbacks are turned into PropertyChanged notifications. OnNavigatedFrom stores the
 * edits back and drops every subscription.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using ResourceNames = MCManager.ResourceNames;

#endregion // Using Directives

namespace MCSettings.ViewModels
{
    /// <summary>
    /// KeepAlive returns false, so the region drops this instance once it is navigated away from.
    /// Each visit then relies on OnNavigatedTo to fill the fields again.
    /// </summary>
    public class MotionSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Constructor


        /// <summary>
        /// Most getters below dereference _myMC, _motion or _loopsConfig, so they only give values
        /// after OnNavigatedTo has set those fields. Here the reset only clears fields that are
        /// still null, and the nine commands are bound to handlers that build tree navigation
        /// requests.
        /// </summary>
        public MotionSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            ResetLocalModelSettingsVariables();

            NavigateLimits = new DelegateCommand<object>(OnLimitsNavigate);
            NavigateTargetsSource = new DelegateCommand<object>(OnTargetSourceNavigate);
            NavigateProfiler = new DelegateCommand<object>(OnProfilerNavigate);
            NavigateThresholds = new DelegateCommand<object>(OnThresholdsNavigate);
            NavigatePositionControl = new DelegateCommand<object>(OnPositionControlNavigate);
            NavigateVelocityControl = new DelegateCommand<object>(OnVelocityControlNavigate);
            NavigateTorqueControl = new DelegateCommand<object>(OnTorqueControlNavigate);
            NavigateFeedbacks = new DelegateCommand<object>(OnFeedbacksNavigate);
            NavigateCommutation = new DelegateCommand<object>(OnCommutationNavigate);
        }

        #endregion // Constructor

        #region Public Properties

        /// <summary>
        /// Collapsed rather than Hidden, so the links take no layout space when section links are
        /// unavailable.
        /// </summary>
        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public string HeaderImage
        {
            get {
                // The shared image converter is called with only its parameter set to a file name,
                // and its result is cast to a string path; value, target type and culture are
                // passed as null.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "motion_48.png", null);
            }
        }

        public string InfoImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null);
            }
        }

        public string CyclicWarningImage
        {
            get
            {
                // The image and the message below both come from the same message content value:
                // the image from its severity, the text from its localized description. Both are
                // re-raised whenever the operation mode changes.
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.CYCLIC_CONFIGURATION_WARNING);
            }
        }

        public string CyclicWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.CYCLIC_CONFIGURATION_WARNING);
            }
        }

        public bool OnlyAppliesTargetsSource
        {
            get
            {
                // True only when the target source block is configurable and none of thresholds,
                // profiler or limits are. For example, if target source and profiler are both
                // configurable, this is false. That in turn makes
                // MustLinkProfilerWithTorqueControl and
                // ProfilerConnectsDirectlyWithPositionControl false.
                return MotionParametersHelper.IsTargetsSourceConfigurable(_myMC) && !MotionParametersHelper.AreThresholdsConfigurable(_myMC) && !MotionParametersHelper.IsProfilerConfigurable(_myMC) && !MotionParametersHelper.AreLimitsConfigurable(_myMC);
            }
        }

        /// <summary>
        /// These Is...Configurable flags hold no state and ask MotionParametersHelper on every
        /// read. The view only sees new answers when PropertyChanged is raised for their names,
        /// which _settings_PropertyChanged and UpdateParameterValues do.
        /// </summary>
        public bool IsThresholdsConfigurable
        {
            get {
                return MotionParametersHelper.AreThresholdsConfigurable(_myMC);
            }
        }

        public bool IsProfilerConfigurable
        {
            get
            {
                return MotionParametersHelper.IsProfilerConfigurable(_myMC);
            }
        }

        public bool IsLimitsConfigurable
        {
            get
            {
                return MotionParametersHelper.AreLimitsConfigurable(_myMC);
            }
        }

        public bool IsPositionControlConfigurable
        {
            get {

                return MotionParametersHelper.IsPositionLoopConfigurable(_myMC);    
            }
        }

        public bool IsVelocityControlConfigurable
        {
            get
            {
                return MotionParametersHelper.IsVelocityLoopConfigurable(_myMC);
            }
        }

        public bool IsTorqueControlConfigurable
        {
            get {

                return MotionParametersHelper.IsTorqueLoopConfigurable(_myMC);     
            }
        }

        public bool IsTorqueLoopEnableConfigurable
        {
            get {

                return MotionParametersHelper.IsTorqueLoopEnableConfigurable(_myMC);   
            }
        }

        public bool IsUsePositionLoopForVelocityModesConfigurable
        {
            get
            {
                return MotionParametersHelper.IsUsePositionLoopForVelocityModesConfigurable(_myMC);
            }
        }
        
        public bool MustAppearPositionControl
        {
            get {
                // Uses CouldPositionControlBeConfigurable, a separate helper question from
                // IsPositionLoopConfigurable. The position block can therefore be shown even when
                // its loop is not configurable right now.
                return MotionParametersHelper.CouldPositionControlBeConfigurable(_myMC);
            }
        }
        
        public bool ProfilerConnectsDirectlyWithPositionControl
        {
            get
            {
                // Example: the use-position-loop selector is not configurable, the page is not
                // target-source-only, and the position loop is configurable; then the profiler
                // links straight to position control. If the selector is configurable, this is
                // false whatever the loops say.
                return (!MotionParametersHelper.IsUsePositionLoopForVelocityModesConfigurable(_myMC)) && !OnlyAppliesTargetsSource && (MotionParametersHelper.IsPositionLoopConfigurable(_myMC) || MotionParametersHelper.IsVelocityLoopConfigurable(_myMC));
            }
        }
        
        public bool MustLinkProfilerWithTorqueControl
        {
            get {
                // The profiler goes straight to torque control only when no position control block
                // is drawn and the page shows more than the target source alone.
                return !MustAppearPositionControl && !OnlyAppliesTargetsSource;
            }
        }
        
        public bool IsCommutationConfigurableInMotion
        {
            get {
                // Reads the motor type from the motor settings, not from the motion settings. That
                // is why MotorSettings_PropertyChanged re-raises this flag when MotorType changes.
                return (_motion.OperationMode == OperationMode.OpenLoopVector) && SettingsMotor.IsBrushless(_myMC.ConfigHelper.MotorSettings.MotorType);
            }
        }

        public bool IsTargetFrequencyObtainedFromTargetSource
        {
            get
            {
                // Same test as IsCommutationConfigurableInMotion, but for OpenLoopScalar. A
                // brushless motor in OpenLoopScalar takes its target frequency from the target
                // source block.
                return (_motion.OperationMode == OperationMode.OpenLoopScalar) && SettingsMotor.IsBrushless(_myMC.ConfigHelper.MotorSettings.MotorType);
            }
        }

        public bool IsLimitConnectedToInternalProfile
        {
            get {

                // Limits hook onto the internal profile only when the limits block exists without
                // a profiler. Example: profiler not configurable and limits configurable gives
                // true.
                return (!IsProfilerConfigurable && IsLimitsConfigurable);    
            }
        }

        public bool IsTargetSourceConfigurable
        {
            get
            {
                return (MotionParametersHelper.IsTargetsSourceConfigurable(_myMC));
            }
        }
       
        public bool ThresholdsUsesMotionDemandValue
        {
            get {
                // Reads the operation mode through _myMC.ConfigHelper.MotionSettings, the same
                // object GetParameters stores in _motion. In ProfileVelocity this is false even
                // when thresholds are configurable.
                return MotionParametersHelper.AreThresholdsConfigurable(_myMC) && _myMC.ConfigHelper.MotionSettings.OperationMode != OperationMode.ProfileVelocity;
            }
        }

        public bool IsTargetSourceConnectedToThresholds
        {
            get {
                // The link between target source and thresholds is drawn only when both blocks are
                // present.
                return (IsThresholdsConfigurable && IsTargetSourceConfigurable);
            }
        }
        
        public bool IsPositionActualLinkAvailableFromFeedbacksToPositionControlInVelocityModes
        {
            get {
                // The position-actual link from feedbacks in velocity modes needs both a
                // configurable position loop and the use-position-loop selector.
                return (IsPositionControlConfigurable && IsUsePositionLoopForVelocityModesConfigurable);
            }
        }
        
        public bool MustAppearAuxLinkBetweenFeedbacksAndPositionControl
        {
            get {
                // The auxiliary feedback link takes over when the position block is drawn but the
                // use-position-loop selector is not configurable. It is therefore mutually
                // exclusive with that selector being configurable.
                return (!IsUsePositionLoopForVelocityModesConfigurable && MustAppearPositionControl);
            }
        }


        #endregion

        #region Resumes

        public string TargetSourceResume
        {
            get {
                // Each resume property returns CategoryHelper's summary text for one category of
                // the current controller. Some page names differ from their categories: target
                // source maps to CommandSource, torque control to CurrentLoop, and actuator to
                // Actuator, which the feedbacks command also opens.
                return CategoryHelper.GetResumeCategoryInfo(Category.CommandSource, _myMC);
            }
        }

        public string LimitsResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.MotionLimits, _myMC);
            }
        }

        public string ThresholdsResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.MotionThresholds, _myMC);
            }
        }

        public string CommutationResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.Commutation, _myMC);
            }
        }

        public string ProfilerResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.Profiler, _myMC);
            }
        }

        public string TorqueControlResume
        {
            get
            {
                // Torque control text comes from the CurrentLoop category.
                return CategoryHelper.GetResumeCategoryInfo(Category.CurrentLoop, _myMC);
            }
        }

        public string PositionControlResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.PositionLoop, _myMC);
            }
        }

        public string VelocityControlResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.VelocityLoop, _myMC);
            }
        }

        public string ActuatorResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.Actuator, _myMC);
            }
        }
        #endregion //Resumes

        #region Diagram TextBlock

        public string MotionDemandsText
        {
            get
            {
                // Groups the operation modes into position, velocity and torque families.
                // OpenLoopVector and any mode not listed, such as OpenLoopScalar, get the generic
                // "motion demand".
                switch (_motion.OperationMode)
                {
                    case OperationMode.OpenLoopVector:                   
                        return "motion demand";
                    case OperationMode.ProfilePosition:
                    case OperationMode.InterpolatedPosition:                    
                    case OperationMode.CyclicSyncPosition:
                        return "position demand";                 
                    case OperationMode.ProfileVelocity:   
                    case OperationMode.Velocity:
                    case OperationMode.CyclicSyncVelocity:
                         return "velocity demand";
                    case OperationMode.ProfileTorque:
                    case OperationMode.CyclicSyncTorque:
                        return "torque demand";
                    default:  //For VOLTAGE_DEMAND
                        return "motion demand";
                }               
            }
        }
        
        public string TargetMotionText
        {
            get
            {
                // Same grouping as MotionDemandsText. Both OpenLoopVector and unlisted modes label
                // the target as a voltage.
                switch (_motion.OperationMode)
                {
                    case OperationMode.OpenLoopVector:
                        return "target voltage";
                    case OperationMode.ProfilePosition:
                    case OperationMode.InterpolatedPosition:
                    case OperationMode.CyclicSyncPosition:
                        return "target position";                  
                    case OperationMode.ProfileVelocity:
                    case OperationMode.Velocity:
                    case OperationMode.CyclicSyncVelocity:
                        return "target velocity";
                    case OperationMode.ProfileTorque:
                    case OperationMode.CyclicSyncTorque:
                        return "target torque";                   
                    default:  //For VOLTAGE_DEMAND
                        return "target voltage";
                }
            }
        }


        /*
         * Text associated to the textbox before the drawing of the velocity/position control selection
         */
        public string MotionDemandsBeforeSelectorText
        {
            get
            {
                // Differs from MotionDemandsText only for the three velocity modes. There the
                // selector string must equal "Yes" exactly, case-sensitive, to switch the label.
                // Example: ProfileVelocity with "Yes" gives "position demand", while "yes", "No"
                // or null give "velocity demand". This is why the label is re-raised when
                // VelocityModeUsePositionLoopValue changes.
                switch (_motion.OperationMode)
                {
                    case OperationMode.OpenLoopVector:
                        return "motion demand";
                    case OperationMode.ProfilePosition:
                    case OperationMode.InterpolatedPosition:
                    case OperationMode.CyclicSyncPosition:
                        return "position demand";
                    case OperationMode.ProfileVelocity:
                    case OperationMode.Velocity:
                    case OperationMode.CyclicSyncVelocity:
                        if (_loopsConfig.VelocityModeUsePositionLoopValue == "Yes")
                        {
                            return "position demand";
                        }
                        else
                        {
                            return "velocity demand";
                        }
                    case OperationMode.ProfileTorque:
                    case OperationMode.CyclicSyncTorque:
                        return "torque demand";
                    default:  //For VOLTAGE_DEMAND
                        return "motion demand";
                }
            }
        }

        /*
         * Text associated to the AuxiliaryLinkTextBlock, it shows either position or velocity actual value depending of the mode
         */
        public string MotionActualText
        {
            get
            {
                // Mirrors the mode grouping of MotionDemandsText, giving the matching "actual"
                // label for the auxiliary feedback link.
                switch (_motion.OperationMode)
                {
                    case OperationMode.OpenLoopVector:
                       return "motion actual";
                    case OperationMode.ProfilePosition:
                    case OperationMode.InterpolatedPosition:
                    case OperationMode.CyclicSyncPosition:
                        return "position actual";
                    case OperationMode.ProfileVelocity:
                    case OperationMode.Velocity:
                    case OperationMode.CyclicSyncVelocity:
                        return "velocity actual";
                    case OperationMode.ProfileTorque:
                    case OperationMode.CyclicSyncTorque:
                        return "torque actual";
                    default: //For VOLTAGE_DEMAND
                        return "motion actual";
                }
            }
        }

        /*
         * Text associated to the textbox before the drawing of the torque control
         */
        public string DemandBeforeTorqueControlText
        {
            get
            {
                // Depends only on the torque loop enable string, not on the operation mode. Any
                // value other than exactly "Yes" labels the input as motor voltage demand.
                if (_loopsConfig.EnableTorqueLoopValue == "Yes")
                {
                    return "torque demand";
                }
                else
                {
                    return "motor voltage demand";
                }
            }
        }

        #endregion //Diagram TextBlock

        #region Motion Parameters

        public OperationMode OperationMode
        {
            get
            { return _motion.OperationMode; }

            // Writes into the editable settings object and raises the mode, its color and the two
            // visibilities that depend on it. The longer list of diagram flags is re-raised by
            // _settings_PropertyChanged when the settings object itself reports an OperationMode
            // change.
            set
            {
                _motion.OperationMode = value;
                OnPropertyChanged("OperationMode");
                OnPropertyChanged("OperationModeColor");
                OnPropertyChanged("AdditionalCyclicSettingsVisibility");
                OnPropertyChanged("AdditionalInterpolatedPositionSettingsVisibility");
            }
        }

        public Brush OperationModeColor
        {
            get
            {
                // Color rule shared by every ...Color property: it compares the editable copy from
                // ConfigHelper with the synced copy from ConfigHelperSync. Example: selecting
                // CyclicSyncPosition while the synced copy holds ProfilePosition shows
                // ModifiedBrush until the copies match again. After a toolbar read or write,
                // AfterReadWriteParameters re-raises the colors.
                if (_motion.OperationMode != _motionSynch.OperationMode)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }
      
        public string SystemPolarity
        {
            get
            { return _motion.SystemPolarity; }

            set
            {
                _motion.SystemPolarity = value;
                OnPropertyChanged("SystemPolarity");
                OnPropertyChanged("SystemPolarityColor");
            }

        }

        public System.Collections.ObjectModel.ObservableCollection<string> SystemPolarityValues
        {
            get
            { return _motion.SystemPolarityValues; }
        }

        public Brush SystemPolarityColor
        {
            get
            {
                // String comparison is by value, so an equal string in both copies counts as
                // unmodified.
                if (_motion.SystemPolarity != _motionSynch.SystemPolarity)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        public byte InterpolationPeriod
        {
            get
            { return _motion.InterpolationPeriod; }

            // Stored as a byte, so the value stays within 0 to 255. Its color is re-raised
            // together with it.
            set
            {
                _motion.InterpolationPeriod = value;
                OnPropertyChanged("InterpolationPeriod");
                OnPropertyChanged("InterpolationPeriodColor");
            }
        }
        public Brush InterpolationPeriodColor
        {
            get
            {
                if (_motion.InterpolationPeriod != _motionSynch.InterpolationPeriod)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }


        public byte MaximumInterpolationTimePeriodValue
        {
            // 255 is the largest byte value, so the upper bound never rejects a storable period.
            // Only the minimum comes from the settings object.
            get { return 255; }
        }

        public byte MinimumInterpolationTimePeriodValue
        {
            get { return _motion.MinimumInterpolationTimePeriodValue; }
        }

        public System.Collections.ObjectModel.ObservableCollection<decimal> InterpolationPeriodIndexes
        {
            get
            { return _motion.InterpolationPeriodIndexes; }
        }

        public decimal InterpolationPeriodIndex
        {
            get
            { return _motion.InterpolationPeriodIndex; }

            set
            {
                _motion.InterpolationPeriodIndex = value;
                OnPropertyChanged("InterpolationPeriodIndex");
                OnPropertyChanged("InterpolationPeriodIndexColor");
            }
        }

        public Brush InterpolationPeriodIndexColor
        {
            get
            {
                // Decimal equality compares numeric value, so 1.0 and 1.00 count as the same and
                // show the base brush.
                if (_motion.InterpolationPeriodIndex != _motionSynch.InterpolationPeriodIndex)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public Visibility AdditionalCyclicSettingsVisibility
        {
            get
            {
                // Hidden keeps the space of the cyclic settings reserved, unlike Collapsed. The
                // layout around them stays in place when the mode toggles them.
                return _motion.CanConfigureCyclicSettings ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /*
         * Configuration parameters group
         */
        public BufferOrganization BufferOrganization
        {
            get
            { return _motion.BufferOrganization; }

            set
            {
                _motion.BufferOrganization = value;
                OnPropertyChanged("BufferOrganization");
                OnPropertyChanged("BufferOrganizationColor");
            }
        }

        public Brush BufferOrganizationColor
        {
            get
            {
                if (_motion.BufferOrganization != _motionSynch.BufferOrganization)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        public Visibility AdditionalInterpolatedPositionSettingsVisibility
        {
            get
            {
                // Also Hidden rather than Collapsed. It is re-raised with the operation mode,
                // since the settings object decides it from the current mode.
                return _motion.CanConfigureInterpolatedPositionSettings ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Deferred iterator: OperationModeValues is read when the caller enumerates, not when the
        /// method is called. A null list yields an empty sequence instead of failing.
        /// </summary>
        public IEnumerable<OperationMode> SupportedDriveModesGet()
        {
 
            if (_motion.OperationModeValues != null)
            {
                foreach (OperationMode mode in _motion.OperationModeValues)
                {
                    yield return mode;
                }
            }
        }


        #endregion // Motion Parameters
        #region Motion Loop Parameters

        public string EnableTorqueLoopValue
        {
            get
            { return _loopsConfig.EnableTorqueLoopValue; }

            // Besides the value and its color, raises the sync flag. Bindings that need a bool
            // instead of a brush can then react to the edit too.
            set
            {
                _loopsConfig.EnableTorqueLoopValue = value;
                OnPropertyChanged("EnableTorqueLoopValue");
                OnPropertyChanged("EnableTorqueLoopValueColor");
                OnPropertyChanged("IsEnableTorqueLoopValueSync");
            }
        }

        public bool IsEnableTorqueLoopValueSync
        {
            get
            {
                // Plain string equality between the editable and synced loop settings; two nulls
                // count as in sync.
                return _loopsConfig.EnableTorqueLoopValue == _loopsConfigSynch.EnableTorqueLoopValue;
            }
        }

        public Brush EnableTorqueLoopValueColor
        {
            get
            {
                if (_loopsConfig.EnableTorqueLoopValue != _loopsConfigSynch.EnableTorqueLoopValue)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> EnableTorqueLoopValues
        {
            get
            { return _loopsConfig.EnableTorqueLoopValues; }
        }

        public string VelocityModeUsePositionLoopValue
        {
            get
            { return _loopsConfig.VelocityModeUsePositionLoopValue; }

            set
            {
                // Changing this selector also changes MotionDemandsBeforeSelectorText and several
                // diagram flags. Those are re-raised by _settings_PropertyChanged when the loop
                // settings object reports the change.
                _loopsConfig.VelocityModeUsePositionLoopValue = value;
                OnPropertyChanged("VelocityModeUsePositionLoopValue");
                OnPropertyChanged("VelocityModeUsePositionLoopValueColor");
                OnPropertyChanged("IsVelocityModeUsePositionLoopValueSync");
            }
        }

        public bool IsVelocityModeUsePositionLoopValueSync
        {
            get
            {
                return _loopsConfig.VelocityModeUsePositionLoopValue == _loopsConfigSynch.VelocityModeUsePositionLoopValue;
            }
        }

        public Brush VelocityModeUsePositionLoopValueColor
        {
            get
            {
                if (_loopsConfig.VelocityModeUsePositionLoopValue != _loopsConfigSynch.VelocityModeUsePositionLoopValue)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> VelocityModeUsePositionLoopValues
        {
            get
            { return _loopsConfig.VelocityModeUsePositionLoopValues; }
        }

        public Visibility EnableVelocityVisibility
        {
            get {
                // Collapsed here, unlike the Hidden cyclic and interpolated settings, so the row
                // gives up its space when the loop settings object disallows the selector.
                return _loopsConfig.CanConfigureVelocityModeToUsePositionLoop ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion Motion loops parameters
        #region Common visibility properties

        public bool IsSystemPolarityAvailable
        {
            get
            {
                // Asked from MotionParametersHelper on every read, like the other configurability
                // flags.
                return MotionParametersHelper.IsSystemPolarityConfigurable(_myMC);
            }
        }

        #endregion Common Visibility

        #region INavigationAware Members

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Accepts every navigation request to this view, whatever its parameters.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is bound, and _myMC and the settings fields stay
            // null.
            if (navigationContext.Parameters["ID"] != null)
            {
                string DriveName = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = DriveName;
                // The drive name must match an online controller, because the lines below
                // dereference the result at once.
                _myMC = MCManagerClass.Instance.getOnlineMCByName(DriveName);

                // Removing before adding keeps one subscription even if this runs twice. A
                // delegate built from the same method and target equals the earlier one, and
                // removing an absent handler does nothing.
                _myMC.UnitsConverter.PropertyChanged -= new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);
                _myMC.UnitsConverter.PropertyChanged += new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);
                _myMC.ConfigHelper.MotorSettings.PropertyChanged -= new PropertyChangedEventHandler(MotorSettings_PropertyChanged);
                _myMC.ConfigHelper.MotorSettings.PropertyChanged += new PropertyChangedEventHandler(MotorSettings_PropertyChanged);

                // Binds the four settings objects and refreshes once. It must run before the
                // dictionary load below, so the settings objects are subscribed when that load
                // raises their events.
                GetParameters();

                // These are single delegate slots set by assignment, so this page replaces
                // whatever callback was there before. OnNavigatedFrom clears them again.
                Toolbar.Instance.AfterReadParametersDelegate = () => { AfterReadWriteParameters(); };
                Toolbar.Instance.AfterWriteParametersDelegate = () => { AfterReadWriteParameters(); };

                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Motion, _myMC);             //Loads from ApplicationModel to UI
                // A second refresh after the dictionary load, so every value, visibility and color
                // reflects what was just loaded.
                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // When OnNavigatedTo found no "ID", _myMC is null and only the toolbar slots and the
            // reset below run.
            if (_myMC != null)
            {
                /*
                 * Skip modifying if the drive is disconnecting
                 */
                if (!_myMC.ConnectionLost)
                {
                    // Copies the page's values into the application model before the tree node's
                    // not-synced marker is updated from it. Reversing the two would show the
                    // marker for the old values.
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Motion, _myMC);    //Store from UI to application model
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.Motion, _myMC), _myMC);
                }

                // Unsubscribes before the reset so the units converter and motor settings no
                // longer hold this instance through its handlers.
                _myMC.UnitsConverter.PropertyChanged -= new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);
                _myMC.ConfigHelper.MotorSettings.PropertyChanged -= new PropertyChangedEventHandler(MotorSettings_PropertyChanged);
            }

            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Also removes the four settings subscriptions. Otherwise those long-lived objects
            // would keep calling this discarded view model.
            ResetLocalModelSettingsVariables();
        }

        public bool KeepAlive
        {
            get { return false; }
        }
        #endregion

        #region Commands

        public ICommand NavigateLimits { get; set; }
        /// <summary>
        /// Each navigate handler follows the same steps. It builds a NavigationInfo with the
        /// controller's own type and object_id and the page URL of one category, asks the tree to
        /// navigate, then selects the matching node so the tree follows the page. The argument is
        /// ignored, and _myMC must already be set by OnNavigatedTo.
        /// </summary>
        public void OnLimitsNavigate(object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.MotionLimits)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.MotionLimits, _myMC));
        }

        public ICommand NavigateTargetsSource { get; set; }
        /// <summary>
        /// Target source opens the CommandSource category page.
        /// </summary>
        public void OnTargetSourceNavigate(object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.CommandSource)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.CommandSource, _myMC));
        }

        public ICommand NavigateProfiler { get; set; }
        public void OnProfilerNavigate(object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Profiler)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Profiler, _myMC));
        }

        public ICommand NavigateThresholds { get; set; }
        public void OnThresholdsNavigate(object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.MotionThresholds)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.MotionThresholds, _myMC));
        }

        public ICommand NavigatePositionControl { get; set; }
        public void OnPositionControlNavigate(object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.PositionLoop)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.PositionLoop, _myMC));
        }

        public ICommand NavigateVelocityControl { get; set; }
        public void OnVelocityControlNavigate(object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.VelocityLoop)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.VelocityLoop, _myMC));
        }

        public ICommand NavigateTorqueControl { get; set; }
        /// <summary>
        /// Torque control opens the CurrentLoop category page.
        /// </summary>
        public void OnTorqueControlNavigate(object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.CurrentLoop)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.CurrentLoop, _myMC));
        }
         
        public ICommand NavigateFeedbacks { get; set; }
        /// <summary>
        /// Feedbacks opens the Actuator category page, the same category as ActuatorResume.
        /// </summary>
        public void OnFeedbacksNavigate(object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Actuator)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Actuator, _myMC));
        }
       
        public ICommand NavigateCommutation { get; set; }
        public void OnCommutationNavigate(Object arg)
        {
            NavigationInfo NavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Commutation)
            };
            Tree.Instance.RequestNavigate(NavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Commutation, _myMC));
        }
        #endregion

        /// <summary>
        /// Called after toolbar reads and writes, and when the page is loaded. A read or write
        /// changes the synced copies, so values, visibilities and colors are all re-raised for the
        /// bindings to re-read.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only values are re-raised here, not colors or visibilities. Nothing is done while no
            // controller is bound or its connection is lost.
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }

        private void MotorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only MotorType matters, since it is the one motor setting read by the two brushless
            // flags.
            if (e.PropertyName == "MotorType")
            {
                OnPropertyChanged("IsCommutationConfigurableInMotion");
                OnPropertyChanged("IsTargetFrequencyObtainedFromTargetSource");
            }
        }

        /// <summary>
        /// Shared handler for all four settings objects, editable and synced alike. It forwards the
        /// reported name and the name plus "Color", relying on this class naming its properties
        /// after the settings properties. Example: _motionSynch reporting "SystemPolarity" raises
        /// SystemPolarity and SystemPolarityColor, so a change on either side recolors the field.
        /// Names with no matching property here raise notifications that no binding uses.
        /// </summary>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e.PropertyName);
            this.OnPropertyChanged(e.PropertyName + "Color");

            // An operation mode change can alter every block and label of the diagram, so all
            // mode-dependent flags, texts and the cyclic warning are re-raised.
            if (e.PropertyName == "OperationMode")
            {
                OnPropertyChanged("AdditionalCyclicSettingsVisibility");
                OnPropertyChanged("AdditionalInterpolatedPositionSettingsVisibility");
                OnPropertyChanged("OnlyAppliesTargetsSource");
                OnPropertyChanged("IsThresholdsConfigurable");
                OnPropertyChanged("IsProfilerConfigurable");
                OnPropertyChanged("IsLimitsConfigurable");
                OnPropertyChanged("IsPositionControlConfigurable");
                OnPropertyChanged("IsVelocityControlConfigurable");
                OnPropertyChanged("IsTorqueControlConfigurable");
                OnPropertyChanged("IsTorqueLoopEnableConfigurable");
                OnPropertyChanged("IsUsePositionLoopForVelocityModesConfigurable");
                OnPropertyChanged("ProfilerConnectsDirectlyWithPositionControl");
                OnPropertyChanged("MustLinkProfilerWithTorqueControl");

                OnPropertyChanged("MustAppearPositionControl");
                OnPropertyChanged("MotionDemandsText");
                OnPropertyChanged("TargetMotionText");
                OnPropertyChanged("MotionDemandsBeforeSelectorText");
                OnPropertyChanged("MotionActualText");
                OnPropertyChanged("DemandBeforeTorqueControlText");
                OnPropertyChanged("IsCommutationConfigurableInMotion");
                OnPropertyChanged("IsTargetFrequencyObtainedFromTargetSource");
                OnPropertyChanged("IsLimitConnectedToInternalProfile");
                OnPropertyChanged("IsTargetSourceConfigurable");
                OnPropertyChanged("ThresholdsUsesMotionDemandValue");
                OnPropertyChanged("IsTargetSourceConnectedToThresholds");
                OnPropertyChanged("IsPositionActualLinkAvailableFromFeedbacksToPositionControlInVelocityModes");
                OnPropertyChanged("MustAppearAuxLinkBetweenFeedbacksAndPositionControl");
                OnPropertyChanged("CyclicWarningImage");
                OnPropertyChanged("CyclicWarningMessage");
            }
            else
            {
                // The use-position-loop selector affects the loop blocks, the text before the
                // selector and the feedback links, but not the mode texts or the target source,
                // limits and thresholds blocks.
                if (e.PropertyName == "VelocityModeUsePositionLoopValue")
                {
                    OnPropertyChanged("IsVelocityModeUsePositionLoopValueSync");
                    OnPropertyChanged("IsPositionControlConfigurable");
                    OnPropertyChanged("IsVelocityControlConfigurable");
                    OnPropertyChanged("IsTorqueControlConfigurable");
                    OnPropertyChanged("IsTorqueLoopEnableConfigurable");
                    OnPropertyChanged("IsUsePositionLoopForVelocityModesConfigurable");
                    OnPropertyChanged("ProfilerConnectsDirectlyWithPositionControl");
                    OnPropertyChanged("MustLinkProfilerWithTorqueControl");

                    OnPropertyChanged("MustAppearPositionControl");
                    OnPropertyChanged("MotionDemandsBeforeSelectorText");
                    OnPropertyChanged("IsPositionActualLinkAvailableFromFeedbacksToPositionControlInVelocityModes");
                    OnPropertyChanged("MustAppearAuxLinkBetweenFeedbacksAndPositionControl"); 
                }
                else if(e.PropertyName == "EnableTorqueLoopValue")
                {
                    OnPropertyChanged("IsEnableTorqueLoopValueSync");
                    OnPropertyChanged("IsPositionControlConfigurable");
                    OnPropertyChanged("IsVelocityControlConfigurable");
                    OnPropertyChanged("IsTorqueControlConfigurable");
                    OnPropertyChanged("IsTorqueLoopEnableConfigurable");
                    OnPropertyChanged("IsUsePositionLoopForVelocityModesConfigurable");
                    OnPropertyChanged("ProfilerConnectsDirectlyWithPositionControl");
                    OnPropertyChanged("MustLinkProfilerWithTorqueControl");

                    OnPropertyChanged("MustAppearPositionControl");
                    OnPropertyChanged("DemandBeforeTorqueControlText");
                }
            }
        }


        private void ResetLocalModelSettingsVariables()
        {
            // Null checks are needed because the constructor calls this before any settings object
            // is bound. Both editable and synced objects are unsubscribed, since GetParameters
            // subscribes all four.
            if (_motion != null)
            {
                _motion.PropertyChanged -= new PropertyChangedEventHandler(_settings_PropertyChanged);
            }

            if (_motionSynch != null)
            {
                _motionSynch.PropertyChanged -= new PropertyChangedEventHandler(_settings_PropertyChanged);
            }
            // After clearing, getters that read these fields cannot be used until GetParameters
            // binds them again.
            _motion = null;
            _motionSynch = null;

            if (_loopsConfig != null) {
                _loopsConfig.PropertyChanged -= new PropertyChangedEventHandler(_settings_PropertyChanged);
            }

            if (_loopsConfigSynch != null) {
                _loopsConfigSynch.PropertyChanged -= new PropertyChangedEventHandler(_settings_PropertyChanged);
            }
            _loopsConfig = null;
            _loopsConfigSynch = null;
        }

        /// <summary>
        /// Recomputes nothing itself: it only raises names so bindings call the getters again,
        /// which ask the settings objects and MotionParametersHelper afresh. Names with no property
        /// in this class raise notifications that no binding here reacts to.
        /// </summary>
        private void UpdateParameterValues()
        {
            this.OnPropertyChanged("OperationMode");
            this.OnPropertyChanged("SystemPolarity");
            this.OnPropertyChanged("SystemPolarityValues");
            this.OnPropertyChanged("TorqueOffsetText");
            this.OnPropertyChanged("TorqueOffset");
            this.OnPropertyChanged("TorqueUnits");
            this.OnPropertyChanged("InterpolationPeriod");
            this.OnPropertyChanged("MinimumInterpolationTimePeriodValue");
            this.OnPropertyChanged("InterpolationPeriodIndexes");
            this.OnPropertyChanged("InterpolationPeriodIndex");
            this.OnPropertyChanged("BufferOrganization");
            this.OnPropertyChanged("SupportedDriveModes");
            this.OnPropertyChanged("EnableTorqueLoopValue");
            this.OnPropertyChanged("EnableTorqueLoopValues");
            this.OnPropertyChanged("IsEnableTorqueLoopValueSync");
            this.OnPropertyChanged("VelocityModeUsePositionLoopValue");
            this.OnPropertyChanged("VelocityModeUsePositionLoopValues");
            this.OnPropertyChanged("IsVelocityModeUsePositionLoopValueSync");

            this.OnPropertyChanged("OnlyAppliesTargetsSource");
            this.OnPropertyChanged("IsThresholdsConfigurable");
            this.OnPropertyChanged("IsProfilerConfigurable");
            this.OnPropertyChanged("IsLimitsConfigurable");
            this.OnPropertyChanged("IsPositionControlConfigurable");
            this.OnPropertyChanged("IsVelocityControlConfigurable");
            this.OnPropertyChanged("IsTorqueControlConfigurable");
            this.OnPropertyChanged("IsTorqueLoopEnableConfigurable");
            this.OnPropertyChanged("IsUsePositionLoopForVelocityModesConfigurable");
            this.OnPropertyChanged("ProfilerConnectsDirectlyWithPositionControl");
            this.OnPropertyChanged("MustLinkProfilerWithTorqueControl");

            this.OnPropertyChanged("MustAppearPositionControl");
            this.OnPropertyChanged("MotionDemandsText");
            this.OnPropertyChanged("TargetMotionText");
            this.OnPropertyChanged("MotionDemandsBeforeSelectorText");
            this.OnPropertyChanged("MotionActualText");
            this.OnPropertyChanged("IsCommutationConfigurableInMotion");
            this.OnPropertyChanged("IsTargetFrequencyObtainedFromTargetSource");
            this.OnPropertyChanged("IsLimitConnectedToInternalProfile");
            this.OnPropertyChanged("IsTargetSourceConfigurable");
            this.OnPropertyChanged("ThresholdsUsesMotionDemandValue");
            this.OnPropertyChanged("IsTargetSourceConnectedToThresholds");
            this.OnPropertyChanged("IsPositionActualLinkAvailableFromFeedbacksToPositionControlInVelocityModes");
            this.OnPropertyChanged("MustAppearAuxLinkBetweenFeedbacksAndPositionControl");

            this.OnPropertyChanged("DemandBeforeTorqueControlText");

            this.OnPropertyChanged("CyclicWarningImage");
            this.OnPropertyChanged("CyclicWarningMessage");
        }

        /// <summary>
        /// The three Visibility properties depend on the mode and on the loop settings object.
        /// </summary>
        private void UpdateVisibilities()
        {
            this.OnPropertyChanged("AdditionalCyclicSettingsVisibility");
            this.OnPropertyChanged("AdditionalInterpolatedPositionSettingsVisibility");
            this.OnPropertyChanged("EnableVelocityVisibility");
        }

        /// <summary>
        /// Re-raised after every read or write, because those operations change the synced copies
        /// the colors compare against.
        /// </summary>
        private void UpdateParameterColors()
        {
            this.OnPropertyChanged("OperationModeColor");
            this.OnPropertyChanged("SystemPolarityColor");           
            this.OnPropertyChanged("TorqueOffsetColor");
            this.OnPropertyChanged("InterpolationPeriodIndexColor");
            this.OnPropertyChanged("InterpolationPeriodColor");
            this.OnPropertyChanged("BufferOrganizationColor");
            this.OnPropertyChanged("EnableTorqueLoopValueColor");
            this.OnPropertyChanged("VelocityModeUsePositionLoopValueColor");
        }

        /// <summary>
        /// Handlers are added without removing first, so each call must be paired with
        /// ResetLocalModelSettingsVariables, which OnNavigatedFrom provides. If a step fails, the
        /// error message is shown. Fields assigned before the failure stay set and subscribed, and
        /// the final refresh is skipped.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                _motion = _myMC.ConfigHelper.MotionSettings;
                _motion.PropertyChanged += new PropertyChangedEventHandler(_settings_PropertyChanged);

                _motionSynch = _myMC.ConfigHelperSync.MotionSettings;
                _motionSynch.PropertyChanged += new PropertyChangedEventHandler(_settings_PropertyChanged);

                _loopsConfig = _myMC.ConfigHelper.LoopsConfigSettings;
                _loopsConfig.PropertyChanged += new PropertyChangedEventHandler(_settings_PropertyChanged);

                _loopsConfigSynch = _myMC.ConfigHelperSync.LoopsConfigSettings;
                _loopsConfigSynch.PropertyChanged += new PropertyChangedEventHandler(_settings_PropertyChanged);

                AfterReadWriteParameters();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Set only in OnNavigatedTo, and never cleared by the reset, so it keeps the last
        /// controller after leaving.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Editable motion settings from ConfigHelper, which the page's setters write into.
        /// </summary>
        private SettingsMotion _motion;
        /// <summary>
        /// Synced motion settings from ConfigHelperSync, read only for Color comparisons and
        /// subscribed for change events.
        /// </summary>
        private SettingsMotion _motionSynch;
        /// <summary>
        /// Editable loop settings holding the torque loop enable and use-position-loop selector
        /// strings.
        /// </summary>
        private SettingsLoopsConfig _loopsConfig;
        /// <summary>
        /// Synced loop settings that the loop Color and Sync properties compare against.
        /// </summary>
        private SettingsLoopsConfig _loopsConfigSynch;
        private readonly IRegionManager _regionManager;

    }
}
