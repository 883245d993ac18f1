/*
 * Polls a motion controller on a background thread and exposes its live readings as bindable
 * properties for a monitoring view. StartMonitoring launches a BackgroundWorker whose WorkerDoWork
 * looks up a fixed set of MCObject handles by index and subindex once, checks that they exist,
 * then loops. Each pass that comes more than 350 ms after the previous cycle reads the objects
 * from the network, converts the raw bytes with DataConverter and the controller's UnitsConverter,
 * and writes the results through setters that raise change notifications. A digital-input function
 * value read from the controller decides how the two analog inputs (IN5, IN6) are scaled and which
 * I/O indicators are coloured Blue (bit clear) or Green (bit set). StopMonitoring only requests
 * cancellation, which the loop honours at the top of its next pass.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Telerik.Windows.Controls;
using MCManager.Models;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// View model holding the last values read by the monitoring loop. Every property below is
    /// written by WorkerDoWork on the BackgroundWorker's thread, not on the UI thread. Each setter
    /// raises a change notification through the Telerik ViewModelBase on every assignment, even
    /// when the value is unchanged.
    /// </summary>
    public class MonitoringViewModel : ViewModelBase
    {
        #region Attributes

        /// <summary>
        /// Source of the object handles, network reads, unit conversion and analog I/O settings
        /// used by the worker.
        /// </summary>
        private MotionController _motionController;

        /// <summary>
        /// Temperature shown to the view: the raw signed 32-bit value divided by 1000 and rounded
        /// to one decimal.
        /// </summary>
        private double _dTemperature;
        /// <summary>
        /// Speed after conversion to rpm by the controller's UnitsConverter.
        /// </summary>
        private double _dRealSpeed;
        /// <summary>
        /// Position as the raw signed 32-bit count, with no unit conversion applied.
        /// </summary>
        private double _dCurrentPosition;
        /// <summary>
        /// Sign selector for the position readings of function value 9: when true, IN5Value and
        /// IN6Value are negated there. The worker only reads it; it starts false and changes only
        /// through the property.
        /// </summary>
        private bool _isClockwiseDirection;
        /// <summary>
        /// Torque converted to mNm from a signed 16-bit raw value.
        /// </summary>
        private double _dRealTorque;
        /// <summary>
        /// Supply voltage: the unsigned 32-bit raw value divided by 1000 and rounded to one
        /// decimal.
        /// </summary>
        private double _dPowerSupply;
        /// <summary>
        /// Indicator colours for six inputs and four outputs. Gray means no cycle has reached them
        /// yet. After that each one is Blue when its bit is clear and Green when it is set, or a
        /// fixed Blue in modes where the loop does not test its bit.
        /// </summary>
        private Color _IN1Color;
        private Color _IN2Color;
        private Color _IN3Color;
        private Color _IN4Color;
        private Color _IN5Color;
        private Color _IN6Color;
        private Color _OUT1Color;
        private Color _OUT2Color;
        private Color _OUT3Color;
        private Color _OUT4Color;
        /// <summary>
        /// Scaled readings of the two analog inputs. Null means no reading: they start null, and
        /// the fallback branch of the loop sets them back to null when the function value matches
        /// none of the handled cases.
        /// </summary>
        private double? _IN5Value;
        private double? _IN6Value;
        /// <summary>
        /// Sum of IN5Value and IN6Value. Only function values 9 and 10 assign it, so in every other
        /// mode it keeps its last value.
        /// </summary>
        public double? _IN5IN6Result;
        /// <summary>
        /// Visibility of the IN5 analog readout. Some branches of the loop set it true and others
        /// set it false; branches that do not touch it leave the previous cycle's value.
        /// </summary>
        private bool _isIN5Visible;
        private bool _isIN6Visible;
        /// <summary>
        /// Visibility of the summed IN5/IN6 result. The loop sets it true in function values 9 and
        /// 10.
        /// </summary>
        public bool IsIN5IN6ResultVisible { get; set; }

        /// <summary>
        /// Latest error code as "0x" followed by four uppercase hex digits, or an empty string when
        /// the status bit tested by the loop is clear.
        /// </summary>
        private string _codeError;

        /// <summary>
        /// Runs WorkerDoWork off the UI thread. It is created once in the constructor and reused by
        /// every StartMonitoring/StopMonitoring pair.
        /// </summary>
        private BackgroundWorker _bWorker;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Stores the controller and puts every reading into its not-read state: numbers 0,
        /// indicators Gray, analog values null, error text empty. The worker's DoWork handler and
        /// cancellation support are set here, and StartMonitoring and StopMonitoring rely on both.
        /// </summary>
        public MonitoringViewModel(MotionController motionController)
        {
            //  Init MotionController
            this._motionController = motionController;

            //  Init Temperature
            this._dTemperature = 0;

            //  Init RealSpeed
            this._dRealSpeed = 0;

            //  Init CurrentPosition
            this._dCurrentPosition = 0;

            //  Init RealTorque
            this._dRealTorque = 0;

            //  Init PowerSupply
            this._dPowerSupply = 0;

            //  Init IN1Color
            this._IN1Color = Colors.Gray;

            //  Init IN2Color
            this._IN2Color = Colors.Gray;

            //  Init IN3Color
            this._IN3Color = Colors.Gray;

            //  Init IN4Color
            this._IN4Color = Colors.Gray;

            //  Init IN5Color
            this._IN5Color = Colors.Gray;

            //  Init IN6Color
            this._IN6Color = Colors.Gray;

            //  Init OUT1Color
            this._OUT1Color = Colors.Gray;

            //  Init OUT2Color
            this._OUT2Color = Colors.Gray;

            //  Init OUT3Color
            this._OUT3Color = Colors.Gray;

            //  Init OUT4Color
            this._OUT4Color = Colors.Gray;

            //  Init IN5Value
            this._IN5Value = null;

            //  Init IN6Value
            this._IN6Value = null;

            //  Init IN5IN6Result
            this._IN5IN6Result = null;

            //  Init IN5 invisible
            this._isIN5Visible = false;

            //  Init IN6 invisible
            this._isIN6Visible = false;

            //  Init IN5IN6Result invisible
            IsIN5IN6ResultVisible = false;

            //  Init CodeError
            this._codeError = String.Empty;

            //  Init background worker
            this._bWorker = new BackgroundWorker();
            // Only DoWork is handled. Results reach the view through the property setters inside
            // the loop, not through ProgressChanged or RunWorkerCompleted.
            this._bWorker.DoWork += new DoWorkEventHandler(WorkerDoWork);
            // StopMonitoring depends on this: BackgroundWorker.CancelAsync throws
            // InvalidOperationException when WorkerSupportsCancellation is false.
            this._bWorker.WorkerSupportsCancellation = true;

            // Readings from function value 9 keep their sign until this is set true.
            this._isClockwiseDirection = false;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Write-only: lets the owner replace the controller. WorkerDoWork uses the field for every
        /// network read and conversion, but it looks up the MCObject handles only once, at the
        /// start of a run.
        /// </summary>
        public MotionController MotionController
        {
            set
            {
                this._motionController = value;
            }
        }

        //  Temperature
        public double Temperature
        {
            get
            {
                return (this._dTemperature);
            }
            set
            {
                this._dTemperature = value;
                // Raised on every assignment. The loop assigns each cycle, so bound views are
                // notified once per cycle: the read time plus just over 350 ms.
                base.OnPropertyChanged(() => Temperature);
            }
        }

        //  RealSpeed
        public double RealSpeed
        {
            get
            {
                return (this._dRealSpeed);
            }
            set
            {
                // The value is already in rpm; the loop converts it before assigning.
                this._dRealSpeed = value;
                base.OnPropertyChanged(() => RealSpeed);
            }
        }

        //  CurrentPosition
        public double CurrentPosition
        {
            get
            {
                return (this._dCurrentPosition);
            }
            set
            {
                // Raw count from the controller; no conversion is applied anywhere in this class.
                this._dCurrentPosition = value;
                base.OnPropertyChanged(() => CurrentPosition);
            }
        }

        //  IsClockwiseDirection
        public bool IsClockwiseDirection
        {
            get
            {
                return (this._isClockwiseDirection);
            }
            set
            {
                // WorkerDoWork reads this on the worker thread in function value 9, so a change
                // takes effect on the next cycle that reaches that branch.
                this._isClockwiseDirection = value;
                base.OnPropertyChanged(() => IsClockwiseDirection);
            }
        }

        //  RealTorque
        public double RealTorque
        {
            get
            {
                return (this._dRealTorque);
            }
            set
            {
                this._dRealTorque = value;
                // The value is already in mNm when it arrives here.
                base.OnPropertyChanged(() => RealTorque);
            }
        }

        //  PowerSupply
        public double PowerSupply
        {
            get
            {
                return (this._dPowerSupply);
            }
            set
            {
                // Rounded to one decimal before assignment, so the view never sees more precision.
                this._dPowerSupply = value;
                base.OnPropertyChanged(() => PowerSupply);
            }
        }

        //  IN1Color
        public Color IN1Color
        {
            get
            {
                return (this._IN1Color);
            }
            set
            {
                // Follows bit 16 of the inputs word (mask 0x00010000) in every mode.
                this._IN1Color = value;
                base.OnPropertyChanged(() => IN1Color);
            }
        }

        //  IN2Color
        public Color IN2Color
        {
            get
            {
                return (this._IN2Color);
            }
            set
            {
                // Follows bit 17 of the inputs word (mask 0x00020000).
                this._IN2Color = value;
                base.OnPropertyChanged(() => IN2Color);
            }
        }

        //  IN3Color
        public Color IN3Color
        {
            get
            {
                return (this._IN3Color);
            }
            set
            {
                // Follows bit 18 of the inputs word (mask 0x00040000).
                this._IN3Color = value;
                base.OnPropertyChanged(() => IN3Color);
            }
        }

        //  IN4Color
        public Color IN4Color
        {
            get
            {
                return (this._IN4Color);
            }
            set
            {
                // Follows bit 19 of the inputs word (mask 0x00080000).
                this._IN4Color = value;
                base.OnPropertyChanged(() => IN4Color);
            }
        }

        //  IN5Color
        public Color IN5Color
        {
            get
            {
                return (this._IN5Color);
            }
            set
            {
                // Follows inputs bit 20 (mask 0x00100000) in function values 7, 8, 11 and the
                // fallback; the other modes fix it at Blue.
                this._IN5Color = value;
                base.OnPropertyChanged(() => IN5Color);
            }
        }

        //  IN6Color
        public Color IN6Color
        {
            get
            {
                return (this._IN6Color);
            }
            set
            {
                // Follows inputs bit 21 (mask 0x00200000) only in the fallback branch; every
                // handled function value fixes it at Blue.
                this._IN6Color = value;
                base.OnPropertyChanged(() => IN6Color);
            }
        }

        //  OUT1Color
        public Color OUT1Color
        {
            get
            {
                return (this._OUT1Color);
            }
            set
            {
                // Follows outputs bit 16 only in function values 9 and 10 and the fallback.
                // Elsewhere it is fixed Blue or, for operating modes outside the tested set, left
                // at its previous colour.
                this._OUT1Color = value;
                base.OnPropertyChanged(() => OUT1Color);
            }
        }

        //  OUT2Color
        public Color OUT2Color
        {
            get
            {
                return (this._OUT2Color);
            }
            set
            {
                // Follows outputs bit 17 (mask 0x00020000) when the mode allows it; otherwise it
                // is Blue or unchanged.
                this._OUT2Color = value;
                base.OnPropertyChanged(() => OUT2Color);
            }
        }

        //  OUT3Color
        public Color OUT3Color
        {
            get
            {
                return (this._OUT3Color);
            }
            set
            {
                // Follows outputs bit 18 (mask 0x00040000) in every branch of the loop.
                this._OUT3Color = value;
                base.OnPropertyChanged(() => OUT3Color);
            }
        }

        //  OUT4Color
        public Color OUT4Color
        {
            get
            {
                return (this._OUT4Color);
            }
            set
            {
                // Follows outputs bit 19 (mask 0x00080000) in every branch of the loop.
                this._OUT4Color = value;
                base.OnPropertyChanged(() => OUT4Color);
            }
        }

        //  IN5Value
        public double? IN5Value
        {
            get
            {
                return (this._IN5Value);
            }
            set
            {
                // The unit depends on the function value: rpm/s, mNm or a position count.
                this._IN5Value = value;
                base.OnPropertyChanged(() => IN5Value);
            }
        }

        //  IN6Value
        public double? IN6Value
        {
            get
            {
                return (this._IN6Value);
            }
            set
            {
                // The unit depends on the function value: rpm, mNm or a position count.
                this._IN6Value = value;
                base.OnPropertyChanged(() => IN6Value);
            }
        }

        //  IN5IN6Result
        public double? IN5IN6Result
        {
            get
            {
                return (this._IN5IN6Result);
            }
            set
            {
                // Assigned from a nullable sum, so it is null whenever either input is null.
                this._IN5IN6Result = value;
                base.OnPropertyChanged(() => IN5IN6Result);
            }
        }

        //  IsIN5Visible
        public bool IsIN5Visible
        {
            get
            {
                return (this._isIN5Visible);
            }
            set
            {          
                this._isIN5Visible = value;
                base.OnPropertyChanged(() => IsIN5Visible);
            }
        }

        //  IsIN6Visible
        public bool IsIN6Visible
        {
            get
            {
                return (this._isIN6Visible);
            }
            set
            {
                this._isIN6Visible = value;
                base.OnPropertyChanged(() => IsIN6Visible);
            }
        }

        //  CodeError
        public string CodeError
        {
            get
            {
                return (this._codeError);
            }
            set
            {
                // Set to String.Empty rather than null when no error is flagged, so bindings can
                // test for an empty string.
                this._codeError = value;
                base.OnPropertyChanged(() => CodeError);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts the polling loop on a thread-pool thread. BackgroundWorker throws
        /// InvalidOperationException when this is called while a run is still busy. That includes a
        /// run that has been asked to cancel but has not yet reached its cancellation check.
        /// </summary>
        public void StartMonitoring()
        {
            _bWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Only requests a stop. The loop sees the request at the top of its next pass, which can
        /// come one full read cycle or one sleep of up to 350 ms later, and properties can still
        /// change until then.
        /// </summary>
        public void StopMonitoring()
        {
            if (_bWorker != null)
                _bWorker.CancelAsync();
        }

        /// <summary>
        /// Body of a polling run. It looks up every object handle once, requires the checked ones
        /// to exist, and then loops until cancellation. When more than 350 ms have passed since the
        /// previous cycle ended it reads and publishes the values; otherwise it sleeps the
        /// remainder. If the controller is null or any checked handle is missing, it returns at
        /// once and the run completes with no property changed.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // The worker that raised DoWork; its CancellationPending flag is what StopMonitoring
            // sets.
            BackgroundWorker worker = sender as BackgroundWorker;
            // Checked once per run. A null controller here ends the run immediately with nothing
            // read.
            if (_motionController != null)
            {
                #region Get MCObject
                //  Get MC Object to read temperature
                MCObject temperature = _motionController.getObjectByIndex("0x20C2", "0x01");

                //  Get MC Object to read real speed
                MCObject realSpeed = _motionController.getObjectByIndex("0x606C", "0x00");

                //  Get MC Object to read current position
                MCObject currentPosition = _motionController.getObjectByIndex("0x6064", "0x00");

                //  Get MC Object to read real torque
                MCObject realTorque = _motionController.getObjectByIndex("0x6077", "0x00");

                //  Get MC Object to read power supply voltage
                MCObject powerSupply = _motionController.getObjectByIndex("0x6079", "0x00");

                //  Get MC Object to read inputs state
                MCObject inputsState = _motionController.getObjectByIndex("0x60FD", "0x00");

                //  Get MC Object to read digital outputs state
                MCObject digitalOutputsState = _motionController.getObjectByIndex("0x60FE", "0x01");

                //  Get MC Object to read bus status
                MCObject busStatus = _motionController.getObjectByIndex("0x6041", "0x00");

                //  Get MC Object to read error code
                MCObject errorCode = _motionController.getObjectByIndex("0x1003", "0x01");

                //  Get MC Object to read IO functionality
                MCObject digitalInputFunctions = _motionController.getObjectByIndex("0x2C10", "0x01");

                //  Get MC Object to read input 1 function mode
                MCObject input1FunctionMode = _motionController.getObjectByIndex("0x2C00", "0x15");

                //  Get MC Object to read input 2 function mode
                MCObject input2FunctionMode = _motionController.getObjectByIndex("0x2C00", "0x18");

                //  Get MC Object to read analog 1 voltage
                MCObject analog1Voltage = _motionController.getObjectByIndex("0x2A03", "0x01");

                //  Get MC Object to read analog 2 voltage
                MCObject analog2Voltage = _motionController.getObjectByIndex("0x2A03", "0x02");

                //  Get MC Object to read input 1 max value
                MCObject input1MaxValue = _motionController.getObjectByIndex("0x2C00", "0x16");

                //  Get MC Object to read input 1 min value
                MCObject input1MinValue = _motionController.getObjectByIndex("0x2C00", "0x17");

                //  Get MC Object to read input 2 max value
                MCObject input2MaxValue = _motionController.getObjectByIndex("0x2C00", "0x19");

                //  Get MC Object to read input 2 min value
                MCObject input2MinValue = _motionController.getObjectByIndex("0x2C00", "0x1A");

                //  Get MC Object to read input 1 gain numerator
                MCObject input1GainNumerator = _motionController.getObjectByIndex("0x2A0A", "0x02");

                //  Get MC Object to read input 1 gain denominator
                MCObject input1GainDenominator = _motionController.getObjectByIndex("0x2A0A", "0x03");

                //  Get MC Object to read input 2 gain numerator
                MCObject input2GainNumerator = _motionController.getObjectByIndex("0x2A0A", "0x04");

                //  Get MC Object to read input 2 gain denominator
                MCObject input2GainDenominator = _motionController.getObjectByIndex("0x2A0A", "0x05");

                //  Get MC Object to read operating mode
                MCObject operatingModeLed = _motionController.getObjectByIndex("0x2C00", "0x01");

                //  Get MC Object to read position limit min
                MCObject positionLimitMin = _motionController.getObjectByIndex("0x607D", "0x01");

                //  Get MC Object to read position limit max
                MCObject positionLimitMax = _motionController.getObjectByIndex("0x607D", "0x02");

                //  Get MC Object to read position range limit
                MCObject positionRangeLimit = _motionController.getObjectByIndex("0x2C00", "0x28");

                //  Get MC Object to read proportion factor divisor
                MCObject proportionFactorDivisor = _motionController.getObjectByIndex("0x2C00", "0x1E");

                //  Get MC Object
                MCObject loopParameter = _motionController.getObjectByIndex("0x2C00", "0x0A");

                //  Get MC Object to read rotation direction
                MCObject rotationDirection = _motionController.getObjectByIndex("0x2A02", "0x01");

                //  Get MC Objects to read speed limits
                MCObject maxSpeedUser1 = _motionController.getObjectByIndex("0x2C00", "0x33");
                // Four max/min speed pairs, one per selectable speed set. Branch 11 reads only the
                // pair chosen by inputs bits 19 and 20.
                MCObject minSpeedUser1 = _motionController.getObjectByIndex("0x2C00", "0x34");
                MCObject maxSpeedUser2 = _motionController.getObjectByIndex("0x2C00", "0x37");
                MCObject minSpeedUser2 = _motionController.getObjectByIndex("0x2C00", "0x38");
                MCObject maxSpeedUser3 = _motionController.getObjectByIndex("0x2C00", "0x3B");
                MCObject minSpeedUser3 = _motionController.getObjectByIndex("0x2C00", "0x3C");
                MCObject maxSpeedUser4 = _motionController.getObjectByIndex("0x2C00", "0x3F");
                MCObject minSpeedUser4 = _motionController.getObjectByIndex("0x2C00", "0x40");

                #endregion

                // Every handle listed here must resolve to a non-null object. If any is missing,
                // the run ends silently and all displays keep their previous or initial values.
                if (temperature != null &&
                    realSpeed != null &&
                    currentPosition != null &&
                    realTorque != null &&
                    powerSupply != null &&
                    inputsState != null &&
                    digitalOutputsState != null &&
                    busStatus != null &&
                    errorCode != null &&
                    digitalInputFunctions != null &&
                    input1FunctionMode != null &&
                    input2FunctionMode != null &&
                    analog1Voltage != null &&
                    analog2Voltage != null &&
                    input1MaxValue != null &&
                    input1MinValue != null &&
                    input2MaxValue != null &&
                    input2MinValue != null &&
                    operatingModeLed != null &&
                    positionLimitMin != null &&
                    positionLimitMax != null &&
                    positionRangeLimit != null &&
                    proportionFactorDivisor != null &&
                    rotationDirection != null &&
                    maxSpeedUser1 != null &&
                    minSpeedUser1 != null &&
                    maxSpeedUser2 != null &&
                    minSpeedUser2 != null &&
                    maxSpeedUser3 != null &&
                    minSpeedUser3 != null &&
                    maxSpeedUser4 != null &&
                    minSpeedUser4 != null
                    )
                {
                    //  Init Timer
                    Timer timer = new Timer();

                    //  Wait 350 ms
                    UInt32 wait = 350;

                    //  Init ticks
                    timer.getTick();

                    //  Get current tick
                    long firstTick = timer.getTick();
                    // firstTick marks the end of the previous cycle, or the moment before the loop
                    // starts. The first read therefore happens just over 350 ms after the handles
                    // are checked, not immediately.
                    while (true)
                    {

                        // Tested once per pass, before either reading or sleeping. Setting
                        // e.Cancel marks the run as cancelled for any RunWorkerCompleted handler.
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            return;
                        }

                        //  Get current tick
                        long secondTick = timer.getTick();

                        //  Compare ticks
                        double ellapsedTicks = timer.getEllapsedMilliseconds(firstTick, secondTick);

                        // Cycle spacing is measured from the end of the previous cycle, because
                        // firstTick is reset after the reads. The period is therefore the read
                        // time plus just over 350 ms; for example, reads taking 80 ms give cycles
                        // about 430 ms apart.
                        if (ellapsedTicks > wait)
                        {
                            // An exception in a cycle, such as a failed network read or a
                            // conversion error, abandons the rest of that cycle without reporting.
                            // Properties set before the failure keep their new values, the rest
                            // keep the previous cycle's values, and the loop carries on.
                            try
                            {
                                //  Read Temperature
                                temperature = _motionController.readMCObjectFromNetwork(temperature);
                                // Example: a raw value of 45678 gives 45.678, shown as 45.7.
                                this.Temperature = Math.Round((((double)DataConverter.getNumericValue32(temperature.Value)) / 1000), 1);

                                //  Read Real Speed
                                realSpeed = _motionController.readMCObjectFromNetwork(realSpeed);
                                // The signed 32-bit raw speed goes through the controller's
                                // UnitsConverter to rpm.
                                this.RealSpeed = _motionController.UnitsConverter.velocityNativeToUser(((double)DataConverter.getNumericValue32(realSpeed.Value)), "rpm");

                                //  Read CurrentPosition
                                currentPosition = _motionController.readMCObjectFromNetwork(currentPosition);
                                // Shown as the raw signed count; cast to double only for the
                                // property type.
                                this.CurrentPosition = ((double)DataConverter.getNumericValue32(currentPosition.Value));

                                //  Read RealTorque
                                realTorque = _motionController.readMCObjectFromNetwork(realTorque);
                                // Only 16 bits are taken for torque and read as signed, then
                                // converted to mNm.
                                this.RealTorque = _motionController.UnitsConverter.torqueNativeToUser(((double)DataConverter.getNumericValue16(realTorque.Value)), "mNm");

                                //  Read PowerSupply
                                powerSupply = _motionController.readMCObjectFromNetwork(powerSupply);
                                // Read as unsigned, unlike temperature. Example: a raw 24312 gives
                                // 24.3.
                                this.PowerSupply = Math.Round((((double)DataConverter.getNumericValueU32(powerSupply.Value)) / 1000), 1);

                                //  Read Inputs
                                inputsState = _motionController.readMCObjectFromNetwork(inputsState);
                                // Bits 16 to 21 of this word drive the six input indicators. The
                                // mode branches below reuse the same word for IN5, IN6 and
                                // speed-set selection. Example: a state of 0x00050000 has bits 16
                                // and 18 set, so IN1 and IN3 turn Green and IN2 and IN4 Blue.
                                UInt32 uInputsState = DataConverter.getNumericValueU32(inputsState.Value);

                                //  Update UI
                                this.IN1Color = ((uInputsState & 0x00010000) == 0) ? Colors.Blue : Colors.Green;
                                this.IN2Color = ((uInputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                this.IN3Color = ((uInputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                this.IN4Color = ((uInputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;

                                //Get bus status
                                busStatus = _motionController.readMCObjectFromNetwork(busStatus);
                                // When bit 0x0008 of this status word is set, the latest error
                                // entry is read and formatted; otherwise the error text is
                                // cleared. CodeError therefore tracks the bit on every cycle.
                                if ((DataConverter.getNumericValueU16(busStatus.Value) & 0x0008) != 0)
                                {
                                    //Read latest error
                                    errorCode = _motionController.readMCObjectFromNetwork(errorCode);
                                    // Formatted as four uppercase hex digits with a prefix; for
                                    // example, 171 becomes "0x00AB".
                                    this.CodeError = "0x" + DataConverter.getNumericValueU16(errorCode.Value).ToString("X4");
                                }
                                else
                                {
                                    // Cleared on each cycle where the bit is clear, so an old code
                                    // does not linger.
                                    this.CodeError = String.Empty;
                                }

                                //Get outputs state
                                digitalOutputsState = _motionController.readMCObjectFromNetwork(digitalOutputsState);
                                // Read on every cycle but tested only inside the mode branches,
                                // where bits 16 to 19 map to OUT1 to OUT4.
                                UInt32 uOutputsState = DataConverter.getNumericValueU32(digitalOutputsState.Value);

                                //Get IO functionnality
                                digitalInputFunctions = _motionController.readMCObjectFromNetwork(digitalInputFunctions);
                                // Function selector for the analog inputs. Values 2, 4, 5, 7, 8,
                                // 9, 10 and 11 each have a branch below; any other value falls
                                // through to the plain digital display at the end.
                                byte value = DataConverter.getNumericValueU8(digitalInputFunctions.Value);

                                // Value 2: IN5 comes from analog channel 2 as an acceleration in
                                // rpm/s, and IN6 from analog channel 1 as a speed in rpm.
                                if (value == 2)
                                {
                                    IsIN5Visible = true;

                                    //Get input 1 settings
                                    input1FunctionMode = _motionController.readMCObjectFromNetwork(input1FunctionMode);
                                    // Function mode 0, 1 or 2 selects transparent scaling, doubled
                                    // scaling with clamping, or a fixed gain ratio. Any other mode
                                    // leaves IN5Value at its previous value.
                                    int input1FunctionModeValue = DataConverter.getNumericValue32(input1FunctionMode.Value);
                                    input1MaxValue = _motionController.readMCObjectFromNetwork(input1MaxValue);
                                    int input1MaxValueValue = DataConverter.getNumericValue32(input1MaxValue.Value);
                                    input1MinValue = _motionController.readMCObjectFromNetwork(input1MinValue);
                                    // Min and max are raw signed values in native units; they are
                                    // converted together with the scaled result.
                                    int input1MinValueValue = DataConverter.getNumericValue32(input1MinValue.Value);

                                    // 00:TRANSPARENT INPUT
                                    if (input1FunctionModeValue == 0)
                                    {
                                        // IN5 takes its raw value from analog channel 2, and IN6
                                        // below takes it from channel 1. The ADC width used for
                                        // scaling comes from the same channel's I/O settings.
                                        analog2Voltage = _motionController.readMCObjectFromNetwork(analog2Voltage);
                                        uint analog2VoltageValue = DataConverter.getNumericValueU32(analog2Voltage.Value);
                                        // ADCBits sets full scale; for example, a 10-bit channel
                                        // divides by 2^10 - 1 = 1023.
                                        IOTypeValue analog2Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2);
                                        // Linear map of the raw reading onto [min, max]: min + raw
                                        // / (2^bits - 1) * (max - min). Example: 10 bits, raw 512,
                                        // min 0 and max 3000 give 512 / 1023 * 3000 ≈ 1501.5
                                        // native, which is then converted to rpm/s. The division
                                        // happens in double because Math.Pow returns double.
                                        IN5Value = _motionController.UnitsConverter.accelerationNativeToUser(input1MinValueValue + (analog2VoltageValue / (Math.Pow(2, analog2Value.ADCBits) - 1)) * (input1MaxValueValue - input1MinValueValue), "rpm/s");
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input1FunctionModeValue == 1)
                                    {
                                        analog2Voltage = _motionController.readMCObjectFromNetwork(analog2Voltage);
                                        uint analog2VoltageValue = DataConverter.getNumericValueU32(analog2Voltage.Value);
                                        IOTypeValue analog2Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2);
                                        // Same map with the span doubled, so half of full scale
                                        // already reaches max. The converted result is then
                                        // clamped between the converted bounds, swapped when max
                                        // is not above min so a reversed range also clamps.
                                        // Example: 10 bits, raw 768, min 0 and max 1000 give about
                                        // 1501.5 native, which the clamp cuts to the converted
                                        // 1000.
                                        IN5Value = _motionController.UnitsConverter.accelerationNativeToUser(input1MinValueValue + 2 * (analog2VoltageValue / (Math.Pow(2, analog2Value.ADCBits) - 1) * (input1MaxValueValue - input1MinValueValue)), "rpm/s");

                                        //Check min max
                                        if (input1MaxValueValue > input1MinValueValue)
                                            IN5Value = Math.Max(Math.Min(IN5Value.Value, _motionController.UnitsConverter.accelerationNativeToUser(input1MaxValueValue, "rpm/s")), _motionController.UnitsConverter.accelerationNativeToUser(input1MinValueValue, "rpm/s"));
                                        else
                                            IN5Value = Math.Max(Math.Min(IN5Value.Value, _motionController.UnitsConverter.accelerationNativeToUser(input1MinValueValue, "rpm/s")), _motionController.UnitsConverter.accelerationNativeToUser(input1MaxValueValue, "rpm/s"));
                                    }
                                    //  10:VELOTEQ
                                    else if (input1FunctionModeValue == 2)
                                    {
                                        // This mode uses no analog reading: the result depends
                                        // only on the gain pair and the min/max range, so it stays
                                        // constant while those settings do not change.
                                        input1GainNumerator = _motionController.readMCObjectFromNetwork(input1GainNumerator);
                                        input1GainDenominator = _motionController.readMCObjectFromNetwork(input1GainDenominator);

                                        // The multiplicator is the value read from the
                                        // gain-denominator object divided by the value read from
                                        // the gain-numerator object, both unsigned 16-bit.
                                        // Example: 1 over 2 gives 0.5.
                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input1GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input1GainNumerator.Value)));

                                        // Example: a multiplicator of 0.5 with min 0 and max 2000
                                        // gives 1000 native before conversion.
                                        IN5Value = _motionController.UnitsConverter.accelerationNativeToUser(input1MinValueValue + dMultiplicator * (input1MaxValueValue - input1MinValueValue), "rpm/s");
                                    }

                                    //Get input 2 settings
                                    input2FunctionMode = _motionController.readMCObjectFromNetwork(input2FunctionMode);
                                    // Input 2 repeats the same three modes for IN6, converted in
                                    // this branch as a speed in rpm.
                                    int input2FunctionModeValue = DataConverter.getNumericValue32(input2FunctionMode.Value);
                                    input2MaxValue = _motionController.readMCObjectFromNetwork(input2MaxValue);
                                    int input2MaxValueValue = DataConverter.getNumericValue32(input2MaxValue.Value);
                                    input2MinValue = _motionController.readMCObjectFromNetwork(input2MinValue);
                                    int input2MinValueValue = DataConverter.getNumericValue32(input2MinValue.Value);

                                    // 00:TRANSPARENT INPUT
                                    if (input2FunctionModeValue == 0)
                                    {
                                        // IN6 takes its raw value from analog channel 1 and that
                                        // channel's ADC width.
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Same linear map as for IN5 above, converted with
                                        // velocityNativeToUser.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1)) * (input2MaxValueValue - input2MinValueValue), "rpm");
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input2FunctionModeValue == 1)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Doubled span, then clamped to the converted input-2
                                        // bounds in either order, as for IN5.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + 2 * (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1) * (input2MaxValueValue - input2MinValueValue)), "rpm");

                                        //Check min max
                                        if (input2MaxValueValue > input2MinValueValue)
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.velocityNativeToUser(input2MaxValueValue, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue, "rpm"));
                                        else
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(input2MaxValueValue, "rpm"));
                                    }
                                    //  10:VELOTEQ
                                    else if (input2FunctionModeValue == 2)
                                    {
                                        input2GainNumerator = _motionController.readMCObjectFromNetwork(input2GainNumerator);
                                        input2GainDenominator = _motionController.readMCObjectFromNetwork(input2GainDenominator);

                                        // Same denominator-over-numerator ratio as for input 1,
                                        // read from the input-2 gain pair.
                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input2GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input2GainNumerator.Value)));

                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + dMultiplicator * (input2MaxValueValue - input2MinValueValue), "rpm");
                                    }

                                    // In this mode both analog pins show Blue regardless of the
                                    // inputs word; inputs bits 20 and 21 are not tested.
                                    IN5Color = Colors.Blue;
                                    IN6Color = Colors.Blue;

                                    //Get operating mode
                                    operatingModeLed = _motionController.readMCObjectFromNetwork(operatingModeLed);
                                    // Operating mode 1, 2 or 4 fixes OUT1 and OUT2 at Blue. Mode 3
                                    // keeps OUT1 Blue and lets OUT2 follow outputs bit 17. Any
                                    // other value leaves OUT1 and OUT2 at their previous colours,
                                    // while OUT3 and OUT4 always follow bits 18 and 19.
                                    int operatingModeLedValue = DataConverter.getNumericValue32(operatingModeLed.Value);
                                    if ((operatingModeLedValue == 1) ||
                                        (operatingModeLedValue == 2) ||
                                        (operatingModeLedValue == 4))
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = Colors.Blue;
                                    }
                                    else if (operatingModeLedValue == 3)
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    }
                                    // Example: an outputs word of 0x00080000 gives OUT3 Blue and
                                    // OUT4 Green.
                                    OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                }
                                else if (value == 4)
                                {
                                    //Get input 1 settings
                                    input1FunctionMode = _motionController.readMCObjectFromNetwork(input1FunctionMode);
                                    // Value 4: both analog readings are torques in mNm, IN5 from
                                    // channel 2 and IN6 from channel 1. IsIN5Visible is not
                                    // changed here, so it keeps whatever the previous cycle or the
                                    // constructor left.
                                    int input1FunctionModeValue = DataConverter.getNumericValue32(input1FunctionMode.Value);
                                    input1MaxValue = _motionController.readMCObjectFromNetwork(input1MaxValue);
                                    int input1MaxValueValue = DataConverter.getNumericValue32(input1MaxValue.Value);
                                    input1MinValue = _motionController.readMCObjectFromNetwork(input1MinValue);
                                    int input1MinValueValue = DataConverter.getNumericValue32(input1MinValue.Value);

                                    // 00:TRANSPARENT INPUT
                                    if (input1FunctionModeValue == 0)
                                    {
                                        analog2Voltage = _motionController.readMCObjectFromNetwork(analog2Voltage);
                                        uint analog2VoltageValue = DataConverter.getNumericValueU32(analog2Voltage.Value);
                                        IOTypeValue analog2Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2);
                                        // Transparent map as in value 2, converted with
                                        // torqueNativeToUser instead.
                                        IN5Value = _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue + (analog2VoltageValue / (Math.Pow(2, analog2Value.ADCBits) - 1)) * (input1MaxValueValue - input1MinValueValue), "mNm");
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input1FunctionModeValue == 1)
                                    {
                                        analog2Voltage = _motionController.readMCObjectFromNetwork(analog2Voltage);
                                        uint analog2VoltageValue = DataConverter.getNumericValueU32(analog2Voltage.Value);
                                        IOTypeValue analog2Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2);
                                        // Doubled span, then clamped to the converted torque
                                        // bounds in whichever order min and max come.
                                        IN5Value = _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue + 2 * (analog2VoltageValue / (Math.Pow(2, analog2Value.ADCBits) - 1) * (input1MaxValueValue - input1MinValueValue)), "mNm");

                                        //Check min max
                                        if (input1MaxValueValue > input1MinValueValue)
                                            IN5Value = Math.Max(Math.Min(IN5Value.Value, _motionController.UnitsConverter.torqueNativeToUser(input1MaxValueValue, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue, "mNm"));
                                        else
                                            IN5Value = Math.Max(Math.Min(IN5Value.Value, _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(input1MaxValueValue, "mNm"));
                                    }
                                    //  10:VELOTEQ
                                    else if (input1FunctionModeValue == 2)
                                    {
                                        input1GainNumerator = _motionController.readMCObjectFromNetwork(input1GainNumerator);
                                        input1GainDenominator = _motionController.readMCObjectFromNetwork(input1GainDenominator);

                                        // Gain ratio read from the input-1 pair, denominator over
                                        // numerator.
                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input1GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input1GainNumerator.Value)));

                                        // Gain-ratio mode, independent of the analog reading.
                                        IN5Value = _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue + dMultiplicator * (input1MaxValueValue - input1MinValueValue), "mNm");
                                    }

                                    //Get input 2 settings
                                    input2FunctionMode = _motionController.readMCObjectFromNetwork(input2FunctionMode);
                                    int input2FunctionModeValue = DataConverter.getNumericValue32(input2FunctionMode.Value);
                                    input2MaxValue = _motionController.readMCObjectFromNetwork(input2MaxValue);
                                    int input2MaxValueValue = DataConverter.getNumericValue32(input2MaxValue.Value);
                                    input2MinValue = _motionController.readMCObjectFromNetwork(input2MinValue);
                                    // The input-2 settings are read the same way as input 1, into
                                    // their own locals.
                                    int input2MinValueValue = DataConverter.getNumericValue32(input2MinValue.Value);

                                    // 00:TRANSPARENT INPUT
                                    if (input2FunctionModeValue == 0)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // IN6 uses the same torque conversion as IN5 in this
                                        // branch.
                                        IN6Value = _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue + (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1)) * (input2MaxValueValue - input2MinValueValue), "mNm");
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input2FunctionModeValue == 1)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Doubled span, then clamped between the converted input-2
                                        // bounds.
                                        IN6Value = _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue + 2 * (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1) * (input2MaxValueValue - input2MinValueValue)), "mNm");

                                        //Check min max
                                        if (input2MaxValueValue > input2MinValueValue)
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.torqueNativeToUser(input2MaxValueValue, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue, "mNm"));
                                        else
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(input2MaxValueValue, "mNm"));
                                    }
                                    //  10:VELOTEQ
                                    else if (input2FunctionModeValue == 2)
                                    {
                                        input2GainNumerator = _motionController.readMCObjectFromNetwork(input2GainNumerator);
                                        input2GainDenominator = _motionController.readMCObjectFromNetwork(input2GainDenominator);

                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input2GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input2GainNumerator.Value)));

                                        // Gain-ratio result for IN6, converted as torque.
                                        IN6Value = _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue + dMultiplicator * (input2MaxValueValue - input2MinValueValue), "mNm");
                                    }

                                    // Both analog indicators are fixed Blue, as in value 2.
                                    IN5Color = Colors.Blue;
                                    IN6Color = Colors.Blue;

                                    //Get operating mode
                                    operatingModeLed = _motionController.readMCObjectFromNetwork(operatingModeLed);
                                    // OUT1 and OUT2 follow the same operating-mode rule as in
                                    // value 2.
                                    int operatingModeLedValue = DataConverter.getNumericValue32(operatingModeLed.Value);
                                    if ((operatingModeLedValue == 1) ||
                                        (operatingModeLedValue == 2) ||
                                        (operatingModeLedValue == 4))
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = Colors.Blue;
                                    }
                                    else if (operatingModeLedValue == 3)
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    }
                                    OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                }
                                else if (value == 5)
                                {
                                    // Value 5 mixes the two kinds: IN5 is a torque in mNm from
                                    // channel 2, IN6 a speed in rpm from channel 1, and the IN5
                                    // readout is shown.
                                    IsIN5Visible = true;

                                    //Get input 1 settings
                                    input1FunctionMode = _motionController.readMCObjectFromNetwork(input1FunctionMode);
                                    int input1FunctionModeValue = DataConverter.getNumericValue32(input1FunctionMode.Value);
                                    input1MaxValue = _motionController.readMCObjectFromNetwork(input1MaxValue);
                                    int input1MaxValueValue = DataConverter.getNumericValue32(input1MaxValue.Value);
                                    input1MinValue = _motionController.readMCObjectFromNetwork(input1MinValue);
                                    int input1MinValueValue = DataConverter.getNumericValue32(input1MinValue.Value);

                                    // 00:TRANSPARENT INPUT
                                    if (input1FunctionModeValue == 0)
                                    {
                                        analog2Voltage = _motionController.readMCObjectFromNetwork(analog2Voltage);
                                        uint analog2VoltageValue = DataConverter.getNumericValueU32(analog2Voltage.Value);
                                        IOTypeValue analog2Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2);
                                        // Transparent map for IN5, converted as torque.
                                        IN5Value = _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue + (analog2VoltageValue / (Math.Pow(2, analog2Value.ADCBits) - 1)) * (input1MaxValueValue - input1MinValueValue), "mNm");
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input1FunctionModeValue == 1)
                                    {
                                        analog2Voltage = _motionController.readMCObjectFromNetwork(analog2Voltage);
                                        uint analog2VoltageValue = DataConverter.getNumericValueU32(analog2Voltage.Value);
                                        IOTypeValue analog2Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2);
                                        // Doubled span for IN5, then clamped to the converted
                                        // torque bounds.
                                        IN5Value = _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue + 2 * (analog2VoltageValue / (Math.Pow(2, analog2Value.ADCBits) - 1) * (input1MaxValueValue - input1MinValueValue)), "mNm");

                                        //Check min max
                                        if (input1MaxValueValue > input1MinValueValue)
                                            IN5Value = Math.Max(Math.Min(IN5Value.Value, _motionController.UnitsConverter.torqueNativeToUser(input1MaxValueValue, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue, "mNm"));
                                        else
                                            IN5Value = Math.Max(Math.Min(IN5Value.Value, _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(input1MaxValueValue, "mNm"));
                                    }
                                    //  10:VELOTEQ
                                    else if (input1FunctionModeValue == 2)
                                    {
                                        input1GainNumerator = _motionController.readMCObjectFromNetwork(input1GainNumerator);
                                        input1GainDenominator = _motionController.readMCObjectFromNetwork(input1GainDenominator);

                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input1GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input1GainNumerator.Value)));

                                        // Gain-ratio result for IN5 in mNm.
                                        IN5Value = _motionController.UnitsConverter.torqueNativeToUser(input1MinValueValue + dMultiplicator * (input1MaxValueValue - input1MinValueValue), "mNm");
                                    }

                                    //Get input 2 settings
                                    input2FunctionMode = _motionController.readMCObjectFromNetwork(input2FunctionMode);
                                    int input2FunctionModeValue = DataConverter.getNumericValue32(input2FunctionMode.Value);
                                    input2MaxValue = _motionController.readMCObjectFromNetwork(input2MaxValue);
                                    int input2MaxValueValue = DataConverter.getNumericValue32(input2MaxValue.Value);
                                    input2MinValue = _motionController.readMCObjectFromNetwork(input2MinValue);
                                    int input2MinValueValue = DataConverter.getNumericValue32(input2MinValue.Value);

                                    // 00:TRANSPARENT INPUT
                                    if (input2FunctionModeValue == 0)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Transparent map for IN6, converted as speed.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1)) * (input2MaxValueValue - input2MinValueValue), "rpm");
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input2FunctionModeValue == 1)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Doubled span for IN6, then clamped to the converted
                                        // speed bounds.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + 2 * (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1) * (input2MaxValueValue - input2MinValueValue)), "rpm");

                                        //Check min max
                                        if (input2MaxValueValue > input2MinValueValue)
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.velocityNativeToUser(input2MaxValueValue, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue, "rpm"));
                                        else
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(input2MaxValueValue, "rpm"));
                                    }
                                    //  10:VELOTEQ
                                    else if (input2FunctionModeValue == 2)
                                    {
                                        input2GainNumerator = _motionController.readMCObjectFromNetwork(input2GainNumerator);
                                        input2GainDenominator = _motionController.readMCObjectFromNetwork(input2GainDenominator);

                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input2GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input2GainNumerator.Value)));

                                        // Gain-ratio result for IN6 in rpm.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + dMultiplicator * (input2MaxValueValue - input2MinValueValue), "rpm");
                                    }

                                    // Both analog indicators are fixed Blue in this mode.
                                    IN5Color = Colors.Blue;
                                    IN6Color = Colors.Blue;

                                    //Get operating mode
                                    operatingModeLed = _motionController.readMCObjectFromNetwork(operatingModeLed);
                                    // Same OUT1/OUT2 operating-mode rule as values 2 and 4.
                                    int operatingModeLedValue = DataConverter.getNumericValue32(operatingModeLed.Value);
                                    if ((operatingModeLedValue == 1) ||
                                        (operatingModeLedValue == 2) ||
                                        (operatingModeLedValue == 4))
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = Colors.Blue;
                                    }
                                    else if (operatingModeLedValue == 3)
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    }
                                    OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                }
                                else if (value == 7)
                                {
                                    // Value 7: only input 2 is scaled, as a speed in rpm. The IN5
                                    // readout is hidden, and IN5 appears as a digital indicator
                                    // from inputs bit 20; IN5Value keeps its last value because
                                    // nothing here assigns it.
                                    IsIN5Visible = false;

                                    //Get input 2 settings
                                    input2FunctionMode = _motionController.readMCObjectFromNetwork(input2FunctionMode);
                                    int input2FunctionModeValue = DataConverter.getNumericValue32(input2FunctionMode.Value);
                                    input2MaxValue = _motionController.readMCObjectFromNetwork(input2MaxValue);
                                    int input2MaxValueValue = DataConverter.getNumericValue32(input2MaxValue.Value);
                                    input2MinValue = _motionController.readMCObjectFromNetwork(input2MinValue);
                                    int input2MinValueValue = DataConverter.getNumericValue32(input2MinValue.Value);

                                    // 00:TRANSPARENT INPUT
                                    if (input2FunctionModeValue == 0)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Transparent map for IN6 from channel 1, converted to
                                        // rpm.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1)) * (input2MaxValueValue - input2MinValueValue), "rpm");
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input2FunctionModeValue == 1)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Doubled span for IN6, then clamped to the converted
                                        // bounds in either order.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + 2 * (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1) * (input2MaxValueValue - input2MinValueValue)), "rpm");

                                        //Check min max
                                        if (input2MaxValueValue > input2MinValueValue)
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.velocityNativeToUser(input2MaxValueValue, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue, "rpm"));
                                        else
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue, "rpm")), _motionController.UnitsConverter.velocityNativeToUser(input2MaxValueValue, "rpm"));
                                    }
                                    //  10:VELOTEQ
                                    else if (input2FunctionModeValue == 2)
                                    {
                                        input2GainNumerator = _motionController.readMCObjectFromNetwork(input2GainNumerator);
                                        input2GainDenominator = _motionController.readMCObjectFromNetwork(input2GainDenominator);

                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input2GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input2GainNumerator.Value)));

                                        // Gain-ratio result for IN6 in rpm.
                                        IN6Value = _motionController.UnitsConverter.velocityNativeToUser(input2MinValueValue + dMultiplicator * (input2MaxValueValue - input2MinValueValue), "rpm");
                                    }

                                    // Uses bit 20 of the inputs word, mask 0x00100000; for
                                    // example, a state of 0x00100000 gives Green.
                                    IN5Color = ((uInputsState & 0x00100000) == 0) ? Colors.Blue : Colors.Green;
                                    IN6Color = Colors.Blue;

                                    //Get operating mode
                                    operatingModeLed = _motionController.readMCObjectFromNetwork(operatingModeLed);
                                    // Same OUT1/OUT2 operating-mode rule as the branches above.
                                    int operatingModeLedValue = DataConverter.getNumericValue32(operatingModeLed.Value);
                                    if ((operatingModeLedValue == 1) ||
                                        (operatingModeLedValue == 2) ||
                                        (operatingModeLedValue == 4))
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = Colors.Blue;
                                    }
                                    else if (operatingModeLedValue == 3)
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    }
                                    OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                }
                                else if (value == 8)
                                {
                                    //Get input 2 settings
                                    input2FunctionMode = _motionController.readMCObjectFromNetwork(input2FunctionMode);
                                    // Value 8: like value 7, but IN6 is a torque in mNm and
                                    // IsIN5Visible is left unchanged.
                                    int input2FunctionModeValue = DataConverter.getNumericValue32(input2FunctionMode.Value);
                                    input2MaxValue = _motionController.readMCObjectFromNetwork(input2MaxValue);
                                    int input2MaxValueValue = DataConverter.getNumericValue32(input2MaxValue.Value);
                                    input2MinValue = _motionController.readMCObjectFromNetwork(input2MinValue);
                                    int input2MinValueValue = DataConverter.getNumericValue32(input2MinValue.Value);

                                    // 00:TRANSPARENT INPUT
                                    if (input2FunctionModeValue == 0)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Transparent map for IN6, converted as torque.
                                        IN6Value = _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue + (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1)) * (input2MaxValueValue - input2MinValueValue), "mNm");
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input2FunctionModeValue == 1)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        // Doubled span for IN6, then clamped between the converted
                                        // torque bounds.
                                        IN6Value = _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue + 2 * (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1) * (input2MaxValueValue - input2MinValueValue)), "mNm");

                                        //Check min max
                                        if (input2MaxValueValue > input2MinValueValue)
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.torqueNativeToUser(input2MaxValueValue, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue, "mNm"));
                                        else
                                            IN6Value = Math.Max(Math.Min(IN6Value.Value, _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue, "mNm")), _motionController.UnitsConverter.torqueNativeToUser(input2MaxValueValue, "mNm"));
                                    }
                                    //  10:VELOTEQ
                                    else if (input2FunctionModeValue == 2)
                                    {
                                        input2GainNumerator = _motionController.readMCObjectFromNetwork(input2GainNumerator);
                                        input2GainDenominator = _motionController.readMCObjectFromNetwork(input2GainDenominator);

                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input2GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input2GainNumerator.Value)));

                                        // Gain-ratio result for IN6 in mNm.
                                        IN6Value = _motionController.UnitsConverter.torqueNativeToUser(input2MinValueValue + dMultiplicator * (input2MaxValueValue - input2MinValueValue), "mNm");
                                    }

                                    // IN5 shows inputs bit 20 as a digital state, as in value 7.
                                    IN5Color = ((uInputsState & 0x00100000) == 0) ? Colors.Blue : Colors.Green;
                                    IN6Color = Colors.Blue;

                                    //Get operating mode
                                    operatingModeLed = _motionController.readMCObjectFromNetwork(operatingModeLed);
                                    // Same OUT1/OUT2 operating-mode rule as the branches above.
                                    int operatingModeLedValue = DataConverter.getNumericValue32(operatingModeLed.Value);
                                    if ((operatingModeLedValue == 1) ||
                                        (operatingModeLedValue == 2) ||
                                        (operatingModeLedValue == 4))
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = Colors.Blue;
                                    }
                                    else if (operatingModeLedValue == 3)
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    }
                                    OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                }
                                else if (value == 9)
                                {
                                    // Value 9: both analog inputs become position contributions,
                                    // and their sum is shown as IN5IN6Result. The usable position
                                    // span is split between the two inputs by a power-of-two
                                    // factor read from the controller, and each share is spread
                                    // over 1023 steps.
                                    IsIN5Visible = true;
                                    IsIN5IN6ResultVisible = true;

                                    //Get position range
                                    positionLimitMax = _motionController.readMCObjectFromNetwork(positionLimitMax);
                                    int positionLimitMaxValue = DataConverter.getNumericValue32(positionLimitMax.Value);
                                    positionLimitMin = _motionController.readMCObjectFromNetwork(positionLimitMin);
                                    int positionLimitMinValue = DataConverter.getNumericValue32(positionLimitMin.Value);
                                    positionRangeLimit = _motionController.readMCObjectFromNetwork(positionRangeLimit);
                                    // The span limits and the range limit are read as signed
                                    // 32-bit values.
                                    int positionRangeLimitValue = DataConverter.getNumericValue32(positionRangeLimit.Value);

                                    //Get proportion factor
                                    proportionFactorDivisor = _motionController.readMCObjectFromNetwork(proportionFactorDivisor);
                                    // The factor is 2 raised to the value read from the divisor
                                    // object; for example, 2 gives a factor of 4.
                                    double dProportionFactor = Math.Pow(2, Convert.ToDouble(DataConverter.getNumericValue32(proportionFactorDivisor.Value)));
                                    loopParameter = _motionController.readMCObjectFromNetwork(loopParameter);
                                    DataConverter.getNumericValue32(loopParameter.Value);

                                    // The span is the max limit minus the min limit, taken as
                                    // unsigned. Example: min -50000 and max 50000 give 100000.
                                    uint positionRange = (uint)(positionLimitMaxValue - positionLimitMinValue);
                                    // A span of exactly 0xFFFFFFFE is mapped to 0. Any other span
                                    // is capped at the range-limit value when that value is
                                    // smaller; for example, a span of 100000 with a limit of 60000
                                    // becomes 60000.
                                    if (positionRange != 0xFFFFFFFE)
                                    {
                                        if (positionRangeLimitValue < positionRange)
                                            positionRange = (uint)positionRangeLimitValue;
                                    }
                                    else
                                    {
                                        positionRange = 0;
                                    }

                                    // A fixed 1023 steps is used here, not the channel's ADC
                                    // width.
                                    double steps = 1023;
                                    // IN6 gets 1/factor of the span and IN5 the remaining (factor
                                    // - 1)/factor, each divided by 1023. Example: a span of 102300
                                    // and a factor of 4 give an in6Step of 25 and an in5Step of
                                    // 75.
                                    double in6Step = positionRange * (1 / dProportionFactor) / steps;
                                    // With a factor of 1 (divisor value 0), in5Step is 0, so input
                                    // 1 contributes nothing and the whole span goes to IN6.
                                    double in5Step = positionRange * ((dProportionFactor - 1) / dProportionFactor) / steps;

                                    //Get input 1 settings
                                    input1FunctionMode = _motionController.readMCObjectFromNetwork(input1FunctionMode);
                                    DataConverter.getNumericValue32(input1FunctionMode.Value);
                                    input1MaxValue = _motionController.readMCObjectFromNetwork(input1MaxValue);
                                    DataConverter.getNumericValue32(input1MaxValue.Value);
                                    input1MinValue = _motionController.readMCObjectFromNetwork(input1MinValue);
                                    DataConverter.getNumericValue32(input1MinValue.Value);
                                    analog2Voltage = _motionController.readMCObjectFromNetwork(analog2Voltage);
                                    uint analog2VoltageValue = DataConverter.getNumericValueU32(analog2Voltage.Value);
                                    _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2);
                                    // The raw channel-2 reading times in5Step; for example, raw
                                    // 100 with in5Step 75 gives 7500.
                                    double in5Position = analog2VoltageValue * in5Step;
                                    // Truncated toward zero by the int cast, then negated when
                                    // IsClockwiseDirection is true.
                                    IN5Value = (int)in5Position * (IsClockwiseDirection ? -1 : 1);

                                    //Get input 2 settings
                                    input2FunctionMode = _motionController.readMCObjectFromNetwork(input2FunctionMode);
                                    DataConverter.getNumericValue32(input2FunctionMode.Value);
                                    input2MaxValue = _motionController.readMCObjectFromNetwork(input2MaxValue);
                                    DataConverter.getNumericValue32(input2MaxValue.Value);
                                    input2MinValue = _motionController.readMCObjectFromNetwork(input2MinValue);
                                    DataConverter.getNumericValue32(input2MinValue.Value);
                                    analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                    uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                    _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                    // The raw channel-1 reading times in6Step; for example, raw
                                    // 100 with in6Step 25 gives 2500.
                                    double in6Position = analog1VoltageValue * in6Step;
                                    // Same truncation and sign as IN5, so both contributions
                                    // always share one sign.
                                    IN6Value = (int)in6Position * (IsClockwiseDirection ? -1 : 1);

                                    IN5Color = Colors.Blue;
                                    IN6Color = Colors.Blue;

                                    // Both operands are assigned just above, so the sum is not
                                    // null here. Example: 7500 + 2500 gives 10000, or -10000 with
                                    // IsClockwiseDirection.
                                    IN5IN6Result = IN5Value + IN6Value;

                                    // In this mode all four outputs follow bits 16 to 19 directly,
                                    // whatever the operating mode.
                                    OUT1Color = ((uOutputsState & 0x00010000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                }
                                else if (value == 10)
                                {
                                    // Value 10: the same split of the position span as value 9,
                                    // but the step sizes are whole numbers and no direction sign
                                    // is applied.
                                    IsIN5Visible = true;
                                    IsIN5IN6ResultVisible = true;

                                    //Get position range
                                    positionLimitMax = _motionController.readMCObjectFromNetwork(positionLimitMax);
                                    int positionLimitMaxValue = DataConverter.getNumericValue32(positionLimitMax.Value);
                                    positionLimitMin = _motionController.readMCObjectFromNetwork(positionLimitMin);
                                    int positionLimitMinValue = DataConverter.getNumericValue32(positionLimitMin.Value);
                                    positionRangeLimit = _motionController.readMCObjectFromNetwork(positionRangeLimit);
                                    int positionRangeLimitValue = DataConverter.getNumericValue32(positionRangeLimit.Value);

                                    //Get proportion factor
                                    proportionFactorDivisor = _motionController.readMCObjectFromNetwork(proportionFactorDivisor);
                                    // Power-of-two factor as in value 9.
                                    double dProportionFactor = Math.Pow(2, Convert.ToDouble(DataConverter.getNumericValue32(proportionFactorDivisor.Value)));
                                    loopParameter = _motionController.readMCObjectFromNetwork(loopParameter);
                                    DataConverter.getNumericValue32(loopParameter.Value);

                                    // Same span calculation, mapping and cap as in value 9.
                                    uint positionRange = (uint)(positionLimitMaxValue - positionLimitMinValue);
                                    if (positionRange != 0xFFFFFFFE)
                                    {
                                        if (positionRangeLimitValue < positionRange)
                                            positionRange = (uint)positionRangeLimitValue;
                                    }
                                    else
                                    {
                                        positionRange = 0;
                                    }

                                    int steps = 1023;
                                    // Each share is truncated to int before the integer division
                                    // by 1023, so every step is a whole count. Example: a span of
                                    // 100000 and a factor of 4 give (int)25000 / 1023 = 24 for IN6
                                    // and (int)75000 / 1023 = 73 for IN5.
                                    int in6Step = (int)(positionRange * (1 / dProportionFactor)) / steps;
                                    int in5Step = (int)(positionRange * ((dProportionFactor - 1) / dProportionFactor)) / steps;

                                    //Get input 1 settings
                                    input1FunctionMode = _motionController.readMCObjectFromNetwork(input1FunctionMode);
                                    DataConverter.getNumericValue32(input1FunctionMode.Value);
                                    input1MaxValue = _motionController.readMCObjectFromNetwork(input1MaxValue);
                                    DataConverter.getNumericValue32(input1MaxValue.Value);
                                    input1MinValue = _motionController.readMCObjectFromNetwork(input1MinValue);
                                    DataConverter.getNumericValue32(input1MinValue.Value);
                                    analog2Voltage = _motionController.readMCObjectFromNetwork(analog2Voltage);
                                    uint analog2VoltageValue = DataConverter.getNumericValueU32(analog2Voltage.Value);
                                    _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(2);
                                    // The raw reading is widened to long before multiplying, so
                                    // the product is computed in 64 bits; for example, raw 100
                                    // times step 73 gives 7300.
                                    IN5Value = (double)((long)analog2VoltageValue * in5Step);

                                    //Get input 2 settings
                                    input2FunctionMode = _motionController.readMCObjectFromNetwork(input2FunctionMode);
                                    DataConverter.getNumericValue32(input2FunctionMode.Value);
                                    input2MaxValue = _motionController.readMCObjectFromNetwork(input2MaxValue);
                                    DataConverter.getNumericValue32(input2MaxValue.Value);
                                    input2MinValue = _motionController.readMCObjectFromNetwork(input2MinValue);
                                    DataConverter.getNumericValue32(input2MinValue.Value);
                                    analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                    uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                    _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                    // Example: raw 100 times step 24 gives 2400, so with IN5 at
                                    // 7300 the result becomes 9700.
                                    IN6Value = (double)((long)analog1VoltageValue * in6Step);

                                    IN5Color = Colors.Blue;
                                    IN6Color = Colors.Blue;

                                    IN5IN6Result = IN5Value + IN6Value;

                                    // All four outputs follow bits 16 to 19, as in value 9.
                                    OUT1Color = ((uOutputsState & 0x00010000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                }
                                else if (value == 11)
                                {
                                    // Value 11: IN6 is a speed whose range comes either from the
                                    // input-2 settings or from one of four min/max speed sets
                                    // chosen by inputs bits 19 and 20. IN1 to IN4 are recomputed
                                    // here from the same inputs word, giving the same colours as
                                    // before the branch.
                                    IN1Color = ((uInputsState & 0x00010000) == 0) ? Colors.Blue : Colors.Green;
                                    IN2Color = ((uInputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    IN3Color = ((uInputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    IN4Color = ((uInputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;

                                    //Get rotation direction
                                    rotationDirection = _motionController.readMCObjectFromNetwork(rotationDirection);
                                    // Only bit 1 of the rotation-direction word is kept, so the
                                    // result is 0 or 2.
                                    ushort rotationDirectionValue = (ushort)(DataConverter.getNumericValueU16(rotationDirection.Value) & 0x0002);
                                    // Ends up true exactly when inputs bit 17 is clear. When true,
                                    // the raw input-2 range is used below instead of the selected
                                    // speed set.
                                    bool useInputRange = false;
                                    if (rotationDirectionValue == 0)
                                        useInputRange = ((uInputsState & 0x00020000) == 0);
                                    else
                                        useInputRange = ((uInputsState & 0x00020000) == 0);

                                    //Get input 2 settings
                                    input2FunctionMode = _motionController.readMCObjectFromNetwork(input2FunctionMode);
                                    int input2FunctionModeValue = DataConverter.getNumericValue32(input2FunctionMode.Value);
                                    input2MaxValue = _motionController.readMCObjectFromNetwork(input2MaxValue);
                                    int input2MaxValueValue = DataConverter.getNumericValue32(input2MaxValue.Value);
                                    input2MinValue = _motionController.readMCObjectFromNetwork(input2MinValue);
                                    int input2MinValueValue = DataConverter.getNumericValue32(input2MinValue.Value);

                                    double maxValue = 0.0;
                                    // Speed set: bits 19 and 20 both clear select set 1, bit 19
                                    // alone set 2, bit 20 alone set 3, and both set select set 4.
                                    // Example: an inputs word of 0x00080000 selects set 2.
                                    double minValue = 0.0;

                                    //Get selected "max speed" / "min speed"
                                    if (((uInputsState & 0x00080000) == 0) && ((uInputsState & 0x00100000) == 0))
                                    {
                                        //Retrieve max speed
                                        maxSpeedUser1 = _motionController.readMCObjectFromNetwork(maxSpeedUser1);
                                        // Max and min are read as unsigned 32-bit native speeds
                                        // and converted to rpm.
                                        maxValue = DataConverter.getNumericValueU32(maxSpeedUser1.Value);
                                        maxValue = _motionController.UnitsConverter.velocityNativeToUser(maxValue, "rpm");

                                        //Retrieve min speed
                                        minSpeedUser1 = _motionController.readMCObjectFromNetwork(minSpeedUser1);
                                        minValue = DataConverter.getNumericValueU32(minSpeedUser1.Value);
                                        minValue = _motionController.UnitsConverter.velocityNativeToUser(minValue, "rpm");
                                    }
                                    else if (((uInputsState & 0x00080000) != 0) && ((uInputsState & 0x00100000) == 0))
                                    {
                                        //Retrieve max speed 2
                                        maxSpeedUser2 = _motionController.readMCObjectFromNetwork(maxSpeedUser2);
                                        // Set 2, read and converted the same way.
                                        maxValue = DataConverter.getNumericValueU32(maxSpeedUser2.Value);
                                        maxValue = _motionController.UnitsConverter.velocityNativeToUser(maxValue, "rpm");

                                        //Retrieve min speed 2
                                        minSpeedUser2 = _motionController.readMCObjectFromNetwork(minSpeedUser2);
                                        minValue = DataConverter.getNumericValueU32(minSpeedUser2.Value);
                                        minValue = _motionController.UnitsConverter.velocityNativeToUser(minValue, "rpm");
                                    }
                                    else if (((uInputsState & 0x00080000) == 0) && ((uInputsState & 0x00100000) != 0))
                                    {
                                        //Retrieve max speed 3
                                        maxSpeedUser3 = _motionController.readMCObjectFromNetwork(maxSpeedUser3);
                                        // Set 3, read and converted the same way.
                                        maxValue = DataConverter.getNumericValueU32(maxSpeedUser3.Value);
                                        maxValue = _motionController.UnitsConverter.velocityNativeToUser(maxValue, "rpm");

                                        //Retrieve min speed 3
                                        minSpeedUser3 = _motionController.readMCObjectFromNetwork(minSpeedUser3);
                                        minValue = DataConverter.getNumericValueU32(minSpeedUser3.Value);
                                        minValue = _motionController.UnitsConverter.velocityNativeToUser(minValue, "rpm");
                                    }
                                    else
                                    {
                                        //Retrieve max speed 4
                                        maxSpeedUser4 = _motionController.readMCObjectFromNetwork(maxSpeedUser4);
                                        // Set 4, the fallback when both selector bits are set.
                                        maxValue = DataConverter.getNumericValueU32(maxSpeedUser4.Value);
                                        maxValue = _motionController.UnitsConverter.velocityNativeToUser(maxValue, "rpm");

                                        //Retrieve min speed 4
                                        minSpeedUser4 = _motionController.readMCObjectFromNetwork(minSpeedUser4);
                                        minValue = DataConverter.getNumericValueU32(minSpeedUser4.Value);
                                        minValue = _motionController.UnitsConverter.velocityNativeToUser(minValue, "rpm");
                                    }

                                    // 00:TRANSPARENT INPUT
                                    if (input2FunctionModeValue == 0)
                                    {
                                        // Transparent mode of input 2, read from channel 1.
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        if (useInputRange)
                                        {
                                            // With useInputRange the value stays in the native
                                            // units of the input-2 range, with no rpm conversion,
                                            // and is truncated to a whole number by the int cast.
                                            IN6Value = (int)(input2MinValueValue + (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1)) * (input2MaxValueValue - input2MinValueValue));
                                        }
                                        else
                                        {
                                            //  V = Vmin + (Vmax - Vmin) / NumberOfSteps * Voltage
                                            double numberOfSteps = Math.Pow(2, analog1Value.ADCBits) - 1;
                                            // Otherwise the reading is mapped linearly onto the
                                            // selected speed set in rpm and rounded to two
                                            // decimals. Example: 10 bits, min 100, max 3000 and
                                            // raw 512 give 2900 / 1023 ≈ 2.8348 per step, so 100 +
                                            // 1451.42 ≈ 1551.42.
                                            double speedStep = (maxValue - minValue) / numberOfSteps;
                                            IN6Value = Math.Round(speedStep * analog1VoltageValue + minValue, 2);
                                        }
                                    }
                                    //  01:ATTENUATION (X2)
                                    else if (input2FunctionModeValue == 1)
                                    {
                                        analog1Voltage = _motionController.readMCObjectFromNetwork(analog1Voltage);
                                        uint analog1VoltageValue = DataConverter.getNumericValueU32(analog1Voltage.Value);
                                        IOTypeValue analog1Value = _motionController.ConfigHelperSync.IOSettings.GetAnalogInputIOTypeValue(1);
                                        if (useInputRange)
                                        {
                                            // Doubled span truncated to int, then clamped to the
                                            // input-2 bounds in native units, in whichever order
                                            // they come.
                                            IN6Value = (int)(input2MinValueValue + 2 * (analog1VoltageValue / (Math.Pow(2, analog1Value.ADCBits) - 1) * (input2MaxValueValue - input2MinValueValue)));

                                            //Check min max
                                            if (input2MaxValueValue > input2MinValueValue)
                                                IN6Value = (int)Math.Max(Math.Min(IN6Value.Value, (double)input2MaxValueValue), (double)input2MinValueValue);
                                            else
                                                IN6Value = (int)Math.Max(Math.Min(IN6Value.Value, (double)input2MinValueValue), (double)input2MaxValueValue);
                                        }
                                        else
                                        {
                                            //  V = Vmin + (Vmax - Vmin) / NumberOfSteps * Voltage
                                            double numberOfSteps = Math.Pow(2, analog1Value.ADCBits) - 1;
                                            // The speed-set path applies the plain linear map,
                                            // without doubling or clamping, as in mode 0.
                                            double speedStep = (maxValue - minValue) / numberOfSteps;
                                            IN6Value = Math.Round(speedStep * analog1VoltageValue + minValue, 2);
                                        }
                                    }
                                    //  10:VELOTEQ
                                    else if (input2FunctionModeValue == 2)
                                    {
                                        input2GainNumerator = _motionController.readMCObjectFromNetwork(input2GainNumerator);
                                        input2GainDenominator = _motionController.readMCObjectFromNetwork(input2GainDenominator);

                                        // Denominator over numerator, as in the other branches.
                                        double dMultiplicator = (((double)DataConverter.getNumericValueU16(input2GainDenominator.Value)) / ((double)DataConverter.getNumericValueU16(input2GainNumerator.Value)));

                                        // With useInputRange the result is truncated to int in
                                        // native units; otherwise it lies between the selected
                                        // set's min and max in rpm, without rounding.
                                        if (useInputRange)
                                            IN6Value = (int)(input2MinValueValue + dMultiplicator * (input2MaxValueValue - input2MinValueValue));
                                        else
                                            IN6Value = minValue + dMultiplicator * (maxValue - minValue);
                                    }

                                    // IN5 shows inputs bit 20, and IN6 is fixed Blue.
                                    IN5Color = ((uInputsState & 0x00100000) == 0) ? Colors.Blue : Colors.Green;
                                    IN6Color = Colors.Blue;

                                    //Get operating mode
                                    operatingModeLed = _motionController.readMCObjectFromNetwork(operatingModeLed);
                                    // Operating mode 11 keeps OUT1 Blue and lets OUT2 to OUT4
                                    // follow bits 17 to 19. Any other mode fixes OUT1 and OUT2 at
                                    // Blue, and only OUT3 and OUT4 follow their bits.
                                    if (DataConverter.getNumericValue32(operatingModeLed.Value) == 11)
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                        OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                        OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                    }
                                    else
                                    {
                                        OUT1Color = Colors.Blue;
                                        OUT2Color = Colors.Blue;
                                        OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                        OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                    }

                                    // Set at the end of the branch, so a throw earlier in this
                                    // cycle leaves the previous visibility.
                                    IsIN5Visible = false;
                                }
                                else
                                {
                                    // Any other function value: no analog scaling, IN5Value and
                                    // IN6Value become null, and the remaining indicators follow
                                    // their bits: IN5 bit 20 and IN6 bit 21 of the inputs word,
                                    // OUT1 to OUT4 bits 16 to 19 of the outputs word.
                                    IN5Value = null;
                                    IN6Value = null;

                                    IN5Color = ((uInputsState & 0x00100000) == 0) ? Colors.Blue : Colors.Green;
                                    IN6Color = ((uInputsState & 0x00200000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT1Color = ((uOutputsState & 0x00010000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT2Color = ((uOutputsState & 0x00020000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT3Color = ((uOutputsState & 0x00040000) == 0) ? Colors.Blue : Colors.Green;
                                    OUT4Color = ((uOutputsState & 0x00080000) == 0) ? Colors.Blue : Colors.Green;
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // Reset after the cycle, including after a swallowed exception, so the
                            // next cycle starts more than 350 ms after this one finished.
                            firstTick = timer.getTick();
                        }
                        else
                        {
                            // Sleeps only the remaining time; for example, 120 ms elapsed gives a
                            // 230 ms sleep. The subtraction of a double from a UInt32 is done in
                            // double and cannot wrap, and here it is never negative because this
                            // branch runs only when elapsed is at most 350.
                            System.Threading.Thread.Sleep((int)Math.Max(wait - ellapsedTicks, 0));
                        }
                    }
                }
            }
        }

        #endregion Methods
    }
}
