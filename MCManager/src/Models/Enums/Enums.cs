/*
 * Enumerations the settings models use for homing, feedback, operation and motion modes, motor
 * types, command sources, drive states and PDO mapping. A member with LocalizableDescription shows
 * the text of that ResourceTexts key; a member without one has no key. Where a member has an
 * explicit number, a cast of a number read from the drive yields it, so changing that number
 * changes which member a drive value maps to. Members without a number count on from the one
 * before, so inserting one shifts every later value.
 */
using MCLocalization.Resources;
using MCManager.ViewModels.ViewHelpers;

namespace MCManager.Models.Enums
{
    /// <summary>
    /// CiA 402 homing methods (object 0x6098); the negative ones are the drive's own
    /// hard-stop methods.
    /// </summary>
    public enum HomingMethods
    {
        /// <summary>
        /// The negative methods alternate direction: -8 positive, -7 negative, and so on up to -1
        /// negative.
        /// </summary>
        [LocalizableDescription("PositiveFollowingError", typeof(ResourceTexts))]
        FollowingErrorPositiveSpeed = -8,
        [LocalizableDescription("NegativeFollowingError", typeof(ResourceTexts))]
        FollowingErrorNegativeSpeed = -7,
        [LocalizableDescription("PositiveFollowingErrorAndIndexPulse", typeof(ResourceTexts))]
        FollowingErrorPositiveSpeedIndexPulse = -6,
        [LocalizableDescription("NegativeFollowingErrorAndIndexPulse", typeof(ResourceTexts))]
        FollowingErrorNegativeSpeedIndexPulse = -5,
        [LocalizableDescription("PositiveMechanicalLimit", typeof(ResourceTexts))]
        CurrentThresholdPositiveSpeed = -4,
        [LocalizableDescription("NegativeMechanicalLimit", typeof(ResourceTexts))]
        CurrentThresholdNegativeSpeed = -3,
        [LocalizableDescription("PositiveMechanicalLimitAndIndexPulse", typeof(ResourceTexts))]
        CurrentThresholdPositiveSpeedIndexPulse = -2,
        [LocalizableDescription("NegativeMechanicalLimitAndIndexPulse", typeof(ResourceTexts))]
        CurrentThresholdNegativeSpeedIndexPulse = -1,
        /// <summary>
        /// NoHoming (0) is also the default value of this enum and has no description key.
        /// </summary>
        NoHoming = 0,
        [LocalizableDescription("NegativeLimitSwitchAndIndexPulse", typeof(ResourceTexts))]
        NegativeLimitSwitch = 1,
        [LocalizableDescription("PositiveLimitSwitchAndIndexPulse", typeof(ResourceTexts))]
        PositiveLimitSwitch = 2,
        [LocalizableDescription("PositiveHomeSwitchAndIndexPulseLeftHome", typeof(ResourceTexts))]
        HomeSwitchNegativeSpeedPositiveSwitch = 3,
        [LocalizableDescription("PositiveHomeSwitchAndIndexPulseRightHome", typeof(ResourceTexts))]
        HomeSwitchPositiveSpeedPositiveSwitch = 4,
        [LocalizableDescription("NegativeHomeSwitchAndIndexPulseRightHome", typeof(ResourceTexts))]
        HomeSwitchPositiveSpeedNegativeSwitch = 5,
        [LocalizableDescription("NegativeHomeSwitchAndIndexPulseLeftHome", typeof(ResourceTexts))]
        HomeSwitchNegativeSpeedNegativeSwitch = 6,
        /// <summary>
        /// Methods 7 to 14 here, and 23 to 30 below, have names but no description key; 15, 16, 31
        /// and 32 are reserved members.
        /// </summary>
        HomeSwitchPositiveLimit1 = 7,
        HomeSwitchPositiveLimit2 = 8,
        HomeSwitchPositiveLimit3 = 9,
        HomeSwitchPositiveLimit4 = 10,
        HomeSwitchNegativeLimit1 = 11,
        HomeSwitchNegativeLimit2 = 12,
        HomeSwitchNegativeLimit3 = 13,
        HomeSwitchNegativeLimit4 = 14,
        Reserved15 = 15,
        Reserved16 = 16,
        /// <summary>
        /// Methods 17 to 22 carry the keys of 1 to 6 without the index pulse: 17 is
        /// "NegativeLimitSwitch" where 1 is "NegativeLimitSwitchAndIndexPulse", and 19 is
        /// "PositiveHomeSwitchLeft" where 3 is "PositiveHomeSwitchAndIndexPulseLeftHome".
        /// </summary>
        [LocalizableDescription("NegativeLimitSwitch", typeof(ResourceTexts))]
        NegativeLimitSwitchOnly = 17,
        [LocalizableDescription("PositiveLimitSwitch", typeof(ResourceTexts))]
        PositiveLimitSwitchOnly = 18,
        [LocalizableDescription("PositiveHomeSwitchLeft", typeof(ResourceTexts))]
        HomeSwitchNegativeSpeedPositiveSwitchOnly = 19,
        [LocalizableDescription("PositiveHomeSwitchRight", typeof(ResourceTexts))]
        HomeSwitchPositiveSpeedPositiveSwitchOnly = 20,
        [LocalizableDescription("NegativeHomeSwitchRight", typeof(ResourceTexts))]
        HomeSwitchPositiveSpeedNegativeSwitchOnly = 21,
        [LocalizableDescription("NegativeHomeSwitchLeft", typeof(ResourceTexts))]
        HomeSwitchNegativeSpeedNegativeSwitchOnly = 22,
        HomeSwitchPositiveLimit1NoIndex = 23,
        HomeSwitchPositiveLimit2NoIndex = 24,
        HomeSwitchPositiveLimit3NoIndex = 25,
        HomeSwitchPositiveLimit4NoIndex = 26,
        HomeSwitchNegativeLimit1NoIndex = 27,
        HomeSwitchNegativeLimit2NoIndex = 28,
        HomeSwitchNegativeLimit3NoIndex = 29,
        HomeSwitchNegativeLimit4NoIndex = 30,
        Reserved31 = 31,
        Reserved32 = 32,
        [LocalizableDescription("NegativeIndexPulse", typeof(ResourceTexts))]
        IndexPulseNegative = 33,
        [LocalizableDescription("PositiveIndexPulse", typeof(ResourceTexts))]
        IndexPulsePositive = 34,
        /// <summary>
        /// The member name and its key differ; the text shown is the current-position one.
        /// </summary>
        [LocalizableDescription("CurrentPosition", typeof(ResourceTexts))]
        HomePosition = 35
    }

    /// <summary>
    /// No explicit values: None is 0 and each member adds one, so EmulatedEncoder is 14,
    /// LastFeedback 15 and RemotePlus 24.
    /// </summary>
    public enum PositionFeedbacks
    {
        [LocalizableDescription("PositionFeedbacksNone", typeof(ResourceTexts))]
        None,
        /// <summary>
        /// Text keys do not follow member names: Incremental shows the digital-encoder text, LVDT
        /// the analog-signal text and AbsoluteFeedback the SSI absolute-encoder text.
        /// </summary>
        [LocalizableDescription("PositionFeedbacksDigitalEncoder", typeof(ResourceTexts))]
        Incremental,
        EXTINCREMENTAL,
        EXTINCREMENTAL_AND_HALL,
        [LocalizableDescription("PositionFeedbacksDigitalHalls", typeof(ResourceTexts))]
        RelativeDigitalHall,
        [LocalizableDescription("PositionFeedbacksAnalogHalls", typeof(ResourceTexts))]
        AnalogLC,
        [LocalizableDescription("PositionFeedbacksSinCos", typeof(ResourceTexts))]
        SINCOS,
        [LocalizableDescription("PositionFeedbacksResolver", typeof(ResourceTexts))]
        RESOLVER,
        [LocalizableDescription("PositionFeedbacksAnalogSignal", typeof(ResourceTexts))]
        LVDT,
        [LocalizableDescription("PositionFeedbacksSSIAbsoluteEncoder", typeof(ResourceTexts))]
        AbsoluteFeedback,
        INTABSOLUTE,
        EXTABSOLUTE,
        BISS,
        ENDAT,
        [LocalizableDescription("PositionFeedbacksSimulated", typeof(ResourceTexts))]
        EmulatedEncoder,
        LastFeedback,
        IncrementalEncoder1Expansion,
        IncrementalEncoder2Expansion,
        Analog1Expansion,
        AccEncoder,
        EncoderDigitalFeedback2,
        AnalogSensor2,
        Remote1,
        Remote2,
        RemotePlus
    }

    /// <summary>
    /// Implicit values 0 to 4; DeactivatedFeedback (0) is the default and shows the "none" text,
    /// while Velocity and EncoderAnalogMotorPlus have no key.
    /// </summary>
    public enum VelocityFeedbacks
    {
        [LocalizableDescription("VelocityFeedbacksNone", typeof(ResourceTexts))]
        DeactivatedFeedback,
        [LocalizableDescription("VelocityFeedbacksEstimateFromPosition", typeof(ResourceTexts))]
        DerivativeOfFeedback,
        [LocalizableDescription("VelocityFeedbacksTachometer", typeof(ResourceTexts))]
        Tachometer,
        Velocity,
        EncoderAnalogMotorPlus
    }

    /// <summary>
    /// CiA 402 modes of operation (objects 0x6060/0x6061); the open-loop modes are the drive's
    /// own, with the values of MCLIB_NET.EDriveModesManaged.
    /// </summary>
    public enum OperationMode
    {
        /// <summary>
        /// 0 and 5 name no member, so casting either gives an unnamed OperationMode value with no
        /// description.
        /// </summary>
        [LocalizableDescription("OperationModeOpenLoopVector", typeof(ResourceTexts))]
        OpenLoopVector = -2,
        [LocalizableDescription("OperationModeOpenLoopScalar", typeof(ResourceTexts))]
        OpenLoopScalar = -1,
        [LocalizableDescription("OperationModeProfilePosition", typeof(ResourceTexts))]
        ProfilePosition = 1,
        [LocalizableDescription("OperationModeVelocity", typeof(ResourceTexts))]
        Velocity = 2,
        [LocalizableDescription("OperationModeProfileVelocity", typeof(ResourceTexts))]
        ProfileVelocity = 3,
        [LocalizableDescription("OperationModeProfileTorque", typeof(ResourceTexts))]
        ProfileTorque = 4,
        [LocalizableDescription("OperationModeHoming", typeof(ResourceTexts))]
        Homing = 6,
        [LocalizableDescription("OperationModeInterpolatedPosition", typeof(ResourceTexts))]
        InterpolatedPosition = 7,
        [LocalizableDescription("OperationModeCyclicSyncPosition", typeof(ResourceTexts))]
        CyclicSyncPosition = 8,
        [LocalizableDescription("OperationModeCyclicSyncVelocity", typeof(ResourceTexts))]
        CyclicSyncVelocity = 9,
        [LocalizableDescription("OperationModeCyclicSyncTorque", typeof(ResourceTexts))]
        CyclicSyncTorque = 10
    }

    /// <summary>
    /// Implicit values 0 to 15: Position is 0 and so the default, while NONE is 8, not 0.
    /// </summary>
    public enum MotionModes
    {
        [LocalizableDescription("MotionModesPosition", typeof(ResourceTexts))]
        Position,
        [LocalizableDescription("MotionModesVelocity", typeof(ResourceTexts))]
        Velocity,
        [LocalizableDescription("MotionModesTorque", typeof(ResourceTexts))]
        Torque,
        PosVel,
        [LocalizableDescription("MotionModesHoming", typeof(ResourceTexts))]
        Homing,
        [LocalizableDescription("MotionModesMultiPoint", typeof(ResourceTexts))]
        MultiPoint,
        [LocalizableDescription("MotionModesOscillation", typeof(ResourceTexts))]
        Oscillation,
        [LocalizableDescription("MotionModesOpenLoop", typeof(ResourceTexts))]
        OpenLoop,
        NONE,
        STEP_AND_SHOOT,
        MOTION,
        FREERUN,
        SCAN_MOTION,
        CONTROLLER_SELECT,
        SPOT,
        USER_CONTROL
    }

    /// <summary>
    /// Motor types with the codes the drive uses for them (MCLIB_NET.EMotorTypesManaged).
    /// </summary>
    public enum MotorTypes
    {
        /// <summary>
        /// No member has value 0, so default(MotorTypes) names no motor type; any drive code not
        /// listed here also casts to an unnamed value.
        /// </summary>
        [LocalizableDescription("MotorTypesDCBrushed", typeof(ResourceTexts))]
        DCBrush = 1,
        [LocalizableDescription("MotorTypesStepper", typeof(ResourceTexts))]
        Stepper_Motor = 9,
        [LocalizableDescription("MotorTypesRotaryBrushless", typeof(ResourceTexts))]
        CustomBrushless = 10,
        [LocalizableDescription("MotorTypesBrushed", typeof(ResourceTexts))]
        CustomDCBrush = 13,
        [LocalizableDescription("MotorTypesLinearBrushless", typeof(ResourceTexts))]
        CustomBrushlessLinear = 0x8001,
        [LocalizableDescription("MotorTypesLinearVoiceCoil", typeof(ResourceTexts))]
        CustomVoiceCoil = 0x8003,
        [LocalizableDescription("MotorTypesLinearDCBrushed", typeof(ResourceTexts))]
        CustomDCBrushLinear = 0x8004
    }

    /// <summary>
    /// Implicit values 0 to 4 in this order, AnalogInput being 0 and the default.
    /// </summary>
    public enum CommandSources
    {
        [LocalizableDescription("CommandSourcesAnalogInput", typeof(ResourceTexts))]
        AnalogInput,
        [LocalizableDescription("CommandSourcesElectronicGearing", typeof(ResourceTexts))]
        ElectronicGear,
        [LocalizableDescription("CommandSourcesInternalGenerator", typeof(ResourceTexts))]
        InternalGenerator,
        [LocalizableDescription("CommandSourcesPWM", typeof(ResourceTexts))]
        PWM,
        [LocalizableDescription("CommandSourcesStepAndDirection", typeof(ResourceTexts))]
        StepAndDirection
    }

    /// <summary>
    /// Stored in a byte; its one member FG_SINE is 0 and so also the default.
    /// </summary>
    public enum InternalGeneratorFunctionType : byte
    {
        [LocalizableDescription("InternalGeneratorFunctionTypeSinusoidal", typeof(ResourceTexts))]
        FG_SINE
    }

    /// <summary>
    /// Drive states with the names and values of MCLIB_NET.EStateMachineStatusManaged.
    /// </summary>
    public enum StateMachine
    {
        /// <summary>
        /// Only this first value is explicit; the rest count on, so SwitchOnDisabled is 1,
        /// OperationEnabled 4, Fault 7 and Unknown 8.
        /// </summary>
        NotReadyToSwitchOn = 0,
        SwitchOnDisabled,
        ReadyToSwitchOn,
        SwitchOn,
        OperationEnabled,
        QuickStopActive,
        FaultReactionActive,
        Fault,
        Unknown
    }

    /// <summary>
    /// How an object can be mapped into PDOs. The inverted kinds take the direction from the
    /// access: read-only objects go into transmit PDOs, the others into receive PDOs.
    /// </summary>
    public enum PDOmapping
    {
        /// <summary>
        /// Value 0 and the default; DriveObjectCatalog also gives it to an object whose mapping
        /// column is empty.
        /// </summary>
        PDOMappable_NoMappable,
        TPDOMappable,
        RPDOMappable,
        Both,
        /// <summary>
        /// The two inverted kinds are 4 and 5; unlike TPDOMappable and RPDOMappable, their
        /// direction comes from the object's access.
        /// </summary>
        InvertedTPDOMappable,
        Inverted
    }
}
