/*
 * Backs a Prism-navigated WPF page that edits the motion limits of one drive: position range,
 * profiler velocity, acceleration and deceleration, and torque limits. OnNavigatedTo looks up the
 * drive by the "ID" parameter, attaches to its edited and synchronized motion-limit models and its
 * motor settings, installs the toolbar callbacks and refreshes every binding. Each editable
 * property converts the stored drive value to user units on get and back on set through the
 * drive's units converter, while each Color brush compares the edited model with the synchronized
 * copy. Warning visibilities filter the drive's configuration warnings list, and OnNavigatedFrom
 * writes values back, detaches every handler and clears the toolbar callbacks. Most getters read
 * _myMC and the two models, so they rely on OnNavigatedTo having run first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MCManager;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using MCManager.ViewModels.ViewHelpers;
using MCManager.ResourceNames;
using MCManager.Models.Enums;
using MCManager.Models;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Prism calls OnNavigatedTo and OnNavigatedFrom around each visit through INavigationAware,
    /// and reads KeepAlive through IRegionMemberLifetime when the view is deactivated;
    /// OnPropertyChanged from the base class drives every binding refresh below.
    /// </summary>
    public class MotionLimitsSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Constructors

        /// <summary>
        /// Only the region manager is resolved here; the drive and both models stay null until
        /// OnNavigatedTo, so no getter that reads them can be used before navigation.
        /// </summary>
        public MotionLimitsSettingsViewModel()
        {
            this._regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // On a new instance both model fields are already null, so this call detaches nothing
            // and only leaves them null.
            ResetLocalModelSettingsVariables();

            this.MotorNavigationCommand = new DelegateCommand<object>(this.OnMotorNavigate);    // Вызов OnMotorNavigate метода при обработке события команды
        }

        #endregion

        #region tooltipDocumentation links
        /// <summary>
        /// Maps the shared documentation flag to Visible or Collapsed; none of the update methods
        /// raise it, so the view reads it once per binding.
        /// </summary>
        public Visibility AreSectionLinksAvailable
        {
            get
            {
                return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion tooltipDocumentation links

        #region Header Images
        /// <summary>
        /// Resolves the image file name by passing it as the converter parameter with the other
        /// arguments null; the "as string" cast yields null if the converter returns anything else.
        /// </summary>
        public String HeaderImage
        {
            get { return ImageConverter.Convert(null, null, "motion_limits_48.png", null) as string; }
        }

        /// <summary>
        /// Same lookup as HeaderImage with a different file name.
        /// </summary>
        public String InfoImage
        {
            get { return ImageConverter.Convert(null, null, "info_32.png", null) as string; }
        }
        #endregion

        #region Minimum Position

        /// <summary>
        /// The getter converts the edited model's drive value into user units; the setter converts
        /// back and stores into the edited model without raising a notification itself, so the
        /// binding and highlight refresh only through the model's PropertyChanged reaching
        /// _settings_PropertyChanged.
        /// </summary>
        public double MinimumPosition
        {
            get
            {
                return this._myMC.UnitsConverter.GetPositionUserValue(this._motionLimits.MinimumPosition);
            }
            set
            {
                this._motionLimits.MinimumPosition = this._myMC.UnitsConverter.GetPositionDriveValue(value);
            }
        }

        /// <summary>
        /// ModifiedBrush while the edited value differs from the synchronized one, BaseBrush once
        /// they match again; every Color property below follows the same pattern for its own field.
        /// </summary>
        public Brush MinimumPositionColor
        {
            get
            {
                // Compares raw drive values of the edited model against the last synchronized
                // copy, so the highlight does not depend on unit rounding.
                if (this._motionLimits.MinimumPosition != this._motionLimitsSynch.MinimumPosition)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        #endregion Minimum Position

        #region Maximum Position

        /// <summary>
        /// Works like MinimumPosition for the upper position limit, with the same position
        /// conversion in both directions.
        /// </summary>
        public double MaximumPosition
        {
            get
            {
                return this._myMC.UnitsConverter.GetPositionUserValue(this._motionLimits.MaximumPosition);
            }
            set
            {
                this._motionLimits.MaximumPosition = this._myMC.UnitsConverter.GetPositionDriveValue(value);
            }
        }

        /// <summary>
        /// Highlight for the upper position limit, compared on raw drive values like the other
        /// brushes.
        /// </summary>
        public Brush MaximumPositionColor
        {
            get
            {
                if (this._motionLimits.MaximumPosition != this._motionLimitsSynch.MaximumPosition)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        #endregion Maximum Position

        #region Position Limits Limits

        /// <summary>
        /// Depends only on the converter, so UpdateParameterValues re-raises it when the units
        /// change and the slider range follows the new units.
        /// </summary>
        public double MinimumPositionValue
        {
            get
            {
                // The slider range is the full signed 32-bit drive position range, expressed in
                // user units.
                return this._myMC.UnitsConverter.GetPositionUserValue(Int32.MinValue);
            }
        }

        /// <summary>
        /// Upper end of the position range from Int32.MaxValue, 2147483647 drive counts, one count
        /// short of the lower end's magnitude of 2147483648.
        /// </summary>
        public double MaximumPositionValue
        {
            get
            {
                return this._myMC.UnitsConverter.GetPositionUserValue(Int32.MaxValue);
            }
        }

        #endregion Position Limits Limits

        #region Position Units

        /// <summary>
        /// Unit label straight from the converter; re-raised with the values so it changes together
        /// with the numbers it labels.
        /// </summary>
        public String PositionUnits
        {
            get
            {
                return this._myMC.UnitsConverter.PositionUnit;
            }
        }

        /// <summary>
        /// Passes on the converter's integer flag for positions; it is re-raised with the values so
        /// it follows unit changes.
        /// </summary>
        public Boolean IsIntegerPosition
        {
            get
            {
                return this._myMC.UnitsConverter.IsIntegerPosition();
            }
        }

        #endregion Position Units

        #region Position Tick Frequency

        /// <summary>
        /// Worked example with a unit factor of 1: the range -2147483648 to 2147483647 gives a
        /// spacing of 2147483648, so marks fall at -2147483648 and 0, and the top end lies one
        /// count short of the next mark.
        /// </summary>
        public double PositionTickFrecuency
        {
            get
            {
                // Tick spacing equals the magnitude of the lowest position, so the slider shows
                // marks only at its ends and at zero.
                return Math.Abs(this.MinimumPositionValue);
            }
        }

        #endregion Position Tick Frequency

        #region Maximum Profiler Velocity

        /// <summary>
        /// Uses the velocity conversion in both directions; the setter relies on the model's
        /// notification in the same way as MinimumPosition.
        /// </summary>
        public double MaximumProfilerVelocity
        {
            get
            {
                return this._myMC.UnitsConverter.GetVelocityUserValue(this._motionLimits.MaximumProfilerVelocity);
            }
            set
            {
                this._motionLimits.MaximumProfilerVelocity = this._myMC.UnitsConverter.GetVelocityDriveValue(value);
            }
        }

        /// <summary>
        /// Mirror of the top velocity used as the lower end of a symmetric range; writing it sets
        /// the positive value with the sign flipped.
        /// </summary>
        public double NegativeMaximumProfilerVelocity
        {
            get
            {
                return -this.MaximumProfilerVelocity;
            }
            // Example: writing -500 stores 500 through MaximumProfilerVelocity, so the same
            // conversion and model update apply to both properties.
            set
            {
                this.MaximumProfilerVelocity = -value;
            }
        }

        /// <summary>
        /// Highlight for the profiler velocity; NegativeMaximumProfilerVelocity has no brush of its
        /// own and shares this one through the bound value.
        /// </summary>
        public Brush MaximumProfilerVelocityColor
        {
            get
            {
                if (this._motionLimits.MaximumProfilerVelocity != this._motionLimitsSynch.MaximumProfilerVelocity)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        #endregion Maximum Profiler Velocity

        #region Velocity Limits

        /// <summary>
        /// Converts UInt32.MaxValue, 4294967295 drive units, into user velocity units as the top of
        /// the slider.
        /// </summary>
        public double MaximumProfilerVelocityValue
        {
            get
            {
                // Velocity, and the acceleration below, use the unsigned 32-bit drive range, so
                // their lower limit is zero.
                return (this._myMC.UnitsConverter.GetVelocityUserValue(UInt32.MaxValue));
            }
        }

        /// <summary>
        /// Converter's integer flag for velocities, re-raised with the values when the units
        /// change.
        /// </summary>
        public Boolean IsIntegerVelocity
        {
            get
            {
                return this._myMC.UnitsConverter.IsIntegerVelocity();
            }
        }

        /// <summary>
        /// Read-only reference taken from the motor settings, not from the motion-limit models, so
        /// it has no highlight brush and changes only through UpdateParameterValues.
        /// </summary>
        public double MaximumMotorSpeed
        {
            get 
            {
                return this._myMC.UnitsConverter.GetVelocityUserValue(this._myMC.ConfigHelper.MotorSettings.MaxMotorSpeed);
            }
        }

        /// <summary>
        /// Plain negation for a symmetric display, e.g. a motor speed of 3000 gives -3000.
        /// </summary>
        public double NegativeMaximumMotorSpeed
        {
            get 
            {
                return -this.MaximumMotorSpeed;
            }
        }
        #endregion Position Limits Limits

        #region Max Velocity Warning
        /// <summary>
        /// Image chosen by the severity of this message kind; it is returned whether or not such a
        /// warning currently exists, and MaxVelocityWarningVisibility decides whether it shows.
        /// </summary>
        public String MaxVelocityWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MaxPermissibleSpeedIsAboveMaxMotorSpeed);
            }
        }

        public Visibility MaxVelocityWarningVisibility
        {
            get
            {
                // A warning shows while at least one configuration message of this kind exists;
                // the list is re-read only when UpdateVisibilities or a related change raises the
                // property.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MaxPermissibleSpeedIsAboveMaxMotorSpeed).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Localized text of the same message kind that the visibility above checks for.
        /// </summary>
        public String MaxVelocityWarningMessage
        {
            get
            {
                return MessageContent.MaxPermissibleSpeedIsAboveMaxMotorSpeed.GetLocalizedDescription();
            }
        }

        #endregion

        #region Maximum Profiler Acceleration and Deceleration

        /// <summary>
        /// Uses the acceleration conversion in both directions; the setter relies on the model's
        /// notification like the other editable values.
        /// </summary>
        public double MaximumProfilerAcceleration
        {
            get
            {
                return this._myMC.UnitsConverter.GetAccelerationUserValue(this._motionLimits.MaximumProfilerAcceleration);
            }
            set
            {
                this._motionLimits.MaximumProfilerAcceleration = this._myMC.UnitsConverter.GetAccelerationDriveValue(value);
            }
        }

        /// <summary>
        /// Highlight for the maximum acceleration, compared on raw drive values.
        /// </summary>
        public Brush MaximumProfilerAccelerationColor
        {
            get
            {
                if (this._motionLimits.MaximumProfilerAcceleration != this._motionLimitsSynch.MaximumProfilerAcceleration)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        /// <summary>
        /// Deceleration uses the acceleration conversion as well, so it shares AccelerationUnits,
        /// IsIntegerAcceleration and the MaximumProfilerAccelerationValue range.
        /// </summary>
        public double MaximumProfilerDeceleration
        {
            get
            {
                return this._myMC.UnitsConverter.GetAccelerationUserValue(this._motionLimits.MaximumProfilerDeceleration);
            }
            set
            {
                this._motionLimits.MaximumProfilerDeceleration = this._myMC.UnitsConverter.GetAccelerationDriveValue(value);
            }
        }

        /// <summary>
        /// Highlight for the maximum deceleration, compared on raw drive values.
        /// </summary>
        public Brush MaximumProfilerDecelerationColor
        {
            get
            {
                if (this._motionLimits.MaximumProfilerDeceleration != this._motionLimitsSynch.MaximumProfilerDeceleration)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        #endregion Maximum Profiler Acceleration and Deceleration

        #region Profiler Limits

        /// <summary>
        /// Converter's integer flag for accelerations, covering both acceleration and deceleration.
        /// </summary>
        public Boolean IsIntegerAcceleration
        {
            get
            {
                return this._myMC.UnitsConverter.IsIntegerAcceleration();
            }
        }

        /// <summary>
        /// Velocity unit label from the converter, re-raised with the values when the units change.
        /// </summary>
        public String VelocityUnits
        {
            get
            {
                return this._myMC.UnitsConverter.VelocityUnit;
            }
        }

        /// <summary>
        /// Acceleration unit label from the converter, shared by acceleration and deceleration.
        /// </summary>
        public String AccelerationUnits
        {
            get
            {
                return this._myMC.UnitsConverter.AccelerationUnit;
            }
        }

        /// <summary>
        /// Top of the slider range from UInt32.MaxValue, 4294967295 drive units, converted with the
        /// acceleration conversion and shared by acceleration and deceleration.
        /// </summary>
        public double MaximumProfilerAccelerationValue
        {
            get
            {
                return (this._myMC.UnitsConverter.GetAccelerationUserValue(UInt32.MaxValue));
            }
        }

        #endregion Profiler Limits

        #region Torque Limit Text

        /// <summary>
        /// The torque texts are read through ConfigHelper rather than _motionLimits, so they come
        /// from the same edited settings object that GetParameters attaches.
        /// </summary>
        public String TorqueLimitText
        {
            get
            {
                return this._myMC.ConfigHelper.MotionLimitsSettings.TorqueLimitText;
            }
        }

        /// <summary>
        /// Passes on the edited model's text unchanged; UpdateParameterValues re-raises it along
        /// with the torque values.
        /// </summary>
        public String PositiveTorqueLimitText
        {
            get
            {
                return this._myMC.ConfigHelper.MotionLimitsSettings.PositiveTorqueLimitText;
            }
        }

        public String NegativeTorqueLimitText
        {
            get
            {
                return this._myMC.ConfigHelper.MotionLimitsSettings.NegativeTorqueLimitText;
            }
        }

        /// <summary>
        /// Text for the constant-speed torque limit, passed on from the edited model.
        /// </summary>
        public String MaxTorqueCtSpeedText
        {
            get
            {
                return this._myMC.ConfigHelper.MotionLimitsSettings.MaxTorqueCtSpeedText;
            }
        }

        public String MaxMotorTorqueText
        {
            get
            {
                return this._myMC.ConfigHelper.MotionLimitsSettings.MaxMotorTorqueText;
            }
        }
        #endregion Torque Limit Text

        #region Minimum Torque

        /// <summary>
        /// Uses the torque conversion in both directions; a change to this value also re-raises the
        /// constant-speed bound and the torque warnings in _settings_PropertyChanged.
        /// </summary>
        public double MinimumTorque
        {
            get
            {
                return this._myMC.UnitsConverter.GetTorqueUserValue(this._motionLimits.MinimumTorque);
            }
            set
            {
                this._motionLimits.MinimumTorque = this._myMC.UnitsConverter.GetTorqueDriveValue(value);
            }
        }

        /// <summary>
        /// Highlight for the lower torque limit, compared on raw drive values.
        /// </summary>
        public Brush MinimumTorqueColor
        {
            get
            {
                if (this._motionLimits.MinimumTorque != this._motionLimitsSynch.MinimumTorque)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        #endregion Minimum Torque

        #region Maximum Torque

        /// <summary>
        /// Upper torque limit with the same conversion and the same extra notifications as
        /// MinimumTorque.
        /// </summary>
        public double MaximumTorque
        {
            get
            {
                return this._myMC.UnitsConverter.GetTorqueUserValue(this._motionLimits.MaximumTorque);
            }
            set
            {
                this._motionLimits.MaximumTorque = this._myMC.UnitsConverter.GetTorqueDriveValue(value);
            }
        }

        /// <summary>
        /// Highlight for the upper torque limit, compared on raw drive values.
        /// </summary>
        public Brush MaximumTorqueColor
        {
            get
            {
                if (this._motionLimits.MaximumTorque != this._motionLimitsSynch.MaximumTorque)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        #endregion Maximum Torque

        #region Torque Units
        /// <summary>
        /// Unlike the other unit labels, this one comes from a static UnitsConverter method that is
        /// given the whole drive rather than from the drive's converter instance.
        /// </summary>
        public String TorqueUnits
        {
            get
            {
                return UnitsConverter.GetTorqueUnits(_myMC);
            }
        }
        #endregion Torque Units

        #region Maximum Motor Torque

        public double NegativeMaximumMotorTorque
        {
            get
            {
                // Stepper motors get a lower torque bound of zero, which matches the warning that
                // negative torque is not allowed for steppers.
                if (this._myMC.ConfigHelper.MotorSettings.MotorType == MotorTypes.Stepper_Motor)
                {
                    return 0.0;
                }
                else
                {
                    return -this.MaximumMotorTorque;
                }
            }
        }

        #endregion Maximum Motor Torque

        #region Max Torque Cte Speed

        /// <summary>
        /// Edited within 0 to MaximumMaxTorqueCtSpeedValue; that bound is re-raised whenever
        /// MinimumTorque or MaximumTorque change, so the allowed range follows the two limits.
        /// </summary>
        public double MaxTorqueCtSpeed
        {
            get
            {
                return this._myMC.UnitsConverter.GetTorqueUserValue(this._motionLimits.MaxTorqueCtSpeed);
            }
            set
            {
                this._motionLimits.MaxTorqueCtSpeed = this._myMC.UnitsConverter.GetTorqueDriveValue(value);
            }
        }

        /// <summary>
        /// Highlight for the constant-speed torque limit, compared on raw drive values.
        /// </summary>
        public Brush MaxTorqueCtSpeedColor
        {
            get
            {
                if (this._motionLimits.MaxTorqueCtSpeed != this._motionLimitsSynch.MaxTorqueCtSpeed)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        #endregion Max Torque Cte Speed

        #region Torque Limits

        public double MaximumMaxTorqueCtSpeedValue
        {
            get
            {
                // Upper bound for the constant-speed torque: the larger magnitude of the two
                // torque limits, capped by the motor peak torque. Example: limits -300 and 200
                // give 300; with a peak of 250 the bound is 250.
                return this._myMC.UnitsConverter.GetTorqueUserValue(Math.Min(Math.Max(Math.Abs(this._motionLimits.MinimumTorque), Math.Abs(this._motionLimits.MaximumTorque)), this._myMC.UnitsConverter.torqueValueToRated(this._myMC.ConfigHelper.MotorSettings.PeakCurrent * this._myMC.ConfigHelper.MotorSettings.MotorRatedTorque / this._myMC.ConfigHelper.MotorSettings.MotorRatedCurrent)));
            }
        }

        public double MaximumMotorTorque
        {
            get
            {
                // Peak torque is peak current times rated torque per rated current, e.g. 6 A peak,
                // 2 A rated and 0.5 rated torque give 1.5; a rated current of zero divides by zero
                // here.
                return this._myMC.UnitsConverter.GetTorqueUserValue(this._myMC.UnitsConverter.torqueValueToRated(this._myMC.ConfigHelper.MotorSettings.PeakCurrent * this._myMC.ConfigHelper.MotorSettings.MotorRatedTorque / this._myMC.ConfigHelper.MotorSettings.MotorRatedCurrent));
            }
        }

        public double MaximumValidMotorTorque
        {
            get
            {
                // The torque limits are edited within the signed 16-bit range of drive values,
                // converted to user units.
                return this._myMC.UnitsConverter.GetTorqueUserValue((double)Int16.MaxValue);
            }
        }

        /// <summary>
        /// Int16.MinValue is -32768 against a maximum of 32767, so the lower bound reaches one
        /// drive count further than the upper one.
        /// </summary>
        public double NegativeMaximumValidMotorTorque
        {
            get
            {
                return this._myMC.UnitsConverter.GetTorqueUserValue((double)Int16.MinValue);
            }
        }

        /// <summary>
        /// Image for the severity of the message raised when the upper torque limit exceeds the
        /// motor's maximum torque.
        /// </summary>
        public String PositiveTorqueWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MaxTorqueLimitIsAboveMaxMotorTorque);
            }
        }

        /// <summary>
        /// Re-read when either torque limit changes and in UpdateVisibilities; the value comes only
        /// from the warnings list, not from comparing torques here.
        /// </summary>
        public Visibility PositiveTorqueWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MaxTorqueLimitIsAboveMaxMotorTorque).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Localized text for the same message kind that PositiveTorqueWarningVisibility checks
        /// for.
        /// </summary>
        public String PositiveTorqueWarningMessage
        {
            get
            {
                return MessageContent.MaxTorqueLimitIsAboveMaxMotorTorque.GetLocalizedDescription();
            }
        }

        /// <summary>
        /// Image for the severity of the lower-torque-limit message.
        /// </summary>
        public String NegativeTorqueWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MinTorqueLimitIsBelowMaxMotorTorque);
            }
        }

        /// <summary>
        /// Follows the same rule as PositiveTorqueWarningVisibility for the lower torque limit.
        /// </summary>
        public Visibility NegativeTorqueWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MinTorqueLimitIsBelowMaxMotorTorque).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Localized text for the lower-torque-limit message.
        /// </summary>
        public String NegativeTorqueWarningMessage
        {
            get
            {
                return MessageContent.MinTorqueLimitIsBelowMaxMotorTorque.GetLocalizedDescription();
            }
        }

        /// <summary>
        /// Image for the severity of the message that torque must be positive for steppers.
        /// </summary>
        public String NegativeTorqueSteppersWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.TorqueMustBePositiveForSteppers);
            }
        }

        /// <summary>
        /// Re-raised on torque limit changes and on a MotorType change, since either can add or
        /// remove this warning.
        /// </summary>
        public Visibility NegativeTorqueSteppersWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.TorqueMustBePositiveForSteppers).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Localized text for the stepper torque message.
        /// </summary>
        public String NegativeTorqueSteppersWarningMessage
        {
            get
            {
                return MessageContent.TorqueMustBePositiveForSteppers.GetLocalizedDescription();
            }
        }

        /// <summary>
        /// Converter's integer flag for torque values, re-raised with the other values.
        /// </summary>
        public Boolean IsIntegerTorque
        {
            get
            {
                return this._myMC.UnitsConverter.IsIntegerTorque();
            }
        }

        #endregion

        #region Max Profiler Velocity Warning
        /// <summary>
        /// Localized text for the message that the profiler velocity was forced.
        /// </summary>
        public String MaxProfVelocityWarningMessage
        {
            get
            {
                return MessageContent.max_profiler_velocity_forced.GetLocalizedDescription();
            }
        }

        /// <summary>
        /// Re-read only through UpdateVisibilities, that is after a toolbar read or write or on
        /// arrival at the page.
        /// </summary>
        public Visibility MaxProfVelocityWarningVisible
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.max_profiler_velocity_forced).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #endregion Max Profiler Velocity Warning

        #region Units Warning
        /// <summary>
        /// Shown while the warnings list holds the message that position units cannot be estimated
        /// from feedback.
        /// </summary>
        public Visibility PositionUnitsWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.PositionUnitsCannotBeEstimatedFromFeedback).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Localized text for the position-units message.
        /// </summary>
        public String PositionUnitsWarningMessage
        {
            get
            {
                return MessageContent.PositionUnitsCannotBeEstimatedFromFeedback.GetLocalizedDescription();
            }
        }

        /// <summary>
        /// Image for the severity of the position-units message.
        /// </summary>
        public String PositionUnitsWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.PositionUnitsCannotBeEstimatedFromFeedback);
            }
        }

        /// <summary>
        /// Same check as PositionUnitsWarningVisibility for velocity units.
        /// </summary>
        public Visibility VelocityUnitsWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.VelocityUnitsCannotBeEstimatedFromFeedback).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Localized text for the velocity-units message.
        /// </summary>
        public String VelocityUnitsWarningMessage
        {
            get
            {
                return MessageContent.VelocityUnitsCannotBeEstimatedFromFeedback.GetLocalizedDescription();
            }
        }

        /// <summary>
        /// Image for the severity of the velocity-units message.
        /// </summary>
        public String VelocityUnitsWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.VelocityUnitsCannotBeEstimatedFromFeedback);
            }
        }

        /// <summary>
        /// Same check for acceleration units.
        /// </summary>
        public Visibility AccelerationUnitsWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.AccelerationUnitsCannotBeEstimatedFromFeedback).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Localized text for the acceleration-units message.
        /// </summary>
        public String AccelerationUnitsWarningMessage
        {
            get
            {
                return MessageContent.AccelerationUnitsCannotBeEstimatedFromFeedback.GetLocalizedDescription();
            }
        }
        #endregion Units Warning

        #region Parameters Visibility

        /// <summary>
        /// MotionParametersHelper decides from the drive's current configuration;
        /// UpdateMotionParametersVisibility re-raises it when OperationMode changes and after each
        /// read or write.
        /// </summary>
        public Boolean IsMinMaxPositionAvailable
        {
            get
            {
                return MotionParametersHelper.IsMinMaxPositionConfigurable(this._myMC);
            }
        }

        /// <summary>
        /// Availability of the profiler velocity limit, decided by MotionParametersHelper for this
        /// drive.
        /// </summary>
        public Boolean IsMaxProfilerVelocityAvailable
        {
            get
            {
                return MotionParametersHelper.IsMaxProfilerVelocityConfigurable(this._myMC);
            }
        }

        /// <summary>
        /// Availability of both the acceleration and the deceleration limits; one flag covers the
        /// two.
        /// </summary>
        public Boolean IsMaxAccelerationDecelerationVelocityAvailable
        {
            get
            {
                return MotionParametersHelper.IsMaxProfilerAccelerationAndDecelerationConfigurable(this._myMC);
            }
        }

        /// <summary>
        /// A group is shown when any of its parameters can be configured.
        /// </summary>
        public Boolean AreProfilerLimitSettingsAvailable
        {
            get
            {
                // Example: velocity not configurable but acceleration configurable gives true, so
                // the group shows with only the acceleration fields enabled by their own flag.
                return this.IsMaxProfilerVelocityAvailable || this.IsMaxAccelerationDecelerationVelocityAvailable;
            }
        }

        /// <summary>
        /// Availability of the lower and upper torque limits as a pair.
        /// </summary>
        public Boolean IsMinMaxTorqueAvailable
        {
            get
            {
                return MotionParametersHelper.IsMinMaxTorqueConfigurable(this._myMC);
            }
        }

        /// <summary>
        /// Availability of the constant-speed torque limit.
        /// </summary>
        public Boolean IsMaxTorqueAtCteSpeedAvailable
        {
            get
            {
                return MotionParametersHelper.IsMaxTorqueAtCteSpeedConfigurable(this._myMC);
            }
        }

        /// <summary>
        /// Same any-of rule for the torque group: true when either the min/max pair or the
        /// constant-speed limit is configurable.
        /// </summary>
        public Boolean AreTorqueLimitSettingsAvailable
        {
            get
            {
                return this.IsMinMaxTorqueAvailable || this.IsMaxTorqueAtCteSpeedAvailable;
            }
        }

        #endregion Parameters Visibility

        #region Motor Info
        /// <summary>
        /// Summary of the motor category for this drive; no update method raises it, so it is
        /// computed when the binding first reads it.
        /// </summary>
        public String MotorResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.Motor, this._myMC);
            }
        }

        /// <summary>
        /// Icon for the motor link, resolved like HeaderImage.
        /// </summary>
        public String MotorImage
        {
            get 
            {
                return ImageConverter.Convert(null, null, "motor_24.png", null) as string; 
            }
        }

        /// <summary>
        /// Set once in the constructor to call OnMotorNavigate; the command argument is passed
        /// through but not used.
        /// </summary>
        public ICommand MotorNavigationCommand { get; set; }

        // Method to MotorNavigationCommand command
        public void OnMotorNavigate(Object arg)
        {
            // Keeps the current drive and object, changing only the page to the motor settings.
            NavigationInfo navigationInfo = new NavigationInfo()
            {
                type = this._myMC.NavInfo.type,
                object_id = this._myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Motor)
            };

            // The target is built only from the drive's current NavInfo, so this needs
            // OnNavigatedTo to have set _myMC first.
            Tree.Instance.RequestNavigate(navigationInfo);
            // Selects the matching tree node so the tree stays in step with the page just opened.
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Motor, this._myMC));
        }

        #endregion Motor Info
        
        #region INavigationAware implementation

        public Boolean IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses a live instance for any navigation request to this
            // view.
            return true;
        }

        /// <summary>
        /// Drive lookup, handler subscriptions, model attachment, toolbar callbacks and the
        /// dictionary load run in this order on each arrival.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Everything below needs the drive name; without an "ID" parameter the page keeps a
            // null drive and the getters that use it would fail.
            if (navigationContext.Parameters["ID"] != null)
            {
                string driveName = navigationContext.Parameters["ID"];

                // Records the drive name on the shared current-drive info before this page looks
                // the drive up by the same name.
                MCManagerClass.Instance.CurrentDriveInfo.Name = driveName;
                this._myMC = MCManagerClass.Instance.getOnlineMCByName(driveName);

                // Predefined events. Ahora ya pueden atenderse los cambios en los conversores de unidades
                this._myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                this._myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // Each handler is removed before it is added, so running OnNavigatedTo again on
                // this same instance does not stack a second subscription.
                this._myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
                this._myMC.ConfigHelper.MotionSettings.PropertyChanged += MotionSettings_PropertyChanged;

                // Models must be attached before the toolbar callbacks are set and the dictionary
                // is applied, since both raise change notifications that read them.
                GetParameters();

                // The toolbar is a single shared instance, so assigning here replaces any callback
                // another page set; both read and write lead to the same full refresh.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                // Loads the stored parameter values into the models, then refreshes every binding
                // once more so the page shows them.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.MotionLimits, this._myMC);
                AfterReadWriteParameters();
            }
        }

        /// <summary>
        /// Values are written back while the models are still attached, then handlers are removed,
        /// the toolbar callbacks cleared and the models dropped.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (this._myMC != null)
            {
                // After a lost connection the page does not copy its values back to the dictionary
                // or update the tree's not-synchronized marker.
                if (this._myMC.ConnectionLost == false)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.MotionLimits, this._myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.MotionLimits, this._myMC), this._myMC);
                }
                // Handlers are removed whether or not the connection was lost, so the drive's
                // objects no longer call this page either way.
                this._myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                this._myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
                // The MotorSettings handler is removed here because
                // ResetLocalModelSettingsVariables detaches only the two motion-limit models.
                this._myMC.ConfigHelper.MotorSettings.PropertyChanged -= this._settings_PropertyChanged;
            }

            // The toolbar callbacks are cleared so a later read or write does not call into a page
            // that has been left.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // Detaches from both models and drops them; KeepAlive is false, so a fresh instance is
            // built on the next visit.
            ResetLocalModelSettingsVariables();
        }

        #endregion

        #region IRegionMemberLifetime implementation

        /// <summary>
        /// Returning false lets the region remove the view once it is deactivated.
        /// </summary>
        public Boolean KeepAlive
        {
            get { return false; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs from GetParameters and again at the end of OnNavigatedTo, so each arrival refreshes
        /// twice: once before and once after the dictionary load.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            // Order matters: availability first, then values, warnings, and last the highlight
            // brushes that compare the refreshed values.
            this.UpdateMotionParametersVisibility();
            this.UpdateParameterValues();
            this.UpdateVisibilities();
            this.UpdateParameterColors();
        }

        /// <summary>
        /// Both the edited model and the synchronized model feed this handler, so a change on
        /// either side refreshes the value and its modified highlight; MotorSettings also feeds it,
        /// which is why "MotorType" is handled here.
        /// </summary>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            // For a name with no matching Color property, such as MotorType, this second
            // notification names no property of this class.
            OnPropertyChanged(e.PropertyName + "Color");

            // Raising the base name and the name plus "Color" relies on each model property having
            // a view-model property of the same name and a matching "Color" brush; renaming either
            // side without the other silently stops those bindings refreshing.
            if (e.PropertyName == "MinimumTorque" || e.PropertyName == "MaximumTorque")
            {
                // The torque limits set the constant-speed bound through
                // MaximumMaxTorqueCtSpeedValue and the torque warnings, so those are re-read
                // together with the value and its brush.
                OnPropertyChanged("MaxTorqueCtSpeed");
                OnPropertyChanged("MaxTorqueCtSpeed" + "Color");
                OnPropertyChanged("MaximumMaxTorqueCtSpeedValue");
                OnPropertyChanged("PositiveTorqueWarningVisibility");
                OnPropertyChanged("NegativeTorqueWarningVisibility");
                OnPropertyChanged("NegativeTorqueSteppersWarningVisibility");
                OnPropertyChanged("MaximumValidMotorTorque");
                OnPropertyChanged("NegativeMaximumValidMotorTorque");
            }

            if (e.PropertyName == "MaximumProfilerVelocity")
            {
                // The mirrored negative velocity and the speed warning are re-read whenever the
                // positive value changes.
                OnPropertyChanged("NegativeMaximumProfilerVelocity");
                OnPropertyChanged("MaxVelocityWarningVisibility");
            }

            if (e.PropertyName == "MotorType")
            {
                // Only the motor settings carry MotorType; it switches the stepper zero bound in
                // NegativeMaximumMotorTorque and the stepper warning.
                OnPropertyChanged("NegativeMaximumMotorTorque");
                OnPropertyChanged("NegativeTorqueSteppersWarningVisibility");
            }
        }

        /// <summary>
        /// Unit changes refresh values, ranges and labels but not the brushes, because the brushes
        /// compare raw drive values that a unit change does not alter.
        /// </summary>
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Conversion changes are ignored while no drive is set or the connection is lost.
            if (this._myMC != null && this._myMC.ConnectionLost == false)
            {
                this.UpdateParameterValues();
            }
        }

        private void MotionSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the operation mode decides which limits are configurable, so other motion
            // setting changes are ignored.
            if (e.PropertyName == "OperationMode")
            {
                this.UpdateMotionParametersVisibility();
            }
        }

        #endregion Event Handlers

        #region Auxiliar Class Methods

        private void ResetLocalModelSettingsVariables()
        {
            // Handlers are detached before the references are dropped so the shared models do not
            // keep calling this page.
            if (this._motionLimits != null)
            {
                this._motionLimits.PropertyChanged -= this._settings_PropertyChanged;
            }
            if (this._motionLimitsSynch != null)
            {
                this._motionLimitsSynch.PropertyChanged -= this._settings_PropertyChanged;
            }
            // With both fields null, any getter that reads them would fail until GetParameters
            // attaches the models again.
            this._motionLimits = null;
            this._motionLimitsSynch = null;
        }

        /// <summary>
        /// Every value, range, unit label and integer flag is raised without checking what changed,
        /// so the view re-reads each getter and each one converts again.
        /// </summary>
        private void UpdateParameterValues()
        {
            this.OnPropertyChanged("MinimumPosition");
            this.OnPropertyChanged("MaximumPosition");
            this.OnPropertyChanged("MinimumPositionValue");
            this.OnPropertyChanged("MaximumPositionValue");
            this.OnPropertyChanged("PositionUnits");
            this.OnPropertyChanged("IsIntegerPosition");
            this.OnPropertyChanged("PositionTickFrecuency");
            this.OnPropertyChanged("MaximumProfilerVelocity");
            this.OnPropertyChanged("NegativeMaximumProfilerVelocity");
            this.OnPropertyChanged("MaximumProfilerVelocityValue");
            this.OnPropertyChanged("IsIntegerVelocity");
            this.OnPropertyChanged("MaximumMotorSpeed");
            this.OnPropertyChanged("NegativeMaximumMotorSpeed");
            this.OnPropertyChanged("MaximumProfilerAcceleration");
            this.OnPropertyChanged("MaximumProfilerDeceleration");
            this.OnPropertyChanged("IsIntegerAcceleration");
            this.OnPropertyChanged("VelocityUnits");
            this.OnPropertyChanged("AccelerationUnits");
            this.OnPropertyChanged("MaximumProfilerAccelerationValue");

            this.OnPropertyChanged("PositiveTorqueLimitText");
            this.OnPropertyChanged("NegativeTorqueLimitText");
            this.OnPropertyChanged("MaxTorqueCtSpeedText");
            this.OnPropertyChanged("MaxMotorTorqueText");
            this.OnPropertyChanged("MinimumTorque");
            this.OnPropertyChanged("MaximumTorque");
            this.OnPropertyChanged("TorqueUnits");
            this.OnPropertyChanged("IsIntegerTorque");
            this.OnPropertyChanged("MaxTorqueCtSpeed");
            this.OnPropertyChanged("TorqueTickFrecuency");
            this.OnPropertyChanged("MaximumMotorTorque");
            this.OnPropertyChanged("NegativeMaximumMotorTorque");
            this.OnPropertyChanged("MaximumMaxTorqueCtSpeedValue");
            this.OnPropertyChanged("MaximumValidMotorTorque");
            this.OnPropertyChanged("NegativeMaximumValidMotorTorque");
        }

        /// <summary>
        /// Each visibility getter filters the whole warnings list, so every notification here
        /// causes a fresh scan of that list.
        /// </summary>
        private void UpdateVisibilities()
        {
            // Warnings
            this.OnPropertyChanged("MaxProfVelocityWarningVisible");
            this.OnPropertyChanged("MaxVelocityWarningVisibility");
            this.OnPropertyChanged("MaxTorqueWarningVisible");
            this.OnPropertyChanged("PositionUnitsWarningVisibility");
            this.OnPropertyChanged("VelocityUnitsWarningVisibility");
            this.OnPropertyChanged("AccelerationUnitsWarningVisibility");
            this.OnPropertyChanged("PositiveTorqueWarningVisibility");
            this.OnPropertyChanged("NegativeTorqueWarningVisibility");
            this.OnPropertyChanged("NegativeTorqueSteppersWarningVisibility");
        }

        /// <summary>
        /// Raises every highlight brush, so the view compares each edited value with its
        /// synchronized copy again.
        /// </summary>
        private void UpdateParameterColors()
        {
            this.OnPropertyChanged("MinimumPositionColor");
            this.OnPropertyChanged("MaximumPositionColor");
            this.OnPropertyChanged("MaximumProfilerVelocityColor");
            this.OnPropertyChanged("MaximumProfilerAccelerationColor");
            this.OnPropertyChanged("MaximumProfilerDecelerationColor");
            this.OnPropertyChanged("MinimumTorqueColor");
            this.OnPropertyChanged("MaximumTorqueColor");
            this.OnPropertyChanged("MaxTorqueCtSpeedColor");
        }

        /// <summary>
        /// Each flag asks MotionParametersHelper again; the two group flags are raised after their
        /// parts and combine them with a logical OR.
        /// </summary>
        private void UpdateMotionParametersVisibility()
        {
            this.OnPropertyChanged("IsMinMaxPositionAvailable");
            this.OnPropertyChanged("IsMaxProfilerVelocityAvailable");
            this.OnPropertyChanged("IsMaxAccelerationDecelerationVelocityAvailable");
            this.OnPropertyChanged("AreProfilerLimitSettingsAvailable");
            this.OnPropertyChanged("IsMinMaxTorqueAvailable");
            this.OnPropertyChanged("IsMaxTorqueAtCteSpeedAvailable");
            this.OnPropertyChanged("AreTorqueLimitSettingsAvailable");
        }

        /// <summary>
        /// The edited model comes from ConfigHelper and the reference copy from ConfigHelperSync;
        /// both feed _settings_PropertyChanged, so a change on either side updates the value and
        /// its highlight.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                this._motionLimits = this._myMC.ConfigHelper.MotionLimitsSettings;
                this._motionLimits.PropertyChanged += this._settings_PropertyChanged;

                // The synchronized model is used here only as the comparison side of the Color
                // properties.
                this._motionLimitsSynch = this._myMC.ConfigHelperSync.MotionLimitsSettings;
                this._motionLimitsSynch.PropertyChanged += this._settings_PropertyChanged;
                // MotorSettings handlers are added here and removed in OnNavigatedFrom.
                this._myMC.ConfigHelper.MotorSettings.PropertyChanged -= this._settings_PropertyChanged;
                this._myMC.ConfigHelper.MotorSettings.PropertyChanged += this._settings_PropertyChanged;

                // Refreshes only after both models are attached, because the value and brush
                // getters read them.
                this.AfterReadWriteParameters();
            }
            catch (Exception e)
            {
                // Any exception from attaching or from the refresh is reported through ShowError
                // and not rethrown; fields set before the failure stay set.
                MCManagerClass.ShowError(e.Message);
            }
        }
        #endregion Auxiliar Class Methods

        #region Private Members
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// The drive chosen by name in OnNavigatedTo; it is null until then and is not cleared by
        /// OnNavigatedFrom.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Edited motion-limit settings that the editable properties read and write, in drive
        /// units.
        /// </summary>
        private SettingsMotionLimits _motionLimits;
        /// <summary>
        /// Last synchronized copy of the same settings; the brushes compare against it and it is
        /// never written here.
        /// </summary>
        private SettingsMotionLimits _motionLimitsSynch;
        #endregion
    }
}
