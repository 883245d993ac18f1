/*
 * Builds the drive's edited settings model and its as-on-drive model on first use, and checks a
 * fixed table of configuration rules against them to add or remove warnings. Reading ConfigHelper
 * or ConfigHelperSync creates both models at once. It also subscribes to UnitsConverter changes,
 * and each change reruns every rule. Each rule pairs a message and a category with a predicate
 * over the controller. UpdateWarnings evaluates the rules in table order: it adds the warning to
 * the edited model when the predicate holds and removes it otherwise. The per-category methods run
 * only their category's rules and leave other warnings as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// The drive's settings: the models being edited (ConfigHelper) and as on the drive
    /// (ConfigHelperSync), both taken from the drive objects when first asked for, and the
    /// configuration rules that give the warnings.
    /// </summary>
    public partial class MotionController
    {
        /// <summary>
        /// Both stay null until CreateSettings runs; a non-null _configHelper is the sign that both
        /// models have been built.
        /// </summary>
        private ConfigHelper _configHelper;
        private ConfigHelper _configHelperSync;
        /// <summary>
        /// Created on the first read of ConfigSaver, independently of the two settings models.
        /// </summary>
        private ConfigSaver _configSaver;

        /// <summary>
        /// One configuration check: the warning to show, the category used to run a subset of
        /// checks, and a predicate that is true when the settings break the check.
        /// </summary>
        private class WarningRule
        {
            public MessageContent Content;
            public Category Category;
            /// <summary>
            /// Evaluated against the controller each time warnings are updated, so it reads the
            /// current edited settings rather than values captured when the table was built.
            /// </summary>
            public Func<MotionController, bool> IsBroken;
        }

        private static WarningRule Rule(MessageContent content, Category category, Func<MotionController, bool> isBroken)
        {
            return new WarningRule { Content = content, Category = category, IsBroken = isBroken };
        }

        #region Models
        /// <summary>
        /// Both getters go through CreateSettings, so whichever one is read first builds and loads
        /// both models.
        /// </summary>
        public ConfigHelper ConfigHelper
        {
            get { CreateSettings(); return _configHelper; }
        }

        public ConfigHelper ConfigHelperSync
        {
            get { CreateSettings(); return _configHelperSync; }
        }

        public ConfigSaver ConfigSaver
        {
            get { return _configSaver ?? (_configSaver = new ConfigSaver()); }
        }

        private void CreateSettings()
        {
            // The guard checks only _configHelper, which is assigned before either Load runs. A
            // getter reached again during loading therefore returns the instances being built
            // instead of creating a second pair and subscribing twice.
            if (_configHelper != null)
            {
                return;
            }
            _configHelper = new ConfigHelper(this, false);
            _configHelperSync = new ConfigHelper(this, true);
            _configHelperSync.Load();
            _configHelper.Load();
            // Subscribed once per controller because of the guard above; any unit change reruns
            // the full rule table, and the handler is not removed here.
            UnitsConverter.PropertyChanged += (sender, e) => UpdateWarnings();
        }

        /// <summary>
        /// Puts every edited setting into the drive objects' Value.
        /// </summary>
        public void UpdateSettingValuesFromModel()
        {
            // Reading ConfigHelper here first builds and loads both models if nothing has asked
            // for them yet.
            ConfigHelper.Store();
        }

        /// <summary>
        /// The drive has the object and it can be written.
        /// </summary>
        internal bool IsWritable(String sIndex, String sSubIndex)
        {
            // An index unknown for the drive gives false rather than an error; any access type
            // other than ReadOnly counts as writable.
            MCObject obj = getObjectByIndex(sIndex, sSubIndex);
            return obj != null && obj.AccessType != AccessTypeValue.ReadOnly;
        }
        #endregion

        #region Warnings
        private static double MaxMotorTorque(ConfigHelper c)
        {
            // Ratio of peak to rated current scaled by 1000; for example, a peak of 6 and a rated
            // current of 2 give 3000. A rated current of 0 gives 0 instead of dividing by zero, so
            // any positive maximum torque limit, or any negative minimum one, then raises the
            // torque warnings.
            return c.MotorSettings.MotorRatedCurrent == 0 ? 0 : c.MotorSettings.PeakCurrent * 1000.0 / c.MotorSettings.MotorRatedCurrent;
        }

        private static bool IsStepper(ConfigHelper c)
        {
            return c.MotorSettings.MotorType == MotorTypes.Stepper_Motor;
        }

        private static bool PositionUnitFitsMotor(MotionController mc)
        {
            String sUnit = mc.UnitsConverter.PositionUnit;
            // Linear motor types need a unit that isLinearUnits accepts and all other types one
            // that isRotaryUnits accepts; a unit rejected by the matching check gives false.
            return SettingsMotor.IsLinear(mc.ConfigHelper.MotorSettings.MotorType) ? UnitsConverter.isLinearUnits(sUnit) : UnitsConverter.isRotaryUnits(sUnit);
        }

        private static bool SourceFitsMode(MotionController mc, CommandSources source, Func<OperationMode, bool> fits)
        {
            // Returns true, meaning the rule is broken, when the selected command source is the
            // given one and the operation mode fails fits. With any other source the result is
            // false whatever the mode. For example, analog input with a mode that is neither
            // velocity nor torque gives true.
            return mc.ConfigHelper.SourcesSettings.CommandSource == source && !fits(mc.ConfigHelper.MotionSettings.OperationMode);
        }

        private static bool VelocityOrTorque(OperationMode mode)
        {
            return SettingsMotion.IsVelocityOperationMode(mode) || SettingsMotion.IsTorqueOperationMode(mode);
        }

        /// <summary>
        /// Entries are independent, so one setting can raise several warnings. For example,
        /// automatic motor enable with enable also mapped to a GPI raises the power-up warning, the
        /// power-up error and the GPI mapping warning together. BaseVariableNotSynchronized is the
        /// only entry that compares the edited model with ConfigHelperSync.
        /// </summary>
        private static readonly WarningRule[] _rules =
        {
            Rule(MessageContent.FeedbackUnsupportedByMotorType, Category.Actuator, mc => mc.ConfigHelper.FeedbacksSettings.PositionSensor == PositionFeedbacks.EmulatedEncoder && !IsStepper(mc.ConfigHelper)),
            Rule(MessageContent.NoneFeedbackNotRecommended, Category.Actuator, mc => mc.ConfigHelper.FeedbacksSettings.PositionSensor == PositionFeedbacks.None && IsStepper(mc.ConfigHelper)),
            Rule(MessageContent.MotorUnsupportedByFbk, Category.Actuator, mc => mc.ConfigHelper.FeedbacksSettings.VelocitySensor == VelocityFeedbacks.DerivativeOfFeedback && mc.ConfigHelper.FeedbacksSettings.PositionSensor == PositionFeedbacks.None),
            Rule(MessageContent.CommutationSensor, Category.Commutation, mc => SettingsMotor.IsBrushless(mc.ConfigHelper.MotorSettings.MotorType) && mc.ConfigHelper.CommutationSettings.CommutationSensor == PositionFeedbacks.None),
            Rule(MessageContent.InitialAngleDetermination, Category.Commutation, mc => mc.ConfigHelper.CommutationSettings.CommutationSensor == PositionFeedbacks.RESOLVER && mc.ConfigHelper.CommutationSettings.InitialAngleDetermination != "Non incremental sensor used"),
            Rule(MessageContent.IsMappedToGPIWarning, Category.EnableDisable, mc => SettingsIO.GetGPIMappingParameterIndex(mc, GPIMappingParameter.EnableMotor) != 0),
            Rule(MessageContent.MotorPowerEnabledOnPowerUpWarning, Category.EnableDisable, mc => mc.ConfigHelper.EnableDisableSettings.MotorEnableAutomatic),
            Rule(MessageContent.MotorPowerEnabledOnPowerUpError, Category.EnableDisable, mc => mc.ConfigHelper.EnableDisableSettings.MotorEnableAutomatic && SettingsIO.GetGPIMappingParameterIndex(mc, GPIMappingParameter.EnableMotor) != 0),
            Rule(MessageContent.PositiveSwitchNotConfiguredToAnyGPI, Category.Homing, mc => SettingsHoming.HomingMethodUsesPositiveSwitch(mc.ConfigHelper.HomingSettings.HomingMethod) && SettingsIO.GetGPIMappingParameterIndex(mc, GPIMappingParameter.PositiveSwitch) == 0),
            Rule(MessageContent.NegativeSwitchNotConfiguredToAnyGPI, Category.Homing, mc => SettingsHoming.HomingMethodUsesNegativeSwitch(mc.ConfigHelper.HomingSettings.HomingMethod) && SettingsIO.GetGPIMappingParameterIndex(mc, GPIMappingParameter.NegativeSwitch) == 0),
            Rule(MessageContent.HomeSwitchNotConfiguredToAnyGPI, Category.Homing, mc => SettingsHoming.HomingMethodUsesHomeSwitch(mc.ConfigHelper.HomingSettings.HomingMethod) && SettingsIO.GetGPIMappingParameterIndex(mc, GPIMappingParameter.HomeSwitch) == 0),
            Rule(MessageContent.NoDigitalEncoderWithIndexPulseConfigured, Category.Homing, mc => SettingsHoming.HomingMethodUsesIndexPulse(mc.ConfigHelper.HomingSettings.HomingMethod) && mc.ConfigHelper.FeedbacksSettings.PositionSensor != PositionFeedbacks.Incremental),
            Rule(MessageContent.BrakeNotConfiguredToAnyGPO, Category.Brake, mc => mc.ConfigHelper.IOSettings.IsBrakeActive && SettingsIO.GetGPOMappingParameterIndex(mc, GPOMappingParameter.Brake) == 0),
            Rule(MessageContent.MaxTorqueLimitIsAboveMaxMotorTorque, Category.MotionLimits, mc => mc.ConfigHelper.MotionLimitsSettings.MaximumTorque > MaxMotorTorque(mc.ConfigHelper)),
            Rule(MessageContent.MinTorqueLimitIsBelowMaxMotorTorque, Category.MotionLimits, mc => mc.ConfigHelper.MotionLimitsSettings.MinimumTorque < -MaxMotorTorque(mc.ConfigHelper)),
            Rule(MessageContent.TorqueMustBePositiveForSteppers, Category.MotionLimits, mc => IsStepper(mc.ConfigHelper) && mc.ConfigHelper.MotionLimitsSettings.MinimumTorque < 0),
            Rule(MessageContent.MaxPermissibleSpeedIsAboveMaxMotorSpeed, Category.MotionLimits, mc => mc.ConfigHelper.MotorSettings.MaxMotorSpeed > 0 && mc.ConfigHelper.MotionLimitsSettings.MaximumProfilerVelocity > mc.ConfigHelper.MotorSettings.MaxMotorSpeed),
            Rule(MessageContent.PositionUnitsCannotBeEstimatedFromFeedback, Category.MotionLimits, mc => mc.ConfigHelper.FeedbacksSettings.PositionSensor == PositionFeedbacks.None && !mc.UnitsConverter.IsIntegerPosition()),
            Rule(MessageContent.VelocityUnitsCannotBeEstimatedFromFeedback, Category.MotionLimits, mc => mc.ConfigHelper.FeedbacksSettings.VelocitySensor == VelocityFeedbacks.DeactivatedFeedback && !mc.UnitsConverter.IsIntegerVelocity()),
            Rule(MessageContent.AccelerationUnitsCannotBeEstimatedFromFeedback, Category.MotionLimits, mc => mc.ConfigHelper.FeedbacksSettings.VelocitySensor == VelocityFeedbacks.DeactivatedFeedback && !mc.UnitsConverter.IsIntegerAcceleration()),
            Rule(MessageContent.CYCLIC_CONFIGURATION_WARNING, Category.Motion, mc => mc.ConfigHelper.MotionSettings.CanConfigureCyclicSettings && mc.ConfigHelper.MotionSettings.InterpolationPeriod < mc.ConfigHelper.MotionSettings.MinimumInterpolationTimePeriodValue),
            Rule(MessageContent.PeakCurrentLimited, Category.Motor, mc => mc.ConfigHelper.SystemProtectionSettings.MaximumHWPeakCurrent > 0 && mc.ConfigHelper.MotorSettings.PeakCurrent > mc.ConfigHelper.SystemProtectionSettings.MaximumHWPeakCurrent),
            Rule(MessageContent.MotionModeProfileVelocityIsOutsideOfLimits, Category.Profiler, mc => mc.ConfigHelper.ProfilerSettings.ProfileVelocity > mc.ConfigHelper.MotionLimitsSettings.MaximumProfilerVelocity),
            Rule(MessageContent.MotionModeProfileAccelerationOutsideLimits, Category.Profiler, mc => mc.ConfigHelper.ProfilerSettings.ProfileAcceleration > mc.ConfigHelper.MotionLimitsSettings.MaximumProfilerAcceleration),
            Rule(MessageContent.MotionModeProfileDecelerationOutsideLimits, Category.Profiler, mc => mc.ConfigHelper.ProfilerSettings.ProfileDeceleration > mc.ConfigHelper.MotionLimitsSettings.MaximumProfilerDeceleration),
            Rule(MessageContent.BaseVariableNotSynchronized, Category.AnalogSignal, mc => mc.ConfigHelper.SensorsSettings.ASignalInputUsed != mc.ConfigHelperSync.SensorsSettings.ASignalInputUsed),
            Rule(MessageContent.PositionUnit_EncoderUnitMismatch, Category.DigitalEncoder, mc => mc.ConfigHelper.FeedbacksSettings.PositionSensor == PositionFeedbacks.Incremental && !PositionUnitFitsMotor(mc)),
            Rule(MessageContent.SinCosLinearUnitNeeded, Category.SinCosEncoder, mc => mc.ConfigHelper.FeedbacksSettings.PositionSensor == PositionFeedbacks.SINCOS && SettingsMotor.IsLinear(mc.ConfigHelper.MotorSettings.MotorType) && !UnitsConverter.isLinearUnits(mc.UnitsConverter.PositionUnit)),
            Rule(MessageContent.VELOCITY_UNIT_VALUE_INCORRECT_TACHOMETER, Category.Tachometer, mc => mc.ConfigHelper.FeedbacksSettings.VelocitySensor == VelocityFeedbacks.Tachometer && !(ToNumber(mc.ConfigHelper.SensorsSettings.VoltagePerRpm) > 0)),
            Rule(MessageContent.ANAControlWithCommandSource, Category.CommandSource, mc => SourceFitsMode(mc, CommandSources.AnalogInput, VelocityOrTorque)),
            Rule(MessageContent.PWMControlWithCommandSource, Category.CommandSource, mc => SourceFitsMode(mc, CommandSources.PWM, VelocityOrTorque)),
            Rule(MessageContent.ECAMControlWithCommandSource, Category.CommandSource, mc => SourceFitsMode(mc, CommandSources.ElectronicGear, SettingsMotion.IsPositionOperationMode)),
            Rule(MessageContent.IncompatibleUnitsCombination, Category.CommandSource, mc => !PositionUnitFitsMotor(mc)),
            Rule(MessageContent.MAX_CURRENT_LESS_PEAK_CURRENT, Category.SystemProtections, mc => mc.ConfigHelper.SystemProtectionSettings.MaxCurrent < mc.ConfigHelper.MotorSettings.PeakCurrent),
            Rule(MessageContent.MAX_CURRENT_GREATER_PEAK_CURRENT, Category.SystemProtections, mc => mc.ConfigHelper.SystemProtectionSettings.MaximumHWPeakCurrent > 0 && mc.ConfigHelper.SystemProtectionSettings.MaxCurrent > mc.ConfigHelper.SystemProtectionSettings.MaximumHWPeakCurrent),
            Rule(MessageContent.MIN_VOLTAGE_GREATER_MAX_VOLTAGE, Category.SystemProtections, mc => mc.ConfigHelper.SystemProtectionSettings.MinimumSWVoltage > mc.ConfigHelper.SystemProtectionSettings.MaximumSWVoltage || mc.ConfigHelper.SystemProtectionSettings.MinimumSWVoltage < mc.ConfigHelper.SystemProtectionSettings.MinimumHWVoltage),
            Rule(MessageContent.MAX_VOLTAGE_LESS_MIN_VOLTAGE, Category.SystemProtections, mc => mc.ConfigHelper.SystemProtectionSettings.MaximumSWVoltage < mc.ConfigHelper.SystemProtectionSettings.MinimumSWVoltage || mc.ConfigHelper.SystemProtectionSettings.MaximumSWVoltage > mc.ConfigHelper.SystemProtectionSettings.MaximumHWVoltage),
            Rule(MessageContent.MIN_TEMPERATURE_GREATER_MAX_TEMPERATURE, Category.SystemProtections, mc => mc.ConfigHelper.SystemProtectionSettings.MinimumSWTemperature > mc.ConfigHelper.SystemProtectionSettings.MaximumSWTemperature || mc.ConfigHelper.SystemProtectionSettings.MinimumSWTemperature < mc.ConfigHelper.SystemProtectionSettings.MinimumHWTemperature),
            Rule(MessageContent.MAX_TEMPERATURE_LESS_MIN_TEMPERATURE, Category.SystemProtections, mc => mc.ConfigHelper.SystemProtectionSettings.MaximumSWTemperature < mc.ConfigHelper.SystemProtectionSettings.MinimumSWTemperature || mc.ConfigHelper.SystemProtectionSettings.MaximumSWTemperature > mc.ConfigHelper.SystemProtectionSettings.MaximumHWTemperature)
        };

        private static double ToNumber(String sText)
        {
            double dValue;
            // Parses with the current culture. Unparsable or null text gives 0, which the
            // tachometer rule treats as not positive and so reports.
            return Double.TryParse(sText, out dValue) ? dValue : 0;
        }

        /// <summary>
        /// Checks every configuration rule against the edited settings.
        /// </summary>
        internal void UpdateWarnings()
        {
            // Runs the whole table; it is also called on every UnitsConverter property change.
            UpdateWarnings(_rules);
        }

        public void UpdateEnableDisableWarnings()
        {
            // Only EnableDisable rules are checked; warnings of other categories stay as last
            // computed.
            UpdateWarnings(_rules.Where(rule => rule.Category == Category.EnableDisable));
        }

        public void UpdateHomingSettingsWarnings()
        {
            // The same filtering, for the Homing category only.
            UpdateWarnings(_rules.Where(rule => rule.Category == Category.Homing));
        }

        public void UpdateBrakeSettingsWarnings()
        {
            // The same filtering, for the Brake category only.
            UpdateWarnings(_rules.Where(rule => rule.Category == Category.Brake));
        }

        private void UpdateWarnings(IEnumerable<WarningRule> rules)
        {
            foreach (WarningRule rule in rules)
            {
                // A rule that holds adds its warning and one that no longer holds removes it, so
                // after each run the warnings of the checked rules match the current settings.
                if (rule.IsBroken(this))
                {
                    ConfigHelper.AddWarning(rule.Content, rule.Category);
                }
                else
                {
                    ConfigHelper.RemoveWarning(rule.Content);
                }
            }
        }
        #endregion
    }
}
