/*
 * Captures a snapshot of a macro's function list so its state can be restored later. The
 * constructor walks the given functions in order. For each one, it builds a new object of the
 * class that matches its Type, passing the original to that class's constructor. The results go
 * into a fresh collection, which Functions then exposes. Because that collection is created here,
 * later adds or removes on the input collection do not change the snapshot.
 */
using System.Collections.ObjectModel;

namespace MCComposer.Models
{
    /// <summary>
    /// Memento design pattern to save the state of current macro
    /// </summary>
    public class ComposerMacroMemento
    {
        private ObservableCollection<IComposerFunction> _mementoFunctions;
        
        public ComposerMacroMemento(ObservableCollection<IComposerFunction> inputFunctions) 
        {
            // This is a separate collection from the input, so the snapshot's membership is fixed
            // when the memento is constructed.
            _mementoFunctions = new ObservableCollection<IComposerFunction>();
            // Create copies of specific functions


            foreach (IComposerFunction f in inputFunctions)
            {
                IComposerFunction savedMacro = null;
                // The function's Type alone picks the class to build. A null input collection
                // fails at the foreach, and a null element fails when its Type is read.
                switch (f.Type)
                {
                    case EFunctionType.Oscillation:
                        savedMacro = new OscillationFunction(f);
                        break;
                    case EFunctionType.Force:
                        savedMacro = new ForceFunction(f);
                        break;
                    case EFunctionType.GetVariable:
                        savedMacro = new GetVariableFunction(f);
                        break;
                    case EFunctionType.Homing:
                        savedMacro = new HomingFunction(f);
                        break;
                    case EFunctionType.If:
                        savedMacro = new IfFunction(f);
                        break;
                    case EFunctionType.Macro:
                        savedMacro = new MacroFunction(f);
                        break;
                    case EFunctionType.Motor:
                        savedMacro = new MotorFunction(f);
                        break;
                    case EFunctionType.Position:
                        savedMacro = new PositionFunction(f);
                        break;
                    case EFunctionType.SetOutput:
                        savedMacro = new SetOutputFunction(f);
                        break;
                    case EFunctionType.SetVariable:
                        savedMacro = new SetVariableFunction(f);
                        break;
                    case EFunctionType.Stop:
                        savedMacro = new StopFunction(f);
                        break;
                    case EFunctionType.Velocity:
                        savedMacro = new VelocityFunction(f);
                        break;
                    case EFunctionType.Wait:
                        savedMacro = new WaitFunction(f);
                        break;
                    case EFunctionType.ProfilePosition:
                        savedMacro = new ProfilePositionFunction(f);
                        break;
                    case EFunctionType.ProfileVelocity:
                        savedMacro = new ProfileVelocityFunction(f);
                        break;
                    case EFunctionType.ProfileForce:
                        savedMacro = new ProfileForceFuncion(f);
                        break;
                    case EFunctionType.Jump:
                        savedMacro = new JumpFunction(f);
                        break;
                }
                // A Type with no case above leaves savedMacro null, so that function is dropped.
                // The snapshot can then hold fewer items than the input, though kept items stay in
                // their original relative order.
                if (savedMacro != null)
                {
                    _mementoFunctions.Add(savedMacro);
                }
            }

        }

        /// <summary>
        /// Returns the memento's own collection rather than a copy, so adds or removes made through
        /// it alter the stored snapshot.
        /// </summary>
        public ObservableCollection<IComposerFunction> Functions
        {
            get { return _mementoFunctions; }
        }
    }
}
