using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class GetVariableFunction : ViewModelBase, IComposerFunction
    {
        private OnChangedValuesDelegate _changedValuesDelegate;

        private bool _bIsActive;
        private UInt16 _u16Size;
        private string _sComment;
        private UInt16 _u16Instruction;
        private string _sLabel;

        private string _sIndex;
        private string _sSubindex;

        /// <summary>
        /// getMacroCode queries this controller to check that the object exists, so it must be
        /// non-null before getMacroCode runs.
        /// </summary>
        private MotionController _myMC;

        #region Constructors

        /// <summary>
        /// The defaults point at object 0x6040:0x00. getMacroCode runs at the end of this
        /// constructor, so construction throws if the controller does not list that object.
        /// </summary>
        public GetVariableFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;

            Active = true;
            Label = "";

            Index = "0x6040";
            SubIndex = "0x00";

            getMacroCode();
        }

        /// <summary>
        /// The source must be a GetVariableFunction. A wrong type or a null source fails the cast
        /// or member access, and that failure surfaces as an Exception with a fixed message. The
        /// controller and the delegate are assigned by reference, so the copy shares them with the
        /// source.
        /// </summary>
        public GetVariableFunction(IComposerFunction origin_func)
        {
            try
            {
                _myMC = ((GetVariableFunction)origin_func).SelectedController;

                Active = ((GetVariableFunction)origin_func).Active;
                Delegate = ((GetVariableFunction)origin_func).Delegate;
                Size = ((GetVariableFunction)origin_func).Size;
                Comment = ((GetVariableFunction)origin_func).Comment;

                Label = ((GetVariableFunction)origin_func).Label;

                Index = ((GetVariableFunction)origin_func).Index;
                SubIndex = ((GetVariableFunction)origin_func).SubIndex;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        #endregion

        #region Table properties

        /// <summary>
        /// AutoGenerateField=false keeps this property and the other bookkeeping properties out of
        /// the generated field list, which leaves only Index and SubIndex to edit.
        /// </summary>
        [Display(AutoGenerateField=false)]
        public MotionController SelectedController
        {
            get
            {
                return _myMC;
            }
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

        [Display(AutoGenerateField = false)]
        public string Name
        {
            get
            {
                return "Get Variable Function";
            }
        }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get
            {
                // With the constructor defaults this yields "Get; Index: 0x6040; SubIndex: 0x00".
                return "Get" + "; Index: " + Index + "; SubIndex: " + SubIndex;
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                return EFunctionType.GetVariable;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                // Looks up the enum field for Type and uses its DescriptionAttribute text. Without
                // that attribute the member name, such as "GetVariable", is returned.
                string name = Type.ToString();
                System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])Type.GetType().GetField(Type.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    name = attributes[0].Description;
                }
                return name;
            }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            get
            {
                return this._u16Instruction;
            }
            set
            {
                this._u16Instruction = value;
                this.OnPropertyChanged("Instruction");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Label
        {
            get
            {
                return this._sLabel;
            }
            set
            {
                this._sLabel = value;
                this.OnPropertyChanged("Label");
            }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Size
        {
            get
            {
                return this._u16Size;
            }
            set
            {
                this._u16Size = value;
                this.OnPropertyChanged("Size");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get
            {
                return this._sComment;
            }
            set
            {
                this._sComment = value;
                this.OnPropertyChanged("Comment");
            }
        }

        [Display(Name = "Index", Order = 1)]
        public string Index
        {
            get
            {
                return this._sIndex;
            }
            set
            {
                _sIndex = value;
                this.OnPropertyChanged("Index");
                // Description is derived from Index, so bound views need a change notice for it as
                // well.
                this.OnPropertyChanged("Description");
            }
        }

        [Display(Name = "SubIndex", Order = 2)]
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
                this.OnPropertyChanged("Description");
            }
        }

        #endregion

        #region Function Methods

        /// <summary>
        /// The macro starts with an instruction that carries only Comment, followed by the read
        /// command and a fixed wait. Size is reset and then counts only the two instructions after
        /// the comment line, so it always ends at 2.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            EmclMacro lMacro = new EmclMacro();

            Size = 0;
            lMacro.Instructions.Add(new MacroInstruction("", "", "", Comment));

            UInt64 lu64Command;
            
            UInt64 lu64ObjectIndex = DataConverter.getNumericValueU32(Index);
            UInt64 lu64ObjectSubIndex = DataConverter.getNumericValueU32(SubIndex);

            // An Index:SubIndex pair that the controller does not list aborts with an Exception,
            // so no macro is produced for it.
            if (_myMC.getObjectByIndex(Index, SubIndex) != null)
            {
            }
            else
            {
                throw new Exception();
            }

            //Value to read in SubIndex
            lu64ObjectSubIndex = DataConverter.getNumericValueU64(SubIndex) << 56; // 8b

            //Value to read in Index
            lu64ObjectIndex = DataConverter.getNumericValueU64(Index) << 40; // 16b reserved

            //Write to RDB the value of Index:SubIndex
            lu64Command = 0x0000004100000000 | lu64ObjectSubIndex | lu64ObjectIndex;
            // Worked case, Index 0x6040 and SubIndex 0x00: 0x6040 << 40 is 0x0060400000000000, and
            // ORing 0x0000004100000000 gives 0x0060404100000000. A SubIndex of 0x01 would add
            // 0x0100000000000000. An Index above 0xFFFF would overlap the SubIndex bits. The word
            // is appended as a decimal string.
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "" + lu64Command, "Get Value"));

            // This wait word is a fixed literal and is passed through exactly as written, unlike
            // the command word above.
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xD2C02400000000A", "Wait 10 ms"));

            Size += 2;

            return lMacro;
        }

        #endregion

        /// <summary>
        /// There is nothing to recompute here, because this function's field visibility is fixed by
        /// its attributes.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
        }
    }
}
