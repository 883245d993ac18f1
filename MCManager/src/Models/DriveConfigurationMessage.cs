/*
 * Lists the configuration rules a drive's settings can break and wraps one broken rule as a
 * warnings-list entry. A DriveConfigurationMessage fixes its severity when built, from the fixed
 * list of contents in GetSeverity, and reads its text through the enum member's localizable
 * description on each access. The same severity rule picks the image shown for a content.
 */
using System;
using MCLocalization.Resources;
using MCManager.ResourceNames;
using MCManager.ViewModels.ViewHelpers;

namespace MCManager.Models
{
    /// <summary>
    /// Set per content by GetSeverity, never passed in by callers.
    /// </summary>
    public enum MessageSeverity
    {
        Error,
        Warning,
        Info
    }

    /// <summary>
    /// The configuration rules a drive's settings may break; the text of each is its ResourceTexts text
    /// where ResourceTexts has one.
    /// </summary>
    public enum MessageContent
    {
        /// <summary>
        /// The shown text comes from the attribute's key, not the member name, so renaming a member
        /// keeps its text; inserting or reordering members renumbers every later member, since none
        /// has an explicit value.
        /// </summary>
        [LocalizableDescription("SimulatedOnlyWorksWithStepper", typeof(ResourceTexts))]
        FeedbackUnsupportedByMotorType,
        [LocalizableDescription("VelocityFeedbackCannotBeEstimatedFromPosition", typeof(ResourceTexts))]
        MotorUnsupportedByFbk,
        [LocalizableDescription("SimulatedRecommendedInsteadOfNoneWhenUsingStepper", typeof(ResourceTexts))]
        NoneFeedbackNotRecommended,
        /// <summary>
        /// Contents with no LocalizableDescription, such as this one, have no ResourceTexts key;
        /// their Message is whatever GetLocalizedDescription returns for a member without the
        /// attribute.
        /// </summary>
        CommutationSensor,
        [LocalizableDescription("InitialAngleDeterminationShouldBeNonSensorUsedIfUsingResolver", typeof(ResourceTexts))]
        InitialAngleDetermination,
        MismatchPairPolesResolver,
        SignMismatchBLDC,
        [LocalizableDescription("MotorEnableIsMappedToGPI", typeof(ResourceTexts))]
        IsMappedToGPIWarning,
        /// <summary>
        /// The power-on enable rule has two contents: this Warning one carries the text key, while
        /// the Error one below has no key but is in GetSeverity's error list.
        /// </summary>
        [LocalizableDescription("MotorEnableAfterPowerOnChecked", typeof(ResourceTexts))]
        MotorPowerEnabledOnPowerUpWarning,
        MotorPowerEnabledOnPowerUpError,
        [LocalizableDescription("PositiveSwitchNotConfiguredToAnyGPI", typeof(ResourceTexts))]
        PositiveSwitchNotConfiguredToAnyGPI,
        [LocalizableDescription("NegativeSwitchNotConfiguredToAnyGPI", typeof(ResourceTexts))]
        NegativeSwitchNotConfiguredToAnyGPI,
        [LocalizableDescription("HomeSwitchNotConfiguredToAnyGPI", typeof(ResourceTexts))]
        HomeSwitchNotConfiguredToAnyGPI,
        [LocalizableDescription("NoDigitalEncoderWithIndexPulseConfigured", typeof(ResourceTexts))]
        NoDigitalEncoderWithIndexPulseConfigured,
        [LocalizableDescription("BrakeNotConfiguredToAnyGPO", typeof(ResourceTexts))]
        BrakeNotConfiguredToAnyGPO,
        [LocalizableDescription("MaxTorqueLimitIsAboveMaxMotorTorque", typeof(ResourceTexts))]
        MaxTorqueLimitIsAboveMaxMotorTorque,
        [LocalizableDescription("MinTorqueLimitIsBelowMaxMotorTorque", typeof(ResourceTexts))]
        MinTorqueLimitIsBelowMaxMotorTorque,
        [LocalizableDescription("TorqueMustBePositiveForSteppers", typeof(ResourceTexts))]
        TorqueMustBePositiveForSteppers,
        [LocalizableDescription("MaxPermissibleSpeedIsAboveMaxMotorSpeed", typeof(ResourceTexts))]
        MaxPermissibleSpeedIsAboveMaxMotorSpeed,
        /// <summary>
        /// No description key and the default severity, so it is listed as a Warning.
        /// </summary>
        max_profiler_velocity_forced,
        [LocalizableDescription("PositionUnitsCannotBeEstimatedFromFeedback", typeof(ResourceTexts))]
        PositionUnitsCannotBeEstimatedFromFeedback,
        [LocalizableDescription("VelocityUnitsCannotBeEstimatedFromFeedback", typeof(ResourceTexts))]
        VelocityUnitsCannotBeEstimatedFromFeedback,
        [LocalizableDescription("AccelerationUnitsCannotBeEstimatedFromFeedback", typeof(ResourceTexts))]
        AccelerationUnitsCannotBeEstimatedFromFeedback,
        [LocalizableDescription("InterpolatePeriodShouldMatchTheCommandSourceUpdateRate", typeof(ResourceTexts))]
        CYCLIC_CONFIGURATION_WARNING,
        PeakCurrentLimited,
        [LocalizableDescription("ProfileVelocityOutOfLimits", typeof(ResourceTexts))]
        MotionModeProfileVelocityIsOutsideOfLimits,
        [LocalizableDescription("ProfileAccelerationOutOfLimits", typeof(ResourceTexts))]
        MotionModeProfileAccelerationOutsideLimits,
        [LocalizableDescription("ProfileDecelerationOutOfLimits", typeof(ResourceTexts))]
        MotionModeProfileDecelerationOutsideLimits,
        /// <summary>
        /// These two "Extreme" contents have no key, unlike the three profile-limit contents just
        /// above them.
        /// </summary>
        MotionModeVelocityUnitsOutsideLimitsExtreme,
        MotionModeAccelerationUnitsOutsideLimitsExtreme,
        BaseVariableNotSynchronized,
        PositionUnit_EncoderUnitMismatch,
        SinCosLinearUnitNeeded,
        VELOCITY_UNIT_VALUE_INCORRECT_TACHOMETER,
        [LocalizableDescription("AnalogInputDoesNotWorkWithTheCurrentOperationMode", typeof(ResourceTexts))]
        ANAControlWithCommandSource,
        [LocalizableDescription("PWMDoesNotWorkWithTheCurrentOperationMode", typeof(ResourceTexts))]
        PWMControlWithCommandSource,
        [LocalizableDescription("ElectronicGearingDoesNotWorkWithTheCurrentOperationMode", typeof(ResourceTexts))]
        ECAMControlWithCommandSource,
        VELControlWithCommandSource,
        TACControlWithCommandSource,
        INVControlWithCommandSource,
        ECAMVarControlWithCommandSource,
        DownloadControlWithCommandSource,
        [LocalizableDescription("MotionMovementLimitedBySystemLimits", typeof(ResourceTexts))]
        ExcessiveReferenceLimited,
        IncompatibleUnitsCombination,
        [LocalizableDescription("MaxSystemCurrentIsBelowMotorPeakCurrent", typeof(ResourceTexts))]
        MAX_CURRENT_LESS_PEAK_CURRENT,
        MAX_CURRENT_GREATER_PEAK_CURRENT,
        /// <summary>
        /// Voltage and temperature limits each have one content per direction of the clash, and
        /// GetSeverity makes all four of them errors.
        /// </summary>
        MIN_VOLTAGE_GREATER_MAX_VOLTAGE,
        MAX_VOLTAGE_LESS_MIN_VOLTAGE,
        MIN_TEMPERATURE_GREATER_MAX_TEMPERATURE,
        MAX_TEMPERATURE_LESS_MIN_TEMPERATURE
    }

    /// <summary>
    /// A configuration warning of a drive: the rule broken, how serious it is, the category
    /// (page) to mend it on and its text.
    /// </summary>
    public class DriveConfigurationMessage
    {
        /// <summary>
        /// Severity is computed from the content alone, so the same content always gets the same
        /// severity whatever category it is filed under.
        /// </summary>
        public DriveConfigurationMessage(MessageContent messageContent, Category relatedCategory)
        {
            MessageContent = messageContent;
            RelatedCategory = relatedCategory;
            MessageSeverity = GetSeverity(messageContent);
        }

        public MessageContent MessageContent { get; private set; }
        public MessageSeverity MessageSeverity { get; private set; }
        public Category RelatedCategory { get; private set; }

        public String Message
        {
            // Read anew on each get, so the text follows the current ResourceTexts culture; the
            // class raises no change notice when that culture changes.
            get { return MessageContent.GetLocalizedDescription(); }
        }

        /// <summary>
        /// Settings that cannot work together are errors; the others are warnings.
        /// </summary>
        private static MessageSeverity GetSeverity(MessageContent messageContent)
        {
            // Ten contents are errors: the power-on enable error, stepper torque, feedback
            // unsupported by the motor type, the analog, PWM and gearing command-source clashes,
            // and the four voltage and temperature min/max clashes. Every other content, including
            // any member added to the enum later, falls to Warning.
            switch (messageContent)
            {
                case MessageContent.MotorPowerEnabledOnPowerUpError:
                case MessageContent.TorqueMustBePositiveForSteppers:
                case MessageContent.FeedbackUnsupportedByMotorType:
                case MessageContent.ANAControlWithCommandSource:
                case MessageContent.PWMControlWithCommandSource:
                case MessageContent.ECAMControlWithCommandSource:
                case MessageContent.MIN_VOLTAGE_GREATER_MAX_VOLTAGE:
                case MessageContent.MAX_VOLTAGE_LESS_MIN_VOLTAGE:
                case MessageContent.MIN_TEMPERATURE_GREATER_MAX_TEMPERATURE:
                case MessageContent.MAX_TEMPERATURE_LESS_MIN_TEMPERATURE:
                    return MessageSeverity.Error;
                default:
                    return MessageSeverity.Warning;
            }
        }

        /// <summary>
        /// The image of the message's severity (pack URI of a core image).
        /// </summary>
        public static String GetSeverityImageFromMessageContent(MessageContent messageContent)
        {
            // Only an Info severity gets the info image; errors and warnings both get the warning
            // image.
            String sImage = GetSeverity(messageContent) == MessageSeverity.Info ? "info_32.png" : "warning_48.png";
            // The result is cast to String, so the converter has to return a string for this file
            // name.
            return (String)ImageConverter.Convert(null, null, sImage, null);
        }
    }
}
