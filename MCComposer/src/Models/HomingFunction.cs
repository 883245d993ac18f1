/*
 * Builds the macro for a homing move from a method, direction, switch and edge choice plus six
 * numeric parameters kept as editable text. The constructor that takes a delegate and a controller
 * seeds those parameters from the controller's current object values. getMacroCode maps the
 * choices to one homing code and writes each parameter as a 64-bit word, followed by three fixed
 * call instructions. Setting Method or Switch rewrites the AutoGenerateField flags of dependent
 * properties, so generated forms show only the fields in use, and then invokes Delegate.
 * _bDelegateActive suppresses that call while constructors fill fields, and Method must be
 * assigned after Switch, because the Switch setter can hide fields that Method shows.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class HomingFunction : ViewModelBase, IComposerFunction
    {
        private OnChangedValuesDelegate _changedValuesDelegate;

        private bool _bIsActive;
        private UInt16 _u16Size;
        private string _sComment;
        private UInt16 _u16Instruction;
        private string _sLabel;

        /// <summary>
        /// getMacroCode reduces these four choices to a single homing code.
        /// </summary>
        private EHomingFunctionMethod _method;
        private EHomingFunctionDirection _direction;
        private EHomingFunctionSwitch _switch;
        private EHomingFunctionEdge _homeEdge;

        /// <summary>
        /// These parameter values are held as entered text. Their setters store any string, and
        /// parsing happens only in getMacroCode through DataConverter.
        /// </summary>
        private string _sAcceleration;
        private string _sVelocityStopSearch;
        private string _sForceEndstopDetection;
        private string _sVelocityIndexSearch;
        private string _sTimeout;
        private string _sHomeOffset;

        /// <summary>
        /// Only the new-object constructor reads values through this controller. A copy shares the
        /// source's reference.
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// The Switch method case sets this true, and the other listed methods set it false. While
        /// it is false, SetFieldsVisibilityBySwitch hides all six fields it controls, whatever the
        /// Switch value.
        /// </summary>
        private bool _bSwitchVisible;
        /// <summary>
        /// This gates the Delegate calls made by the visibility methods. Constructors hold it false
        /// while they assign fields, so the callback does not fire mid-setup.
        /// </summary>
        private bool _bDelegateActive;

        #region Constructors

        /// <summary>
        /// Direction, Switch and HomeEdge get fixed defaults. The six parameters come from
        /// controller objects: acceleration from 0x609A:0x00, the velocities from 0x6099:0x01 and
        /// 0x02, force and timeout from 0x2102:0x02 and 0x01, and offset from 0x607C:0x00. Each is
        /// parsed to a number and stored back as text. Every lookup must find its object, because
        /// .Value is read directly from the result.
        /// </summary>
        public HomingFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;

            _bSwitchVisible = false;

            Active = true;
            Label = "";

            _bDelegateActive = false;

            Direction = EHomingFunctionDirection.Positive;
            Switch = EHomingFunctionSwitch.Home;
            HomeEdge = EHomingFunctionEdge.Rising;
            Acceleration = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x609A", "0x00").Value).ToString();
            VelocityStopSearch = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x6099", "0x01").Value).ToString();
            VelocityIndexSearch = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x6099", "0x02").Value).ToString();
            ForceEndstopDetection = DataConverter.getNumericValueU16(_myMC.getObjectByIndex("0x2102", "0x02").Value).ToString();
            Timeout = DataConverter.getNumericValueU16(_myMC.getObjectByIndex("0x2102", "0x01").Value).ToString();
            HomeOffset = DataConverter.getNumericValue32(_myMC.getObjectByIndex("0x607C", "0x00").Value).ToString();

            // Enabling this just before Method is assigned means the Method setter's visibility
            // pass ends with one Delegate call, made after every field already holds its default.
            _bDelegateActive = true;

            Method = EHomingFunctionMethod.UseCurrentPosition;

            // This call matters for its side effect of setting Size to 10; the returned macro is
            // discarded.
            getMacroCode();
        }

        /// <summary>
        /// Copies another HomingFunction field by field. A wrong type or a null source becomes an
        /// Exception with a fixed message. _bDelegateActive stays false throughout, so no Delegate
        /// call happens here. Method is assigned last, so its visibility pass sees the copied
        /// Switch and restores any fields the Switch setter hid.
        /// </summary>
        public HomingFunction(IComposerFunction origin_func)
        {
            try
            {
                _myMC = ((HomingFunction)origin_func).SelectedController;

                _bSwitchVisible = false;

                _bDelegateActive = false;

                Active = ((HomingFunction)origin_func).Active;
                Delegate = ((HomingFunction)origin_func).Delegate;
                Size = ((HomingFunction)origin_func).Size;
                Comment = ((HomingFunction)origin_func).Comment;

                Label = ((HomingFunction)origin_func).Label;

                Direction = ((HomingFunction)origin_func).Direction;
                Switch = ((HomingFunction)origin_func).Switch;
                HomeEdge = ((HomingFunction)origin_func).HomeEdge;
                Acceleration = ((HomingFunction)origin_func).Acceleration;
                VelocityStopSearch = ((HomingFunction)origin_func).VelocityStopSearch;
                ForceEndstopDetection = ((HomingFunction)origin_func).ForceEndstopDetection;
                VelocityIndexSearch = ((HomingFunction)origin_func).VelocityIndexSearch;
                Timeout = ((HomingFunction)origin_func).Timeout;
                HomeOffset = ((HomingFunction)origin_func).HomeOffset;
                Method = ((HomingFunction)origin_func).Method;

                _bDelegateActive = true;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        #endregion

        #region Table properties

        /// <summary>
        /// AutoGenerateField=false keeps the bookkeeping properties out of the generated fields.
        /// The properties marked AutoGenerateField=true have that flag switched at run time by
        /// SetFieldVisible.
        /// </summary>
        [Display(AutoGenerateField = false)]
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
                return "Homing Function";
            }
        }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get
            {
                return GetDescription();
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                return EFunctionType.Homing;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                string name = Type.ToString();
                // Uses the DescriptionAttribute on the enum member if one exists, and otherwise
                // the member name.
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

        /// <summary>
        /// RefreshProperties.All asks a property grid to requery every property after this one
        /// changes, so the visibility flags rewritten in the setter are read again.
        /// </summary>
        [global::System.ComponentModel.RefreshPropertiesAttribute(global::System.ComponentModel.RefreshProperties.All)]
        [Display(Name = "Method", Order = 1, AutoGenerateField = true)]
        public EHomingFunctionMethod Method
        {
            get
            {
                return this._method;
            }
            set
            {
                this._method = value;
                this.OnPropertyChanged("Method");

                // For the Switch method this pass also re-enters the Switch setter. The pass runs
                // before the Description notice.
                SetFieldsVisibilityByMethod(value);

                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// The Direction and HomeEdge setters never change visibility; only Method and Switch do.
        /// </summary>
        [Display(Name = "Direction", Order = 3, AutoGenerateField = true)]
        public EHomingFunctionDirection Direction
        {
            get
            {
                return this._direction;
            }
            set
            {
                this._direction = value;
                this.OnPropertyChanged("Direction");
            }
        }

        /// <summary>
        /// The setter runs SetFieldsVisibilityBySwitch. When _bSwitchVisible is false, that hides
        /// all six dependent fields, so assigning Switch under another method can hide fields the
        /// method needs until Method is set again.
        /// </summary>
        [global::System.ComponentModel.RefreshPropertiesAttribute(global::System.ComponentModel.RefreshProperties.All)]
        [Display(Name = "Switch", Order = 4, AutoGenerateField = true)]
        public EHomingFunctionSwitch Switch
        {
            get
            {
                return this._switch;
            }
            set
            {
                this._switch = value;
                this.OnPropertyChanged("Switch");

                SetFieldsVisibilityBySwitch(value);
            }
        }

        [Display(Name = "Home Edge", Order = 5, AutoGenerateField = true)]
        public EHomingFunctionEdge HomeEdge
        {
            get
            {
                return this._homeEdge;
            }
            set
            {
                this._homeEdge = value;
                this.OnPropertyChanged("HomeEdge");
            }
        }

        [Display(Name = "Acceleration (c/s2)", Order = 6, AutoGenerateField = true)]
        public string Acceleration
        {
            get
            {
                return this._sAcceleration;
            }
            set
            {
                this._sAcceleration = value;
                this.OnPropertyChanged("Acceleration");
            }
        }

        [Display(Name = "Velocity for End Stop (c/s)", Order = 7, AutoGenerateField = true)]
        public string VelocityStopSearch
        {
            get
            {
                return this._sVelocityStopSearch;
            }
            set
            {
                this._sVelocityStopSearch = value;
                this.OnPropertyChanged("VelocityStopSearch");
            }
        }

        [Display(Name = "Velocity for Index Search (c/s)", Order = 8, AutoGenerateField = true)]
        public string VelocityIndexSearch
        {
            get
            {
                return this._sVelocityIndexSearch;
            }
            set
            {
                this._sVelocityIndexSearch = value;
                this.OnPropertyChanged("VelocityIndexSearch");
            }
        }

        [Display(Name = "Force for End Stop (‰r)", Order = 9, AutoGenerateField = true)]
        public string ForceEndstopDetection
        {
            get
            {
                return this._sForceEndstopDetection;
            }
            set
            {
                this._sForceEndstopDetection = value;
                this.OnPropertyChanged("ForceEndstopDetection");
            }
        }

        [Display(Name = "Timeout (ms)", Order = 10, AutoGenerateField = true)]
        public string Timeout
        {
            get
            {
                return this._sTimeout;
            }
            set
            {
                this._sTimeout = value;
                this.OnPropertyChanged("Timeout");
            }
        }

        [Display(Name = "Home Offset (c)", Order = 11, AutoGenerateField = true)]
        public string HomeOffset
        {
            get
            {
                return this._sHomeOffset;
            }
            set
            {
                this._sHomeOffset = value;
                this.OnPropertyChanged("HomeOffset");
            }
        }

        #endregion

        #region Function Methods

        /// <summary>
        /// Emits the Comment line, seven parameter writes and three fixed instructions. Size counts
        /// the ten after the comment line. Values are read from the backing fields, so every
        /// parameter is written even when it is hidden for the chosen method.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            int lInt;
            long llong;
            // This stays 0 when no branch matches, for example the Switch method with a direction
            // other than Positive or Negative, or a switch value that is not listed.
            int liHoming = 0;            

            EmclMacro lMacro = new EmclMacro()
            {
                Instructions =
                    {
                        new MacroInstruction("", "", "", Comment)
                    }
            };

            // For the first three methods, the Positive direction takes one code and any other
            // direction takes the other. For example, Endstop with a non-Positive direction gives
            // -3.
            if(_method == EHomingFunctionMethod.Endstop)
            {
                if(_direction == EHomingFunctionDirection.Positive)
                {
                    liHoming = -4;
                }
                else
                {
                    liHoming = -3;
                }
            }
            else if(_method == EHomingFunctionMethod.EndstopAndIndexpulse)
            {
                if (_direction == EHomingFunctionDirection.Positive)
                {
                    liHoming = -2;
                }
                else
                {
                    liHoming = -1;
                }
            }
            else if(_method == EHomingFunctionMethod.Indexpulse)
            {
                if (_direction == EHomingFunctionDirection.Positive)
                {
                    liHoming = 34;
                }
                else
                {
                    liHoming = 33;
                }
            }
            else if(_method == EHomingFunctionMethod.UseCurrentPosition)
            {
                // UseCurrentPosition ignores direction, switch and edge.
                liHoming = 35;
            }
            else if(_method == EHomingFunctionMethod.Switch)
            {
                // Here the code depends on direction and switch, and for Home and HomeAndIndex
                // also on the edge. Positive, Home and Rising gives 19; Negative, HomeAndIndex and
                // a non-Rising edge gives 6. The mechanical-limit switches ignore the edge.
                if (_direction == EHomingFunctionDirection.Positive)
                {
                    if (_switch == EHomingFunctionSwitch.Home)
                    {
                        if (_homeEdge == EHomingFunctionEdge.Rising)
                        {
                            liHoming = 19;
                        }
                        else
                        {
                            liHoming = 20;
                        }
                    }
                    else if (_switch == EHomingFunctionSwitch.HomeAndIndex)
                    {
                        if (_homeEdge == EHomingFunctionEdge.Rising)
                        {
                            liHoming = 3;
                        }
                        else
                        {
                            liHoming = 4;
                        }
                    }
                    else if (_switch == EHomingFunctionSwitch.MechanicalLimit)
                    {
                        liHoming = 18;
                    }
                    else if (_switch == EHomingFunctionSwitch.MechanicalLimitAndIndex)
                    {
                        liHoming = 2;
                    }
                }
                else if(_direction == EHomingFunctionDirection.Negative)
                {
                    if (_switch == EHomingFunctionSwitch.Home)
                    {
                        if (_homeEdge == EHomingFunctionEdge.Rising)
                        {
                            liHoming = 21;
                        }
                        else
                        {
                            liHoming = 22;
                        }
                    }
                    else if (_switch == EHomingFunctionSwitch.HomeAndIndex)
                    {
                        if (_homeEdge == EHomingFunctionEdge.Rising)
                        {
                            liHoming = 5;
                        }
                        else
                        {
                            liHoming = 6;
                        }
                    }
                    else if (_switch == EHomingFunctionSwitch.MechanicalLimit)
                    {
                        liHoming = 17;
                    }
                    else if (_switch == EHomingFunctionSwitch.MechanicalLimitAndIndex)
                    {
                        liHoming = 1;
                    }
                }
            }

            lInt = Convert.ToInt32(liHoming);
            // Both operands widen to long, so the mask keeps only the low 32 bits and a negative
            // code cannot sign-extend into the fixed upper half. For -4 the low half becomes
            // 0xFFFFFFFC and the word is 0x00609810FFFFFFFC; for 35 it is 0x0060981000000023.
            llong = 0x0060981000000000 | (long)(lInt & 0xffffffff);
            // "" + long produces the decimal form, so each word is stored as decimal text.
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "" + llong, "Write Homming Method"));

            // Every parameter follows one pattern: parse the text to a 32-bit value, keep its low
            // 32 bits, and OR in that parameter's fixed upper half.
            lInt = DataConverter.getNumericValue32(_sAcceleration);
            llong = 0x00609A4000000000 | (long)(lInt & 0xffffffff);
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "" + llong, "Write Homming Acceleration"));

            lInt = DataConverter.getNumericValue32(_sVelocityStopSearch);
            llong = 0x0160994000000000 | (long)(lInt & 0xffffffff);
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "" + llong, "Write Velocity for End Stop"));

            lInt = DataConverter.getNumericValue32(_sVelocityIndexSearch);
            llong = 0x0260994000000000 | (long)(lInt & 0xffffffff);
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "" + llong, "Write Velocity for Index Search"));

            lInt = DataConverter.getNumericValue32(_sForceEndstopDetection);
            llong = 0x0221022000000000 | (long)(lInt & 0xffffffff);
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "" + llong, "Write Force for End Stop"));

            lInt = DataConverter.getNumericValue32(_sTimeout);
            llong = 0x0121022000000000 | (long)(lInt & 0xffffffff);
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "" + llong, "Write Homing TimeOut"));

            // A negative offset fills the low half in two's complement, so -100 goes in as
            // 0xFFFFFF9C.
            lInt = DataConverter.getNumericValue32(_sHomeOffset);
            llong = 0x00607C4000000000 | (long)(lInt & 0xffffffff);
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "" + llong, "Write Homing Offset"));

            // These three words are fixed literals passed through as written rather than converted
            // to decimal.
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000005", "Call to Homing Function"));
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Homing Parameter = Mode Wait Reached"));
            lMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));

            Size = 10;

            return lMacro;
        }

        #endregion

        /// <summary>
        /// Assigning Method to itself re-runs its setter. That reapplies this instance's visibility
        /// flags, invokes Delegate when enabled and raises Description. The flags live in type-wide
        /// attribute objects that another instance's setter may have changed.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            Method = Method;
        }

        /// <summary>
        /// Returns "Method: " plus the Method member's DescriptionAttribute text, or the enum name
        /// when there is none. Because of this dependency, the Method setter raises Description.
        /// </summary>
        private string GetDescription()
        {
            string name = Method.ToString();
            System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])Method.GetType().GetField(Method.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
            {
                name = attributes[0].Description;
            }

            return "Method: " + name;
        }

        /// <summary>
        /// The DisplayAttribute comes from the type's property metadata, not from this object, so
        /// the change is seen by every HomingFunction that reads it. sPropertyName must match a
        /// property of this type, otherwise the indexer yields null and the call throws.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            DisplayAttribute displayAtt = (DisplayAttribute)TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];

            if (displayAtt.AutoGenerateField != bVisible)
            {
                displayAtt.AutoGenerateField = bVisible;
            }
        }

        /// <summary>
        /// Computes visibility for each field that depends on the method. For example, Indexpulse
        /// shows Direction, Acceleration, VelocityIndexSearch, Timeout and HomeOffset and hides the
        /// rest. A method value that is not listed leaves every flag false and keeps the previous
        /// _bSwitchVisible.
        /// </summary>
        private void SetFieldsVisibilityByMethod(EHomingFunctionMethod homingMethod)
        {
            bool bDirectionFieldVisible = false;
            bool bHomeEdgeFieldVisible = false;
            bool bAccelerationFieldVisible = false;
            bool bVelocityStopSearchFieldVisible = false;
            bool bVelocityIndexSearchFieldVisible = false;
            bool bForceEndstopDetectionVisible = false;
            bool bTimeoutVisible = false;
            bool bHomeOffsetFieldVisible = false;

            switch (homingMethod)
            {                     
                case EHomingFunctionMethod.UseCurrentPosition:
                    bDirectionFieldVisible = false;
                    _bSwitchVisible = false;
                    bHomeEdgeFieldVisible = false;
                    bAccelerationFieldVisible = false;
                    bVelocityStopSearchFieldVisible = false;
                    bVelocityIndexSearchFieldVisible = false;
                    bForceEndstopDetectionVisible = false;
                    bTimeoutVisible = false;
                    bHomeOffsetFieldVisible = true;
                    break;
                case EHomingFunctionMethod.Switch:
                    bDirectionFieldVisible = true;
                    _bSwitchVisible = true;
                    bHomeEdgeFieldVisible = true;
                    bAccelerationFieldVisible = false;
                    bVelocityStopSearchFieldVisible = false;
                    bVelocityIndexSearchFieldVisible = false;
                    bForceEndstopDetectionVisible = false;
                    bTimeoutVisible = false;
                    bHomeOffsetFieldVisible = false;
                    break;
                case EHomingFunctionMethod.Indexpulse:       
                    bDirectionFieldVisible = true;
                    _bSwitchVisible = false;
                    bHomeEdgeFieldVisible = false;
                    bAccelerationFieldVisible = true;
                    bVelocityStopSearchFieldVisible = false;
                    bVelocityIndexSearchFieldVisible = true;
                    bForceEndstopDetectionVisible = false;
                    bTimeoutVisible = true;
                    bHomeOffsetFieldVisible = true;
                    break;
                case EHomingFunctionMethod.EndstopAndIndexpulse:
                    bDirectionFieldVisible = true;
                    _bSwitchVisible = false;
                    bHomeEdgeFieldVisible = false;
                    bAccelerationFieldVisible = true;
                    bVelocityStopSearchFieldVisible = true;
                    bVelocityIndexSearchFieldVisible = true;
                    bForceEndstopDetectionVisible = true;
                    bTimeoutVisible = true;
                    bHomeOffsetFieldVisible = true;
                    break;
                case EHomingFunctionMethod.Endstop:
                    bDirectionFieldVisible = true;
                    _bSwitchVisible = false;
                    bHomeEdgeFieldVisible = false;
                    bAccelerationFieldVisible = true;
                    bVelocityStopSearchFieldVisible = true;
                    bVelocityIndexSearchFieldVisible = false;
                    bForceEndstopDetectionVisible = true;
                    bTimeoutVisible = true;
                    bHomeOffsetFieldVisible = true;
                    break;
            }

            // These three fields depend on the method alone, so they are applied before the
            // branch.
            SetFieldVisible("Direction", bDirectionFieldVisible);
            SetFieldVisible("Switch", _bSwitchVisible);
            SetFieldVisible("ForceEndstopDetection", bForceEndstopDetectionVisible);

            // Under the Switch method the other six fields depend on the switch choice. Re-running
            // the Switch setter lets SetFieldsVisibilityBySwitch set them and call Delegate
            // instead of using the flags computed above.
            if (_bSwitchVisible)
            {
                this.Switch = this._switch;
            }
            else
            {
                SetFieldVisible("HomeEdge", bHomeEdgeFieldVisible);
                SetFieldVisible("Acceleration", bAccelerationFieldVisible);
                SetFieldVisible("VelocityStopSearch", bVelocityStopSearchFieldVisible);
                SetFieldVisible("VelocityIndexSearch", bVelocityIndexSearchFieldVisible);
                SetFieldVisible("Timeout", bTimeoutVisible);
                SetFieldVisible("HomeOffset", bHomeOffsetFieldVisible);

                // Each path makes at most one Delegate call, and none while _bDelegateActive is
                // false.
                if (_bDelegateActive)
                {
                    Delegate();
                }
            }
        }

        /// <summary>
        /// Shows the six switch-dependent fields according to the switch type. For example,
        /// MechanicalLimit hides HomeEdge and VelocityIndexSearch and shows the other four. With
        /// _bSwitchVisible false, or a switch value that is not listed, all six are hidden.
        /// </summary>
        private void SetFieldsVisibilityBySwitch(EHomingFunctionSwitch switchValue)
        {
            bool bHomeEdgeFieldVisible = false;
            bool bAccelerationFieldVisible = false;
            bool bVelocityStopSearchFieldVisible = false;
            bool bVelocityIndexSearchFieldVisible = false;
            bool bTimeoutVisible = false;
            bool bHomeOffsetFieldVisible = false;

            if (_bSwitchVisible)
            {
                switch (switchValue)
                {
                    case EHomingFunctionSwitch.Home:
                        bHomeEdgeFieldVisible = true;
                        bAccelerationFieldVisible = true;
                        bVelocityStopSearchFieldVisible = true;
                        bVelocityIndexSearchFieldVisible = false;
                        bTimeoutVisible = true;
                        bHomeOffsetFieldVisible = true;
                        break;
                    case EHomingFunctionSwitch.HomeAndIndex:
                        bHomeEdgeFieldVisible = true;
                        bAccelerationFieldVisible = true;
                        bVelocityStopSearchFieldVisible = true;
                        bVelocityIndexSearchFieldVisible = true;
                        bTimeoutVisible = true;
                        bHomeOffsetFieldVisible = true;
                        break;
                    case EHomingFunctionSwitch.MechanicalLimit:
                        bHomeEdgeFieldVisible = false;
                        bAccelerationFieldVisible = true;
                        bVelocityStopSearchFieldVisible = true;
                        bVelocityIndexSearchFieldVisible = false;
                        bTimeoutVisible = true;
                        bHomeOffsetFieldVisible = true;
                        break;
                    case EHomingFunctionSwitch.MechanicalLimitAndIndex:
                        bHomeEdgeFieldVisible = false;
                        bAccelerationFieldVisible = true;
                        bVelocityStopSearchFieldVisible = true;
                        bVelocityIndexSearchFieldVisible = true;
                        bTimeoutVisible = true;
                        bHomeOffsetFieldVisible = true;
                        break;
                }
            }            

            SetFieldVisible("HomeEdge", bHomeEdgeFieldVisible);
            SetFieldVisible("Acceleration", bAccelerationFieldVisible);
            SetFieldVisible("VelocityStopSearch", bVelocityStopSearchFieldVisible);
            SetFieldVisible("VelocityIndexSearch", bVelocityIndexSearchFieldVisible);
            SetFieldVisible("Timeout", bTimeoutVisible);
            SetFieldVisible("HomeOffset", bHomeOffsetFieldVisible);

            // Invoking Delegate requires it to be non-null whenever _bDelegateActive is true.
            if (_bDelegateActive)
            {
                Delegate();
            }
        }
    }
}
