/*
 * Polls a motion controller on a BackgroundWorker and publishes what it reads as bindable
 * properties for a monitoring panel: temperature, speed, position, torque, supply value, digital
 * input and output states as colours, an error code, and two analog inputs named IN5 and IN6. The
 * constructor sets defaults and wires the worker, StartMonitoring launches WorkerDoWork, and
 * StopMonitoring asks the loop to end at its next pass. WorkerDoWork looks up every controller
 * object once, then about every 350 ms reads them over the network and converts the raw values. A
 * function code read at each sample picks how IN5 and IN6 are scaled and which colours follow
 * their bits. The GUI bounds and IsClockwiseDirection are set from outside and only read by the
 * loop, while the reading and colour properties are written by it.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// View model for the live monitoring panel. A BackgroundWorker polls the drive through
    /// MotionController, and every public property raises PropertyChanged when set. The setters are
    /// called from the worker thread.
    /// </summary>
    public class MonitoringViewModel : ViewModelBase
    {
        // contains our OC pointer
        private MotionController _motionController;

        /// <summary>
        /// Written only from the sampling loop through the matching property, so a value a caller
        /// assigns to Temperature is replaced at the next sample that gets past the temperature
        /// read.
        /// </summary>
        private double _dTemperature;
        /// <summary>
        /// Speed in rpm as returned by velocityNativeToUser, stored unrounded, so it may carry many
        /// decimals.
        /// </summary>
        private double _dRealSpeed;
        /// <summary>
        /// Raw signed position count from a 32-bit read; because it comes from an int, the double
        /// always holds a whole number.
        /// </summary>
        private double _dCurrentPosition;
        /// <summary>
        /// Torque in mNm, always a whole number after the Math.Round in the loop.
        /// </summary>
        private double _dRealTorque;
        /// <summary>
        /// Supply value divided by 1000 and kept to one decimal; it is read unsigned, so it is
        /// never negative.
        /// </summary>
        private double _dPowerSupply;

        /// <summary>
        /// Each input colour is Blue for a clear bit and Green for a set bit, except where a
        /// function branch forces Blue; the bit used for each input is given at its property.
        /// </summary>
        private System.Windows.Media.Color _IN1Color;
        private System.Windows.Media.Color _IN2Color;
        private System.Windows.Media.Color _IN3Color;
        private System.Windows.Media.Color _IN4Color;
        private System.Windows.Media.Color _IN5Color;
        private System.Windows.Media.Color _IN6Color;
        /// <summary>
        /// Output colours follow bits 16 to 19 of the output word, but several function branches
        /// override OUT1 and OUT2; the rule per function is given at the properties.
        /// </summary>
        private System.Windows.Media.Color _OUT1Color;
        private System.Windows.Media.Color _OUT2Color;
        private System.Windows.Media.Color _OUT3Color;
        private System.Windows.Media.Color _OUT4Color;

        /// <summary>
        /// Null means the input currently has no analog value to show; the catch-all function
        /// branch sets both to null.
        /// </summary>
        private Nullable<double> _IN5Value;
        /// <summary>
        /// IN6 follows the same null rule as IN5, but functions 7, 8 and 11 set IN6 while leaving
        /// IN5Value as it was.
        /// </summary>
        private Nullable<double> _IN6Value;
        /// <summary>
        /// Public field behind IN5IN6Result; writing it directly changes the value without the
        /// PropertyChanged that the property setter raises.
        /// </summary>
        public Nullable<double> _IN5IN6Result;

        /// <summary>
        /// Written by the loop depending on the function code; the IsIN5Visible property lists
        /// which codes show or hide IN5.
        /// </summary>
        private bool _isIN5Visible;
        /// <summary>
        /// Only the constructor and the property setter write this field; the sampling loop never
        /// changes it.
        /// </summary>
        private bool _isIN6Visible;
        /// <summary>
        /// Starts false and becomes true the first time a sample runs function 9 or 10; no code
        /// path sets it back to false afterwards.
        /// </summary>
        public bool IsIN5IN6ResultVisible { get; set; }

        /// <summary>
        /// Display bounds used to snap torque readings that are exactly one away from a bound. A
        /// null on either bound turns snapping off for that input.
        /// </summary>
        private Nullable<double> _IN5GUIMaxValue;
        /// <summary>
        /// The IN5 bounds are consulted only in functions 4 and 5, for every IN5 control mode;
        /// other functions show IN5 without snapping.
        /// </summary>
        private Nullable<double> _IN5GUIMinValue;
        /// <summary>
        /// The IN6 bounds are consulted only in functions 4 and 8; function 5 treats IN6 as a speed
        /// and never snaps it.
        /// </summary>
        private Nullable<double> _IN6GUIMaxValue;
        private Nullable<double> _IN6GUIMinValue;

        /// <summary>
        /// When true, the encoder-derived IN5 and IN6 values in functions 6, 9 and 10 are negated.
        /// </summary>
        private bool _isClockwiseDirection;

        /// <summary>
        /// Empty whenever bit 3 of the 0x6041 value is clear.
        /// </summary>
        private string _codeError;

        /// <summary>
        /// A single worker serves every start and stop; it is never replaced, so a StartMonitoring
        /// call after a finished run reuses it.
        /// </summary>
        private BackgroundWorker _bWorker;

        /// <summary>
        /// The worker is created here but not started; StartMonitoring starts it. Colours stay Gray
        /// and readings stay 0 or null until the first sample. A null controller is accepted, but
        /// polling then ends at once.
        /// </summary>
        public MonitoringViewModel(MotionController motionController)
        {
            // get our motion controller
            this._motionController = motionController;
            // Readings start at 0.0 and stay so until the first complete sample, so before then a
            // zero does not mean the drive reported zero.
            this._dTemperature = 0.0;
            this._dRealSpeed = 0.0;
            this._dCurrentPosition = 0.0;
            this._dRealTorque = 0.0;
            this._dPowerSupply = 0.0;
            this._IN1Color = System.Windows.Media.Colors.Gray;
            this._IN2Color = System.Windows.Media.Colors.Gray;
            this._IN3Color = System.Windows.Media.Colors.Gray;
            this._IN4Color = System.Windows.Media.Colors.Gray;
            this._IN5Color = System.Windows.Media.Colors.Gray;
            this._IN6Color = System.Windows.Media.Colors.Gray;
            this._OUT1Color = System.Windows.Media.Colors.Gray;
            this._OUT2Color = System.Windows.Media.Colors.Gray;
            this._OUT3Color = System.Windows.Media.Colors.Gray;
            this._OUT4Color = System.Windows.Media.Colors.Gray;
            // Null marks IN5 and IN6 as not yet computed; afterwards the loop assigns either a
            // number or null back to them.
            this._IN5Value = null;
            this._IN6Value = null;
            this._IN5IN6Result = null;
            this._isIN5Visible = false;
            this._isIN6Visible = false;
            this.IsIN5IN6ResultVisible = false;
            // An empty CodeError matches the state the loop sets whenever bit 3 of the 0x6041
            // value is clear.
            this._codeError = String.Empty;

            // Only DoWork is attached: there is no RunWorkerCompleted or ProgressChanged handler,
            // so results reach the view solely through the property setters the loop calls.
            this._bWorker = new BackgroundWorker();
            this._bWorker.DoWork += WorkerDoWork;
            // CancelAsync throws InvalidOperationException unless this is true, and StopMonitoring
            // depends on it.
            this._bWorker.WorkerSupportsCancellation = true;

            // False keeps the computed positive sign for functions 6, 9 and 10 until a caller sets
            // IsClockwiseDirection.
            _isClockwiseDirection = false;

            // With both bounds null for an input, its torque readings are shown exactly as
            // rounded; snapping starts only once a caller sets both bounds of that input.
            _IN5GUIMaxValue = null;
            _IN5GUIMinValue = null;
            _IN6GUIMaxValue = null;
            _IN6GUIMinValue = null;
        }

        /// <summary>
        /// A write-only setter with no change notification. It neither starts nor restarts polling.
        /// </summary>
        public MCManager.Models.MotionController MotionController
        {
            // Setting null while polling runs makes every later network read in the loop throw a
            // NullReferenceException inside the sample's try block; the catch swallows it, so the
            // loop keeps running and the properties keep their last values.
            set { this._motionController = value; }
        }

        /// <summary>
        /// The reading properties are written by the loop, so a value assigned from outside lasts
        /// only until the next sample reaches that read.
        /// </summary>
        public double Temperature
        {
            get
            {
                return _dTemperature;
            }
            set
            {
                _dTemperature = value;
                // The lambda lets ViewModelBase take the property name from the expression. Every
                // setter in this class raises the event even when the new value equals the old
                // one, so each sample notifies every property it writes.
                OnPropertyChanged(() => Temperature);
            }
        }

        /// <summary>
        /// Set through UnitsConverter.velocityNativeToUser with "rpm"; the converter's result is
        /// stored without rounding.
        /// </summary>
        public double RealSpeed
        {
            get
            {
                return _dRealSpeed;
            }
            set
            {
                _dRealSpeed = value;
                OnPropertyChanged(() => RealSpeed);
            }
        }

        /// <summary>
        /// Carries the raw count with no unit conversion, unlike RealSpeed and RealTorque.
        /// </summary>
        public double CurrentPosition
        {
            get
            {
                return _dCurrentPosition;
            }
            set
            {
                _dCurrentPosition = value;
                OnPropertyChanged(() => CurrentPosition);
            }
        }

        /// <summary>
        /// Besides the GUI bounds, this is the only property the loop reads rather than writes;
        /// functions 6, 9 and 10 read it for each IN5 and IN6 value, so a change applies from the
        /// next such sample.
        /// </summary>
        public bool IsClockwiseDirection
        {
            get
            {
                return _isClockwiseDirection;
            }
            set
            {
                _isClockwiseDirection = value;
                OnPropertyChanged(() => IsClockwiseDirection);
            }
        }

        /// <summary>
        /// Torque is rounded to whole mNm in the loop, so bindings receive whole numbers only.
        /// </summary>
        public double RealTorque
        {
            get
            {
                return _dRealTorque;
            }
            set
            {
                _dRealTorque = value;
                OnPropertyChanged(() => RealTorque);
            }
        }

        /// <summary>
        /// Derived from an unsigned read, so it is zero or positive.
        /// </summary>
        public double PowerSupply
        {
            get
            {
                return _dPowerSupply;
            }
            set
            {
                _dPowerSupply = value;
                OnPropertyChanged(() => PowerSupply);
            }
        }

        /// <summary>
        /// IN1 to IN4 follow input bits 16 to 19 at every sample, and function 11 assigns them a
        /// second time from the same word.
        /// </summary>
        public System.Windows.Media.Color IN1Color
        {
            get
            {
                return _IN1Color;
            }
            set
            {
                _IN1Color = value;
                OnPropertyChanged(() => IN1Color);
            }
        }

        /// <summary>
        /// Follows input bit 17 (0x20000); function 11 also uses this bit to decide whether the
        /// equipment counts as activated.
        /// </summary>
        public System.Windows.Media.Color IN2Color
        {
            get
            {
                return _IN2Color;
            }
            set
            {
                _IN2Color = value;
                OnPropertyChanged(() => IN2Color);
            }
        }
        
        /// <summary>
        /// Follows input bit 18 (0x40000) at every sample.
        /// </summary>
        public System.Windows.Media.Color IN3Color
        {
            get
            {
                return _IN3Color;
            }
            set
            {
                _IN3Color = value;
                OnPropertyChanged(() => IN3Color);
            }
        }
        
        /// <summary>
        /// Follows input bit 19 (0x80000); in function 11 the same bit also takes part in choosing
        /// the rpm limit pair.
        /// </summary>
        public System.Windows.Media.Color IN4Color
        {
            get
            {
                return _IN4Color;
            }
            set
            {
                _IN4Color = value;
                OnPropertyChanged(() => IN4Color);
            }
        }
        
        /// <summary>
        /// Follows input bit 20 (0x100000) in functions 6, 7, 8 and 11 and in the catch-all branch;
        /// functions 2, 4, 5, 9 and 10 force it Blue.
        /// </summary>
        public System.Windows.Media.Color IN5Color
        {
            get
            {
                return _IN5Color;
            }
            set
            {
                _IN5Color = value;
                OnPropertyChanged(() => IN5Color);
            }
        }
        
        /// <summary>
        /// Follows input bit 21 (0x200000) only in function 6 and in the catch-all branch; every
        /// other function forces it Blue.
        /// </summary>
        public System.Windows.Media.Color IN6Color
        {
            get
            {
                return _IN6Color;
            }
            set
            {
                _IN6Color = value;
                OnPropertyChanged(() => IN6Color);
            }
        }
        
        /// <summary>
        /// Follows output bit 16 in functions 6, 9 and 10 and the catch-all branch. Functions 2, 4,
        /// 5, 7 and 8 force it Blue for direction codes 1 to 4 and leave it unchanged for other
        /// codes, and function 11 sets it from the activation state.
        /// </summary>
        public System.Windows.Media.Color OUT1Color
        {
            get
            {
                return _OUT1Color;
            }
            set
            {
                _OUT1Color = value;
                OnPropertyChanged(() => OUT1Color);
            }
        }
        
        /// <summary>
        /// Follows output bit 17 in functions 6, 9, 10 and the catch-all. Functions 2, 4, 5, 7 and
        /// 8 force Blue for direction 1, 2 or 4, follow the bit for 3 and leave it unchanged
        /// otherwise; function 11 follows the bit only for direction 11.
        /// </summary>
        public System.Windows.Media.Color OUT2Color
        {
            get
            {
                return _OUT2Color;
            }
            set
            {
                _OUT2Color = value;
                OnPropertyChanged(() => OUT2Color);
            }
        }
     
        /// <summary>
        /// Follows output bit 18 (0x40000) in every function branch, so its colour never depends on
        /// the function code.
        /// </summary>
        public System.Windows.Media.Color OUT3Color
        {
            get
            {
                return _OUT3Color;
            }
            set
            {
                _OUT3Color = value;
                OnPropertyChanged(() => OUT3Color);
            }
        }
        
        /// <summary>
        /// Follows output bit 19 (0x80000) in every function branch.
        /// </summary>
        public System.Windows.Media.Color OUT4Color
        {
            get
            {
                return _OUT4Color;
            }
            set
            {
                _OUT4Color = value;
                OnPropertyChanged(() => OUT4Color);
            }
        }

        /// <summary>
        /// Functions 2, 4, 5, 6, 9 and 10 compute it and the catch-all clears it to null; functions
        /// 7, 8 and 11 leave the previous value in place. Several branches assign it more than once
        /// per sample (unclamped, then clamped, then snapped), and each assignment raises
        /// PropertyChanged.
        /// </summary>
        public Nullable<double> IN5Value
        {
            get
            {
                return _IN5Value;
            }
            set
            {
                _IN5Value = value;
                OnPropertyChanged(() => IN5Value);
            }
        }

        /// <summary>
        /// Every function branch computes it and the catch-all sets it to null. Units depend on the
        /// function: rpm in 2, 5 and 7, whole mNm in 4 and 8, truncated counts in 6, 9 and 10, and
        /// controller units or rpm in function 11.
        /// </summary>
        public Nullable<double> IN6Value
        {
            get
            {
                return _IN6Value;
            }
            set
            {
                _IN6Value = value;
                OnPropertyChanged(() => IN6Value);
            }
        }

        /// <summary>
        /// Only functions 6, 9 and 10 write this sum and nothing clears it, so after a switch to
        /// another function it keeps the last sum.
        /// </summary>
        public Nullable<double> IN5IN6Result
        {
            get
            {
                return _IN5IN6Result;
            }
            set
            {
                _IN5IN6Result = value;
                OnPropertyChanged(() => IN5IN6Result);
            }
        }

        /// <summary>
        /// Functions 2, 5, 9 and 10 set it true; function 7, function 11 and code 3 set it false;
        /// functions 4, 6, 8 and any other code leave it as it was.
        /// </summary>
        public bool IsIN5Visible
        {
            get
            {
                return _isIN5Visible;
            }
            set
            {
                _isIN5Visible = value;
                OnPropertyChanged(() => IsIN5Visible);
            }
        }

        /// <summary>
        /// No code in this class sets it after the constructor, so it reads false unless a caller
        /// assigns it.
        /// </summary>
        public bool IsIN6Visible
        {
            get
            {
                return _isIN6Visible;
            }
            set
            {
                _isIN6Visible = value;
                OnPropertyChanged(() => IsIN6Visible);
            }
        }

        /// <summary>
        /// Holds either an empty string or a 0x-prefixed four-digit hex code; it changes only at
        /// samples that get past the 0x6041 read.
        /// </summary>
        public string CodeError
        {
            get { return _codeError; }
            set
            {
                _codeError = value;
                OnPropertyChanged(() => CodeError);
            }
        }

        /// <summary>
        /// Compared with exact equality against whole-number readings, so a fractional bound such
        /// as 10.5 never takes part in snapping: 9.5 and 11.5 never equal a whole reading.
        /// </summary>
        public Nullable<double> IN5GUIMaxValue
        {
            get
            {
                return _IN5GUIMaxValue;
            }
            set
            {
                _IN5GUIMaxValue = value;
                OnPropertyChanged(() => IN5GUIMaxValue);
            }
        }

        /// <summary>
        /// The minimum is tested before the maximum, so it wins when a reading sits one away from
        /// both bounds.
        /// </summary>
        public Nullable<double> IN5GUIMinValue
        {
            get
            {
                return _IN5GUIMinValue;
            }
            set
            {
                _IN5GUIMinValue = value;
                OnPropertyChanged(() => IN5GUIMinValue);
            }
        }

        /// <summary>
        /// Used in functions 4 and 8 for IN6, with the same exact-equality rule as the IN5 bounds.
        /// </summary>
        public Nullable<double> IN6GUIMaxValue
        {
            get
            {
                return _IN6GUIMaxValue;
            }
            set
            {
                _IN6GUIMaxValue = value;
                OnPropertyChanged(() => IN6GUIMaxValue);
            }
        }

        /// <summary>
        /// A null here turns off IN6 snapping even when IN6GUIMaxValue is set.
        /// </summary>
        public Nullable<double> IN6GUIMinValue
        {
            get
            {
                return _IN6GUIMinValue;
            }
            set
            {
                _IN6GUIMinValue = value;
                OnPropertyChanged(() => IN6GUIMinValue);
            }
        }

        /// <summary>
        /// Launches WorkerDoWork on a background thread; nothing is read from the controller until
        /// this is called.
        /// </summary>
        public void StartMonitoring()
        {
            if (!this._bWorker.IsBusy)
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is busy. This
                // guard turns a second call into a no-op. That includes a call made right after
                // StopMonitoring, before the loop has reached its cancellation check.
                this._bWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// After the loop ends, IsBusy returns to false and StartMonitoring can launch a fresh run,
        /// which looks up all controller objects again.
        /// </summary>
        public void StopMonitoring()
        {
            if (this._bWorker != null)
            {
                // Only requests the stop and returns at once. The loop ends on its next pass,
                // after any sample in progress has completed.
                this._bWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread and loops until cancellation is requested. All property
        /// setters below therefore raise PropertyChanged on this thread.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the worker that raised DoWork, used here only to read
            // CancellationPending.
            BackgroundWorker worker = sender as BackgroundWorker;

            // With no controller present when the worker starts, the handler returns at once and
            // nothing is polled. Assigning MotionController afterwards does not start polling;
            // StartMonitoring has to be called again.
            if (this._motionController != null)
            {
                // All objects are looked up once, by index and subindex strings, before the loop.
                // A controller assigned through the MotionController setter while polling runs is
                // used for the reads. The objects themselves stay the ones looked up from the
                // controller present at start.
                MCObject eTTemperatureMCObject = this._motionController.getObjectByIndex("0x20C2", "0x01");
                // Each lookup takes the index and subindex as hex strings; a null from any object
                // in the list is handled by the combined check below.
                MCObject realSpeedMCObject = this._motionController.getObjectByIndex("0x606C", "0x00");
                MCObject currentPositionMCObject = this._motionController.getObjectByIndex("0x6064", "0x00");
                MCObject realTorqueMCObject = this._motionController.getObjectByIndex("0x6077", "0x00");
                MCObject powerSupplyMCObject = this._motionController.getObjectByIndex("0x6079", "0x00");
                // Digital input word, decoded bit by bit at every sample and used in function 11
                // for the limit selection and the activation test.
                MCObject inputsMCObject = this._motionController.getObjectByIndex("0x60FD", "0x00");
                MCObject outputsMCObject = this._motionController.getObjectByIndex("0x60FE", "0x01");
                // Read at every sample as a 16-bit value whose bit 3 decides whether the error
                // code is read.
                MCObject mpioEnableMCObject = this._motionController.getObjectByIndex("0x6041", "0x00");
                // Read over the network only at samples where that bit is set.
                MCObject errorCodeMCObject = this._motionController.getObjectByIndex("0x1003", "0x01");

                // Holds the function code that chooses the branch for IN5, IN6 and the output
                // colours.
                MCObject IN5FunctionMCObject = this._motionController.getObjectByIndex("0x2C10", "0x01");
                MCObject IN5ControlModeMCObject = this._motionController.getObjectByIndex("0x2C00", "0x15");
                MCObject IN6ControlModeMCObject = this._motionController.getObjectByIndex("0x2C00", "0x18");
                // These two 0x2A03 objects are the analog raw readings shared by every branch that
                // scales IN5 or IN6 from an ADC value.
                MCObject IN5ControlVoltageMCObject = this._motionController.getObjectByIndex("0x2A03", "0x01");
                MCObject IN5ControlVoltageModeMCObject = this._motionController.getObjectByIndex("0x2A03", "0x02");
                // The IN5 pair at 0x2C00 sub 0x16/0x17 serves as speed limits in function 2 and
                // torque limits in 4 and 5; the IN6 pair at sub 0x19/0x1A as speed in 2, 5 and 7,
                // torque in 4 and 8, and raw limits in function 11.
                MCObject IN5PosValueSpeedMCObject = this._motionController.getObjectByIndex("0x2C00", "0x16");
                MCObject IN5NegValueSpeedMCObject = this._motionController.getObjectByIndex("0x2C00", "0x17");
                MCObject IN6PosValueSpeedMCObject = this._motionController.getObjectByIndex("0x2C00", "0x19");
                MCObject IN6NegValueSpeedMCObject = this._motionController.getObjectByIndex("0x2C00", "0x1A");
                // These 0x2A0A objects feed only the IN5 mode 2 ratio, even though their names
                // mention IN6.
                MCObject IN6ControlVoltageMCObject = this._motionController.getObjectByIndex("0x2A0A", "0x02");
                MCObject IN6ControlVoltageModeMCObject = this._motionController.getObjectByIndex("0x2A0A", "0x03");
                // 0x2A0A sub 4 and sub 5 feed the IN6 mode 2 ratio in every branch that scales IN6
                // that way.
                MCObject REFOCControlVoltageMCObject = this._motionController.getObjectByIndex("0x2A0A", "0x04");
                MCObject REFOCControlVoltageModeMCObject = this._motionController.getObjectByIndex("0x2A0A", "0x05");

                MCObject IN5DirectionFonctionMCObject = this._motionController.getObjectByIndex("0x2C00", "0x01");
                // 0x607D sub 1 and sub 2 are read as multiplier and divider in functions 6, 9 and
                // 10.
                MCObject IN5IN6FonctionMCObject = this._motionController.getObjectByIndex("0x607D", "0x01");
                MCObject IN6FonctionMCObject = this._motionController.getObjectByIndex("0x607D", "0x02");
                // 0x2C00 sub 0x28 and sub 0x1E give the resolution cap and the power-of-two
                // exponent in functions 6, 9 and 10.
                MCObject IN5PosValueTorqueMCObject = this._motionController.getObjectByIndex("0x2C00", "0x28");
                MCObject IN5NegValueTorqueMCObject = this._motionController.getObjectByIndex("0x2C00", "0x1E");
                MCObject IN6PosValueTorqueMCObject = this._motionController.getObjectByIndex("0x2C00", "0x0A");
                // Read only in function 11, where just bit 1 of its value is kept.
                MCObject IN6ControlVoltageModeTorqueMCObject = this._motionController.getObjectByIndex("0x2A02", "0x01");
                // The eight objects from 0x2C00 sub 0x33 to 0x40 are read only in function 11, two
                // at a time, as picked by the input bits.
                MCObject IN5VolPosSpeedMCObject = this._motionController.getObjectByIndex("0x2C00", "0x33");
                MCObject IN5VolNegativeSpeedMCObject = this._motionController.getObjectByIndex("0x2C00", "0x34");
                MCObject IN5VolPosCurrentMCObject = this._motionController.getObjectByIndex("0x2C00", "0x37");
                MCObject IN5VolNegativeCurrentMCObject = this._motionController.getObjectByIndex("0x2C00", "0x38");
                MCObject IN6VolPosSpeedMCObject = this._motionController.getObjectByIndex("0x2C00", "0x3B");
                MCObject IN6VolNegativeSpeedMCObject = this._motionController.getObjectByIndex("0x2C00", "0x3C");
                MCObject IN6VolPosCurrentMCObject = this._motionController.getObjectByIndex("0x2C00", "0x3F");
                MCObject IN6VolNegativeCurrentMCObject = this._motionController.getObjectByIndex("0x2C00", "0x40");


                // If any object in this list is absent, the worker ends without polling and
                // without any notice. Every property then keeps its constructor value: colours
                // Gray, readings 0, CodeError empty.
                if (eTTemperatureMCObject != null && realSpeedMCObject != null && currentPositionMCObject != null && realTorqueMCObject != null
                    && powerSupplyMCObject != null && inputsMCObject != null && outputsMCObject != null && mpioEnableMCObject != null && errorCodeMCObject != null
                    && IN5FunctionMCObject != null && IN5ControlModeMCObject != null && IN6ControlModeMCObject != null && IN5ControlVoltageMCObject != null
                    && IN5ControlVoltageModeMCObject != null && IN5PosValueSpeedMCObject != null && IN5NegValueSpeedMCObject != null && IN6PosValueSpeedMCObject != null
                    && IN6NegValueSpeedMCObject != null && IN5DirectionFonctionMCObject != null
                    && IN5IN6FonctionMCObject != null && IN6FonctionMCObject != null && IN5PosValueTorqueMCObject != null && IN5NegValueTorqueMCObject != null
                    && IN6ControlVoltageModeTorqueMCObject != null && IN5VolPosSpeedMCObject != null && IN5VolNegativeSpeedMCObject != null
                    && IN5VolPosCurrentMCObject != null && IN5VolNegativeCurrentMCObject != null && IN6VolPosSpeedMCObject != null && IN6VolNegativeSpeedMCObject != null
                    && IN6VolPosCurrentMCObject != null && IN6VolNegativeCurrentMCObject != null)
                {
                    // MIN is the sample period in milliseconds. Elapsed time is measured with the
                    // MCManager Timer ticks.
                    MCManager.Models.Timer timer = new MCManager.Models.Timer();
                    uint MIN = 350;
                    // Its return value is not kept; the start tick for timing comes from the next
                    // call.
                    timer.getTick();

                    // The start tick is taken before the first pass, so the first sample arrives
                    // after one period, not at once. Until then every property keeps its
                    // constructor value.
                    long sampleStartTick2 = timer.getTick();
                    // Exceptions from the sampling reads are caught inside the pass, so only the
                    // cancellation break leaves this loop.
                    while (true)
                    {
                        // Cancellation is checked only here, at the top of each pass. A sample
                        // already in progress completes all its network reads first, and IsBusy
                        // stays true until this method returns.
                        if (worker.CancellationPending)
                        {
                            // Marks the run as cancelled in DoWorkEventArgs; no completion handler
                            // is attached in this class to look at it.
                            e.Cancel = true;
                            break;
                        }

                        // Each pass reads the clock again, so a pass that does not sample only
                        // sleeps for the remainder of the period.
                        long sampleEndTick2 = timer.getTick();
                        // Milliseconds since the end of the previous sample, or since the loop
                        // started when no sample has run yet.
                        double dLocalEllapsedTime2 = timer.getEllapsedMilliseconds(sampleStartTick2, sampleEndTick2);
                        //If default sample time is reached get Sensor and IO values from motion controller
                        if (dLocalEllapsedTime2 > MIN)
                        {
                            // Any exception aborts the rest of the sample. Properties already set
                            // in this pass keep their new values, the remaining ones keep the
                            // previous sample's values, and polling resumes after the next period.
                            try
                            {
                                // Each read returns an object that replaces the local reference.
                                // That object is then reused for the next sample.
                                eTTemperatureMCObject = this._motionController.readMCObjectFromNetwork(eTTemperatureMCObject);
                                // The raw value is divided by 1000 and rounded to one decimal:
                                // 45321 becomes 45.3. It is read as signed 32-bit, so negative
                                // readings are kept.
                                this.Temperature = Math.Round((Double)DataConverter.getNumericValue32(eTTemperatureMCObject.Value) / 1000.0, 1);


                                // The temperature is already written when this read runs, so a
                                // failure here leaves a new temperature beside the previous
                                // sample's other values.
                                realSpeedMCObject = this._motionController.readMCObjectFromNetwork(realSpeedMCObject);
                                // Read as signed 32-bit and converted to rpm by the controller's
                                // units converter, so negative speeds are kept.
                                this.RealSpeed = this._motionController.UnitsConverter.velocityNativeToUser(DataConverter.getNumericValue32(realSpeedMCObject.Value), "rpm");


                                // Position is read after speed, so a failure in the speed
                                // conversion skips this read and every one after it in the sample.
                                currentPositionMCObject = this._motionController.readMCObjectFromNetwork(currentPositionMCObject);
                                // Shown as the raw signed 32-bit count, with no unit conversion.
                                this.CurrentPosition = DataConverter.getNumericValue32(currentPositionMCObject.Value);


                                realTorqueMCObject = this._motionController.readMCObjectFromNetwork(realTorqueMCObject);
                                // Read as signed 16-bit, converted to mNm, and rounded to a whole
                                // number with midpoints going to the even neighbour: 12.5 gives 12
                                // and 13.5 gives 14.
                                this.RealTorque = Math.Round( this._motionController.UnitsConverter.torqueNativeToUser(DataConverter.getNumericValue16(realTorqueMCObject.Value), "mNm"));


                                powerSupplyMCObject = this._motionController.readMCObjectFromNetwork(powerSupplyMCObject);
                                // Read as unsigned 32-bit, divided by 1000, and rounded to one
                                // decimal: 24163 becomes 24.2.
                                this.PowerSupply = Math.Round(DataConverter.getNumericValueU32(powerSupplyMCObject.Value) / 1000.0, 1);


                                inputsMCObject = this._motionController.readMCObjectFromNetwork(inputsMCObject);
                                // This single word serves the whole sample: IN1 to IN4 here, the
                                // IN5 and IN6 colours in the branches, and the selector and
                                // activation bits of function 11.
                                uint inputsValues = DataConverter.getNumericValueU32(inputsMCObject.Value);

                                // Input states start at bit 16: 0x10000 (bit 16) is IN1 through
                                // 0x80000 (bit 19) for IN4. Bits 20 and 21 are used for IN5 and
                                // IN6 further down. A clear bit shows Blue and a set bit shows
                                // Green.
                                this.IN1Color = (inputsValues & 0x10000) == 0 ? Colors.Blue : Colors.Green;
                                this.IN2Color = (inputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                this.IN3Color = (inputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                this.IN4Color = (inputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;


                                mpioEnableMCObject = this._motionController.readMCObjectFromNetwork(mpioEnableMCObject);
                                // Read as unsigned 16-bit; only bit 3 is tested below.
                                uint mpioEnableValues = DataConverter.getNumericValueU16(mpioEnableMCObject.Value);

                                // Bit 3 (0x8) of the 16-bit value at 0x6041 gates the error-code
                                // read. When the bit is clear, CodeError is emptied so that no
                                // earlier code stays on screen.
                                if ((mpioEnableValues & 0x8) != 0)
                                {
                                    // An extra network read made only while the bit is set, so
                                    // such a sample costs one read more.
                                    errorCodeMCObject = this._motionController.readMCObjectFromNetwork(errorCodeMCObject);
                                    // Four uppercase hex digits with a 0x prefix, zero-padded.
                                    // Example: 8960 is shown as "0x2300".
                                    this.CodeError = String.Format("0x{0:X4}", DataConverter.getNumericValueU16(errorCodeMCObject.Value));
                                }
                                else
                                {
                                    this.CodeError = String.Empty;
                                }

                                outputsMCObject = this._motionController.readMCObjectFromNetwork(outputsMCObject);
                                // The output word is read before the function dispatch so that
                                // every branch colours OUT1–OUT4 from the same value. Bits 16 to
                                // 19 (0x10000–0x80000) are OUT1 to OUT4.
                                uint outputsValues = DataConverter.getNumericValueU32(outputsMCObject.Value);

                                // This 8-bit function code selects the branch below: 2, 4, 5, 6,
                                // 7, 8, 9 or 10, and 11 each have their own handling. Every other
                                // value, including 3, falls through to the last else.
                                IN5FunctionMCObject = this._motionController.readMCObjectFromNetwork(IN5FunctionMCObject);
                                // Read as unsigned 8-bit, so the code lies between 0 and 255. A
                                // change of code takes effect at the next sample, and values set
                                // by the previous branch stay visible until a new branch
                                // overwrites them.
                                byte IN5Function = DataConverter.getNumericValueU8(IN5FunctionMCObject.Value);

                                if (IN5Function == 2)       //IN5: regulateur de vitesse
                                {
                                    // Function 2: IN5 and IN6 are both scaled as speeds. IN5 uses
                                    // limits 0x2C00 sub 0x16/0x17 and mode sub 0x15; IN6 uses
                                    // limits sub 0x19/0x1A and mode sub 0x18.
                                    this.IsIN5Visible = true;

                                    IN5ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlModeMCObject);
                                    // Signed 32-bit; only 0, 1 and 2 select a formula.
                                    int iIN5ControlMode = DataConverter.getNumericValue32(IN5ControlModeMCObject.Value);

                                    IN5PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5PosValueSpeedMCObject);
                                    // Both limits are read as signed 32-bit, and either one may be
                                    // the larger.
                                    int iIN5PosValueSpeed = DataConverter.getNumericValue32(IN5PosValueSpeedMCObject.Value);

                                    IN5NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5NegValueSpeedMCObject);
                                    int iIN5NegValueSpeed = DataConverter.getNumericValue32(IN5NegValueSpeedMCObject.Value);

                                    // IN5 control mode values other than 0, 1 and 2 match no
                                    // branch, and IN5Value keeps whatever the previous sample
                                    // assigned.
                                    if (iIN5ControlMode == 0)        //0 : Tension d'entrée
                                    {
                                        IN5ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageModeMCObject);
                                        uint IN5ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageModeMCObject.Value);
                                        // ADCBits of analog input 2u sets full scale as 2^ADCBits
                                        // − 1, for example 1023 for 10 bits. Mode 0 has no clamp,
                                        // so a raw value above full scale would put IN5 beyond the
                                        // positive limit.
                                        MCManager.Models.IOTypeValue ioTypeIN5 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2u);

                                        // Mode 0 maps the raw reading linearly: 0 gives the
                                        // negative limit and full scale (2^ADCBits − 1) gives the
                                        // positive limit. The result then goes through the unit
                                        // converter. Example with 12 bits, limits 0 and 3000, and
                                        // raw 1024: 750.18 before conversion.
                                        IN5Value = this._motionController.UnitsConverter.accelerationNativeToUser(iIN5NegValueSpeed + (IN5ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN5.ADCBits) - 1.0) * (iIN5PosValueSpeed - iIN5NegValueSpeed)), "rpm/s");
                                    }
                                    else if (iIN5ControlMode == 1)        //1 : Bornes +/- tension d'entrée
                                    {
                                        // Mode 1 reads the same raw object and ADC width as mode
                                        // 0; only the doubled slope and the clamp differ.
                                        IN5ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageModeMCObject);
                                        uint IN5ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageModeMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN5 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2u);

                                        // Mode 1 doubles the slope, so the positive limit is
                                        // reached at half scale, and the clamp below keeps the
                                        // result between the limits. Example with 10 bits and
                                        // limits 0 and 1000: raw 256 gives 500.49, while raw 767
                                        // gives 1499.5, which is clamped to 1000.
                                        IN5Value = _motionController.UnitsConverter.accelerationNativeToUser(iIN5NegValueSpeed + 2.0 * (IN5ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN5.ADCBits) - 1) * (iIN5PosValueSpeed - iIN5NegValueSpeed)), "rpm/s");

                                        // The upper and lower bounds are chosen by which limit is
                                        // larger, because the limits may be given in either order.
                                        // When the limits are equal, the else branch applies and
                                        // the result equals that limit.
                                        if (iIN5PosValueSpeed > iIN5NegValueSpeed)
                                        {
                                            // The unclamped value was already written through the
                                            // property, so IN5Value raises two PropertyChanged
                                            // events in this sample, the first with the unclamped
                                            // number.
                                            IN5Value = Math.Max(Math.Min((double)IN5Value, _motionController.UnitsConverter.accelerationNativeToUser(iIN5PosValueSpeed, "rpm/s")), _motionController.UnitsConverter.accelerationNativeToUser(iIN5NegValueSpeed, "rpm/s"));
                                        }
                                        else
                                        {
                                            IN5Value = Math.Max(Math.Min((double)IN5Value, _motionController.UnitsConverter.accelerationNativeToUser(iIN5NegValueSpeed, "rpm/s")), _motionController.UnitsConverter.accelerationNativeToUser(iIN5PosValueSpeed, "rpm/s"));
                                        }
                                    }
                                    else if (iIN5ControlMode == 2)        //2 : 10V = 100%
                                    {
                                        // Mode 2 ignores the ADC width; only the two 16-bit values
                                        // read here decide the fraction.
                                        IN6ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlVoltageMCObject);
                                        IN6ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlVoltageModeMCObject);

                                        // Mode 2 uses the ratio of two 16-bit values at 0x2A0A
                                        // (subindex 3 over subindex 2) as the fraction of the
                                        // range. Example: 5000/10000 = 0.5 lands midway between
                                        // the limits. A zero divisor gives Infinity, or NaN when
                                        // both values are zero; double division does not throw.
                                        double dIN5CurrentPercent = (double)DataConverter.getNumericValueU16(IN6ControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(IN6ControlVoltageMCObject.Value);

                                        // A fraction above 1 or below 0 is not clamped, so the
                                        // result can fall outside the limits. Example: limits 0
                                        // and 3000 with a fraction of 0.5 give 1500 before
                                        // conversion.
                                        IN5Value = _motionController.UnitsConverter.accelerationNativeToUser(iIN5NegValueSpeed + (dIN5CurrentPercent * (iIN5PosValueSpeed - iIN5NegValueSpeed)), "rpm/s");
                                    }


                                    IN6ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlModeMCObject);
                                    // IN6 has its own control mode, so IN5 and IN6 can use
                                    // different formulas in the same sample.
                                    int iIN6ControlMode = DataConverter.getNumericValue32(IN6ControlModeMCObject.Value);

                                    IN6PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueSpeedMCObject);
                                    int iIN6PosValueSpeed = DataConverter.getNumericValue32(IN6PosValueSpeedMCObject.Value);

                                    IN6NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6NegValueSpeedMCObject);
                                    int iIN6NegValueSpeed = DataConverter.getNumericValue32(IN6NegValueSpeedMCObject.Value);

                                    // The IN6 raw reading always comes from
                                    // IN5ControlVoltageMCObject (0x2A03, subindex 1) with the ADC
                                    // width of analog input 1u. IN5 instead reads 0x2A03 subindex
                                    // 2 with analog input 2u.
                                    if (iIN6ControlMode == 0)
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        // Example with 10 bits, limits −1000 and 1000, and raw
                                        // 256: 256/1023 × 2000 = 500.49, giving −499.51 before
                                        // conversion. As with IN5 mode 0, there is no clamp.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + ((double)IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");
                                    }
                                    else if (iIN6ControlMode == 1)        //1 : Bornes +/- tension d'entrée
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        // Example with 10 bits and limits −1000 and 1000: raw 256
                                        // gives 0.98, while raw 767 gives 1999, which the clamp
                                        // below cuts to the converted 1000.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + 2 * ((double)IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");

                                        if (iIN6PosValueSpeed > iIN6NegValueSpeed)
                                        {
                                            // Same ordering rule as for IN5: the larger native
                                            // limit becomes the upper bound, and equal limits make
                                            // the result that limit.
                                            IN6Value = Math.Max(Math.Min((double)IN6Value, _motionController.UnitsConverter.velocityNativeToUser(iIN6PosValueSpeed, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed, "rpm"));
                                        }
                                        else
                                        {
                                            IN6Value = Math.Max(Math.Min((double)IN6Value, _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(iIN6PosValueSpeed, "rpm"));
                                        }
                                    }
                                    else if (iIN6ControlMode == 2)        //2 : 10V = 100%
                                    {
                                        // The IN6 mode 2 ratio uses 0x2A0A subindex 5 over
                                        // subindex 4, not the pair used for IN5.
                                        REFOCControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageMCObject);
                                        // Both ratio objects are read before the division; the
                                        // objects used for the IN5 ratio are not reused for IN6.
                                        REFOCControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageModeMCObject);

                                        // A zero divisor yields Infinity or NaN here too, exactly
                                        // as for the IN5 ratio.
                                        double dIN6CurrentPercent = (double)DataConverter.getNumericValueU16(REFOCControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(REFOCControlVoltageMCObject.Value);

                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + (dIN6CurrentPercent * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");
                                    }

                                    // In the speed and torque functions, IN5 and IN6 are always
                                    // shown Blue, whatever their input bits hold.
                                    this.IN5Color = Colors.Blue;
                                    this.IN6Color = Colors.Blue;

                                    IN5DirectionFonctionMCObject = this._motionController.readMCObjectFromNetwork(IN5DirectionFonctionMCObject);
                                    // The direction code is read after IN5 and IN6 are computed,
                                    // so a failure here keeps the new analog values but the
                                    // previous output colours.
                                    int iIN5DirectionFonction = DataConverter.getNumericValue32(IN5DirectionFonctionMCObject.Value);

                                    // Direction function 1, 2 or 4 forces OUT1 and OUT2 to Blue
                                    // whatever the output word says. With 3, OUT2 follows bit 17
                                    // while OUT1 stays Blue. With any other value, OUT1 and OUT2
                                    // keep the colours the previous sample gave them.
                                    if (iIN5DirectionFonction == 1 || iIN5DirectionFonction == 2 || iIN5DirectionFonction == 4)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = Colors.Blue;
                                    }
                                    else if (iIN5DirectionFonction == 3)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    }

                                    // OUT3 and OUT4 always follow bits 18 and 19, independent of
                                    // the direction function.
                                    this.OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                }
                                else if (IN5Function == 4)            //IN5: Régulateur de couple
                                {
                                    // Function 4: IN5 and IN6 are both torque in whole mNm, read
                                    // from the same limit objects as the speed branch.
                                    // IsIN5Visible is not changed here and keeps its last value.
                                    IN5ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlModeMCObject);
                                    // Function 4 reuses the speed-named objects at 0x2C00 sub 0x15
                                    // to 0x17 for its torque mode and limits.
                                    int iIN5ControlMode = DataConverter.getNumericValue32(IN5ControlModeMCObject.Value);

                                    IN5PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5PosValueSpeedMCObject);
                                    int iIN5PosValueTorque = DataConverter.getNumericValue32(IN5PosValueSpeedMCObject.Value);

                                    IN5NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5NegValueSpeedMCObject);
                                    int iIN5NegValueTorque = DataConverter.getNumericValue32(IN5NegValueSpeedMCObject.Value);

                                    if (iIN5ControlMode == 0)       //0 : Tension d'entrée
                                    {
                                        IN5ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageModeMCObject);
                                        uint IN5ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageModeMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN5 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2u);

                                        // Example with 12 bits, limits 0 and 500, and raw 2048:
                                        // 2048/4095 × 500 = 250.06 before conversion; the result
                                        // is rounded to whole mNm after conversion.
                                        IN5Value = Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque + ((double)IN5ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN5.ADCBits) - 1.0) * (iIN5PosValueTorque - iIN5NegValueTorque)), "mNm"));

                                        // Snapping rule: a whole-number reading exactly one away
                                        // from the GUI minimum or maximum is shown as that bound.
                                        // Example with min 0 and max 500: 1 becomes 0, and 499 or
                                        // 501 becomes 500. The test uses exact equality, so it
                                        // depends on the Math.Round above.
                                        if (IN5GUIMinValue != null && IN5GUIMaxValue != null)
                                        {
                                            // The minimum is tested first. When max − min is 2,
                                            // the middle value snaps to the minimum. A null on
                                            // either bound skips snapping entirely.
                                            if (IN5Value == IN5GUIMinValue+1 || IN5Value == IN5GUIMinValue-1)
                                            {
                                              // Each snap is a further assignment, so IN5Value
                                              // raises one more PropertyChanged in this sample.
                                              IN5Value = IN5GUIMinValue;  
                                            }
                                            else if (IN5Value == IN5GUIMaxValue+1 || IN5Value == IN5GUIMaxValue-1)
                                            {
                                                IN5Value = IN5GUIMaxValue;
                                            }
                                        }
                                    }
                                    else if (iIN5ControlMode == 1)        //1 : Bornes +/- tension d'entrée
                                    {
                                        IN5ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageModeMCObject);
                                        uint IN5ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageModeMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN5 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2u);

                                        // The unclamped, unrounded value is published first; the
                                        // clamp below then replaces it.
                                        IN5Value = _motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque + 2 * ((double)IN5ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN5.ADCBits) - 1.0) * (iIN5PosValueTorque - iIN5NegValueTorque)), "mNm");

                                        // The limits are rounded to whole mNm before the clamp, so
                                        // a clamped value lands on a whole number. A limit of 12.5
                                        // rounds to 12, because Math.Round sends midpoints to the
                                        // even neighbour.
                                        double dIN5PosValueTorqueNumericValue = Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN5PosValueTorque, "mNm"));

                                        // Both limits are rounded the same way, so the clamp range
                                        // is whole at both ends. Example: converted limits 12.5
                                        // and 487.6 become 12 and 488.
                                        double dIN5NegValueTorqueNumericValue = Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque, "mNm"));

                                        if (iIN5PosValueTorque > iIN5NegValueTorque)
                                        {
                                            // After rounding, the value is always a whole number
                                            // between the two rounded limits, which lets the
                                            // exact-equality snapping below match.
                                            IN5Value = Math.Round(Math.Max(Math.Min((double)IN5Value, dIN5PosValueTorqueNumericValue), dIN5NegValueTorqueNumericValue));
                                        }
                                        else
                                        {
                                            IN5Value = Math.Round(Math.Max(Math.Min((double)IN5Value, dIN5NegValueTorqueNumericValue), dIN5PosValueTorqueNumericValue));
                                        }

                                        // Snapping runs after the clamp, so a clamped value can
                                        // still move to a GUI bound that lies one away from it.
                                        if (IN5GUIMinValue != null && IN5GUIMaxValue != null)
                                        {
                                            if (IN5Value == IN5GUIMinValue + 1 || IN5Value == IN5GUIMinValue - 1)
                                            {
                                                IN5Value = IN5GUIMinValue;
                                            }
                                            else if (IN5Value == IN5GUIMaxValue + 1 || IN5Value == IN5GUIMaxValue - 1)
                                            {
                                                IN5Value = IN5GUIMaxValue;
                                            }
                                        }
                                    }
                                    else if (iIN5ControlMode == 2)        //2 : 10V = 100%
                                    {
                                        // As in function 2, the IN5 ratio comes from 0x2A0A sub 3
                                        // over sub 2.
                                        IN6ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlVoltageMCObject);
                                        IN6ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlVoltageModeMCObject);

                                        double dIN5CurrentPercent = (double)DataConverter.getNumericValueU16(IN6ControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(IN6ControlVoltageMCObject.Value);

                                        // Rounded after conversion, so the snapping test below
                                        // compares whole numbers. Example: a fraction of 0.25 with
                                        // limits 0 and 400 gives 100 before conversion.
                                        IN5Value = Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque + (dIN5CurrentPercent * (iIN5PosValueTorque - iIN5NegValueTorque)), "mNm"));

                                        if (IN5GUIMinValue != null && IN5GUIMaxValue != null)
                                        {
                                            if (IN5Value == IN5GUIMinValue + 1 || IN5Value == IN5GUIMinValue - 1)
                                            {
                                                IN5Value = IN5GUIMinValue;
                                            }
                                            else if (IN5Value == IN5GUIMaxValue + 1 || IN5Value == IN5GUIMaxValue - 1)
                                            {
                                                IN5Value = IN5GUIMaxValue;
                                            }
                                        }
                                    }


                                    // IN6 in function 4 is torque as well, using the IN6 limit
                                    // pair at 0x2C00 sub 0x19 and 0x1A.
                                    IN6ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlModeMCObject);
                                    int iIN6ControlMode = DataConverter.getNumericValue32(IN6ControlModeMCObject.Value);

                                    IN6PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueSpeedMCObject);
                                    int iIN6PosValueTorque = DataConverter.getNumericValue32(IN6PosValueSpeedMCObject.Value);
                                    // iPosValueHaligheUnit holds the IN6 positive limit rounded to
                                    // whole mNm. Below, it is used only as a floor, when the
                                    // positive limit is not the larger of the two.
                                    int iPosValueHaligheUnit = (int)Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN6PosValueTorque, "mNm"), 0);

                                    IN6NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6NegValueSpeedMCObject);
                                    int iIN6NegValueTorque = DataConverter.getNumericValue32(IN6NegValueSpeedMCObject.Value);

                                    if (iIN6ControlMode == 0)
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        // IN6 mode 0 has no clamp: a raw value above full scale
                                        // can exceed the positive limit, and only snapping can
                                        // move the result.
                                        IN6Value = Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque + ((double)IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueTorque - iIN6NegValueTorque)), "mNm"));

                                        if (IN6GUIMinValue != null && IN6GUIMaxValue != null)
                                        {
                                            if (IN6Value == IN6GUIMinValue + 1 || IN6Value == IN6GUIMinValue - 1)
                                            {
                                                IN6Value = IN6GUIMinValue;
                                            }
                                            else if (IN6Value == IN6GUIMaxValue + 1 || IN6Value == IN6GUIMaxValue - 1)
                                            {
                                                IN6Value = IN6GUIMaxValue;
                                            }
                                        }
                                    }
                                    else if (iIN6ControlMode == 1)
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        // Published unclamped and unrounded first, then replaced
                                        // by the clamped, rounded value below.
                                        IN6Value = _motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque + 2 * ((double)IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueTorque - iIN6NegValueTorque)), "mNm");

                                        if (iIN6PosValueTorque > iIN6NegValueTorque)
                                        {
                                            // Unlike IN5 in this function, the clamp uses the
                                            // exact converted limits and rounds afterwards, so a
                                            // limit of 12.5 still yields 12 at the bound.
                                            IN6Value = Math.Round(Math.Max(Math.Min((double)IN6Value, _motionController.UnitsConverter.torqueNativeToUser(iIN6PosValueTorque, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque, "mNm")));
                                        }
                                        else
                                        {
                                            IN6Value = Math.Round(Math.Max(Math.Min((double)IN6Value, _motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(iIN6PosValueTorque, "mNm")));

                                            if (IN6Value < iPosValueHaligheUnit)
                                            {
                                                IN6Value = iPosValueHaligheUnit;
                                            }
                                        }

                                        if (IN6GUIMinValue != null && IN6GUIMaxValue != null)
                                        {
                                            if (IN6Value == IN6GUIMinValue + 1 || IN6Value == IN6GUIMinValue - 1)
                                            {
                                                IN6Value = IN6GUIMinValue;
                                            }
                                            else if (IN6Value == IN6GUIMaxValue + 1 || IN6Value == IN6GUIMaxValue - 1)
                                            {
                                                IN6Value = IN6GUIMaxValue;
                                            }
                                        }
                                    }
                                    else if (iIN6ControlMode == 2)
                                    {
                                        REFOCControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageMCObject);
                                        REFOCControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageModeMCObject);

                                        double dIN6CurrentPercent = (double)DataConverter.getNumericValueU16(REFOCControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(REFOCControlVoltageMCObject.Value);

                                        IN6Value = Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque + (dIN6CurrentPercent * (iIN6PosValueTorque - iIN6NegValueTorque)), "mNm"));

                                        if (IN6GUIMinValue != null && IN6GUIMaxValue != null)
                                        {
                                            if (IN6Value == IN6GUIMinValue + 1 || IN6Value == IN6GUIMinValue - 1)
                                            {
                                                IN6Value = IN6GUIMinValue;
                                            }
                                            else if (IN6Value == IN6GUIMaxValue + 1 || IN6Value == IN6GUIMaxValue - 1)
                                            {
                                                IN6Value = IN6GUIMaxValue;
                                            }
                                        }
                                    }

                                    this.IN5Color = Colors.Blue;
                                    this.IN6Color = Colors.Blue;

                                    IN5DirectionFonctionMCObject = this._motionController.readMCObjectFromNetwork(IN5DirectionFonctionMCObject);
                                    // The direction handling below is the same as in functions 2,
                                    // 5, 7 and 8.
                                    int iIN5DirectionFonction = DataConverter.getNumericValue32(IN5DirectionFonctionMCObject.Value);

                                    if (iIN5DirectionFonction == 1 || iIN5DirectionFonction == 2 || iIN5DirectionFonction == 4)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = Colors.Blue;
                                    }
                                    else if (iIN5DirectionFonction == 3)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    }

                                    this.OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                }
                                else if (IN5Function == 5)
                                {
                                    // Function 5: IN5 is scaled as torque in whole mNm with
                                    // snapping, and IN6 as speed in rpm without snapping.
                                    this.IsIN5Visible = true;

                                    // Function 5 reads the same IN5 mode and limit objects as
                                    // function 4 and also treats them as torque.
                                    IN5ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlModeMCObject);
                                    int iIN5ControlMode = DataConverter.getNumericValue32(IN5ControlModeMCObject.Value);

                                    IN5PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5PosValueSpeedMCObject);
                                    int iIN5PosValueTorque = DataConverter.getNumericValue32(IN5PosValueSpeedMCObject.Value);

                                    IN5NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5NegValueSpeedMCObject);
                                    int iIN5NegValueTorque = DataConverter.getNumericValue32(IN5NegValueSpeedMCObject.Value);

                                    if (iIN5ControlMode == 0)       //0 : Tension d'entrée
                                    {
                                        IN5ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageModeMCObject);
                                        uint IN5ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageModeMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN5 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2u);

                                        IN5Value = Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque + ((double)IN5ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN5.ADCBits) - 1.0) * (iIN5PosValueTorque - iIN5NegValueTorque)), "mNm"));

                                        if (IN5GUIMinValue != null && IN5GUIMaxValue != null)
                                        {
                                            if (IN5Value == IN5GUIMinValue + 1 || IN5Value == IN5GUIMinValue - 1)
                                            {
                                                IN5Value = IN5GUIMinValue;
                                            }
                                            else if (IN5Value == IN5GUIMaxValue + 1 || IN5Value == IN5GUIMaxValue - 1)
                                            {
                                                IN5Value = IN5GUIMaxValue;
                                            }
                                        }
                                    }
                                    else if (iIN5ControlMode == 1)        //1 : Bornes +/- tension d'entrée
                                    {
                                        IN5ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageModeMCObject);
                                        uint IN5ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageModeMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN5 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2u);

                                        IN5Value = _motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque + 2 * ((double)IN5ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN5.ADCBits) - 1.0) * (iIN5PosValueTorque - iIN5NegValueTorque)), "mNm");

                                        if (iIN5PosValueTorque > iIN5NegValueTorque)
                                        {
                                            // Clamps to the exact converted limits and rounds
                                            // afterwards, where function 4 rounds the limits
                                            // first. Example: limits 12.5 and 100 with a value of
                                            // 5 give 12.5, rounded to 12.
                                            IN5Value = Math.Round(Math.Max(Math.Min((double)IN5Value, _motionController.UnitsConverter.torqueNativeToUser(iIN5PosValueTorque, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque, "mNm")));
                                        }
                                        else
                                        {
                                            IN5Value = Math.Round(Math.Max(Math.Min((double)IN5Value, _motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(iIN5PosValueTorque, "mNm")));
                                        }

                                        if (IN5GUIMinValue != null && IN5GUIMaxValue != null)
                                        {
                                            if (IN5Value == IN5GUIMinValue + 1 || IN5Value == IN5GUIMinValue - 1)
                                            {
                                                IN5Value = IN5GUIMinValue;
                                            }
                                            else if (IN5Value == IN5GUIMaxValue + 1 || IN5Value == IN5GUIMaxValue - 1)
                                            {
                                                IN5Value = IN5GUIMaxValue;
                                            }
                                        }
                                    }
                                    else if (iIN5ControlMode == 2)        //2 : 10V = 100%
                                    {
                                        IN6ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlVoltageMCObject);
                                        IN6ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlVoltageModeMCObject);

                                        double dIN5CurrentPercent = (double)DataConverter.getNumericValueU16(IN6ControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(IN6ControlVoltageMCObject.Value);

                                        IN5Value = Math.Round(_motionController.UnitsConverter.torqueNativeToUser(iIN5NegValueTorque + (dIN5CurrentPercent * (iIN5PosValueTorque - iIN5NegValueTorque)), "mNm"));

                                        if (IN5GUIMinValue != null && IN5GUIMaxValue != null)
                                        {
                                            if (IN5Value == IN5GUIMinValue + 1 || IN5Value == IN5GUIMinValue - 1)
                                            {
                                                IN5Value = IN5GUIMinValue;
                                            }
                                            else if (IN5Value == IN5GUIMaxValue + 1 || IN5Value == IN5GUIMaxValue - 1)
                                            {
                                                IN5Value = IN5GUIMaxValue;
                                            }
                                        }
                                    }


                                    // From here on, IN6 is handled as in function 2: a speed in
                                    // rpm with no rounding or snapping.
                                    IN6ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlModeMCObject);
                                    int iIN6ControlMode = DataConverter.getNumericValue32(IN6ControlModeMCObject.Value);

                                    IN6PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueSpeedMCObject);
                                    int iIN6PosValueSpeed = DataConverter.getNumericValue32(IN6PosValueSpeedMCObject.Value);

                                    IN6NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6NegValueSpeedMCObject);
                                    int iIN6NegValueSpeed = DataConverter.getNumericValue32(IN6NegValueSpeedMCObject.Value);

                                    if (iIN6ControlMode == 0)
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + ((double)IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");
                                    }
                                    else if (iIN6ControlMode == 1)        //1 : Bornes +/- tension d'entrée
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + 2 * ((double)IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");

                                        if (iIN6PosValueSpeed > iIN6NegValueSpeed)
                                        {
                                            IN6Value = Math.Max(Math.Min((double)IN6Value, _motionController.UnitsConverter.velocityNativeToUser(iIN6PosValueSpeed, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed, "rpm"));
                                        }
                                        else
                                        {
                                            IN6Value = Math.Max(Math.Min((double)IN6Value, _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(iIN6PosValueSpeed, "rpm"));
                                        }
                                    }
                                    else if (iIN6ControlMode == 2)        //2 : 10V = 100%
                                    {
                                        REFOCControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageMCObject);
                                        REFOCControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageModeMCObject);

                                        double dIN6CurrentPercent = (double)DataConverter.getNumericValueU16(REFOCControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(REFOCControlVoltageMCObject.Value);

                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + (dIN6CurrentPercent * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");
                                    }

                                    this.IN5Color = Colors.Blue;
                                    this.IN6Color = Colors.Blue;

                                    IN5DirectionFonctionMCObject = this._motionController.readMCObjectFromNetwork(IN5DirectionFonctionMCObject);
                                    int iIN5DirectionFonction = DataConverter.getNumericValue32(IN5DirectionFonctionMCObject.Value);

                                    if (iIN5DirectionFonction == 1 || iIN5DirectionFonction == 2 || iIN5DirectionFonction == 4)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = Colors.Blue;
                                    }
                                    else if (iIN5DirectionFonction == 3)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    }

                                    this.OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                }
                                else if (IN5Function == 6)
                                {
                                    // Function 6: both inputs are derived from the resolution
                                    // values below rather than from the analog scaling formulas.
                                    // The control-mode and limit objects are read here, but their
                                    // values do not enter the result.
                                    IN6FonctionMCObject = this._motionController.readMCObjectFromNetwork(IN6FonctionMCObject);
                                    // Read as signed 32-bit from 0x607D sub 2 and used as the
                                    // minuend of the resolution difference.
                                    int iExternalRevolutionDivider = DataConverter.getNumericValue32(IN6FonctionMCObject.Value);

                                    IN5IN6FonctionMCObject = this._motionController.readMCObjectFromNetwork(IN5IN6FonctionMCObject);
                                    // Read from 0x607D sub 1 and subtracted from the divider.
                                    int iExternalRevolutionMultiplier = DataConverter.getNumericValue32(IN5IN6FonctionMCObject.Value);

                                    IN5PosValueTorqueMCObject = this._motionController.readMCObjectFromNetwork(IN5PosValueTorqueMCObject);
                                    // Signed 32-bit cap on the resolution; the comparison below
                                    // shows how a negative value behaves.
                                    int iResolutionEncoder = DataConverter.getNumericValue32(IN5PosValueTorqueMCObject.Value);

                                    IN5NegValueTorqueMCObject = this._motionController.readMCObjectFromNetwork(IN5NegValueTorqueMCObject);
                                    // The value read here is used as an exponent of 2. A reading
                                    // of 3 gives 8, so the CW share is 1/8 and the CCW share is
                                    // 7/8. A reading of 0 gives 1, so CW takes the whole range and
                                    // CCW becomes zero.
                                    double iResolutionEncoderExtern = Math.Pow(2, Convert.ToDouble(DataConverter.getNumericValue32(IN5NegValueTorqueMCObject.Value)));

                                    IN6PosValueTorqueMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueTorqueMCObject);

                                    // The divider-minus-multiplier difference is computed as int
                                    // and cast unchecked to UInt32, so negative results wrap
                                    // around. Example: 5 − 3 gives 2, while 3 − 5 = −2 becomes
                                    // 0xFFFFFFFE and 1 − 5 = −4 becomes 4294967292.
                                    UInt32 iENC5ResolutionCalcul = (UInt32)(iExternalRevolutionDivider - iExternalRevolutionMultiplier);

                                    // Only the wrapped value of exactly −2 is forced to zero.
                                    // Every other result, wrapped or not, goes through the
                                    // comparison below. For a non-negative iResolutionEncoder that
                                    // keeps the smaller of the two, so 4294967292 is replaced by
                                    // the encoder resolution.
                                    if (iENC5ResolutionCalcul == 0xFFFFFFFE)
                                    {
                                        // A difference of exactly −2 therefore shows zero for both
                                        // inputs, since both factors become zero.
                                        iENC5ResolutionCalcul = 0;
                                    }
                                    else
                                    {
                                        // The int and the uint are compared as long values, so a
                                        // negative iResolutionEncoder is always the smaller and
                                        // then wraps in the cast below. Example: −1 becomes
                                        // 4294967295.
                                        if (iResolutionEncoder < iENC5ResolutionCalcul)
                                        {
                                            iENC5ResolutionCalcul = (uint)iResolutionEncoder;
                                        }
                                    }

                                    // Function 6 always divides by 1023. Functions 9 and 10 choose
                                    // between 1023 and 4095 from a controller object, so the same
                                    // raw reading can scale differently in the two branches.
                                    double dENC5ResolutionCalcul = 1023.0;
                                    // The CW and CCW factors split iENC5ResolutionCalcul / 1023
                                    // into a 1/2^n share and a (2^n − 1)/2^n share, where 2^n is
                                    // iResolutionEncoderExtern. Example: with a value of 600 and n
                                    // = 2, CW ≈ 0.1466 and CCW ≈ 0.4399 per raw count. The two
                                    // factors always add up to 600/1023 ≈ 0.5865.
                                    double dENC5ResolutionCalculCW = (((double)iENC5ResolutionCalcul) * (1.0 / iResolutionEncoderExtern)) / dENC5ResolutionCalcul;
                                    // A negative exponent makes 2^n smaller than 1, for example
                                    // 0.5 for −1; the CW factor then doubles the resolution share
                                    // and the CCW factor turns negative.
                                    double dENC5ResolutionCalculCCW = (((double)iENC5ResolutionCalcul) * ((iResolutionEncoderExtern - 1.0) / iResolutionEncoderExtern)) / dENC5ResolutionCalcul;

                                    IN5ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlModeMCObject);
                                    IN5PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5PosValueSpeedMCObject);
                                    IN5NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5NegValueSpeedMCObject);

                                    IN5ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageModeMCObject);
                                    // Raw IN5 reading from 0x2A03 sub 2, read unsigned.
                                    uint iIN5Value = DataConverter.getNumericValueU32(IN5ControlVoltageModeMCObject.Value);

                                    // IN5 is scaled with the CCW factor and IN6 further down with
                                    // the CW factor. Exchanging the factors exchanges which input
                                    // shows the larger share. Example with the factors above and a
                                    // raw 1000 on both: IN5 shows 439 and IN6 shows 146.
                                    double IN5CalculCCW = Convert.ToDouble(iIN5Value) * dENC5ResolutionCalculCCW;

                                    // The int cast truncates toward zero before the sign is
                                    // applied, so 439.9 becomes 439, or −439 when
                                    // IsClockwiseDirection is true. IN5 and IN6 always flip sign
                                    // together.
                                    IN5Value = (int)IN5CalculCCW * (IsClockwiseDirection ? -1 : 1);

                                    IN6ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlModeMCObject);
                                    IN6PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueSpeedMCObject);
                                    IN6NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6NegValueSpeedMCObject);

                                    IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                    // Raw IN6 reading from 0x2A03 sub 1, read unsigned.
                                    uint iIN6Value = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);

                                    double IN6CalculCW = Convert.ToDouble(iIN6Value) * dENC5ResolutionCalculCW;

                                    // The same truncation and sign rule as IN5 applies here. A CW
                                    // product of 146.6 becomes 146, or −146 in the clockwise
                                    // direction.
                                    IN6Value = (int)IN6CalculCW * (IsClockwiseDirection ? -1 : 1);
                                    //Indication des Inputs utilisés
                                    this.IN5Color = (inputsValues & 0x100000) == 0 ? Colors.Blue : Colors.Green;
                                    // Among the function branches, only function 6 colours IN6
                                    // from bit 21; functions 9 and 10 force both inputs Blue.
                                    this.IN6Color = (inputsValues & 0x200000) == 0 ? Colors.Blue : Colors.Green;

                                    // Both values were just assigned whole numbers, so the sum is
                                    // always computed in this branch.
                                    if (IN5Value != null && IN6Value != null)
                                    {
                                        // The sum of the two truncated whole numbers, so it is
                                        // also whole. Example: 439 + 146 = 585, or −585 in the
                                        // clockwise direction.
                                        IN5IN6Result = IN5Value + IN6Value;
                                    }

                                    // In this function all four outputs follow bits 16 to 19,
                                    // independent of the direction function.
                                    this.OUT1Color = (outputsValues & 0x10000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                }
                                else if (IN5Function == 7)
                                {
                                    // Function 7 computes only IN6Value, as a speed. IN5Value is
                                    // left as the last branch set it.
                                    IsIN5Visible = false;

                                    IN6ControlModeMCObject = _motionController.readMCObjectFromNetwork(IN6ControlModeMCObject);
                                    // Only the IN6 mode is read in function 7; the IN5 mode and
                                    // limits are not touched.
                                    int iIN6ControlMode = DataConverter.getNumericValue32(IN6ControlModeMCObject.Value);

                                    IN6PosValueSpeedMCObject = _motionController.readMCObjectFromNetwork(IN6PosValueSpeedMCObject);
                                    int iIN6PosValueSpeed = DataConverter.getNumericValue32(IN6PosValueSpeedMCObject.Value);

                                    IN6NegValueSpeedMCObject = _motionController.readMCObjectFromNetwork(IN6NegValueSpeedMCObject);
                                    int iIN6NegValueSpeed = DataConverter.getNumericValue32(IN6NegValueSpeedMCObject.Value);

                                    if (iIN6ControlMode == 0)               // 0 : Tension d'entrée
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        UInt32 IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        // Same formula as IN6 mode 0 in functions 2 and 5, with
                                        // the same absence of a clamp.
                                        IN6Value = this._motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + ((double)IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");
                                    }
                                    else if (iIN6ControlMode == 1)          // 1 : Bornes +/- tension d'entrée
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        UInt32 IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        // Same doubled slope as in the other branches; the clamp
                                        // below keeps the result within the converted limits.
                                        IN6Value = this._motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + 2 * ((IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0)) * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");

                                        if (iIN6PosValueSpeed > iIN6NegValueSpeed)
                                        {
                                            IN6Value = Math.Max(Math.Min((double)IN6Value, this._motionController.UnitsConverter.velocityNativeToUser(iIN6PosValueSpeed, "rpm")), this._motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed, "rpm"));
                                        }
                                        else
                                        {
                                            IN6Value = Math.Max(Math.Min((double)IN6Value, this._motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed, "rpm")), this._motionController.UnitsConverter.velocityNativeToUser(iIN6PosValueSpeed, "rpm"));
                                        }
                                    }
                                    else if (iIN6ControlMode == 2)          // 2 : 10V = 100%
                                    {
                                        REFOCControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageMCObject);
                                        REFOCControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageModeMCObject);

                                        // The ratio uses 0x2A0A sub 5 over sub 4, as for IN6 in
                                        // the other branches.
                                        double dIN6Frequence = (double)DataConverter.getNumericValueU16(REFOCControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(REFOCControlVoltageMCObject.Value);

                                        IN6Value = this._motionController.UnitsConverter.velocityNativeToUser(iIN6NegValueSpeed + (dIN6Frequence * (iIN6PosValueSpeed - iIN6NegValueSpeed)), "rpm");
                                    }

                                    // IN5 follows bit 20, while IN6 is always Blue in this
                                    // function.
                                    this.IN5Color = (inputsValues & 0x100000) == 0 ? Colors.Blue : Colors.Green;
                                    // IN6 stays Blue whatever bit 21 holds.
                                    this.IN6Color = Colors.Blue;

                                    IN5DirectionFonctionMCObject = this._motionController.readMCObjectFromNetwork(IN5DirectionFonctionMCObject);
                                    int iIN5DirectionFunction = DataConverter.getNumericValue32(IN5DirectionFonctionMCObject.Value);

                                    if (iIN5DirectionFunction == 1 || iIN5DirectionFunction == 2 || iIN5DirectionFunction == 4)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = Colors.Blue;
                                    }
                                    else if (iIN5DirectionFunction == 3)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    }

                                    this.OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                }
                                else if (IN5Function == 8)
                                {
                                    // Function 8: IN6 is torque in whole mNm with snapping.
                                    // IsIN5Visible and IN5Value are not touched and keep their
                                    // last values.
                                    IN6ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlModeMCObject);
                                    // Function 8 reads the IN6 mode and the IN6 limit pair as
                                    // torque, as function 4 does for IN6.
                                    int iIN6ControlMode = DataConverter.getNumericValue32(IN6ControlModeMCObject.Value);

                                    IN6PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueSpeedMCObject);
                                    int iIN6PosValueTorque = DataConverter.getNumericValue32(IN6PosValueSpeedMCObject.Value);

                                    IN6NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6NegValueSpeedMCObject);
                                    int iIN6NegValueTorque = DataConverter.getNumericValue32(IN6NegValueSpeedMCObject.Value);

                                    if (iIN6ControlMode == 0)               // 0 : Tension d'entrée
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        UInt32 IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        IN6Value = Math.Round(this._motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque + ((double)IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueTorque - iIN6NegValueTorque)), "mNm"));

                                        if (IN6GUIMinValue != null && IN6GUIMaxValue != null)
                                        {
                                            if (IN6Value == IN6GUIMinValue + 1 || IN6Value == IN6GUIMinValue - 1)
                                            {
                                                IN6Value = IN6GUIMinValue;
                                            }
                                            else if (IN6Value == IN6GUIMaxValue + 1 || IN6Value == IN6GUIMaxValue - 1)
                                            {
                                                IN6Value = IN6GUIMaxValue;
                                            }
                                        }
                                    }
                                    else if (iIN6ControlMode == 1)          // 1 : Bornes +/- tension d'entrée
                                    {
                                        IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                        UInt32 IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                        MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                        // Published unclamped first; the next assignment clamps
                                        // and rounds.
                                        IN6Value = this._motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque + 2 * ((IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0)) * (iIN6PosValueTorque - iIN6NegValueTorque)), "mNm");

                                        if (iIN6PosValueTorque > iIN6NegValueTorque)
                                        {
                                            IN6Value = Math.Round(Math.Max(Math.Min((double)IN6Value, this._motionController.UnitsConverter.torqueNativeToUser(iIN6PosValueTorque, "mNm")), this._motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque, "mNm")));
                                        }
                                        else
                                        {
                                            IN6Value = Math.Round(Math.Max(Math.Min((double)IN6Value, this._motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque, "mNm")), this._motionController.UnitsConverter.torqueNativeToUser(iIN6PosValueTorque, "mNm")));
                                        }

                                        if (IN6GUIMinValue != null && IN6GUIMaxValue != null)
                                        {
                                            if (IN6Value == IN6GUIMinValue + 1 || IN6Value == IN6GUIMinValue - 1)
                                            {
                                                IN6Value = IN6GUIMinValue;
                                            }
                                            else if (IN6Value == IN6GUIMaxValue + 1 || IN6Value == IN6GUIMaxValue - 1)
                                            {
                                                IN6Value = IN6GUIMaxValue;
                                            }
                                        }
                                    }
                                    else if (iIN6ControlMode == 2)          // 2 : 10V = 100%
                                    {
                                        REFOCControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageMCObject);
                                        REFOCControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageModeMCObject);

                                        double dIN6Frequence = (double)DataConverter.getNumericValueU16(REFOCControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(REFOCControlVoltageMCObject.Value);

                                        // Rounded to whole mNm so that the snapping below can
                                        // match exactly.
                                        IN6Value = Math.Round(this._motionController.UnitsConverter.torqueNativeToUser(iIN6NegValueTorque + (dIN6Frequence * (iIN6PosValueTorque - iIN6NegValueTorque)), "mNm"));

                                        if (IN6GUIMinValue != null && IN6GUIMaxValue != null)
                                        {
                                            if (IN6Value == IN6GUIMinValue + 1 || IN6Value == IN6GUIMinValue - 1)
                                            {
                                                IN6Value = IN6GUIMinValue;
                                            }
                                            else if (IN6Value == IN6GUIMaxValue + 1 || IN6Value == IN6GUIMaxValue - 1)
                                            {
                                                IN6Value = IN6GUIMaxValue;
                                            }
                                        }
                                    }

                                    // IN5's colour follows bit 20 even though function 8 does not
                                    // compute IN5Value.
                                    this.IN5Color = (inputsValues & 0x100000) == 0 ? Colors.Blue : Colors.Green;
                                    this.IN6Color = Colors.Blue;

                                    IN5DirectionFonctionMCObject = this._motionController.readMCObjectFromNetwork(IN5DirectionFonctionMCObject);
                                    int iIN5DirectionFonction = DataConverter.getNumericValue32(IN5DirectionFonctionMCObject.Value);

                                    if (iIN5DirectionFonction == 1 || iIN5DirectionFonction == 2 || iIN5DirectionFonction == 4)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = Colors.Blue;
                                    }
                                    else if (iIN5DirectionFonction == 3)
                                    {
                                        this.OUT1Color = Colors.Blue;
                                        this.OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    }

                                    this.OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                }
                                else if (IN5Function == 9 || IN5Function == 10)
                                {
                                    // The code treats functions 9 and 10 identically; IN5 is shown
                                    // and given a value in both.
                                    this.IsIN5Visible = true;
                                    // This is the only place that sets IsIN5IN6ResultVisible. It
                                    // is set without a change notification.
                                    this.IsIN5IN6ResultVisible = true;

                                    IN6FonctionMCObject = this._motionController.readMCObjectFromNetwork(IN6FonctionMCObject);
                                    // The resolution steps repeat those of function 6, apart from
                                    // the divisor chosen below.
                                    int iExternalRevolutionDivider = DataConverter.getNumericValue32(IN6FonctionMCObject.Value);

                                    IN5IN6FonctionMCObject = this._motionController.readMCObjectFromNetwork(IN5IN6FonctionMCObject);
                                    int iExternalRevolutionMultiplier = DataConverter.getNumericValue32(IN5IN6FonctionMCObject.Value);

                                    IN5PosValueTorqueMCObject = this._motionController.readMCObjectFromNetwork(IN5PosValueTorqueMCObject);
                                    int iResolutionEncoder = DataConverter.getNumericValue32(IN5PosValueTorqueMCObject.Value);

                                    IN5NegValueTorqueMCObject = this._motionController.readMCObjectFromNetwork(IN5NegValueTorqueMCObject);
                                    double iResolutionEncoderExtern = Math.Pow(2, Convert.ToDouble(DataConverter.getNumericValue32(IN5NegValueTorqueMCObject.Value)));

                                    IN6PosValueTorqueMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueTorqueMCObject);

                                    // Same unchecked wrap as in function 6: 3 − 5 becomes
                                    // 0xFFFFFFFE and is then forced to zero.
                                    UInt32 iENCResolutionCalcul = (UInt32)(iExternalRevolutionDivider - iExternalRevolutionMultiplier);

                                    if (iENCResolutionCalcul == 0xFFFFFFFE)
                                    {
                                        iENCResolutionCalcul = 0;
                                    }
                                    else
                                    {
                                        // The int and uint compare as long, so a negative encoder
                                        // resolution is always smaller and wraps when cast.
                                        if (iResolutionEncoder < iENCResolutionCalcul)
                                        {
                                            iENCResolutionCalcul = (uint)iResolutionEncoder;
                                        }
                                    }

                                    // This object is looked up by index and read again on every
                                    // sample taken in this branch. The objects used elsewhere are
                                    // fetched only once before the loop.
                                    MCManager.Models.MCObject objMCConfigMaxRPMObj = this._motionController.getObjectByIndex("0x1018", "0x02");
                                    // The lookup and read run at every sample of functions 9 and
                                    // 10, adding one network read compared with function 6.
                                    objMCConfigMaxRPMObj = this._motionController.readMCObjectFromNetwork(objMCConfigMaxRPMObj);
                                    double dENCResolutionCalcul;
                                    // The divisor is 1023 only when this object reads exactly
                                    // 14402; any other value, including zero, selects 4095.
                                    if (DataConverter.getNumericValueU32(objMCConfigMaxRPMObj.Value) == 14402)
                                    {
                                        // A reading of 14402 gives the same divisor as function 6,
                                        // so both branches then show the same numbers for the same
                                        // inputs.
                                        dENCResolutionCalcul = 1023;
                                    }
                                    else
                                    {
                                        // Any other reading divides by 4095, so the same raw value
                                        // shows about a quarter of the function 6 result:
                                        // 1023/4095 ≈ 0.2498.
                                        dENCResolutionCalcul = 4095;     
                                    }
                                    // Example with the 4095 divisor: a value of 600 with n = 2
                                    // gives CW ≈ 0.0366 and CCW ≈ 0.1099 per raw count, a quarter
                                    // of what the 1023 divisor yields.
                                    double dENCResolutionCalculCW = (((double)iENCResolutionCalcul) * (1.0 / iResolutionEncoderExtern)) / dENCResolutionCalcul;
                                    double dENCResolutionCalculCCW = (((double)iENCResolutionCalcul) * ((iResolutionEncoderExtern - 1.0) / iResolutionEncoderExtern)) / dENCResolutionCalcul;

                                    IN5ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlModeMCObject);
                                    IN5PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5PosValueSpeedMCObject);
                                    IN5NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5NegValueSpeedMCObject);

                                    IN5ControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageModeMCObject);
                                    // Raw IN5 from 0x2A03 sub 2, read unsigned, as in function 6.
                                    uint iIN5Value = DataConverter.getNumericValueU32(IN5ControlVoltageModeMCObject.Value);

                                    // Example with the 4095 divisor, CCW factor 0.1099 and raw
                                    // 1000: 109.89 before truncation, so IN5 shows 109.
                                    double IN5CalculCCW = (Convert.ToDouble(iIN5Value) * dENCResolutionCalculCCW);

                                    // The cast truncates toward zero before the sign is applied.
                                    // IN5 and IN6 always carry the same sign, taken from
                                    // IsClockwiseDirection.
                                    IN5Value = (int)IN5CalculCCW * (IsClockwiseDirection ? -1 : 1);

                                    IN6ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlModeMCObject);
                                    IN6PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueSpeedMCObject);
                                    IN6NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6NegValueSpeedMCObject);

                                    IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                    uint iIN6Value = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);

                                    double IN6CalculCW = (Convert.ToDouble(iIN6Value) * dENCResolutionCalculCW);

                                    // Example with CW factor 0.0366 and raw 1000: 36.63 truncates
                                    // to 36, or −36 in the clockwise direction.
                                    IN6Value = (int)IN6CalculCW * (IsClockwiseDirection ? -1 : 1);

                                    // Unlike function 6, both inputs are Blue whatever bits 20 and
                                    // 21 hold.
                                    this.IN5Color = Colors.Blue;
                                    this.IN6Color = Colors.Blue;

                                    if (IN5Value != null && IN6Value != null)
                                    {
                                        // Example: with IsClockwiseDirection true, −439 and −146
                                        // give −585.
                                        IN5IN6Result = IN5Value + IN6Value;
                                    }

                                    this.OUT1Color = (outputsValues & 0x10000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                }
                                else if (IN5Function == 11)
                                {
                                    // These four colours repeat the rule applied at the start of
                                    // the sample.
                                    IN1Color = (inputsValues & 0x10000) == 0 ? Colors.Blue : Colors.Green;
                                    IN2Color = (inputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    IN3Color = (inputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    IN4Color = (inputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;

                                    IN6ControlVoltageModeTorqueMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlVoltageModeTorqueMCObject);
                                    // Keeps only bit 1 (0x2) of the 16-bit value read from 0x2A02
                                    // subindex 1.
                                    UInt16 passedStatusByte = (UInt16)(DataConverter.getNumericValueU16(IN6ControlVoltageModeTorqueMCObject.Value) & 0x2);

                                    bool equipmentPassedActivated = false;
                                    // Both branches produce the same result:
                                    // equipmentPassedActivated ends up true exactly when input bit
                                    // 17 (0x20000, the IN2 bit) is clear, whatever the masked
                                    // status bit holds.
                                    if (passedStatusByte == 0x0)
                                    {
                                        if ((inputsValues & 0x20000) == 0)
                                        {
                                            equipmentPassedActivated = true;
                                        }
                                        else
                                        {
                                            equipmentPassedActivated = false;
                                        }
                                    }
                                    else
                                    {
                                        if ((inputsValues & 0x20000) == 0)
                                        {
                                            equipmentPassedActivated = true;
                                        }
                                        else
                                        {
                                            equipmentPassedActivated = false;
                                        }
                                    }

                                    // The IN6 mode and limits are read first; they are used only
                                    // when the equipment counts as activated.
                                    IN6ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN6ControlModeMCObject);
                                    int iIN6ControlMode = DataConverter.getNumericValue32(IN6ControlModeMCObject.Value);

                                    IN6PosValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6PosValueSpeedMCObject);
                                    int iIN6PosValueSpeed = DataConverter.getNumericValue32(IN6PosValueSpeedMCObject.Value);

                                    IN6NegValueSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6NegValueSpeedMCObject);
                                    int iIN6NegValueSpeed = DataConverter.getNumericValue32(IN6NegValueSpeedMCObject.Value);

                                    IN5ControlModeMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlModeMCObject);
                                    // The IN5 mode is read too; it picks the IN6 formula when the
                                    // equipment is not activated.
                                    int iIN5ControlMode = DataConverter.getNumericValue32(IN5ControlModeMCObject.Value);

                                    // These zeros are always overwritten, because the four
                                    // selector cases below cover every combination of the two
                                    // bits.
                                    double dVolPosSpeed = 0.0;
                                    double dVolNegSpeed = 0.0;

                                    // Input bits 19 (0x80000) and 20 (0x100000) select the limit
                                    // pair. Both clear selects 0x2C00 sub 0x33/0x34; bit 19 alone
                                    // selects 0x37/0x38; bit 20 alone selects 0x3B/0x3C; both set
                                    // selects 0x3F/0x40. Every pair is read unsigned and converted
                                    // as rpm.
                                    if ((inputsValues & 0x80000) == 0 && (inputsValues & 0x100000) == 0)
                                    {
                                        // The selector bits are the same bits that colour IN4 and
                                        // IN5, so the pair in use matches those two colours.
                                        IN5VolPosSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5VolPosSpeedMCObject);
                                        dVolPosSpeed = DataConverter.getNumericValueU32(IN5VolPosSpeedMCObject.Value);
                                        dVolPosSpeed = this._motionController.UnitsConverter.velocityNativeToUser(dVolPosSpeed, "rpm");

                                        IN5VolNegativeSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN5VolNegativeSpeedMCObject);
                                        dVolNegSpeed = DataConverter.getNumericValueU32(IN5VolNegativeSpeedMCObject.Value);
                                        dVolNegSpeed = this._motionController.UnitsConverter.velocityNativeToUser(dVolNegSpeed, "rpm");
                                    }
                                    else if ((inputsValues & 0x80000) != 0 && (inputsValues & 0x100000) == 0)
                                    {
                                        IN5VolPosCurrentMCObject = this._motionController.readMCObjectFromNetwork(IN5VolPosCurrentMCObject);
                                        dVolPosSpeed = DataConverter.getNumericValueU32(IN5VolPosCurrentMCObject.Value);
                                        dVolPosSpeed = this._motionController.UnitsConverter.velocityNativeToUser(dVolPosSpeed, "rpm");

                                        IN5VolNegativeCurrentMCObject = this._motionController.readMCObjectFromNetwork(IN5VolNegativeCurrentMCObject);
                                        dVolNegSpeed = DataConverter.getNumericValueU32(IN5VolNegativeCurrentMCObject.Value);
                                        dVolNegSpeed = this._motionController.UnitsConverter.velocityNativeToUser(dVolNegSpeed, "rpm");
                                    }
                                    else if ((inputsValues & 0x80000) == 0 && (inputsValues & 0x100000) != 0)
                                    {
                                        IN6VolPosSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6VolPosSpeedMCObject);
                                        dVolPosSpeed = DataConverter.getNumericValueU32(IN6VolPosSpeedMCObject.Value);
                                        dVolPosSpeed = this._motionController.UnitsConverter.velocityNativeToUser(dVolPosSpeed, "rpm");

                                        IN6VolNegativeSpeedMCObject = this._motionController.readMCObjectFromNetwork(IN6VolNegativeSpeedMCObject);
                                        dVolNegSpeed = DataConverter.getNumericValueU32(IN6VolNegativeSpeedMCObject.Value);
                                        dVolNegSpeed = this._motionController.UnitsConverter.velocityNativeToUser(dVolNegSpeed, "rpm");
                                    }
                                    else
                                    {
                                        IN6VolPosCurrentMCObject = this._motionController.readMCObjectFromNetwork(IN6VolPosCurrentMCObject);
                                        dVolPosSpeed = DataConverter.getNumericValueU32(IN6VolPosCurrentMCObject.Value);
                                        dVolPosSpeed = this._motionController.UnitsConverter.velocityNativeToUser(dVolPosSpeed, "rpm");

                                        IN6VolNegativeCurrentMCObject = this._motionController.readMCObjectFromNetwork(IN6VolNegativeCurrentMCObject);
                                        dVolNegSpeed = DataConverter.getNumericValueU32(IN6VolNegativeCurrentMCObject.Value);
                                        dVolNegSpeed = this._motionController.UnitsConverter.velocityNativeToUser(dVolNegSpeed, "rpm");
                                    }

                                    // When activated, IN6 is scaled between the IN6 limits in
                                    // controller units with no unit conversion, and OUT1 is Blue.
                                    // Otherwise IN6 is scaled between the selected rpm pair using
                                    // the IN5 control mode, and OUT1 is Green.
                                    if (equipmentPassedActivated)
                                    {
                                        // Activated: IN6 uses the IN6 limits from 0x2C00 sub 0x19
                                        // and 0x1A in controller units, without the unit
                                        // converter.
                                        if (iIN6ControlMode == 0)
                                        {
                                            IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                            uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                            MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                            // The int cast truncates toward zero, so −3.7 becomes
                                            // −3. Modes 0 and 1 of this block therefore show whole
                                            // numbers, while mode 2 keeps two decimals.
                                            IN6Value = (int)(iIN6NegValueSpeed + IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueSpeed - iIN6NegValueSpeed));
                                        }
                                        else if (iIN6ControlMode == 1)
                                        {
                                            IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                            uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                            MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                            // Example with 10 bits, limits 0 and 1000, and raw
                                            // 767: 1499.5 truncates to 1499, and the clamp below
                                            // gives 1000.
                                            IN6Value = (int)(iIN6NegValueSpeed + 2 * (IN6ControlVoltageValue / (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) * (iIN6PosValueSpeed - iIN6NegValueSpeed)));

                                            if (iIN6PosValueSpeed > iIN6NegValueSpeed)
                                            {
                                                // The int limits are compared directly, so the
                                                // clamped value stays whole.
                                                IN6Value = (int)Math.Max(Math.Min((double)IN6Value, iIN6PosValueSpeed), iIN6NegValueSpeed);
                                            }
                                            else
                                            {
                                                IN6Value = (int)Math.Max(Math.Min((double)IN6Value, iIN6NegValueSpeed), iIN6PosValueSpeed);
                                            }
                                        }
                                        else if (iIN6ControlMode == 2)
                                        {
                                            REFOCControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageMCObject);
                                            REFOCControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageModeMCObject);

                                            double dIN6CurrentPercent = (double)DataConverter.getNumericValueU16(REFOCControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(REFOCControlVoltageMCObject.Value);

                                            // Example: a ratio of 0.25 with limits 100 and 500
                                            // gives 200.
                                            IN6Value = Math.Round(iIN6NegValueSpeed + dIN6CurrentPercent * (iIN6PosValueSpeed - iIN6NegValueSpeed), 2);
                                        }

                                        OUT1Color = Colors.Blue;
                                    }
                                    else
                                    {
                                        // Not activated: the formula is chosen by the IN5 control
                                        // mode, but the raw reading still comes from 0x2A03 sub 1
                                        // with the ADC width of analog input 1u.
                                        if (iIN5ControlMode == 0)
                                        {
                                            IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                            uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                            MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                            double dMaxRawValue = Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0;
                                            // The slope runs from dVolPosSpeed at raw 0 to
                                            // dVolNegSpeed at full scale. Example with 12 bits, 0
                                            // and 3000 rpm, and raw 2048: 1500.37 after rounding
                                            // to two decimals.
                                            double dSlope = (dVolNegSpeed - dVolPosSpeed) / dMaxRawValue;

                                            IN6Value = Math.Round(dSlope * IN6ControlVoltageValue + dVolPosSpeed, 2);
                                        }
                                        else if (iIN5ControlMode == 1)
                                        {
                                            IN5ControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(IN5ControlVoltageMCObject);
                                            uint IN6ControlVoltageValue = DataConverter.getNumericValueU32(IN5ControlVoltageMCObject.Value);
                                            MCManager.Models.IOTypeValue ioTypeIN6 = this._motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1u);

                                            double dHalfRawValue = (Math.Pow(2.0, (double)ioTypeIN6.ADCBits) - 1.0) / 2.0;
                                            // With half the full scale as the span, dVolNegSpeed
                                            // is reached at raw (2^ADCBits − 1)/2, which is 511.5
                                            // for 10 bits. The clamp below bounds anything beyond
                                            // that.
                                            double dSlope = (dVolNegSpeed - dVolPosSpeed) / dHalfRawValue;

                                            IN6Value = Math.Round(dSlope * IN6ControlVoltageValue + dVolPosSpeed, 2);

                                            if (dVolNegSpeed > dVolPosSpeed)
                                            {
                                                // Rounding to two decimals and then this int cast
                                                // leave a whole number: with 10 bits, 0 and 3000
                                                // rpm, and raw 256, 1501.47 becomes 1501.
                                                IN6Value = (int)Math.Max(Math.Min((double)IN6Value, dVolNegSpeed), dVolPosSpeed);
                                            }
                                            else
                                            {
                                                IN6Value = (int)Math.Max(Math.Min((double)IN6Value, dVolPosSpeed), dVolNegSpeed);

                                                // The int cast can fall below a fractional
                                                // dVolNegSpeed. Example: limits 3000 and 500.4 with
                                                // a value clamped to 500.4 give 500, which this
                                                // restores to 500.4.
                                                if (IN6Value < dVolNegSpeed)
                                                {
                                                    IN6Value = dVolNegSpeed;
                                                }
                                            }
                                        }
                                        else if (iIN5ControlMode == 2)
                                        {
                                            REFOCControlVoltageMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageMCObject);
                                            REFOCControlVoltageModeMCObject = this._motionController.readMCObjectFromNetwork(REFOCControlVoltageModeMCObject);

                                            double dIN6CurrentPercent = (double)DataConverter.getNumericValueU16(REFOCControlVoltageModeMCObject.Value) / (double)DataConverter.getNumericValueU16(REFOCControlVoltageMCObject.Value);

                                            // Example: a ratio of 0.25 with dVolPosSpeed 100 and
                                            // dVolNegSpeed 500 gives 200.
                                            IN6Value = Math.Round(dVolPosSpeed + dIN6CurrentPercent * (dVolNegSpeed - dVolPosSpeed), 2);
                                        }

                                        // OUT1 reflects the activation state computed above, not
                                        // the output word: Green when not activated, Blue when
                                        // activated.
                                        OUT1Color = Colors.Green;
                                    }

                                    this.IN5Color = (inputsValues & 0x100000) == 0 ? Colors.Blue : Colors.Green;
                                    this.IN6Color = Colors.Blue;

                                    IN5DirectionFonctionMCObject = this._motionController.readMCObjectFromNetwork(IN5DirectionFonctionMCObject);
                                    // Function 11 uses its own direction rule, separate from the
                                    // 1-to-4 codes of the speed and torque branches.
                                    int iIN5DirectionFonction = DataConverter.getNumericValue32(IN5DirectionFonctionMCObject.Value);

                                    // Only direction function 11 lets OUT2 follow bit 17. Any
                                    // other value forces OUT2 to Blue. OUT3 and OUT4 follow bits
                                    // 18 and 19 either way.
                                    if (iIN5DirectionFonction == 11)
                                    {
                                        OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                        OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                        OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                    }
                                    else
                                    {
                                        OUT2Color = Colors.Blue;
                                        OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                        OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                    }

                                    // IN5 stays hidden in function 11. IN5Value is not computed in
                                    // this branch and keeps its last value.
                                    IsIN5Visible = false;
                                }
                                else
                                {
                                    // Of the codes reaching this branch, only function 3 hides
                                    // IN5. Any other code leaves IsIN5Visible as the previous
                                    // sample set it.
                                    if (IN5Function == 3)
                                    {
                                        IsIN5Visible = false;
                                    }

                                    // Both analog values are cleared, and all six input and output
                                    // colours come directly from their bits.
                                    IN5Value = null;
                                    // IN5IN6Result is not touched here, so it keeps its last sum
                                    // while both inputs show null.
                                    IN6Value = null;

                                    this.IN5Color = (inputsValues & 0x100000) == 0 ? Colors.Blue : Colors.Green;
                                    this.IN6Color = (inputsValues & 0x200000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT1Color = (outputsValues & 0x10000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT2Color = (outputsValues & 0x20000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT3Color = (outputsValues & 0x40000) == 0 ? Colors.Blue : Colors.Green;
                                    this.OUT4Color = (outputsValues & 0x80000) == 0 ? Colors.Blue : Colors.Green;
                                }
                            }
                            catch (Exception)
                            {
                                //Empeche le crash si les valeurs lues ne sont pas valides
                            }

                            // The start tick is reset after every sample, including one that ended
                            // in a swallowed exception. The period is therefore counted from the
                            // end of the previous sample: a sample that takes 80 ms leaves about
                            // 430 ms between sample starts.
                            sampleStartTick2 = timer.getTick();
                        }
                        else
                        {
                            // Sleeps for the rest of the period; the uint cast drops the fraction
                            // of the elapsed time. Example: 120.7 ms elapsed gives a 230 ms sleep.
                            // At exactly 350 ms the test above is still false and this sleeps 0,
                            // so the next pass takes the sample.
                            System.Threading.Thread.Sleep((int)Math.Max((int)MIN - (uint)dLocalEllapsedTime2, 0));
                        }
                    }
                }
            }
        }
    }
}
