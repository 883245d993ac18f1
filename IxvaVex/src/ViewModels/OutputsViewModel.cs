/*
 * Holds the editable settings of an output configuration screen. These are thirteen enabled flags
 * and thirteen checked flags, one of each per type, plus numeric defaults for the outputs of
 * several types and a list of selectable frequencies. Every setter stores its value and raises
 * PropertyChanged, and each checked-flag setter refreshes the notifications of all thirteen
 * checked flags together through NotifyCheckChanged. The constructor needs a connected controller:
 * it reads the product code from the device over the network and uses it to look up the maximum S2
 * torque from ParametersConverter. It fills all other fields with fixed defaults without raising
 * notifications.
 */
using IxvaVex.ViewModels.ViewHelpers;
using MCManager.Models;
using System;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;


namespace IxvaVex.ViewModels
{
    public class OutputsViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing list for T3O1Frequencies; the constructor fills it with 200, 500 and 1000.
        /// </summary>
        private ObservableCollection<double> _T3O1Freqs;

        /// <summary>
        /// Replacing the whole collection notifies through this setter, while adding or removing
        /// items is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<double> T3O1Frequencies
        {
            get
            {
                return this._T3O1Freqs;
            }
            // Setting a new list does not change T3O1Frequency, so a selected value that is not in
            // the new list is kept as it is.
            set
            {
                this._T3O1Freqs = value;
                OnPropertyChanged(() => this.T3O1Frequencies);
            }
        }
        private MotionController _motionController;
        /// <summary>
        /// Product code read once in the constructor from object 0x1018 subindex 0x02; it is the
        /// key passed to the parameter lookup.
        /// </summary>
        private uint ProductCodeValue;
        #region IsType Parameters

        /// <summary>
        /// All thirteen enabled flags start false in the constructor and change only through their
        /// setters, each of which notifies its own property.
        /// </summary>
        private bool _isType1Enabled;

        public bool IsType1Enabled
        {
            get
            {
                return this._isType1Enabled;
            }
            set
            {
                this._isType1Enabled = value;
                // Raised after the field is written, so a handler reading IsType1Enabled sees the
                // new value; the other enabled setters match.
                OnPropertyChanged(() => this.IsType1Enabled);
            }
        }

        private bool _isType2Enabled;

        public bool IsType2Enabled
        {
            get
            {
                return this._isType2Enabled;
            }
            set
            {
                this._isType2Enabled = value;
                OnPropertyChanged(() => this.IsType2Enabled);
            }
        }

        private bool _isType3Enabled;

        public bool IsType3Enabled 
        {
            get
            {
                return this._isType3Enabled;
            }
            set
            {
                this._isType3Enabled = value;
                OnPropertyChanged(() => this.IsType3Enabled);
            }
        }

        private bool _isType4Enabled;

        public bool IsType4Enabled
        {
            get
            {
                return this._isType4Enabled;
            }
            set
            {
                this._isType4Enabled = value;
                OnPropertyChanged(() => this.IsType4Enabled);
            }
        }

        private bool _isType5Enabled;

        public bool IsType5Enabled
        {
            get
            {
                return this._isType5Enabled;
            }
            set
            {
                this._isType5Enabled = value;
                OnPropertyChanged(() => this.IsType5Enabled);
            }
        }

        private bool _isType6Enabled;

        public bool IsType6Enabled
        {
            get
            {
                return this._isType6Enabled;
            }
            set
            {
                this._isType6Enabled = value;
                OnPropertyChanged(() => this.IsType6Enabled);
            }
        }

        private bool _isType7Enabled;

        public bool IsType7Enabled
        {
            get
            {
                return this._isType7Enabled;
            }
            set
            {
                this._isType7Enabled = value;
                OnPropertyChanged(() => this.IsType7Enabled);
            }
        }

        private bool _isType8Enabled;

        public bool IsType8Enabled
        {
            get
            {
                return this._isType8Enabled;
            }
            set
            {
                this._isType8Enabled = value;
                OnPropertyChanged(() => this.IsType8Enabled);
            }
        }

        private bool _isType9Enabled;

        public bool IsType9Enabled
        {
            get
            {
                return this._isType9Enabled;
            }
            set
            {
                this._isType9Enabled = value;
                OnPropertyChanged(() => this.IsType9Enabled);
            }
        }
        private bool _isType10Enabled;

        public bool IsType10Enabled
        {
            get
            {
                return this._isType10Enabled;
            }
            set
            {
                this._isType10Enabled = value;
                OnPropertyChanged(() => this.IsType10Enabled);
            }
        }
        
        private bool _isType11Enabled;

        public bool IsType11Enabled
        {
            get
            {
                return this._isType11Enabled;
            }
            set
            {
                this._isType11Enabled = value;
                OnPropertyChanged(() => this.IsType11Enabled);
            }
        }

        private bool _isType12Enabled;

        public bool IsType12Enabled
        {
            get
            {
                return this._isType12Enabled;
            }
            set
            {
                this._isType12Enabled = value;
                OnPropertyChanged(() => this.IsType12Enabled);
            }
        }

        private bool _isType13Enabled;

        public bool IsType13Enabled
        {
            get
            {
                return this._isType13Enabled;
            }
            set
            {
                this._isType13Enabled = value;
                OnPropertyChanged(() => this.IsType13Enabled);
            }
        }
        #endregion

        #region IsType checked properties
        /// <summary>
        /// Backing fields for the checked properties. All start false except type 1, which the
        /// constructor sets to true.
        /// </summary>
        private bool _isType1Checked;

        private bool _isType2Checked;

        private bool _isType3Checked;

        private bool _isType4Checked;

        private bool _isType5Checked;

        private bool _isType6Checked;

        private bool _isType7Checked;

        private bool _isType8Checked;

        private bool _isType9Checked;

        private bool _isType10Checked;

        private bool _isType11Checked;

        private bool _isType12Checked;

        private bool _isType13Checked;

        /// <summary>
        /// The setter calls UncheckAll before storing the value and NotifyCheckChanged after it.
        /// The latter raises PropertyChanged for all thirteen checked properties, so a view bound
        /// to any of them rereads its state. The other twelve checked setters follow the same
        /// order.
        /// </summary>
        public bool IsType1Checked
        {
            get
            {
                return _isType1Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType1Checked = value;
                this.NotifyCheckChanged();
            }
        }

        public bool IsType2Checked
        {
            get
            {
                return _isType2Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType2Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType3Checked
        {
            get
            {
                return _isType3Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType3Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType4Checked
        {
            get
            {
                return _isType4Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType4Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType5Checked 
        {
            get
            {
                return _isType5Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType5Checked = value;
                this.NotifyCheckChanged();

            }
        }
        public bool IsType6Checked
        {
            get
            {
                return _isType6Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType6Checked = value;
                this.NotifyCheckChanged();

            }
        }

        public bool IsType7Checked
        {
            get
            {
                return _isType7Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType7Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType8Checked
        {
            get
            {
                return _isType8Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType8Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType9Checked
        {
            get
            {
                return _isType9Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType9Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType10Checked
        {
            get
            {
                return _isType10Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType10Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType11Checked
        {
            get
            {
                return _isType11Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType11Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType12Checked
        {
            get
            {
                return this._isType12Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType12Checked = value;
                this.NotifyCheckChanged();


            }
        }

        public bool IsType13Checked
        {
            get
            {
                return _isType13Checked;
            }
            set
            {
                this.UncheckAll();
                this._isType13Checked = value;
                this.NotifyCheckChanged();
            }
        }
        #endregion




        #region T2 O1 
        /// <summary>
        /// Defaults to 4000 in the constructor, as do the S1 velocity values of types 4 and 10.
        /// </summary>
        private double _T2O1S1Velocity;

        public double T2O1S1Velocity
        {
            get
            {
                return _T2O1S1Velocity;
            }
            set
            {
                this._T2O1S1Velocity = value;
                OnPropertyChanged(() => T2O1S1Velocity);
            }
        }
        #endregion

        #region T1 O1
        /// <summary>
        /// Defaults to 500, the same as T9O1Pulse.
        /// </summary>
        private double _T1O1Pulse;

        public double T1O1Pulse
        {
            get
            {
                return _T1O1Pulse;
            }
            set
            {
                this._T1O1Pulse = value;
                OnPropertyChanged(() => this.T1O1Pulse);
            }
        }
        #endregion

        #region T1 O2

        /// <summary>
        /// PWM frequency values all default to 1000 in the constructor.
        /// </summary>
        private double _T1O2PWMFreq;

        public double T1O2PWMFreq
        {
            get
            {
                return _T1O2PWMFreq;
            }
            set
            {
                this._T1O2PWMFreq = value;
                OnPropertyChanged(() => this.T1O2PWMFreq);
            }
        }

        /// <summary>
        /// S2 torque values default to 1000. S2TorqueMaximum is kept alongside them, read from
        /// ParametersConverter for this product.
        /// </summary>
        private double _T1O2S2Torque;

        public double T1O2S2Torque
        {
            get
            {
                return this._T1O2S2Torque;
            }
            set
            {
                this._T1O2S2Torque = value;
                OnPropertyChanged(() => this.T1O2S2Torque);
            }
        }

        /// <summary>
        /// Set from the product's MaximumS2Torque parameter in the constructor; unlike the other
        /// numeric values it has no fixed default.
        /// </summary>
        private double _S2TorqueMaximum;

        public double S2TorqueMaximum
        {
            get
            {
                return this._S2TorqueMaximum;
            }
            set
            {
                this._S2TorqueMaximum = value;
                OnPropertyChanged(() => this.S2TorqueMaximum);
            }
        }

        #endregion

        #region T2 O1

        /// <summary>
        /// Type 2 holds both PWM frequencies, an S1 velocity and an S2 torque; its S1 velocity
        /// field is declared in the earlier T2 O1 region.
        /// </summary>
        private double _T2O1PWMFreq;

        public double T2O1PWMFreq
        {
            get
            {
                return _T2O1PWMFreq;
            }
            set
            {
                this._T2O1PWMFreq = value;
                OnPropertyChanged(() => this.T2O1PWMFreq);
            }
        }

        #endregion

        #region T2 O2


        private double _T2O2PWMFreq;

        public double T2O2PWMFreq 
        {
            get
            {
                return _T2O2PWMFreq;
            }
            set
            {
                this._T2O2PWMFreq = value;
                OnPropertyChanged(() => this.T2O2PWMFreq);
            }
        }

        private double _T2O2S2Torque;

        public double T2O2S2Torque
        {
            get
            {
                return this._T2O2S2Torque;
            }
            set
            {
                this._T2O2S2Torque = value;
                OnPropertyChanged(() => this.T2O2S2Torque);
            }
        }

        #endregion

        #region T3 O1

        /// <summary>
        /// Selected frequency from T3O1Frequencies; it starts at the list's third entry, 1000. The
        /// setter does not check that the value is one of the list entries.
        /// </summary>
        private double _T3O1Freq;

        public double T3O1Frequency
        {
            get
            {
                return this._T3O1Freq;
            }
            set
            {
                // Changing the selection raises a notification only for T3O1Frequency; the list
                // itself is left untouched.
                this._T3O1Freq = value;
                OnPropertyChanged(() => this.T3O1Frequency);
            }
        }


        #endregion

        #region T4 O1

        private double _T4O1S1Velocity;

        public double T4O1S1Velocity
        {
            get 
            {
                return this._T4O1S1Velocity;
            }
            set
            {
                this._T4O1S1Velocity = value;
                OnPropertyChanged(() => this.T4O1S1Velocity);
            }
        }

        #endregion

        #region T4 O2
        private double _T4O1PWMFreq;

        public double T4O1PWMFreq
        {
            get
            {
                return this._T4O1PWMFreq;
            }
            set
            {
                this._T4O1PWMFreq = value;
                OnPropertyChanged(() => this.T4O1PWMFreq);
            }
        }

        private double _T4O2PWMFreq;

        /// <summary>
        /// Defaults to 1000. Like every numeric setter here, it notifies on each assignment even
        /// when the value is unchanged.
        /// </summary>
        public double T4O2PWMFreq
        {
            get
            {
                return _T4O2PWMFreq;
            }
            set
            {
                this._T4O2PWMFreq = value;
                OnPropertyChanged(() => this.T4O2PWMFreq);
            }
        }

        private double _T4O2S2Torque;

        public double T4O2S2Torque
        {
            get
            {
                return this._T4O2S2Torque;
            }
            set
            {
                this._T4O2S2Torque = value;
                OnPropertyChanged(() => this.T4O2S2Torque);
            }
        }

       
        #endregion

        #region T7 O2
        private double _T7O2PWMFreq;

        /// <summary>
        /// Type 7 has only O2 values, each defaulting to 1000.
        /// </summary>
        public double T7O2PWMFreq
        {
            get
            {
                return this._T7O2PWMFreq;
            }
            set
            {
                this._T7O2PWMFreq = value;
                OnPropertyChanged(() => this.T7O2PWMFreq);
            }
        }

        private double _T7O2S2Torque;

        public double T7O2S2Torque
        {
            get
            {
                return _T7O2S2Torque;
            }
            set
            {
                this._T7O2S2Torque = value;
                OnPropertyChanged(()=>this.T7O2S2Torque);
            }
        }

        #endregion

        #region T8 O2
        private double _T8O2PWMFreq;

        /// <summary>
        /// Type 8 likewise has only O2 values, a PWM frequency and an S2 torque, both defaulting to
        /// 1000.
        /// </summary>
        public double T8O2PWMFreq
        {
            get
            {
                return this._T8O2PWMFreq;
            }
            set
            {
                this._T8O2PWMFreq = value;
                OnPropertyChanged(() => this.T8O2PWMFreq);
            }
        }

        private double _T8O2S2Torque;

        public double T8O2S2Torque
        {
            get
            {
                return this._T8O2S2Torque;
            }
            set
            {
                this._T8O2S2Torque = value;
                OnPropertyChanged(() => this.T8O2S2Torque);
            }
        }
        #endregion

        #region T9 O1
        /// <summary>
        /// Defaults to 500 like T1O1Pulse; the setter accepts any double.
        /// </summary>
        private double _T9O1Pulse;

        public double T9O1Pulse
        {
            get
            {
                return this._T9O1Pulse;
            }
            set
            {
                this._T9O1Pulse = value;
                OnPropertyChanged(() => this.T9O1Pulse);
            }
        }
        #endregion

        #region T10 O1
        private double _T10O1S1Velocity;

        /// <summary>
        /// Type 10 carries an S1 velocity of 4000, and two PWM frequencies and an S2 torque of 1000
        /// each.
        /// </summary>
        public double T10O1S1Velocity
        {
            get
            {
                return this._T10O1S1Velocity;
            }
            set
            {
                this._T10O1S1Velocity = value;
                OnPropertyChanged(() => this.T10O1S1Velocity);
            }
        }
        #endregion

        #region T10 O2
        private double _T10O1PWMFreq;

        public double T10O1PWMFreq
        {
            get
            {
                return this._T10O1PWMFreq;
            }
            set
            {
                this._T10O1PWMFreq = value;
                OnPropertyChanged(() => this.T10O1PWMFreq);
            }
        }

        private double _T10O2PWMFreq;

        public double T10O2PWMFreq
        {
            get
            {
                return this._T10O2PWMFreq;
            }
            set
            {
                this._T10O2PWMFreq = value;
                OnPropertyChanged(() => this.T10O2PWMFreq);
            }
        }

        private double _T10O2S2Torque;

        public double T10O2S2Torque
        {
            get
            {
                return this._T10O2S2Torque;
            }
            set
            {
                this._T10O2S2Torque = value;
                OnPropertyChanged(() => this.T10O2S2Torque);
            }
        }
        #endregion

        private void UncheckAll()
        {
        }

        /// <summary>
        /// Raises PropertyChanged for each of the thirteen checked properties in order from type 1
        /// to type 13, whichever one was set. A change to one checked flag therefore refreshes
        /// every bound checked control.
        /// </summary>
        private void NotifyCheckChanged()
        {
            OnPropertyChanged(() => this.IsType1Checked);
            OnPropertyChanged(() => this.IsType2Checked);
            OnPropertyChanged(() => this.IsType3Checked);
            OnPropertyChanged(() => this.IsType4Checked);
            OnPropertyChanged(() => this.IsType5Checked);
            OnPropertyChanged(() => this.IsType6Checked);
            OnPropertyChanged(() => this.IsType7Checked);
            OnPropertyChanged(() => this.IsType8Checked);
            OnPropertyChanged(() => this.IsType9Checked);
            OnPropertyChanged(() => this.IsType10Checked);
            OnPropertyChanged(() => this.IsType11Checked);
            OnPropertyChanged(() => this.IsType12Checked);
            // Type 13 is the last one notified; adding a fourteenth type means extending the
            // fields, properties and this list together.
            OnPropertyChanged(() => this.IsType13Checked);
        }

        /// <summary>
        /// Write-only: stores a controller without notifying.
        /// </summary>
        public MotionController MotionController
        {
            set
            {
                _motionController = value;
            }
        }

        /// <summary>
        /// The controller is dereferenced at once, so a null argument throws NullReferenceException
        /// before any default is set.
        /// </summary>
        public OutputsViewModel(MotionController motionController)
        {
            // Looks up object 0x1018 subindex 0x02 in the controller, then reads it from the
            // device. Value is taken from the object returned by the network read rather than from
            // the one found by index.
            MCObject product = motionController.getObjectByIndex("0x1018", "0x02");
            MCObject motionControllerProduct = motionController.readMCObjectFromNetwork(product);
            // Interpreted as an unsigned 32-bit number. Its decimal form becomes the lookup key
            // later, e.g. 0x00001234 becomes "4660".
            this.ProductCodeValue = DataConverter.getNumericValueU32(motionControllerProduct.Value);
            // Singleton instance used at the end of the constructor for the product-specific
            // torque limit.
            ParametersConverter parametersConverter = ParametersConverter.Instance;
            //Set the ui checkboxes
            this._isType1Enabled = false;
            this._isType2Enabled = false;
            this._isType3Enabled = false;
            this._isType4Enabled = false;
            this._isType5Enabled = false;
            this._isType6Enabled = false;
            this._isType7Enabled = false;
            this._isType8Enabled = false;
            this._isType9Enabled = false;
            this._isType10Enabled = false;
            this._isType11Enabled = false;
            this._isType12Enabled = false;
            this._isType13Enabled = false;

            this.UncheckAll();
            // Type 1 is the initial selection; all other checked flags keep their default false.
            this._isType1Checked = true;
            // Numeric defaults follow, each written to its backing field: pulses 500, PWM
            // frequencies and S2 torques 1000, S1 velocities 4000.
            this._T1O1Pulse = 500;
            this._T1O2PWMFreq = 1000;
            this._T1O2S2Torque = 1000;

            this._T2O1PWMFreq = 1000;
            this._T2O2PWMFreq = 1000;
            this._T2O1S1Velocity = 4000;
            this._T2O2S2Torque = 1000;

            // Options offered for the type 3 output frequency, added in ascending order.
            this._T3O1Freqs = new ObservableCollection<double>();
            this._T3O1Freqs.Add(200);
            this._T3O1Freqs.Add(500);
            this._T3O1Freqs.Add(1000);
            // Index 2 is the third of the three items just added, 1000. With fewer than three
            // items this line would throw ArgumentOutOfRangeException.
            this._T3O1Freq = this._T3O1Freqs[2];

            // Types 4 and 10 share the same defaults: 4000 velocity and 1000 for both PWM
            // frequencies and the torque.
            this._T4O1S1Velocity = 4000;
            this._T4O1PWMFreq = 1000;
            this._T4O2PWMFreq = 1000;
            this._T4O2S2Torque = 1000;

            this._T7O2PWMFreq = 1000;
            this._T7O2S2Torque = 1000;

            this._T8O2PWMFreq = 1000;
            this._T8O2S2Torque = 1000;

            this._T9O1Pulse = 500;

            this._T10O1S1Velocity = 4000;
            this._T10O1PWMFreq = 1000;
            this._T10O2PWMFreq = 1000;
            this._T10O2S2Torque = 1000;

            // The product code is turned into decimal text for the lookup by id, and the returned
            // string is parsed with Double.Parse, which uses the current culture. A null or
            // non-numeric result throws and aborts construction. This runs last, after every
            // default has been written.
            this._S2TorqueMaximum = Double.Parse(parametersConverter.getParametersById(this.ProductCodeValue.ToString(), "MaximumS2Torque"));

        }
    }
        
}
