/*
 * Holds one macro's ordered list of function steps, checks them against a 128-block budget, keeps
 * undo and redo snapshots and turns the list into an EmclMacro instruction stream. addFunction,
 * DeleteFunctions and deleteAllFunctions each record a snapshot through the caretaker after
 * changing the list. getMacroCode first calls UpdateMemoryUsage, which compiles every active step
 * to refresh its Size and renumbers the active ones. Jump and if steps then get byte-block offsets
 * summed from those sizes, and every compiled instruction with an Index is preceded by a running
 * index instruction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using MCManager.Models;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    /// <summary>
    /// Holds a set of ComposerFunction
    /// </summary>
    public class ComposerMacro : ViewModelBase
    {
        /// <summary>
        /// Set only by the constructor, since the Number setter is private. It appears as hex
        /// digits in the macro's start instruction.
        /// </summary>
        private ushort _u16Number;
        private string _sDescription;
        /// <summary>
        /// Used and free blocks out of 128, rewritten in place by UpdateMemoryUsage. addFunction
        /// reads UsedMemory as it was last computed there.
        /// </summary>
        private MemoryInfo _memoryInfo;
        private ObservableCollection<IComposerFunction> _functions;
        /// <summary>
        /// Holds the undo and redo snapshots behind UnDo, ReDo, UndoSize and RedoSize.
        /// </summary>
        private ComposerMacroCaretaker _caretaker;

        public ComposerMacro(ushort u16Number, string sDescription)
        {
            Number = u16Number;
            Description = sDescription;
            _functions = new ObservableCollection<IComposerFunction>();
            _caretaker = new ComposerMacroCaretaker();
            InitMemoryUsage();
        }

        public ushort Number
        {
            get { return _u16Number; }
            private set
            {
                _u16Number = value;
                OnPropertyChanged("Number");
            }
        }

        public string Description
        {
            get { return _sDescription; }
            set
            {
                _sDescription = value;
                OnPropertyChanged("Description");
            }
        }


        public MemoryInfo Memory
        {
            get { return _memoryInfo; }
            set
            {
                _memoryInfo = value;
                OnPropertyChanged("Memory");
            }
        }

        public ObservableCollection<IComposerFunction> Functions
        {
            get { return _functions; }
            set
            {
                _functions = value;
                OnPropertyChanged("Functions");
            }
        }

        public int UndoSize { get { return _caretaker.UndoSize;} }
        public int RedoSize { get { return _caretaker.RedoSize; } }

        /// <summary>
        /// Pushes a snapshot of the current list as the newest undo step. addFunction,
        /// DeleteFunctions and deleteAllFunctions each call it after changing the list.
        /// </summary>
        internal void CreateUnDo()
        {
            _caretaker.AddUndoMemento(new ComposerMacroMemento(_functions));
        }

        /// <summary>
        /// Replaces the whole collection with a copy of the snapshot's list (later edits must not
        /// change the snapshot), so views bound to Functions must rebind on the property change.
        /// </summary>
        public void ReDo()
        {
            Functions = new ComposerMacroMemento(_caretaker.GetRedoMemento().Functions).Functions;
        }

        /// <summary>
        /// Mirrors ReDo but uses the caretaker's undo snapshot. Neither method recomputes Memory or
        /// instruction numbers, so those keep their old values until UpdateMemoryUsage runs again.
        /// </summary>
        public void UnDo()
        {
            Functions = new ComposerMacroMemento(_caretaker.GetUndoMemento().Functions).Functions;
        }

        /// <summary>
        /// Space is checked against UsedMemory as last recomputed, and this method does not update
        /// it. For example, with 124 blocks recorded a 4-block function fits exactly at 128, while
        /// at 125 it throws and nothing is added or recorded. A null list is first replaced by a
        /// new empty one.
        /// </summary>
        internal void addFunction(IComposerFunction newFunction, IComposerFunction currentFunction)
        {
            if (_functions == null)
            {
                _functions = new ObservableCollection<IComposerFunction>();
            }

            //Si hay espacio para la macro en el buffer, añadir la función en la posición actual.
            if ((_memoryInfo.UsedMemory + newFunction.Size) <= 128)
            {
                // With no selection the new function goes at the end. An empty list also takes a
                // plain append, since there is nothing to insert after.
                if (currentFunction == null)
                {
                    _functions.Add(newFunction);
                }
                else if (_functions.Count == 0)
                {
                    _functions.Add(newFunction);
                }
                else
                {
                    bool bAdded = false;
                    int index = 0;
                    //Colocar el nuevo elemento justo después del elemento seleccionado (HAY una función seleccionada).
                    foreach (var func in _functions)
                    {
                        // Matching is by reference, and the insert goes right after the first
                        // match, so selecting the second of three steps puts the new one at
                        // zero-based position 2. Breaking out at once matters: the insert changes
                        // the collection, and continuing the enumeration would throw
                        // InvalidOperationException.
                        if (func == currentFunction)
                        {
                            _functions.Insert(index + 1, newFunction);
                            bAdded = true;
                            break;
                        }
                        index++;
                    }

                    if (!bAdded)
                    {
                        //Ninguno de los elementos de la macro es el seleccionado (no hay ninguna función seleccionada, se añade la función al final de la macro).
                        _functions.Add(newFunction);
                    }
                }

                // Records one undo step per successful add, so copying n functions into a macro
                // leaves n steps.
                CreateUnDo();

            }
            else
            {
                throw new System.Exception("Not enought macro space");
            }
        }

        /// <summary>
        /// Copies a function by its type through each class's copy constructor.
        /// </summary>
        internal IComposerFunction createDuplicateFunction(IComposerFunction origin_func)
        {
            // ForceFunction's copy constructor casts its argument to its own class, so a function
            // whose Type does not match its runtime class fails there. An enum value with no case
            // here throws, whereas FunctionFactory returns null for one.
            switch (origin_func.Type)
            {
                case EFunctionType.Oscillation:
                    return new OscillationFunction(origin_func);
                case EFunctionType.Force:
                    return new ForceFunction(origin_func);
                case EFunctionType.GetVariable:
                    return new GetVariableFunction(origin_func);
                case EFunctionType.Homing:
                    return new HomingFunction(origin_func);
                case EFunctionType.If:
                    return new IfFunction(origin_func);
                case EFunctionType.Macro:
                    return new MacroFunction(origin_func);
                case EFunctionType.Motor:
                    return new MotorFunction(origin_func);
                case EFunctionType.Position:
                    return new PositionFunction(origin_func);
                case EFunctionType.SetOutput:
                    return new SetOutputFunction(origin_func);
                case EFunctionType.SetVariable:
                    return new SetVariableFunction(origin_func);
                case EFunctionType.Velocity:
                    return new VelocityFunction(origin_func);
                case EFunctionType.Wait:
                    return new WaitFunction(origin_func);
                case EFunctionType.ProfilePosition:
                    return new ProfilePositionFunction(origin_func);
                case EFunctionType.ProfileVelocity:
                    return new ProfileVelocityFunction(origin_func);
                case EFunctionType.ProfileForce:
                    return new ProfileForceFuncion(origin_func);
                case EFunctionType.Stop:
                    return new StopFunction(origin_func);
                case EFunctionType.Jump:
                    return new JumpFunction(origin_func);
                default:
                    throw new System.Exception("Undefined function type");
            }
        }

        /// <summary>
        /// Each selected item is looked up by reference and removed after its delegate is dropped.
        /// Stepping i back after a removal retries the same item until no copy of it is left. For
        /// example, with selection [A] and list [A, B, A], the first pass removes one A, the second
        /// removes the other and the third finds none and moves on. Items not in the list are
        /// skipped, and an item that is not an IComposerFunction makes the cast throw. One undo
        /// step covers the whole delete and is recorded whenever the list was non-empty. Memory
        /// stays unchanged until UpdateMemoryUsage runs.
        /// </summary>
        internal void DeleteFunctions(ObservableCollection<object> deleteFunctions)
        {
            if ((_functions != null) && (_functions.Count > 0))
            {
                for (int i = 0; i < deleteFunctions.Count; i++)
                {
                    IComposerFunction delFunction = (IComposerFunction)deleteFunctions.ElementAt(i);
                    
                    for (int j = 0; j < _functions.Count; j++)
                    {
                        if (delFunction == _functions.ElementAt(j))
                        {
                            delFunction.Delegate = null;
                            _functions.Remove(delFunction);
                            i--;
                            break;
                        }
                    }
                }
                CreateUnDo();
            }
        }

        /// <summary>
        /// Detaches every delegate before clearing, recomputes the memory use, then records a
        /// single undo step. Does nothing, not even an undo step, on an empty list.
        /// </summary>
        internal void deleteAllFunctions()
        {
            if ((_functions != null) && (_functions.Count > 0))
            {
                foreach (var f in _functions)
                {
                    f.Delegate = null;
                }
                _functions.Clear();
                UpdateMemoryUsage();
                CreateUnDo();
            }
        }

        /// <summary>
        /// Selects the MCFunction implementation for each function and it generates the emcl code.
        /// </summary>
        /// <returns></returns>
        internal EmclMacro getMacroCode()
        {
            // Kept outside the try along with the current function name for the error message. Any
            // failure inside is rethrown as one exception naming the macro number in decimal and
            // the last function reached, or "0" if none was reached. The original exception is
            // dropped.
            string sMacrNumber = Number.ToString();
            string sFunctionName = "0";

            try
            {
                // Starts with one header instruction carrying the macro number as hex digits, so
                // macro 12 is written as "0xC".
                EmclMacro mcMacro = new EmclMacro();

                //Add macro start
                mcMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x01", "0x" + Number.ToString("X")));

                // Compile every step once first, so the jump targets below add the sizes of the
                // written steps as compiled.
                UpdateMemoryUsage();

                // Counter for the index instructions spliced in below. It runs across the whole
                // macro rather than restarting for each function.
                byte m_index = 0;
                //Get all instructions
                foreach (var function in Functions)
                {
                    sFunctionName = function.Name;
                    // Inactive functions emit no code and add nothing to the jump targets below.
                    if (function.Active)
                    {
                        EmclMacro emclMacro = null;
                        if (function.Type == EFunctionType.Jump)
                        {
                            // Jump targets are byte-block offsets from the macro start: the summed
                            // Size of every active function before the target. For example, sizes 4
                            // and 2 ahead of the label give offset 6.
                            EJumpFunctionType function_type = ((JumpFunction)function).JumpType;

                            // Only the first step carrying that label counts. A name that no step
                            // carries throws, and the outer catch reports it with this macro and
                            // jump step.
                            if (function_type == EJumpFunctionType.Label)
                            {
                                string sLabel = ((JumpFunction)function).LabelName;
                                uint destiny_instruction = 0;
                                bool bLabelFound = false;
                                foreach (var inst_function in Functions)
                                {
                                    if (inst_function.Label == sLabel)
                                    {
                                        bLabelFound = true;
                                        break;
                                    }
                                    destiny_instruction += inst_function.Active ? inst_function.Size : 0u;
                                }

                                if (!bLabelFound)
                                {
                                    throw new System.Exception();
                                }

                                emclMacro = ((JumpFunction)function).getMacroCode(destiny_instruction);
                            }
                            else if (function_type == EJumpFunctionType.Instruction)
                            {
                                // Instruction numbers come from UpdateMemoryUsage and count up
                                // from 0 over the active steps. The guard only rejects numbers
                                // above the step count, so a number that passes but matches no
                                // step leaves the sum at the total active size, the end of the
                                // macro. For example, with active sizes 4, 2 and 3, instruction 1
                                // gives offset 4 and instruction 3 gives 9.
                                uint u32InstructionNumber = ((JumpFunction)function).InstructionNumber;

                                if (Functions.Count < u32InstructionNumber)
                                {
                                    throw new System.Exception();
                                }

                                uint destiny_instruction = 0;
                                foreach (var inst_function in Functions)
                                {
                                    if (inst_function.Instruction == u32InstructionNumber)
                                    {
                                        break;
                                    }
                                    destiny_instruction += inst_function.Active ? inst_function.Size : 0u;
                                }

                                emclMacro = ((JumpFunction)function).getMacroCode(destiny_instruction);
                            }
                            else throw new System.Exception();
                        }
                        else if (function.Type == EFunctionType.If)
                        {
                            // The then and else targets are resolved independently by the same
                            // rules as jump steps. A branch whose action is not Jump keeps target
                            // 0, and a Jump branch with an unknown jump type throws.
                            uint destiny_instruction_then = 0;
                            uint destiny_instruction_else = 0;
                            EIFFunctionJumpType jumpType;

                            if (((IfFunction)function).ActionThen == EIfFunctionAction.Jump)
                            {
                                jumpType = ((IfFunction)function).ThenJumpType;

                                if (jumpType == EIFFunctionJumpType.Label)
                                {
                                    string sLabel = ((IfFunction)function).ThenLabelName;
                                    bool bLabelFound = false;
                                    foreach (var inst_function in Functions)
                                    {
                                        if (inst_function.Label == sLabel)
                                        {
                                            bLabelFound = true;
                                            break;
                                        }
                                        destiny_instruction_then += inst_function.Active ? inst_function.Size : 0u;
                                    }

                                    if (!bLabelFound)
                                    {
                                        throw new System.Exception();
                                    }
                                }
                                else if (jumpType == EIFFunctionJumpType.Instruction)
                                {
                                    uint u32InstructionNumber = ((IfFunction)function).ThenInstructionNumber;

                                    if (Functions.Count < u32InstructionNumber)
                                    {
                                        throw new System.Exception();
                                    }

                                    foreach (var inst_function in Functions)
                                    {
                                        if (inst_function.Instruction == u32InstructionNumber)
                                        {
                                            break;
                                        }
                                        destiny_instruction_then += inst_function.Active ? inst_function.Size : 0u;
                                    }
                                }
                                else throw new System.Exception();
                            }

                            if (((IfFunction)function).ActionElse == EIfFunctionAction.Jump)
                            {
                                jumpType = ((IfFunction)function).ElseJumpType;

                                if (jumpType == EIFFunctionJumpType.Label)
                                {
                                    string sLabel = ((IfFunction)function).ElseLabelName;
                                    bool bLabelFound = false;
                                    foreach (var inst_function in Functions)
                                    {
                                        if (inst_function.Label == sLabel)
                                        {
                                            bLabelFound = true;
                                            break;
                                        }
                                        destiny_instruction_else += inst_function.Active ? inst_function.Size : 0u;
                                    }

                                    if (!bLabelFound)
                                    {
                                        throw new System.Exception();
                                    }
                                }
                                else if (jumpType == EIFFunctionJumpType.Instruction)
                                {
                                    uint u32InstructionNumber = ((IfFunction)function).ElseInstructionNumber;

                                    if (Functions.Count < u32InstructionNumber)
                                    {
                                        throw new System.Exception();
                                    }

                                    foreach (var inst_function in Functions)
                                    {
                                        if (inst_function.Instruction == u32InstructionNumber)
                                        {
                                            break;
                                        }
                                        destiny_instruction_else += inst_function.Active ? inst_function.Size : 0u;
                                    }
                                }
                                else throw new System.Exception();
                            }

                            emclMacro = ((IfFunction)function).getMacroCode(destiny_instruction_then, destiny_instruction_else);
                        }
                        else
                        {
                            // Every other step type compiles itself with no arguments.
                            emclMacro = function.getMacroCode();
                        }

                        // A null result adds nothing. Each instruction with a non-empty Index is
                        // preceded by an index instruction carrying the counter, and those with an
                        // empty Index are added without one, so the counter counts only indexed
                        // instructions. For example, a first step yielding one unindexed line and
                        // four indexed ones adds index instructions 0 to 3.
                        if (emclMacro != null)
                        {
                            foreach (MacroInstruction instruction in emclMacro.Instructions)
                            {
                                if (instruction.Index != "")
                                {
                                    mcMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x02", m_index.ToString()));
                                    m_index++;
                                }
                                mcMacro.Instructions.Add(instruction);
                            };
                        }
                    }
                }
                return mcMacro;
            }
            catch (System.Exception)
            {
                throw new System.Exception("Error generating Macro code. Macro: " + sMacrNumber + ". Function: " + sFunctionName);
            }
        }

        /// <summary>
        /// Recomputes used and free blocks from active functions, each compiled for its size (one
        /// that cannot compile keeps its last size), and renumbers them from 0 in list order;
        /// inactive ones get instruction 0. Jump-by-instruction targets depend on this numbering
        /// being current.
        /// </summary>
        internal void UpdateMemoryUsage()
        {
            //Inicializa la meomria a los valores por defecto
            InitMemoryUsage();

            // A null list leaves the figures at 0 used and 128 free and raises no change
            // notification.
            if (_functions != null)
            {
                //Pasa a físico el ultimo estado de la lista en el momento de lanzar la actualizacióm.
                ushort u16Instruction = 0;
                foreach (IComposerFunction func in _functions)
                {
                    // For example, active sizes 4 and 2 around an inactive step of size 5 give 6
                    // used, 122 free and instruction numbers 0, 0, 1.
                    if (func.Active)
                    {
                        try
                        {
                            // The returned code is discarded, because the call is made only to
                            // refresh Size.
                            func.getMacroCode();
                        }
                        catch (System.Exception)
                        {
                            // A step that cannot compile keeps its last size.
                        }
                        _memoryInfo.UsedMemory += func.Size;
                        _memoryInfo.FreeMemory -= func.Size;
                        func.Instruction = u16Instruction;
                        u16Instruction++;
                    }
                    else
                    {
                        func.Instruction = 0;
                    }
                }

                // Raised on Functions even though the list object is unchanged, so anything bound
                // to it re-reads the list after sizes and numbers change.
                OnPropertyChanged("Functions");
            }
        }

        /// <summary>
        /// Empties the undo and redo history. ComposerFileManager.ClearFile calls it before
        /// emptying the function list.
        /// </summary>
        public void ClearMemento()
        {
            _caretaker.ClearMemory();
        }

        /// <summary>
        /// Reuses the existing MemoryInfo so holders of the Memory reference see the reset in
        /// place. The free total of 128 set here is the same limit addFunction checks against.
        /// </summary>
        private void InitMemoryUsage()
        {
            if (_memoryInfo == null)
            {
                _memoryInfo = new MemoryInfo();
            }
            _memoryInfo.UsedMemory = 0;
            _memoryInfo.FreeMemory = 128; //Memoria total de cada macro en bloques de 64-bits.
        }
    }
}
