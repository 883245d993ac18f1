/*
 * Builds a new function step of the requested type with default settings. Each step gets the
 * change delegate, and types that use one also get the motion controller.
 */
namespace MCComposer.Models
{
    /// <summary>
    /// Returns different instances of the specified function.
    /// </summary>
    public static class FunctionFactory
    {
        /// <summary>
        /// Each constructor runs its own setup, so a new Force step has already compiled its
        /// defaults and called the delegate once, and a null delegate makes that constructor throw.
        /// Macro, Motor, SetOutput and Stop receive only the delegate.
        /// </summary>
        public static IComposerFunction Create(EFunctionType type, OnChangedValuesDelegate valuesDelegate, MCManager.Models.MotionController mc)
        {
            switch (type)
            {
                case EFunctionType.Oscillation:
                    return new OscillationFunction(valuesDelegate, mc);
                case EFunctionType.Force:
                    return new ForceFunction(valuesDelegate, mc);
                case EFunctionType.GetVariable:
                    return new GetVariableFunction(valuesDelegate, mc);
                case EFunctionType.Homing:
                    return new HomingFunction(valuesDelegate,mc);
                case EFunctionType.If:
                    return new IfFunction(valuesDelegate, mc);
                case EFunctionType.Macro:
                    return new MacroFunction(valuesDelegate);
                case EFunctionType.Motor:
                    return new MotorFunction(valuesDelegate);
                case EFunctionType.Position:
                    return new PositionFunction(valuesDelegate, mc);
                case EFunctionType.SetOutput:
                    return new SetOutputFunction(valuesDelegate);
                case EFunctionType.SetVariable:
                    return new SetVariableFunction(valuesDelegate, mc);
                case EFunctionType.Velocity:
                    return new VelocityFunction(valuesDelegate, mc);
                case EFunctionType.Wait:
                    return new WaitFunction(valuesDelegate, mc);
                case EFunctionType.Stop:
                    return new StopFunction(valuesDelegate);
                case EFunctionType.ProfilePosition:
                    return new ProfilePositionFunction(valuesDelegate, mc);
                case EFunctionType.ProfileVelocity:
                    return new ProfileVelocityFunction(valuesDelegate, mc);
                case EFunctionType.ProfileForce:
                    return new ProfileForceFuncion(valuesDelegate, mc);
                case EFunctionType.Jump:
                    return new JumpFunction(valuesDelegate, mc);
                default:
                    // An unknown type yields null here, whereas
                    // ComposerMacro.createDuplicateFunction throws for one, so callers must check
                    // the result.
                    return null;
            }
        }
    }
}
