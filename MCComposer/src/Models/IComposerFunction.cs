using System.ComponentModel;
using MCManager.Models;

namespace MCComposer.Models
{
    /// <summary>
    /// Raised by a step when its shown fields change, so the property grid is rebuilt.
    /// </summary>
    public delegate void OnChangedValuesDelegate();

    /// <summary>
    /// One step of a macro; getMacroCode gives its drive instructions and sets Size to the number
    /// of words they take.
    /// </summary>
    public interface IComposerFunction
    {
        bool Active { get; set; }
        OnChangedValuesDelegate Delegate { get; set; }
        string Name { get; }
        EFunctionType Type { get; }
        string Comment { get; set; }
        string Label { get; set; }
        ushort Size { get; }
        ushort Instruction { get; set; }
        EmclMacro getMacroCode();
        void RefreshFieldsVisibility();
    }

    /// <summary>
    /// The step kinds; a Description is the name shown, the member name with spaces.
    /// </summary>
    public enum EFunctionType
    {
        Motor,
        Position,
        Velocity,
        Force,
        [Description("Profile Position")] ProfilePosition,
        [Description("Profile Velocity")] ProfileVelocity,
        [Description("Profile Force")] ProfileForce,
        Homing,
        Oscillation,
        Stop,
        Wait,
        If,
        Jump,
        Macro,
        [Description("Get Variable")] GetVariable,
        [Description("Set Variable")] SetVariable,
        [Description("Set Output")] SetOutput
    }

    public enum MacroGridState { Empty }

    /// <summary>
    /// The copy/move dialog's answer: the steps of macro From go to macro To (and leave From when
    /// cut).
    /// </summary>
    public struct MacroCopyWindowConfig
    {
        public ushort _u16MacroNumberFrom;
        public ushort _u16MacroNumberTo;
        public bool _bIsCutOperation;
    }
}
