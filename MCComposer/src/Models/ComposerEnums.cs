/*
 * Value sets for the settings of composer macro steps: one enum for each choice a step offers,
 * such as method, wait mode, condition, input or operand order. Members without an explicit value
 * count from zero in declaration order. Reordering members therefore changes the number of any
 * value that code converts to an integer.
 */
namespace MCComposer.Models
{
    /// <summary>
    /// On is 0, Off is 1.
    /// </summary>
    public enum EMotorPosition { On, Off }
    public enum EStopFunctionMode { Quickstop, Halt, Slowstop }
    public enum EOscillationType { Sinusoidal }
    public enum EJumpFunctionType { Instruction, Label }
    public enum EMacroFunctionAction { Call, Jump, Repeat, Return, EndProgram }

    public enum EPositionFunctionMethod { Absolute, Relative }
    public enum EPositionFunctionTargetPositon { Constant, Variable }
    public enum EPositionFunctionSetPointMode { Immediate, Queue }
    /// <summary>
    /// In each wait-mode enum, TargetReached is 0 and None is 1.
    /// </summary>
    public enum EPositionFunctionWaitMode { TargetReached, None }
    public enum EVelocityFunctionTargetVelocity { Constant, Variable }
    public enum EVelocityFunctionWaitMode { TargetReached, None }
    public enum EForceFunctionTargetForce { Constant, Variable }
    public enum EForceFunctionWaitMode { TargetReached, None }

    /// <summary>
    /// The values run from UseCurrentPosition = 0 to EndstopAndIndexpulse = 4.
    /// </summary>
    public enum EHomingFunctionMethod { UseCurrentPosition, Switch, Indexpulse, Endstop, EndstopAndIndexpulse }
    public enum EHomingFunctionDirection { Positive, Negative }
    public enum EHomingFunctionSwitch { Home, HomeAndIndex, MechanicalLimit, MechanicalLimitAndIndex }
    public enum EHomingFunctionEdge { Rising, Falling }

    // The input and output numbers are the values: they go into the drive instruction words.
    public enum EIfFunctionCondition { TargetReached, SetPointAck, DigitalInput, AnalogInput, ActualPosition, ActualVelocity, ActualForce, Register, MotorStatus }
    public enum EIfFunctionAnalogInput { AN1 = 1 }
    public enum EIfFunctionDigitalInput { GPI1 = 1 }
    /// <summary>
    /// Equal 0, Unequal 1, Higher 2, Lower 3. The wait counterpart below names position 2 Greater.
    /// </summary>
    public enum EIfFunctionConditionValue { Equal, Unequal, Higher, Lower }
    public enum EIfFunctionConditionDigitalInput { On, Off }
    public enum EIfFunctionMotorOptions { On, Off, Error }
    public enum EIfFunctionMotorActions { MotorOn, MotorOff, ResetError }
    public enum EIFFunctionThreshold { Constant, Register }
    /// <summary>
    /// The values run from MacroCall = 0 to Jump = 4.
    /// </summary>
    public enum EIfFunctionAction { MacroCall, MacroContinue, MacroJump, MacroReturn, Jump }
    public enum EIFFunctionJumpType { Instruction, Label }

    public enum EWaitFunctionType { Timer, RegisterTimer, Conditional }
    /// <summary>
    /// Compared with the If conditions, this enum adds IndexPulse at position 2 and lacks
    /// MotorStatus, so same-named members differ in number. DigitalInput is 2 in If but 3 here, and
    /// Register is 7 in If but 8 here. Convert between the two enums by name, never by number.
    /// </summary>
    public enum EWaitFunctionCondition { TargetReached, SetPointAck, IndexPulse, DigitalInput, AnalogInput, ActualPosition, ActualVelocity, ActualForce, Register }
    public enum EWaitFunctionAnalogInput { AN1 = 1 }
    public enum EWaitFunctionDigitalInput { GPI1 = 1 }
    public enum EWaitFunctionConditionValue { Equal, Unequal, Greater, Lower }
    public enum EWaitFunctionConditionDigitalOutput { On, Off }
    /// <summary>
    /// This matches EIFFunctionThreshold by position, but names value 1 RegisterValue where that
    /// enum has Register.
    /// </summary>
    public enum EWaitFunctionThreshold { Constant, RegisterValue }

    public enum ESetOutputType { DigitalOutput, AnalogOutput }
    public enum ESetOutputDigitalOutput { GPO1 = 1 }
    /// <summary>
    /// The explicit values keep Off at 0 and On at 1.
    /// </summary>
    public enum ESetOutputDigitalValue { Off = 0, On = 1 }
    public enum ESetOutputAnalogOutput { A11Bits, A16Bits }

    /// <summary>
    /// There are thirteen operations, from Constant = 0 to ShiftRight = 12.
    /// </summary>
    public enum ESetVariableOperationType { Constant, Variable, Add, Subtract, Multiply, Divide, Absolute, Complement, AND, OR, XOR, ShiftLeft, ShiftRight }
    /// <summary>
    /// Add, Multiply, AND, OR and XOR give the same result with their operands swapped, so two
    /// orders are enough: ConstantVariable 0 and VariableVariable 1.
    /// </summary>
    public enum ESetVariableAddOperands { ConstantVariable, VariableVariable }
    public enum ESetVariableMultiplyOperands { ConstantVariable, VariableVariable }
    public enum ESetVariableAndOperands { ConstantVariable, VariableVariable }
    public enum ESetVariableOrOperands { ConstantVariable, VariableVariable }
    public enum ESetVariableXorOperands { ConstantVariable, VariableVariable }
    /// <summary>
    /// For subtraction, division and the shifts, operand order changes the result, so
    /// VariableConstant is added as 1. This moves VariableVariable to 2 here, against 1 in the
    /// two-member sets.
    /// </summary>
    public enum ESetVariableSubtractOperands { ConstantVariable, VariableConstant, VariableVariable }
    public enum ESetVariableDivideOperands { ConstantVariable, VariableConstant, VariableVariable }
    public enum ESetVariableShiftLeftOperands { ConstantVariable, VariableConstant, VariableVariable }
    public enum ESetVariableShiftRightOperands { ConstantVariable, VariableConstant, VariableVariable }
    /// <summary>
    /// Complement takes a single operand, either a constant (0) or a variable (1).
    /// </summary>
    public enum ESetVariableComplementOperands { Constant, Variable }
}
