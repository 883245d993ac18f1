/*
 * Models one "set variable" step of a motion-controller macro and turns it into a list of 64-bit
 * instruction words. Every word after the leading comment line is addressed to the same controller
 * object. The user picks a target Index/SubIndex, an operation and, for most operations, an
 * operand order. The setters store each choice and rerun two layout routines, which rewrite the
 * type's shared DisplayAttribute values so a generated editor shows only the relevant fields, and
 * then call the change delegate. getMacroCode reads the stored strings, looks the target and
 * source variables up on the controller, packs each step into a word and records the word count in
 * Size. Both constructors keep the delegate switched off while they fill fields, so building an
 * instance calls the listener at most once.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;
using System.ComponentModel;
using MCManager.Models;

namespace MCComposer.Models
{
    /// <summary>
    /// One macro step that sets a controller variable, chosen by Index/SubIndex, from a constant,
    /// another variable, or an accumulator operation on them. Besides producing the instructions,
    /// it rewrites its own Display attributes so the editor shows only the fields the chosen
    /// operation needs.
    /// </summary>
    public class SetVariableFunction : ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// Listener with no arguments, called at the end of SetFieldsVisibilityByOperands whenever
        /// _bDelegateActive is true. The call has no null check, so a listener must be assigned
        /// before any layout runs with the flag on.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate = null;

        /// <summary>
        /// Backing value for Active. The first constructor sets it to true and the copy constructor
        /// takes the source's value. Apart from the property itself, nothing here reads it.
        /// </summary>
        private bool _bIsActive = false;

        /// <summary>
        /// Properties with AutoGenerateField = false stay out of the generated editor. The ones
        /// marked true are the user's fields, and the layout methods below rewrite their Name,
        /// Order and visibility at runtime.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public MCManager.Models.MotionController SelectedController 
        { 
            // Returns the controller passed to the first constructor. The copy constructor reads
            // this from its source, so the copy and the source hold the same controller reference.
            get { return _myMC; } 
        }

        [Display(AutoGenerateField = false)]
        public bool Active
        {
            get
            {
                return this._bIsActive;
            }
            set
            {
                this._bIsActive = value;
                this.OnPropertyChanged("Active");
            }
        }

        /// <summary>
        /// Public so the copy constructor can carry the source's listener over. Assigning it only
        /// raises a property change. It does not rerun the layout and does not call the old or new
        /// listener.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get
            {
                return this._changedValuesDelegate;
            }
            set
            {
                this._changedValuesDelegate = value;
                this.OnPropertyChanged("Delegate");
            }
        }

        /// <summary>
        /// Number of instruction words that getMacroCode counted on its last run that reached a
        /// size assignment. The leading comment instruction is not counted. The value stays 0 until
        /// such a run, for example when the target lookup fails in the constructor's first call.
        /// </summary>
        private ushort _u16Size = 0;
        private string _sComment;
        /// <summary>
        /// Stored and exposed only through the Instruction property. Macro generation in this class
        /// never reads it.
        /// </summary>
        private ushort _u16Instruction = 0;
        /// <summary>
        /// Label text. The first constructor sets it to an empty string rather than leaving it
        /// null, and the copy constructor copies the source's value.
        /// </summary>
        private string _sLabel;

        [Display(AutoGenerateField = false)]
        public string Name
        {
            get
            {
                // Fixed display name, shared by every instance regardless of settings.
                return "Set Variable Function";
            }
        }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get
            {
                // Index and SubIndex are joined as they are, so a null one prints as empty.
                return "Index: " + Index + "; SubIndex: " + SubIndex + "; Operation: " + Operation.ToString();
            }
        }

        
        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                // Always SetVariable. TypeString derives its text from this value.
                return EFunctionType.SetVariable;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                // Falls back to the enum member name when no DescriptionAttribute is found on that
                // member.
                string result = this.Type.ToString();

                // Uses the [Description] text on the enum member when there is one, otherwise the
                // member name.
                DescriptionAttribute[] fi = (DescriptionAttribute[])this.Type.GetType().GetField(this.Type.ToString())
                                       .GetCustomAttributes(typeof(DescriptionAttribute),
                                       false);

                // GetCustomAttributes returns an empty array rather than null when no attribute is
                // present, so checking the length is enough to choose between the two texts.
                if (fi.Length > 0)
                {
                    result = fi[0].Description;
                }

                return result;
            }
        }

        [Display(AutoGenerateField = false)]
        public ushort Instruction
        {
            get
            {
                return _u16Instruction;
            }
            set
            {
                _u16Instruction = value;
                OnPropertyChanged("Instruction");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Label
        {
            get
            {
                return _sLabel;
            }
            set
            {
                _sLabel = value;
                OnPropertyChanged("Label");
            }
        }

        [Display(AutoGenerateField = false)]
        public ushort Size
        {
            get
            {
                return _u16Size;
            }
            set
            {
                _u16Size = value;
                OnPropertyChanged("Size");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get
            {
                return _sComment;
            }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Both arguments must be non-null. The delegate is invoked unchecked whenever the layout
        /// changes, and getMacroCode reads the controller.
        /// </summary>
        public SetVariableFunction(OnChangedValuesDelegate valuesDelegate, MCManager.Models.MotionController mc)
        {
            // Stored first because the layout routines invoke the listener as soon as
            // _bDelegateActive is true. Operation is assigned later in this constructor with the
            // flag on.
            _changedValuesDelegate = valuesDelegate;
            // Must be set before the getMacroCode call at the end of this constructor, which
            // queries the controller's object list without a null check.
            _myMC = mc;

            // Active and Label use plain setters that do not touch the layout, so they are safe to
            // set while the delegate flag is still in any state.
            Active = true;
            Label = "";
            // Each setter below reruns the layout and would call the delegate once per field.
            // Keeping it off until all fields are set leaves a single call.
            _bDelegateActive = false;
            // Default target. getMacroCode parses these strings as numbers and also passes them,
            // unchanged, to the controller lookup.
            Index = "0x6040";
            SubIndex = "0x00";
            // Each selector setter reruns the operand layout against the current Operation, which
            // is still the field's initial Constant. Because _bDelegateActive is false at this
            // point, those runs change attributes but notify no one.
            AddOperands = ESetVariableAddOperands.ConstantVariable;
            MultiplyOperands = ESetVariableMultiplyOperands.ConstantVariable;
            AndOperands = ESetVariableAndOperands.ConstantVariable;
            OrOperands = ESetVariableOrOperands.ConstantVariable;
            XorOperands = ESetVariableXorOperands.ConstantVariable;
            SubtractOperands = ESetVariableSubtractOperands.ConstantVariable;
            DivideOperands = ESetVariableDivideOperands.ConstantVariable;
            ShiftLeftOperands = ESetVariableShiftLeftOperands.ConstantVariable;
            ShiftRightOperands = ESetVariableShiftRightOperands.ConstantVariable;
            // Complement has its own enum whose choices are Constant and Variable, so its default
            // differs from the ConstantVariable default of the other selectors.
            ComplementOperands = ESetVariableComplementOperands.Constant;
            // Goes through the normalising setter. "0" parses to zero and is stored as "0".
            ConstantValue = "0";
            // Default first source variable. Every non-constant operation reads it, and
            // getMacroCode throws if the controller does not know it.
            Variable1Index = "0x2c00";
            Variable1SubIndex = "0x03";
            // Default second source variable, read only by the branches that take two variables.
            Variable2Index = "0x2c00";
            Variable2SubIndex = "0x04";
            // Turned on before Operation is assigned, so that assignment lays out the Constant
            // fields and notifies the delegate once with the final layout.
            _bDelegateActive = true;

            Operation = ESetVariableOperationType.Constant;
            // Called only to set Size. The returned macro is dropped.
            getMacroCode();
        }

        /// <summary>
        /// Copies every setting from another SetVariableFunction, sharing its controller and
        /// delegate, and copies Size without rebuilding the macro. The delegate stays off until
        /// every field is copied, so copying never notifies.
        /// </summary>
        public SetVariableFunction(IComposerFunction origin_func)
        {
            try
            {
                // Assigned to the field directly because SelectedController has no setter. The
                // cast here is the first of many on origin_func, and it runs before anything else
                // is copied.
                this._myMC = ((SetVariableFunction)origin_func).SelectedController;
                // Must be off before any setter below runs. Every operand setter and the Operation
                // setter reach SetFieldsVisibilityByOperands, which would otherwise call the
                // delegate.
                _bDelegateActive = false;
                Active = ((SetVariableFunction)origin_func).Active;
                // Copies the listener reference, so the copy notifies the same listener as its
                // source once the flag is turned back on.
                Delegate = ((SetVariableFunction)origin_func).Delegate;
                // Taken from the source instead of being recomputed. This constructor never calls
                // getMacroCode, so Size reflects the source's last generation.
                Size = ((SetVariableFunction)origin_func).Size;
                Comment = ((SetVariableFunction)origin_func).Comment;
                Label = ((SetVariableFunction)origin_func).Label;
                // Operation is set before the operand choices, and each operand setter reruns the
                // layout against it, so the final layout matches the copied values.
                Operation = ((SetVariableFunction)origin_func).Operation;
                // The Index and SubIndex setters also raise Description, which is harmless while
                // the delegate is off, since they do not touch the layout.
                Index = ((SetVariableFunction)origin_func).Index;
                SubIndex = ((SetVariableFunction)origin_func).SubIndex;
                AddOperands = ((SetVariableFunction)origin_func).AddOperands;
                MultiplyOperands = ((SetVariableFunction)origin_func).MultiplyOperands;
                AndOperands = ((SetVariableFunction)origin_func).AndOperands;
                OrOperands = ((SetVariableFunction)origin_func).OrOperands;
                XorOperands = ((SetVariableFunction)origin_func).XorOperands;
                SubtractOperands = ((SetVariableFunction)origin_func).SubtractOperands;
                DivideOperands = ((SetVariableFunction)origin_func).DivideOperands;
                ShiftLeftOperands = ((SetVariableFunction)origin_func).ShiftLeftOperands;
                ShiftRightOperands = ((SetVariableFunction)origin_func).ShiftRightOperands;
                ComplementOperands = ((SetVariableFunction)origin_func).ComplementOperands;
                // Runs the source's already stored text through the ConstantValue setter again, so
                // the stored value goes through normalisation a second time.
                ConstantValue = ((SetVariableFunction)origin_func).ConstantValue;
                Variable1Index = ((SetVariableFunction)origin_func).Variable1Index;
                Variable1SubIndex = ((SetVariableFunction)origin_func).Variable1SubIndex;
                Variable2Index = ((SetVariableFunction)origin_func).Variable2Index;
                Variable2SubIndex = ((SetVariableFunction)origin_func).Variable2SubIndex;
                // Turned back on without a final layout run, so the listener is not called for the
                // copy. The next change to the operation or an operand selector on the copy calls
                // it.
                _bDelegateActive = true;
            }
            catch (Exception ex)
            {
                // Any failure, including origin_func not being a SetVariableFunction, ends up
                // here. The new exception carries only this fixed message and not the original
                // one.
                throw new Exception("Unable to create function by copy");
            }
        }

        /// <summary>
        /// Target object index as text. getMacroCode needs it in a form that both
        /// getNumericValueU32 and the controller's getObjectByIndex accept, because it uses both
        /// the parsed number and the raw string.
        /// </summary>
        private string _sIndex;
        /// <summary>
        /// Orders 1-9 are the defaults. SetFieldsVisibilityByOperands moves 5-7 for the
        /// VariableConstant choices.
        /// </summary>
        [Display(Name = "Index", Order = 1, AutoGenerateField = true)]
        public string Index
        {
            get
            {
                return this._sIndex;
            }
            set
            {
                this._sIndex = value;
                // The setter stores any text without validation. Problems only show up when
                // getMacroCode parses it or fails to find the object.
                this.OnPropertyChanged("Index");
                // Description is built from Index, so it is re-notified too.
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Target subindex as text. It is used like _sIndex, as both a parsed number and a lookup
        /// key.
        /// </summary>
        private string _sSubindex;
        [Display(Name = "SubIndex", Order = 2, AutoGenerateField = true)]
        public string SubIndex
        {
            get
            {
                return this._sSubindex;
            }
            set
            {
                this._sSubindex = value;
                this.OnPropertyChanged("SubIndex");
                // Description is built from SubIndex, so it is re-notified too.
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Starts at Constant, so the operand selector setters, which read Operation while the
        /// first constructor is still filling fields, see a defined value before the Operation
        /// setter ever runs.
        /// </summary>
        private ESetVariableOperationType _operation = ESetVariableOperationType.Constant;
        [Display(Name = "Operation", Order = 3, AutoGenerateField = true)]
        public ESetVariableOperationType Operation
        {
            get
            {
                return this._operation;
            }
            set
            {
                // Stored before notification and layout, so property-change handlers, and a
                // listener that reads Operation, see the new operation.
                this._operation = value;
                this.OnPropertyChanged("Operation");
 
                // The layout must follow the new operation. This also reruns the operand layout
                // and notifies the delegate.
                SetFieldsVisibilityByOperation(value);
                // Raised after the layout because Description includes Operation.ToString(). Its
                // text is the enum member name, not the DescriptionAttribute text.
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Holds the enum's default value until a constructor assigns it. getMacroCode takes the
        /// constant branch only for ConstantVariable and sends every other value to the Variable 2
        /// branch.
        /// </summary>
        private ESetVariableAddOperands _addOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableAddOperands AddOperands
        {
            get
            {
                return this._addOperands;
            }
            set
            {
                this._addOperands = value;
                // Only the property change for this selector is raised. Description does not
                // include operand choices, so it is not re-notified.
                this.OnPropertyChanged("AddOperands");

                // Reruns the layout for the current Operation even when this selector is hidden,
                // so changing it still notifies the delegate.
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Read by getMacroCode and the layout only when Operation is Multiply. getMacroCode
        /// handles just its ConstantVariable and VariableVariable values.
        /// </summary>
        private ESetVariableMultiplyOperands _multiplyOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableMultiplyOperands MultiplyOperands
        {
            get
            {
                return this._multiplyOperands;
            }
            set
            {
                this._multiplyOperands = value;
                this.OnPropertyChanged("MultiplyOperands");

                // Like every selector setter, this reruns only the operand layout and not
                // SetFieldsVisibilityByOperation, so the set of visible selectors does not change
                // here.
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Read only when Operation is AND. Variable 1 is loaded first, and this choice decides
        /// whether the constant or Variable 2 is applied to it.
        /// </summary>
        private ESetVariableAndOperands _andOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableAndOperands AndOperands
        {
            get
            {
                return this._andOperands;
            }
            set
            {
                this._andOperands = value;
                this.OnPropertyChanged("AndOperands");

                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Read only when Operation is OR. It follows the same two-choice scheme as AndOperands.
        /// </summary>
        private ESetVariableOrOperands _orOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableOrOperands OrOperands
        {
            get
            {
                return this._orOperands;
            }
            set
            {
                this._orOperands = value;
                this.OnPropertyChanged("OrOperands");

                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Read only when Operation is XOR. It follows the same two-choice scheme as AndOperands.
        /// </summary>
        private ESetVariableXorOperands _xorOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableXorOperands XorOperands
        {
            get
            {
                return this._xorOperands;
            }
            set
            {
                this._xorOperands = value;
                this.OnPropertyChanged("XorOperands");

                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Read only when Operation is Subtract. All three of its choices have a branch in
        /// getMacroCode and a case in the layout.
        /// </summary>
        private ESetVariableSubtractOperands _subtractOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableSubtractOperands SubtractOperands
        {
            get
            {
                return this._subtractOperands;
            }
            set
            {
                this._subtractOperands = value;
                this.OnPropertyChanged("SubtractOperands");

                SetFieldsVisibilityByOperands(Operation);
            }
        }

       /// <summary>
       /// Read only when Operation is Divide. Its three choices map to the same operand orders as
       /// SubtractOperands.
       /// </summary>
       private ESetVariableDivideOperands _divideOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableDivideOperands DivideOperands
        {
            get
            {
                return this._divideOperands;
            }
            set
            {
                this._divideOperands = value;
                this.OnPropertyChanged("DivideOperands");

                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Read only when Operation is ShiftLeft. It has three handled choices, and
        /// VariableConstant reorders the constant field after the variable.
        /// </summary>
        private ESetVariableShiftLeftOperands _sleftOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableShiftLeftOperands ShiftLeftOperands
        {
            get
            {
                return this._sleftOperands;
            }
            set
            {
                this._sleftOperands = value;
                this.OnPropertyChanged("ShiftLeftOperands");

                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Read only when Operation is ShiftRight. It has the same three choices as
        /// ShiftLeftOperands.
        /// </summary>
        private ESetVariableShiftRightOperands _srightOperands;
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableShiftRightOperands ShiftRightOperands
        {
            get
            {
                return this._srightOperands;
            }
            set
            {
                this._srightOperands = value;
                this.OnPropertyChanged("ShiftRightOperands");

                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Complement works on a single operand, so its label is singular and its choices are
        /// Constant or Variable rather than pairs.
        /// </summary>
        private ESetVariableComplementOperands _complementOperands;
        [Display(Name = "Operand", Order = 4, AutoGenerateField = true)]
        public ESetVariableComplementOperands ComplementOperands
        {
            get
            {
                return this._complementOperands;
            }
            set
            {
                this._complementOperands = value;
                this.OnPropertyChanged("ComplementOperands");

                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Holds the normalised text produced by the setter. getMacroCode parses it again with
        /// getNumericValue64 every time it needs the constant.
        /// </summary>
        private string _sConstantValue;
        [Display(Name = "Constant Value", Order = 5, AutoGenerateField = true)]
        public string ConstantValue
        {
            get
            {
                return this._sConstantValue;
            }
            set
            {
                // Normalises the text. Input starting with 0x or 0X is stored as "0x" plus
                // uppercase hex, and anything else as decimal: "0xff" becomes "0xFF", "007"
                // becomes "7". Null, or text that getNumericValue64 rejects by throwing, is stored
                // as "0".
                try
                {
                    // Only the prefix chooses the output form. The digits are parsed by
                    // getNumericValue64 in both branches, so any text that method accepts is
                    // reformatted here.
                    if (value.ToUpperInvariant().StartsWith("0X"))
                    {
                        // Formats with uppercase digits and no leading zeros, so a parsed value of
                        // 255 becomes "FF" and 16 becomes "10" after the "0x" prefix.
                        _sConstantValue = "0x" + DataConverter.getNumericValue64(value).ToString("X");
                    }
                    else
                    {
                        // Decimal text without leading zeros. A negative value keeps its sign
                        // here, and getMacroCode later keeps only its low 32 bits.
                        _sConstantValue = DataConverter.getNumericValue64(value).ToString();
                    }
                }
                catch (Exception ex)
                {
                    // A throw from either the prefix check or the parse lands here, and the
                    // previous value is discarded rather than kept.
                    _sConstantValue = "0";
                }

                // Raised in the fallback case too, so the editor shows the stored "0" instead of
                // what was typed.
                this.OnPropertyChanged("ConstantValue");
            }
        }

        /// <summary>
        /// First source variable. Every non-constant operation requires it to exist on the
        /// controller, including ones whose layout hides it, such as Complement with a Constant
        /// operand, because getMacroCode checks it before branching.
        /// </summary>
        private string _sVariable1Index;
        [Display(Name = "Variable 1 Index", Order = 6, AutoGenerateField = true)]
        public string Variable1Index
        {
            get
            {
                return this._sVariable1Index;
            }
            set
            {
                this._sVariable1Index = value;
                this.OnPropertyChanged("Variable1Index");
            }
        }

        /// <summary>
        /// Subindex of the first source variable. It is packed into bits 16 and up of each
        /// register-source word.
        /// </summary>
        private string _sVariable1SubIndex;
        [Display(Name = "Variable 1 SubIndex", Order = 7, AutoGenerateField = true)]
        public string Variable1SubIndex
        {
            get
            {
                return this._sVariable1SubIndex;
            }
            set
            {
                this._sVariable1SubIndex = value;
                this.OnPropertyChanged("Variable1SubIndex");
            }
        }

        /// <summary>
        /// Second source variable. It is read only by the VariableVariable branches, and by Add
        /// whenever AddOperands is not ConstantVariable.
        /// </summary>
        private string _sVariable2Index;
        [Display(Name = "Variable 2 Index", Order = 8, AutoGenerateField = true)]
        public string Variable2Index
        {
            get
            {
                return this._sVariable2Index;
            }
            set
            {
                this._sVariable2Index = value;
                this.OnPropertyChanged("Variable2Index");
            }
        }

        /// <summary>
        /// Subindex of the second source variable, packed into register-source words like
        /// Variable1SubIndex.
        /// </summary>
        private string _sVariable2SubIndex;
        [Display(Name = "Variable 2 SubIndex", Order = 9, AutoGenerateField = true)]
        public string Variable2SubIndex
        {
            get
            {
                return this._sVariable2SubIndex;
            }
            set
            {
                this._sVariable2SubIndex = value;
                this.OnPropertyChanged("Variable2SubIndex");
            }
        }


        /// <summary>
        /// Gate for the delegate call at the end of SetFieldsVisibilityByOperands. It is false from
        /// field initialisation. The first constructor turns it on just before assigning Operation,
        /// and the copy constructor turns it on only after every field is copied.
        /// </summary>
        private bool _bDelegateActive = false;
        /// <summary>
        /// Controller whose object list getMacroCode queries for the target and source variables.
        /// Only the two constructors assign it, and nothing replaces it afterwards.
        /// </summary>
        private MotionController _myMC = null;

        /// <summary>
        /// Builds the controller instructions for the current settings and updates Size as a side
        /// effect. It throws when a source variable it needs is not in the controller's object
        /// list, or when the operands value has no branch for the chosen operation. _myMC must be
        /// set, since it is read unchecked.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            // A fresh macro on every call. Nothing is cached, so each call re-reads the current
            // settings and the controller's objects.
            EmclMacro macro = new EmclMacro();
            // The first instruction carries only the comment, with empty index, subindex and
            // value. It is not part of Size.
            macro.Instructions.Add(new MacroInstruction("", "", "", this._sComment));

            // The parsed numbers are used only for bit packing. The lookup below uses the original
            // strings.
            uint index = DataConverter.getNumericValueU32(this._sIndex);
            uint subindex = DataConverter.getNumericValueU32(this._sSubindex);
            // Looked up with the raw strings, so how "0x6040" and other spellings match depends on
            // the controller's getObjectByIndex.
            MCObject moIndex = _myMC.getObjectByIndex(this._sIndex, this._sSubindex);
            // An unknown target yields a macro holding only the comment line, and Size keeps
            // whatever it held before.
            if (moIndex == null)
            {
                return macro;
            }
            // Byte size of the target's data type. Only the constant path uses it, where it has 4
            // bits (the largest value is 8).
            int dataLen = GetDataLength(moIndex.DataType);

            // Constant is the only operation packed into a single word that names the target
            // itself. Every other path builds its value through accumulator steps and ends with a
            // separate store word.
            if (_operation == ESetVariableOperationType.Constant)
            {
                // The parsed constant. Only its low 32 bits are packed into the word below.
                long length = DataConverter.getNumericValue64(this._sConstantValue);

                // Layout of the constant word: subindex in bits 56-63, index in bits 40-55, data
                // length in bytes in bits 36-39, bits 32-35 zero, and the value in bits 0-31.
                // Index must fit in 16 bits and subindex in 8 bits, or they spill into the
                // neighbouring field. Example: index 0x6040, subindex 0x00, data length 2 and
                // constant 15 give 0x006040200000000F.
                ulong write = ((ulong)subindex << 56) | ((ulong)index << 40) | ((ulong)dataLen << 36);
                // Only the low 32 bits of the constant are kept, in two's complement. -1 becomes
                // 0xFFFFFFFF, and anything wider than 32 bits is cut off.
                write |= (ulong)(length & 0xFFFFFFFF);
                // Every instruction goes to the same object, 0x2c05 sub 0x03. Only the 64-bit
                // value differs.
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Set Constant Value"));
                // Size 1 because the word itself carries the target, so no store step follows, and
                // the comment line is not counted.
                this.Size = 1;
            }
            else
            {

                // Parsed once here and shared by every non-constant branch, including those that
                // use Variable 1 only as packing material.
                uint sourceVarIndex = DataConverter.getNumericValueU32(this._sVariable1Index);
                uint sourceVarSubIndex = DataConverter.getNumericValueU32(this._sVariable1SubIndex);

                // The lookup result is only compared with null. The words are built from the
                // parsed numbers, not from the returned object.
                MCObject moVar1 = _myMC.getObjectByIndex(this._sVariable1Index, this._sVariable1SubIndex);

                // moVar1 is only an existence check. Every non-constant operation reads Variable
                // 1, so it is checked before branching.
                if (moVar1 == null)
                {
                    // Thrown before any Size assignment, so Size keeps its previous value whenever
                    // Variable 1 is missing.
                    throw new Exception(); ;
                }

                // Source words put the subindex in bits 16-31, so a subindex wider than 16 bits
                // would spill into the fixed upper part, and an index wider than 16 bits would
                // overlap the subindex.
                if (_operation == ESetVariableOperationType.Variable)
                {
                    // Register-source words put the source index in bits 0-15 and its subindex
                    // from bit 16 up, under a fixed upper part that differs per step. Example:
                    // source 0x2c00 sub 0x03 gives 0x32C00, so this word becomes
                    // 0x162C014000032C00.
                    ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Reg to Acc"));
                    // Set to 1 here and raised to 2 by the shared increment after the branches,
                    // which counts the final store.
                    this.Size = 1;
                }
                else if (_operation == ESetVariableOperationType.Add)
                {
                    // Add loads Variable 1 first for both operand choices. The constant or
                    // Variable 2 is applied second.
                    ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                    // This load word is the same one used by the Variable operation. Every path
                    // that loads Variable 1 first uses the 0x162C0140... upper part.
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Var1 to Acc"));
                    // Only ConstantVariable takes the constant. Any other AddOperands value falls
                    // to the Variable 2 branch.
                    if (_addOperands == ESetVariableAddOperands.ConstantVariable)
                    {
                        // Re-parsed from the normalised text here rather than taken from the
                        // setter, so the constant always matches the stored string.
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The constant fills bits 0-31 under a fixed upper part. For a constant of
                        // 10 the word is 0x012C01400000000A.
                        write = (ulong)(0x012C014000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Add Acc with Constant"));
                    }
                    else
                    {
                        // Variable 2 is parsed only on this branch, so bad Variable 2 text cannot
                        // affect the constant choice.
                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        // Variable 2 is looked up only in the branches that read it, so its
                        // setting cannot make other operand choices fail.
                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        // Same packing as Variable 1, under a different upper byte. Variable 2
                        // 0x2c00 sub 0x04 gives 0x0A2C014000042C00.
                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x0A2C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Add Acc with Variable"));
                    }
                    // Two accumulator words. The increment after the branches makes it 3 with the
                    // store.
                    this.Size = 2;
                }
                else if (_operation == ESetVariableOperationType.Subtract)
                {
                    // For ConstantVariable the accumulator is loaded with the constant first and
                    // the variable is applied to it. VariableConstant loads the variable first.
                    // The enum name gives the operand order, which matters for subtract, divide
                    // and shifts.
                    if (_subtractOperands == ESetVariableSubtractOperands.ConstantVariable)
                    {
                        // In ConstantVariable order the constant is the first operand, so it is
                        // loaded into the accumulator before the variable is applied.
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The constant-load word has 0x00 as its third byte (0x012C0040...), where
                        // Add's constant step has 0x01 (0x012C0140...). A constant of 100 gives
                        // 0x012C004000000064.
                        ulong write = (ulong)(0x012C004000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Constant"));

                        // Variable 1 is applied to the constant already in the accumulator. With
                        // Variable 1 set to 0x2c00 sub 0x03 this word is 0x102C014000032C00.
                        write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x102C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Substract register from accumulator"));

                    }
                    else if (_subtractOperands == ESetVariableSubtractOperands.VariableConstant)
                    {
                        // The variable is loaded first here, so the constant becomes the second
                        // operand of the subtraction.
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        // Parsed after the load word is added. A throw from the parse leaves the
                        // partly built macro unreturned and Size unchanged.
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The constant step uses its own upper part. A constant of 3 gives
                        // 0x072C014000000003.
                        write = (ulong)(0x072C014000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Substract Constant from Acc"));
                    }
                    else if (_subtractOperands == ESetVariableSubtractOperands.VariableVariable)
                    {
                        // Two-variable order: Variable 1 goes into the accumulator and Variable 2
                        // is applied to it.
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        // Checked only here, after the first word is added. A missing Variable 2
                        // throws, so the partial macro is discarded.
                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x102C014000000000;
                        // Uses the same 0x102C0140... upper part as the register step of the
                        // ConstantVariable choice, with Variable 2's numbers in place of Variable
                        // 1's.
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Substract register from accumulator"));
                    }
                    else
                    {
                        // Reached only for a SubtractOperands value outside the three handled
                        // ones, such as an integer cast to the enum.
                        throw new Exception();
                    }                    
                    // The increment below raises this to 3 for every handled subtract choice.
                    this.Size = 2;
                }

                else if (_operation == ESetVariableOperationType.Divide)
                {
                    // Same operand order as Subtract: the first operand named in the enum value
                    // goes into the accumulator.
                    if (_divideOperands == ESetVariableDivideOperands.ConstantVariable)
                    {
                        // Divide in ConstantVariable order: the constant is the dividend loaded
                        // first, and Variable 1 is applied second.
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);
                        // Same constant-load word as the other ConstantVariable paths, with the
                        // constant in bits 0-31.
                        ulong write = (ulong)(0x012C004000000000 | (constantValue & 0xFFFFFFFF));

                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Constant"));

                        // The register step 0x0B2C0140... is shared with the VariableVariable
                        // choice below.
                        write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x0B2C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Divide register from accumulator"));

                    }
                    else if (_divideOperands == ESetVariableDivideOperands.VariableConstant)
                    {
                        // VariableConstant: Variable 1 is loaded into the accumulator first.
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The constant step uses 0x022C0140..., unlike the register step used by
                        // the other two divide choices. A constant of 4 gives 0x022C014000000004.
                        write = (ulong)(0x022C014000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Divide Constant from Acc"));
                    }
                    else if (_divideOperands == ESetVariableDivideOperands.VariableVariable)
                    {
                        // VariableVariable: Variable 1 is loaded first and Variable 2 is applied
                        // by the shared register step.
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        // Looked up only in this branch, so Variable 2 settings cannot make the
                        // other divide choices fail.
                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x0B2C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Divide register from accumulator"));
                    }
                    else
                    {
                        // Any DivideOperands value outside the three handled ones ends here.
                        throw new Exception();
                    }
                    // Becomes 3 after the shared increment.
                    this.Size = 2;
                }
                else if (_operation == ESetVariableOperationType.Multiply)
                {
                    // Multiply has only ConstantVariable and VariableVariable branches. Any other
                    // value throws.
                    if (_multiplyOperands == ESetVariableMultiplyOperands.ConstantVariable)
                    {
                        // Multiply ConstantVariable: the constant is loaded into the accumulator,
                        // then Variable 1 is applied.
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The same constant-load upper part as the other ConstantVariable paths,
                        // so only the low 32 bits differ between operations.
                        ulong write = (ulong)(0x012C004000000000 | (constantValue & 0xFFFFFFFF));

                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Constant"));

                        // The register step 0x0D2C0140... is also used by the VariableVariable
                        // branch, with Variable 2's numbers.
                        write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x0D2C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Multiply register from accumulator"));

                    }
                    else if (_multiplyOperands == ESetVariableMultiplyOperands.VariableVariable)
                    {
                        // VariableVariable: Variable 1 is loaded, then Variable 2 is applied by
                        // the shared register step.
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x0D2C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Multiply register from accumulator"));
                    }
                    else
                    {
                        // Any multiply choice other than the two handled ones ends here.
                        throw new Exception();
                    }
                    this.Size = 2;
                }
                else if (_operation == ESetVariableOperationType.Absolute)
                {
                    // Absolute reads Variable 1 only: it loads it and then runs one further
                    // accumulator step.
                    ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                    // The second word also carries Variable 1's index and subindex in its low 32
                    // bits, under the 0x132C0140... upper part.
                    write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x132C014000000000;
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Absolute accumulator"));

                    // Becomes 3 after the shared increment, the same count as the two-operand
                    // paths.
                    this.Size = 2;

                }
                else if (_operation == ESetVariableOperationType.Complement)
                {
                    // The first word depends on the operand choice, and the complement word after
                    // the choice is added in both cases.
                    if (_complementOperands == ESetVariableComplementOperands.Constant)
                    {
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The same constant-load word used elsewhere. A constant of 0xFF gives
                        // 0x012C0040000000FF.
                        ulong write = (ulong)(0x012C004000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Constant"));

                    }
                    else if (_complementOperands == ESetVariableComplementOperands.Variable)
                    {
                        // Variable choice: the accumulator is loaded from Variable 1.
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));
                    }
                    else
                    {
                        // Any ComplementOperands value other than Constant and Variable ends here.
                        throw new Exception();
                    }

                    // Added for both operand choices and always packed with Variable 1's index and
                    // subindex, even when the accumulator was loaded from the constant.
                    ulong write3 = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x142C014000000000;
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write3.ToString(), "Complement accumulator"));

                    // Becomes 3 after the shared increment.
                    this.Size = 2;
                }
                else if (_operation == ESetVariableOperationType.AND)
                {
                    // AND, OR and XOR always load Variable 1 first and apply the constant or
                    // Variable 2 second.
                    ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                    // Variable 1 is loaded whatever AndOperands holds. The choice only decides the
                    // second word.
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable Content"));

                    if (_andOperands == ESetVariableAndOperands.ConstantVariable)
                    {
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);
                        // The AND constant step uses 0x052C0140.... A constant of 0xFF gives
                        // 0x052C0140000000FF.
                        write = (ulong)(0x052C014000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "AND Constant from Acc"));
                    }
                    else if (_andOperands == ESetVariableAndOperands.VariableVariable)
                    {
                        // Variable 2 is parsed only for the two-variable choice.
                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        // Variable 2 is packed under the 0x0E2C0140... upper part.
                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x0E2C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "OR register from accumulator"));

                    }
                    else
                    {
                        // Any AndOperands value other than the two handled ones ends here, after
                        // the load word has been added.
                        throw new Exception();
                    }
                    // Becomes 3 after the shared increment.
                    this.Size = 2;
                }
                else if (_operation == ESetVariableOperationType.OR)
                {
                    ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                    // As with AND, Variable 1 is loaded first regardless of the operand choice.
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable Content"));

                    if (_orOperands == ESetVariableOrOperands.ConstantVariable)
                    {
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The OR constant step uses 0x062C0140.... A constant of 1 gives
                        // 0x062C014000000001.
                        write = (ulong)(0x062C014000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "OR Constant from Acc"));
                    }
                    else if (_orOperands == ESetVariableOrOperands.VariableVariable)
                    {
                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        // Looked up only when Variable 2 is actually used.
                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        // Variable 2 is packed under the 0x0F2C0140... upper part.
                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x0F2C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "OR register from accumulator"));
                    }
                    else
                    {
                        // Any OrOperands value other than the two handled ones ends here.
                        throw new Exception();
                    }
                    this.Size = 2;
                }
                else if (_operation == ESetVariableOperationType.XOR)
                {
                    ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                    // Variable 1 is loaded first, as in AND and OR.
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable Content"));

                    if (_xorOperands == ESetVariableXorOperands.ConstantVariable)
                    {
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The XOR constant step uses 0x032C0140.... A constant of 0x0F gives
                        // 0x032C01400000000F.
                        write = (ulong)(0x032C014000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "XOR Constant from Acc"));
                    }
                    else if (_xorOperands == ESetVariableXorOperands.VariableVariable)
                    {
                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        // Variable 2 is packed under the 0x0C2C0140... upper part.
                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x0C2C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "XOR register from accumulator"));
                    }
                    else
                    {
                        // Any XorOperands value other than the two handled ones ends here.
                        throw new Exception();
                    }
                    this.Size = 2;
                }
                else if (_operation == ESetVariableOperationType.ShiftLeft)
                {
                    // Same operand order as Subtract: the first operand named in the enum value
                    // goes into the accumulator.
                    if (_sleftOperands == ESetVariableShiftLeftOperands.ConstantVariable)
                    {
                        // ShiftLeft ConstantVariable: the constant is the value being shifted and
                        // Variable 1 gives the amount, applied by the register step.
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        ulong write = (ulong)(0x012C004000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Constant"));

                        // The register step 0x112C0140... is shared with the VariableVariable
                        // choice.
                        write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x112C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Shift Acc by register"));

                    }
                    else if (_sleftOperands == ESetVariableShiftLeftOperands.VariableConstant)
                    {
                        // VariableConstant: Variable 1 is loaded and then shifted by the constant.
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The constant shift step uses 0x082C0140.... Shifting by 4 gives
                        // 0x082C014000000004.
                        write = (ulong)(0x082C014000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Shift Acc by constant"));
                    }
                    else if (_sleftOperands == ESetVariableShiftLeftOperands.VariableVariable)
                    {
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        // Variable 2 supplies the shift amount and is checked only in this branch.
                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x112C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Shift Acc by register"));
                    }
                    else
                    {
                        // Any ShiftLeftOperands value other than the three handled ones ends here.
                        throw new Exception();
                    }
                    this.Size = 2;
                }
                else if (_operation == ESetVariableOperationType.ShiftRight)
                {
                    // Same operand order as Subtract: the first operand named in the enum value
                    // goes into the accumulator.
                    if (_srightOperands == ESetVariableShiftRightOperands.ConstantVariable)
                    {
                        // ShiftRight mirrors ShiftLeft: the constant is loaded first and Variable
                        // 1 is applied by the register step.
                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        ulong write = (ulong)(0x012C004000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Constant"));

                        // The register step 0x122C0140... is shared with the VariableVariable
                        // choice below.
                        write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x122C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Shift Acc by register"));

                    }
                    else if (_srightOperands == ESetVariableShiftRightOperands.VariableConstant)
                    {
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        long constantValue = DataConverter.getNumericValue64(this._sConstantValue);

                        // The constant shift step uses 0x092C0140.... Shifting by 2 gives
                        // 0x092C014000000002.
                        write = (ulong)(0x092C014000000000 | (constantValue & 0xFFFFFFFF));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Shift Acc by constant"));
                    }
                    else if (_srightOperands == ESetVariableShiftRightOperands.VariableVariable)
                    {
                        ulong write = ((ulong)sourceVarSubIndex << 16) | (ulong)sourceVarIndex | 0x162C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Write Acc with Variable"));

                        uint sourceVar2Index = DataConverter.getNumericValueU32(this._sVariable2Index);
                        uint sourceVar2SubIndex = DataConverter.getNumericValueU32(this._sVariable2SubIndex);

                        // Checked only on the two-variable path.
                        MCObject moVar2 = _myMC.getObjectByIndex(this._sVariable2Index, this._sVariable2SubIndex);
                        if (moVar2 == null)
                        {
                            throw new Exception();
                        }

                        write = ((ulong)sourceVar2SubIndex << 16) | (ulong)sourceVar2Index | 0x122C014000000000;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write.ToString(), "Shift Acc by register"));
                    }
                    else
                    {
                        // Any ShiftRightOperands value other than the three handled ones ends
                        // here.
                        throw new Exception();
                    }
                    this.Size = 2;
                }
                else
                {
                    // Operation values without a branch here throw an Exception with no message.
                    throw new Exception();
                }

                // Every non-constant path ends with the store below, so it is counted here. Size
                // is 2 for Variable and 3 for every other operation. The leading comment
                // instruction is never counted.
                this.Size ++;

                // Final step of every non-constant path: write the accumulator to the target
                // Index/SubIndex.
                ulong write2 = ((ulong)subindex << 16) | (ulong)index | 0x152C014000000000;
                // The store word packs the target the same way a source read is packed. A target
                // of 0x6040 sub 0x00 gives 0x152C014000006040, so the target subindex must fit in
                // 16 bits and the index in 16 bits.
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", write2.ToString(), "Write Acc to Variable"));

            }
            // The macro holds the comment line plus Size words: 2 entries on the constant path, 3
            // for Variable, and 4 for the other operations.
            return macro;
        }

        /// <summary>
        /// Reassigning Operation reruns its setter. Because the Display attributes are looked up by
        /// type and shared by every instance, this puts back this instance's layout after another
        /// instance changed them.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            // The setter has no equality check, so this self-assignment still raises the Operation
            // and Description changes, reruns both layouts and calls the delegate when it is
            // enabled.
            Operation = Operation;
        }

        private void SetFieldName(string sPropertyName, string sNameValue)
        {
            // The attribute comes from TypeDescriptor by type, so the change applies to every
            // instance of this class. sPropertyName must match a property name exactly, and that
            // property must carry a DisplayAttribute, or this throws.
            DisplayAttribute da = (DisplayAttribute)TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];
            // The write is skipped when the label already matches. Name is a settable property of
            // DisplayAttribute, so the shared attribute is changed in place.
            if (da.Name != sNameValue)
            {
                da.Name = sNameValue;
            }
        }
        private void SetFieldOrder(string sPropertyName, int i32OrderValue)
        {
            // Same lookup rules as SetFieldName: the change is per type, and the property name
            // must exist and carry a DisplayAttribute.
            DisplayAttribute da = (DisplayAttribute)TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];
            // Order decides field position in the generated editor. Only Constant Value and the
            // Variable 1 fields are ever reordered.
            if (da.Order != i32OrderValue)
            {
                da.Order = i32OrderValue;
            }
        }
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            // Same lookup rules as SetFieldName: the change is per type, and the property name
            // must exist and carry a DisplayAttribute.
            DisplayAttribute da = (DisplayAttribute)TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];
            // Hiding a field keeps its value. Hidden fields still hold data, and getMacroCode may
            // read them, as it does with Variable 1 for a constant complement.
            if (da.AutoGenerateField != bVisible)
            {
                da.AutoGenerateField = bVisible;
            }
        }

        /// <summary>
        /// Shows exactly one operand selector, the one that belongs to operationType. Constant,
        /// Variable and Absolute show none. Then it lays out the value fields.
        /// </summary>
        private void SetFieldsVisibilityByOperation(ESetVariableOperationType operationType)
        {
            // Every selector starts hidden and at most one flag is set below, so switching
            // operations also hides the previously shown selector.
            bool bComplementOperands = false;
            bool bAdditionOperands = false;
            bool bMultiplyOperands = false;
            bool bAndOperands = false;
            bool bOrOperands = false;
            bool bXorOperands = false;
            bool bSubtractOperands = false;
            bool bDivideOperands = false;
            bool bShiftLeftOperands = false;
            bool bShiftRightOperands = false;

            // An operation value without a case leaves every flag false.
            switch (operationType)
            {
                case ESetVariableOperationType.Complement:
                    bComplementOperands = true;
                    break;
                case ESetVariableOperationType.Add:
                    bAdditionOperands = true;
                    break;
                case ESetVariableOperationType.Multiply:
                    bMultiplyOperands = true;
                    break;
                case ESetVariableOperationType.AND:
                    bAndOperands = true;
                    break;
                case ESetVariableOperationType.OR:
                    bOrOperands = true;
                    break;
                case ESetVariableOperationType.XOR:
                    bXorOperands = true;
                    break;
                case ESetVariableOperationType.Subtract:
                    bSubtractOperands = true;
                    break;
                case ESetVariableOperationType.Divide:
                    bDivideOperands = true;
                    break;
                case ESetVariableOperationType.ShiftLeft:
                    bShiftLeftOperands = true;
                    break;
                case ESetVariableOperationType.ShiftRight:
                    bShiftRightOperands = true;
                    break;
            }

            // All ten selectors are written each time because the attributes are shared per type
            // and may still hold the layout of another instance's operation.
            SetFieldVisible("AddOperands", bAdditionOperands);
            SetFieldVisible("MultiplyOperands", bMultiplyOperands);
            SetFieldVisible("AndOperands", bAndOperands);
            SetFieldVisible("OrOperands", bOrOperands);
            SetFieldVisible("XorOperands", bXorOperands);
            SetFieldVisible("SubtractOperands", bSubtractOperands);
            SetFieldVisible("DivideOperands", bDivideOperands);
            SetFieldVisible("ShiftLeftOperands", bShiftLeftOperands);
            SetFieldVisible("ShiftRightOperands", bShiftRightOperands);
            SetFieldVisible("ComplementOperands", bComplementOperands);

            // Uses the argument rather than the property. From the Operation setter the two agree,
            // since the field is stored first.
            SetFieldsVisibilityByOperands(operationType);
        }

        /// <summary>
        /// Decides which of Constant Value, Variable 1 and Variable 2 are shown, in what order and
        /// under which labels, then notifies the delegate. With one variable its fields are
        /// labelled without a number. With two they keep "Variable 1" and "Variable 2".
        /// </summary>
        private void SetFieldsVisibilityByOperands(ESetVariableOperationType operationType)
        {
            // The defaults put Constant Value before Variable 1. The VariableConstant cases swap
            // them so the fields follow the operand order.
            int constantOrder = 5;
            // Default positions: constant at 5, Variable 1 at 6 and 7, and Variable 2 at 8 and 9,
            // so the fields follow the ConstantVariable order.
            int var1IndexOrder = 6;
            int var1SubIndexOrder = 7;

            // All value fields start hidden. Index, SubIndex and Operation are never touched here
            // and stay visible.
            bool bConstantValue = false;
            bool bVariable1Value = false;
            bool bVariable2Value = false;

            // The numbered labels are kept only for the VariableVariable choices, where both
            // variables are shown.
            string sVariable1IndexName = "Variable 1 Index";
            string sVariable1SubIndexName = "Variable 1 SubIndex";

            // An operands value with no case here leaves every value field hidden.
            switch (operationType)
            {
                // Complement shows either the constant alone or Variable 1 alone, never both.
                case ESetVariableOperationType.Complement:
                    switch (ComplementOperands)
                    {
                        case ESetVariableComplementOperands.Constant:
                            bConstantValue = true;
                            break;
                        case ESetVariableComplementOperands.Variable:
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                    }
                    break;
                // Add shows the constant with one variable, or both variables. No other Add choice
                // turns on any value field.
                case ESetVariableOperationType.Add:
                    switch (AddOperands)
                    {
                        case ESetVariableAddOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableAddOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.Multiply:
                    switch (MultiplyOperands)
                    {
                        case ESetVariableMultiplyOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableMultiplyOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.AND:
                    switch (AndOperands)
                    {
                        case ESetVariableAndOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableAndOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.OR:
                    switch (OrOperands)
                    {
                        case ESetVariableOrOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableOrOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.XOR:
                    switch (XorOperands)
                    {
                        case ESetVariableXorOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableXorOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                // Subtract is one of four operations with three choices. Only VariableConstant
                // changes the field order.
                case ESetVariableOperationType.Subtract:
                    switch (SubtractOperands)
                    {
                        case ESetVariableSubtractOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableSubtractOperands.VariableConstant:
                            bConstantValue = true;
                            bVariable1Value = true;
                            // The constant moves after the variable (variable at 5 and 6, constant
                            // at 7), matching the order the VariableConstant instructions use.
                            constantOrder = 7;
                            var1IndexOrder = 5;
                            var1SubIndexOrder = 6;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableSubtractOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.Divide:
                    switch (DivideOperands)
                    {
                        case ESetVariableDivideOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableDivideOperands.VariableConstant:
                            bConstantValue = true;
                            bVariable1Value = true;
                            constantOrder = 7;
                            var1IndexOrder = 5;
                            var1SubIndexOrder = 6;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableDivideOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.ShiftLeft:
                    switch (ShiftLeftOperands)
                    {
                        case ESetVariableShiftLeftOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableShiftLeftOperands.VariableConstant:
                            bConstantValue = true;
                            bVariable1Value = true;
                            constantOrder = 7;
                            var1IndexOrder = 5;
                            var1SubIndexOrder = 6;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableShiftLeftOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.ShiftRight:
                    switch (ShiftRightOperands)
                    {
                        case ESetVariableShiftRightOperands.ConstantVariable:
                            bConstantValue = true;
                            bVariable1Value = true;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableShiftRightOperands.VariableConstant:
                            bConstantValue = true;
                            bVariable1Value = true;
                            constantOrder = 7;
                            var1IndexOrder = 5;
                            var1SubIndexOrder = 6;
                            sVariable1IndexName = "Variable Index";
                            sVariable1SubIndexName = "Variable SubIndex";
                            break;
                        case ESetVariableShiftRightOperands.VariableVariable:
                            bVariable1Value = true;
                            bVariable2Value = true;
                            break;
                    }
                    break;
                // Variable and Absolute show only the source variable, which matches getMacroCode
                // reading Variable 1 alone for them.
                case ESetVariableOperationType.Variable:
                    bVariable1Value = true;
                    sVariable1IndexName = "Variable Index";
                    sVariable1SubIndexName = "Variable SubIndex";
                    break;
                case ESetVariableOperationType.Absolute:
                    bVariable1Value = true;
                    sVariable1IndexName = "Variable Index";
                    sVariable1SubIndexName = "Variable SubIndex";
                    break;
                // Constant shows only the constant. Its word is addressed by Index and SubIndex,
                // which stay visible.
                case ESetVariableOperationType.Constant:
                    bConstantValue = true;
                    break;
            }

            // Variable 2 fields always keep their attribute orders 8 and 9.
            SetFieldOrder("ConstantValue", constantOrder);
            // Written on every run, so the VariableConstant reordering is undone as soon as any
            // other choice is laid out.
            SetFieldOrder("Variable1Index", var1IndexOrder);
            SetFieldOrder("Variable1SubIndex", var1SubIndexOrder);

            // Labels are rewritten on every run as well, so the unnumbered single-variable labels
            // revert when two variables are shown.
            SetFieldName("Variable1Index", sVariable1IndexName);
            SetFieldName("Variable1SubIndex", sVariable1SubIndexName);

            // Visibility is written last, after orders and names, so the layout is complete before
            // the listener below runs.
            SetFieldVisible("ConstantValue", bConstantValue);
            SetFieldVisible("Variable1Index", bVariable1Value);
            SetFieldVisible("Variable1SubIndex", bVariable1Value);
            SetFieldVisible("Variable2Index", bVariable2Value);
            SetFieldVisible("Variable2SubIndex", bVariable2Value);

            // Runs once, after every attribute change, so the listener sees the finished layout.
            // The constructors keep it off while filling fields.
            if (this._bDelegateActive)
            {
                // Calls the stored listener through the Delegate property, with no arguments and
                // no null check.
                Delegate();
            }
        }

        /// <summary>
        /// Byte size per data type. Types not listed count as 4 bytes.
        /// </summary>
        private int GetDataLength(DataTypeValue dtValue)
        {
            // The result is packed at bit 36 of the constant word. UNSIGNED16 returns 2, which
            // adds 0x0000002000000000.
            switch (dtValue)
            {
                case DataTypeValue.BOOL:
                    // Signed and unsigned types of the same width give the same length. Only the
                    // width is encoded, not the sign.
                    return 1;
                case DataTypeValue.INTEGER16:
                    return 2;
                case DataTypeValue.INTEGER32:
                    return 4;
                case DataTypeValue.INTEGER64:
                    // 8 is the largest length returned, and it still fits the 4-bit field at bits
                    // 36-39.
                    return 8;
                case DataTypeValue.UNSIGNED8:
                    return 1;
                case DataTypeValue.UNSIGNED16:
                    return 2;
                case DataTypeValue.UNSIGNED32:
                    return 4;
                case DataTypeValue.UNSIGNED64:
                    return 8;
                default:
                    // Any other data type counts as 4 bytes.
                    return 4;
            }
        }
    }
}
