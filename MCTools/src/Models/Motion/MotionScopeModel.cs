/*
 * Samples three controller objects (actual, target and demand) on a BackgroundWorker and plots
 * them as live time series. The constructor resolves the three indices to objects and wraps each
 * in a ScopeRegisterChannel. When the worker runs, its DoWork loop reads all three over the
 * network about every 20 ms and converts the raw values to user units by register type. The points
 * are added on the UI thread through the Dispatcher, and the pan-zoom range is kept on the last 10
 * seconds. Setting IsResetActive clears the plots and restarts the clock. A cancel request, or an
 * exception escaping the loop, sets AnnotationsGroup to "g1" and raises ScopeWorkerCancelled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MCManager.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace MCTools.Models.Motion {
    /// <summary>
    /// OnPropertyChanged comes from Telerik's ViewModelBase and raises the binding notifications
    /// used by the setters below.
    /// </summary>
    public class MotionScopeModel : ViewModelBase {
        private MotionController _motionController;
        /// <summary>
        /// This public field is the same instance that Worker returns. It supports cancellation,
        /// has no progress reporting, and DoWork is the only handler attached in this class.
        /// </summary>
        public BackgroundWorker _bWorkerScopePosition;
        /// <summary>
        /// Each channel's ChartPoints collection receives the samples. The loop reaches the
        /// channels through the public properties, so a replaced channel gets the next points.
        /// </summary>
        private ScopeRegisterChannel _motionActualChannel;
        private ScopeRegisterChannel _motionTargetChannel;
        private ScopeRegisterChannel _motionDemandChannel;
        /// <summary>
        /// These are index strings passed to getObjectByIndex with subindex "0x0". The loop
        /// resolves them again on every sample.
        /// </summary>
        private String _actualIndex;
        private String _targetIndex;
        private String _demandIndex;

        /// <summary>
        /// This is the stored axis maximum. The MaxX getter adds one to it when reading.
        /// </summary>
        private double _minX;
        private double _maxX;
        /// <summary>
        /// Pan-zoom bounds are fractions of the axis range, from 0 to 1.
        /// </summary>
        private double _dPanZoomStart;
        private double _dPanZoomStop;


        /// <summary>
        /// The Stopwatch is created fresh each time the loop starts and restarted on reset. Tick
        /// values are turned into time with Stopwatch.Frequency.
        /// </summary>
        public Stopwatch watch { get; set; }
        public long start_time { get; set; }
        /// <summary>
        /// This holds the tick count of the last sample taken, or of the loop start. It is the base
        /// for both the sampling interval check and the chart time step.
        /// </summary>
        public long last_loop_time { get; set; }

        /// <summary>
        /// The loop compares this with the milliseconds since the last sample, so it acts as the
        /// minimum spacing between samples in ms. The loop start and each reset set it to 20.
        /// </summary>
        public UInt32 sampleRate { get; set; }
        /// <summary>
        /// Chooses the vertical axis title and the unit conversion applied to every sample.
        /// </summary>
        private RegisterType registerType;


        /// <summary>
        /// Raised on the worker thread, not the UI thread, with null EventArgs. It fires both when
        /// cancellation is seen and when an exception ends the loop.
        /// </summary>
        public event EventHandler ScopeWorkerCancelled;

		public MotionScopeModel(MotionController motionController, String actualIndex, String targetIndex, String demandIndex, RegisterType registerType) {
			
			// The worker is only created and wired here; it is not started.
			_bWorkerScopePosition = new BackgroundWorker();
			_bWorkerScopePosition.DoWork += WorkerScopePositionDoWork;
			_bWorkerScopePosition.WorkerSupportsCancellation = true;

			_motionController = motionController;
			_actualIndex = actualIndex;
			_targetIndex = targetIndex;
            _demandIndex = demandIndex;
            
            // Each object is resolved once here to build the channels. Later changes to the index
            // properties change which objects the loop reads, but these channel objects stay as
            // they are.
            MCObject objActual = _motionController.getObjectByIndex(_actualIndex, "0x0");
			MCObject objTarget = _motionController.getObjectByIndex(_targetIndex, "0x0");
            MCObject objDemand = _motionController.getObjectByIndex(_demandIndex, "0x0");

            this.registerType = registerType;
            _motionActualChannel = new ScopeRegisterChannel(objActual, registerType, "c", "s");
			_motionTargetChannel = new ScopeRegisterChannel(objTarget, registerType, "c", "s");
            _motionDemandChannel = new ScopeRegisterChannel(objDemand, registerType, "c", "s");
            // An empty annotations group is the running state; the loop switches it to "g1" when
            // it stops, whether on cancellation or on an exception.
            _annotationsGroup = "";

            // Reset starts off. Only the loop clears it, after the reset has been carried out.
            IsResetActive = false;
		}


        /// <summary>
        /// Returns the same BackgroundWorker as the public field.
        /// </summary>
        public BackgroundWorker Worker {
            get { return _bWorkerScopePosition; }
        }

		/// <summary>
		/// The setter replaces the channel reference and raises a notification. Points already in
		/// the old channel stay with it.
		/// </summary>
		public ScopeRegisterChannel MotionActualChannel {
			get { return _motionActualChannel; }
			set {
				_motionActualChannel = value;
				OnPropertyChanged("MotionActualChannel");
			}
		}

		public ScopeRegisterChannel MotionTargetChannel {
			get { return _motionTargetChannel; }
			set {
				_motionTargetChannel = value;
				OnPropertyChanged("MotionTargetChannel");
			}
		}

        public ScopeRegisterChannel MotionDemandChannel {
            get { return _motionDemandChannel; }
            set {
                _motionDemandChannel = value;
                OnPropertyChanged("MotionDemandChannel");
            }
        }

		public String ChartHorizontalAxisTitle {
			get { return "Time (s)"; }
		}

		/// <summary>
		/// Only Position, Velocity and Torque produce a title; Regular, Motion, Acceleration and
		/// Current return an empty string. The unit text is read from the units converter on each
		/// get, and no notification is raised when it changes.
		/// </summary>
		public String ChartVerticalAxisTitle {
			get {
				String returnValue = "";
                switch (registerType)
                {
                    case RegisterType.Position:
                        returnValue = "Position (" + _motionController.UnitsConverter.PositionUnit + ")";
                        break;
                    case RegisterType.Velocity:
                        returnValue = "Velocity (" + _motionController.UnitsConverter.VelocityUnit + ")";
                        break;
                    case RegisterType.Torque:
                        returnValue = "Torque (" + _motionController.UnitsConverter.RotaryTorqueUnit + ")";
                        break;
                }
                return returnValue;
			}
		}

		/// <summary>
		/// The loop reads this before each sample, so a new index takes effect on the next pass.
		/// </summary>
		public String ActualIndex {
			get { return _actualIndex; }
			set {
				_actualIndex = value;
				OnPropertyChanged("ActualIndex");
			}
		}

		public String TargetIndex {
			get { return _targetIndex; }
			set {
				_targetIndex = value;
				OnPropertyChanged("TargetIndex");
			}
		}

        public String DemandIndex
        {
            get { return _demandIndex; }
            set
            {
                _demandIndex = value;
                OnPropertyChanged("DemandIndex");
            }
        }


        /// <summary>
        /// A notification is raised only when the value actually changes. The loop sets this to 0
        /// on every sample from the worker thread.
        /// </summary>
        public double MinX {
			get { return _minX; }
			set {
				if (_minX != value) {
					_minX = value;
					OnPropertyChanged("MinX");
				}
			}
		}

		/// <summary>
		/// The getter returns the stored value plus one; the setter compares against the stored
		/// value. For example, after the loop sets 10, MaxX reads 11 and setting 10 again raises
		/// nothing.
		/// </summary>
		public double MaxX {
			get { return (_maxX + 1); }
			set {
				if (_maxX != value) {
					_maxX = value;
					OnPropertyChanged("MaxX");
				}
			}
		}

		/// <summary>
		/// The loop writes this on the UI thread, using a fraction of the axis range derived from
		/// the last target point's time.
		/// </summary>
		public double PanZoomStart {
			get { return _dPanZoomStart; }
			set {
				if (_dPanZoomStart != value) {
					_dPanZoomStart = value;
					OnPropertyChanged("PanZoomStart");
				}
			}
		}

		public double PanZoomStop {
			get { return _dPanZoomStop; }
			set {
				if (_dPanZoomStop != value) {
					_dPanZoomStop = value;
					OnPropertyChanged("PanZoomStop");
				}
			}
		}


        /// <summary>
        /// Sums, in seconds, the intervals between samples actually taken. It grows only when a
        /// sample is read, and reset sets it back to 0.
        /// </summary>
        private double _dChartTime = 0;
        /// <summary>
        /// Empty while sampling. It is set to "g1" when the loop ends.
        /// </summary>
        private string _annotationsGroup;

		/// <summary>
		/// Main sampling loop. It runs until cancellation is seen or an exception escapes, and it
		/// swallows every exception; a failed network read or a null object ends the scope and
		/// still raises ScopeWorkerCancelled.
		/// </summary>
		private void WorkerScopePositionDoWork(object sender, DoWorkEventArgs e) {
            // The worker that raised DoWork; the loop polls its CancellationPending flag.
            BackgroundWorker bWorker = sender as BackgroundWorker;
            try
            {

                // Each run starts with a 20 ms interval and both time baselines at the stopwatch's
                // start.
                sampleRate = 20;
                watch = Stopwatch.StartNew();
                start_time = watch.ElapsedTicks;
                last_loop_time = watch.ElapsedTicks;
                //Generate the mainLoop.
                
                MCObject tmpObj = _motionController.getObjectByIndex("0x6075", "0x0"); 
                tmpObj = _motionController.readMCObjectFromNetwork(tmpObj);
                _u32RatedCurrentValue = DataConverter.getNumericValueU32(tmpObj.Value);
                
                // Each pass checks for cancellation, then either takes a sample (when more than
                // sampleRate ms have passed) or sleeps for the rest of the interval, and finally
                // applies any pending reset.
                while (true)
                {
                    //Try to break the loop when is the time.
                    if (bWorker.CancellationPending)
                    {
                        // Setting e.Cancel marks the worker's completion as cancelled; the outer
                        // catch path does not set it.
                        AnnotationsGroup = "g1";
                        e.Cancel = true;
                        if (ScopeWorkerCancelled != null)
                        {
                            //Raise the event 
                            ScopeWorkerCancelled(this, null);
                        }
                        break;
                    }
                    else
                    {
                        // The setter has no equality check, so this raises PropertyChanged from
                        // the worker thread on every pass.
                        AnnotationsGroup = "";
                    }



                    // Elapsed milliseconds since the last sample. For example, at 10,000,000 ticks
                    // per second, 250,000 ticks give 25 ms, which is more than 20 and triggers a
                    // sample.
                    long currentTime = watch.ElapsedTicks;
                    double loopTime = (double)(currentTime - last_loop_time) / Stopwatch.Frequency * 1000;

                    if (loopTime > sampleRate)
                    {

                        // Any exception in this block is caught and discarded, so one failed read
                        // or conversion skips that pass while the loop keeps running. Only
                        // failures outside this block end the scope.
                        try
                        {
                            // Notifications on all three collections are held until
                            // ResumeNotifications below. The adds and removes of one pass then
                            // reach the chart together.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                MotionActualChannel.ChartPoints.SuspendNotifications();
                                MotionTargetChannel.ChartPoints.SuspendNotifications();
                                MotionDemandChannel.ChartPoints.SuspendNotifications();

                            }));

                            Tuple<int, MCObject, double, RegisterType> pointActualInfo = null;
                            Tuple<int, MCObject, double, RegisterType> pointTargetInfo = null;
                            Tuple<int, MCObject, double, RegisterType> pointDemandInfo = null;

                            // Objects are resolved again on each pass, so index changes apply
                            // without rebuilding the channels.
                            MCObject tmpObjActual = _motionController.getObjectByIndex(ActualIndex, "0x0");
                            MCObject tmpObjTarget = _motionController.getObjectByIndex(TargetIndex, "0x0");
                            MCObject tmpObjDemand = _motionController.getObjectByIndex(DemandIndex, "0x0");

                            RegisterType channelType = registerType;

                            // Only the actual object is checked for null. If it is null, no point
                            // info is built and nothing is plotted this pass. last_loop_time also
                            // stays unchanged, so the next pass tries to sample at once.
                            if (tmpObjActual != null)
                            {
                                MCObject mcObjActual = _motionController.readMCObjectFromNetwork(tmpObjActual);
                                MCObject mcObjTarget = _motionController.readMCObjectFromNetwork(tmpObjTarget);
                                MCObject mcObjDemand = _motionController.readMCObjectFromNetwork(tmpObjDemand);
                                // Time is taken after all three network reads, so the read time
                                // counts toward this sample's interval. All three points share one
                                // timestamp.
                                currentTime = watch.ElapsedTicks;

                                // Adds the seconds since the last sample. For example, 250,000
                                // ticks at 10,000,000 per second add 0.025, and about 400 such
                                // passes bring the chart time to 10 s.
                                _dChartTime += ((double)(currentTime - last_loop_time)) / Stopwatch.Frequency;
                                //Now add them to the axis.
                                pointActualInfo = new Tuple<int, MCObject, double, RegisterType>(0, mcObjActual, Math.Round(_dChartTime, 3), channelType);
                                pointTargetInfo = new Tuple<int, MCObject, double, RegisterType>(0, mcObjTarget, Math.Round(_dChartTime, 3), channelType);
                                pointDemandInfo = new Tuple<int, MCObject, double, RegisterType>(0, mcObjDemand, Math.Round(_dChartTime, 3), channelType);
                                // Moves the baseline forward only after a successful read, so the
                                // next interval is measured from this sample.
                                last_loop_time = currentTime;
                            }

                            // Conversion and insertion run on the UI thread because they change
                            // bound collections.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                                //Add data from communication
                                if (pointActualInfo != null)
                                {
                                    // The value is null when the read object or its SyncValue is
                                    // null, or when its data type has no case in
                                    // ConvertValueToDecimal.
                                    ScopeChartPoint p = new ScopeChartPoint(ConvertValueToDecimal(pointActualInfo.Item2, pointActualInfo.Item4), pointActualInfo.Item3);
                                    // If the last two stored points already equal the new value,
                                    // the last one is removed before the add. A flat stretch then
                                    // keeps only its first and latest points. For example, 5 at t1
                                    // and 5 at t2, followed by a new 5 at t3, leaves 5 at t1 and 5
                                    // at t3.
                                    if (MotionActualChannel.ChartPoints.Count > 1)
                                    {
                                        if (MotionActualChannel.ChartPoints.ElementAt(MotionActualChannel.ChartPoints.Count - 2).Value == p.Value && MotionActualChannel.ChartPoints.ElementAt(MotionActualChannel.ChartPoints.Count - 1).Value == p.Value)
                                        {
                                            MotionActualChannel.ChartPoints.RemoveAt(MotionActualChannel.ChartPoints.Count - 1);
                                        }
                                    }
                                    MotionActualChannel.ChartPoints.Add(p);

                                }
                                // Same rule: a repeated value replaces the last point of a flat
                                // run in the target series.
                                if (pointTargetInfo != null)
                                {
                                    ScopeChartPoint p = new ScopeChartPoint(ConvertValueToDecimal(pointTargetInfo.Item2, pointTargetInfo.Item4), pointTargetInfo.Item3);
                                    if (MotionTargetChannel.ChartPoints.Count > 1)
                                    {
                                        if (MotionTargetChannel.ChartPoints.ElementAt(MotionTargetChannel.ChartPoints.Count - 2).Value == p.Value && MotionTargetChannel.ChartPoints.ElementAt(MotionTargetChannel.ChartPoints.Count - 1).Value == p.Value)
                                        {
                                            MotionTargetChannel.ChartPoints.RemoveAt(MotionTargetChannel.ChartPoints.Count - 1);
                                        }
                                    }
                                    MotionTargetChannel.ChartPoints.Add(p);

                                }
                                // Same rule for the demand series.
                                if (pointDemandInfo != null)
                                {
                                    ScopeChartPoint p = new ScopeChartPoint(ConvertValueToDecimal(pointDemandInfo.Item2, pointDemandInfo.Item4), pointDemandInfo.Item3);
                                    if (MotionDemandChannel.ChartPoints.Count > 1)
                                    {
                                        if (MotionDemandChannel.ChartPoints.ElementAt(MotionDemandChannel.ChartPoints.Count - 2).Value == p.Value && MotionDemandChannel.ChartPoints.ElementAt(MotionDemandChannel.ChartPoints.Count - 1).Value == p.Value)
                                        {
                                            MotionDemandChannel.ChartPoints.RemoveAt(MotionDemandChannel.ChartPoints.Count - 1);
                                        }
                                    }
                                    MotionDemandChannel.ChartPoints.Add(p);
                                }
                            }));

                            // The axis always starts at 0. MaxX stays at least 10, so it reads 11
                            // until the chart time passes 10 s; after that it reads the chart time
                            // plus one.
                            MinX = 0;
                            MaxX = Math.Max(_dChartTime, 10);

                            double deltaX = 10;
                            // The window position comes from the target series alone. If that
                            // series is empty, ElementAt throws and the inner catch ends this
                            // pass.
                            int totalCount = MotionTargetChannel.ChartPoints.Count;
                            double lastValue = MotionTargetChannel.ChartPoints.ElementAt(totalCount - 1).Time;
                            // Only the last 10 seconds are shown once more than 10 have passed.
                            // For example, with the last point at 15 s and MaxX reading 16, start
                            // is (15 − 10) / 16 = 0.3125, which shows 5 s to 16 s.
                            if (lastValue > deltaX)
                            {
                                double maxVal = MaxX;
                                double start = (lastValue - deltaX) / maxVal;
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    PanZoomStart = start;
                                    PanZoomStop = 1;
                                }));
                            }
                            else
                            {
                                // Until 10 s have passed, the whole axis is visible.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    PanZoomStart = 0;
                                    PanZoomStop = 1;
                                }));
                            }

                            // Resumes notifications so the chart picks up this pass's changes.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                MotionActualChannel.ChartPoints.ResumeNotifications();
                                MotionTargetChannel.ChartPoints.ResumeNotifications();
                                MotionDemandChannel.ChartPoints.ResumeNotifications();
                            }));

                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // The sleep covers the rest of the interval, with the fraction of a
                        // millisecond dropped. For example, loopTime 7.6 becomes 7 and the thread
                        // sleeps 13 ms. In this branch loopTime is at most sampleRate, so the
                        // unsigned subtraction stays in range.
                        Thread.Sleep(Math.Max((int)(sampleRate - (uint)loopTime), 0));
                    }

                    // Checked after every pass, whether a sample was taken or not. The reset runs
                    // on the UI thread and clears the flag there, so one request resets once.
                    if (IsResetActive)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            // All three series are emptied, and the chart time, interval and
                            // baselines go back to their starting values. Plotting then begins
                            // again from 0 s.
                            MotionTargetChannel.ChartPoints.Clear();
                            MotionActualChannel.ChartPoints.Clear();
                            MotionDemandChannel.ChartPoints.Clear();
                            sampleRate = 20;
                            _dChartTime = 0;
                            watch.Restart();
                            start_time = watch.ElapsedTicks;
                            last_loop_time = watch.ElapsedTicks;

                            IsResetActive = false;
                        }));
                    }

                }
            }
            catch (Exception) {
                // This is reached for failures outside the inner try, such as the read before the
                // loop or a failed reset dispatch. e.Cancel is not set here, and the exception is
                // swallowed, so the worker completes without a cancelled flag or an error.
                AnnotationsGroup = "g1";
                if (ScopeWorkerCancelled != null)
                {
                    ScopeWorkerCancelled(this, null);
                }
                
            }
		}

        /// <summary>
        /// A plain flag with no change notification. It is set outside this class and read by the
        /// loop on the worker thread.
        /// </summary>
        public bool IsResetActive { get; set; }
        
        /// <summary>
        /// Parses the object's SyncValue according to its DataType: as hexadecimal when the Value
        /// string starts with "0x", otherwise as decimal text. The raw number is then mapped to
        /// user units by register type. It returns null when the object or SyncValue is null, and
        /// for any data type without a case here. Parse failures throw to the caller.
        /// </summary>
        private Decimal? ConvertValueToDecimal(MCObject tmpObj, RegisterType regType)
        {
            if (tmpObj == null || tmpObj.SyncValue == null)
                return null;

            switch (tmpObj.DataType)
            {
                // All unsigned widths are read into UInt64. Convert's base-16 parse accepts the
                // "0x" prefix, so "0x1F4" gives 500.
                case DataTypeValue.UNSIGNED16:
                case DataTypeValue.UNSIGNED24:
                case DataTypeValue.UNSIGNED32:
                case DataTypeValue.UNSIGNED8:
                    {
                        UInt64 value;
                        if (tmpObj.Value.StartsWith("0x"))
                        {
                            value = Convert.ToUInt64(tmpObj.SyncValue, 16);
                        }
                        else { value = Convert.ToUInt64(tmpObj.SyncValue); }

                        double returnValue = 0;
                        switch (regType)
                        {

                            case RegisterType.Position:
                                returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                break;
                            case RegisterType.Velocity:
                                returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                break;
                            case RegisterType.Acceleration:
                                returnValue = _motionController.UnitsConverter.accelerationNativeToUser(value, _motionController.UnitsConverter.AccelerationUnit);
                                break;
                            case RegisterType.Torque:
                                returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                break;
                            case RegisterType.Current:
                                // Uses the rated current value read once when the loop started.
                                returnValue = _motionController.UnitsConverter.currentRatedToValue(value, _u32RatedCurrentValue);
                                break;

                            // The controller's current operation mode, read on every call, decides
                            // whether the value is treated as position, velocity or torque. Any
                            // other mode leaves the raw number.
                            case RegisterType.Motion:
                                if (SettingsMotion.IsPositionOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                }
                                else if (SettingsMotion.IsVelocityOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                }
                                else if (SettingsMotion.IsTorqueOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                }
                                else
                                {
                                    returnValue = value;
                                }
                                break;
                            // Regular, and any register type without its own case, plots the raw
                            // number unchanged.
                            case RegisterType.Regular:
                            default:
                                returnValue = value;
                                break;
                        }
                        // The double result is converted to decimal for the chart point.
                        return Convert.ToDecimal(returnValue);
                    }
                // Signed types are parsed at their own width, so hex text is read as two's
                // complement at that width. For example, "0xFF" gives −1 here rather than 255.
                case DataTypeValue.INTEGER8:
                    {
                        SByte value;
                        if (tmpObj.Value.StartsWith("0x"))
                        {
                            value = Convert.ToSByte(tmpObj.SyncValue, 16);
                        }
                        else { value = Convert.ToSByte(tmpObj.SyncValue); }
                        double returnValue = 0;
                        switch (regType)
                        {
                            case RegisterType.Position:
                                returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                break;
                            case RegisterType.Velocity:
                                returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                break;
                            case RegisterType.Acceleration:
                                returnValue = _motionController.UnitsConverter.accelerationNativeToUser(value, _motionController.UnitsConverter.AccelerationUnit);
                                break;
                            case RegisterType.Torque:
                                returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                break;
                            case RegisterType.Current:
                                returnValue = _motionController.UnitsConverter.currentRatedToValue(value, _u32RatedCurrentValue);
                                break;
                            case RegisterType.Motion:
                                if (SettingsMotion.IsPositionOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                }
                                else if (SettingsMotion.IsVelocityOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                }
                                else if (SettingsMotion.IsTorqueOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                }
                                else
                                {
                                    returnValue = value;
                                }
                                break;
                            case RegisterType.Regular:
                            default:
                                returnValue = value;
                                break;
                        }
                        return Convert.ToDecimal(returnValue);
                    }
                // Same flow at 16-bit width, so "0xFFFF" gives −1.
                case DataTypeValue.INTEGER16:
                    {
                        Int16 value;
                        if (tmpObj.Value.StartsWith("0x"))
                        {
                            value = Convert.ToInt16(tmpObj.SyncValue, 16);
                        }
                        else { value = Convert.ToInt16(tmpObj.SyncValue); }
                        double returnValue = 0;
                        switch (regType)
                        {
                            case RegisterType.Position:
                                returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                break;
                            case RegisterType.Velocity:
                                returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                break;
                            case RegisterType.Acceleration:
                                returnValue = _motionController.UnitsConverter.accelerationNativeToUser(value, _motionController.UnitsConverter.AccelerationUnit);
                                break;
                            case RegisterType.Torque:
                                returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                break;
                            case RegisterType.Current:
                                returnValue = _motionController.UnitsConverter.currentRatedToValue(value, _u32RatedCurrentValue);
                                break;
                            case RegisterType.Motion:
                                if (SettingsMotion.IsPositionOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                }
                                else if (SettingsMotion.IsVelocityOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                }
                                else if (SettingsMotion.IsTorqueOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                }
                                else
                                {
                                    returnValue = value;
                                }
                                break;
                            case RegisterType.Regular:
                            default:
                                returnValue = value;
                                break;
                        }
                        return Convert.ToDecimal(returnValue);
                    }
                // Same flow at 32-bit width.
                case DataTypeValue.INTEGER32:
                    {
                        Int32 value;
                        if (tmpObj.Value.StartsWith("0x"))
                        {
                            value = Convert.ToInt32(tmpObj.SyncValue, 16);
                        }
                        else { value = Convert.ToInt32(tmpObj.SyncValue); }
                        double returnValue = 0;
                        switch (regType)
                        {
                            case RegisterType.Position:
                                returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                break;
                            case RegisterType.Velocity:
                                returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                break;
                            case RegisterType.Acceleration:
                                returnValue = _motionController.UnitsConverter.accelerationNativeToUser(value, _motionController.UnitsConverter.AccelerationUnit);
                                break;
                            case RegisterType.Torque:
                                returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                break;
                            case RegisterType.Current:
                                returnValue = _motionController.UnitsConverter.currentRatedToValue(value, _u32RatedCurrentValue);
                                break;
                            case RegisterType.Motion:
                                if (SettingsMotion.IsPositionOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                }
                                else if (SettingsMotion.IsVelocityOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                }
                                else if (SettingsMotion.IsTorqueOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                }
                                else
                                {
                                    returnValue = value;
                                }
                                break;
                            case RegisterType.Regular:
                            default:
                                returnValue = value;
                                break;
                        }
                        return Convert.ToDecimal(returnValue);
                    }
                // Same flow at 64-bit width; the value is converted to double by the units
                // converter calls or by the raw assignment.
                case DataTypeValue.INTEGER64:
                    {
                        Int64 value;
                        if (tmpObj.Value.StartsWith("0x"))
                        {
                            value = Convert.ToInt64(tmpObj.SyncValue, 16);
                        }
                        else { value = Convert.ToInt64(tmpObj.SyncValue); }
                        double returnValue = 0;
                        switch (regType)
                        {
                            case RegisterType.Position:
                                returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                break;
                            case RegisterType.Velocity:
                                returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                break;
                            case RegisterType.Acceleration:
                                returnValue = _motionController.UnitsConverter.accelerationNativeToUser(value, _motionController.UnitsConverter.AccelerationUnit);
                                break;
                            case RegisterType.Torque:
                                returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                break;
                            case RegisterType.Current:
                                returnValue = _motionController.UnitsConverter.currentRatedToValue(value, _u32RatedCurrentValue);
                                break;
                            case RegisterType.Motion:
                                if (SettingsMotion.IsPositionOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.positionNativeToUser(value, _motionController.UnitsConverter.PositionUnit);
                                }
                                else if (SettingsMotion.IsVelocityOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.velocityNativeToUser(value, _motionController.UnitsConverter.VelocityUnit);
                                }
                                else if (SettingsMotion.IsTorqueOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                {
                                    returnValue = _motionController.UnitsConverter.torqueNativeToUser(value, _motionController.UnitsConverter.RotaryTorqueUnit);
                                }
                                else
                                {
                                    returnValue = value;
                                }
                                break;
                            case RegisterType.Regular:
                            default:
                                returnValue = value;
                                break;
                        }
                        return Convert.ToDecimal(returnValue);
                    }
            }
            // Reached for any data type not matched above, so such objects plot with a null value.
            return null;
        }

        /// <summary>
        /// This setter has no equality check, so every assignment raises a notification, including
        /// the repeated empty value set on each pass.
        /// </summary>
        public string AnnotationsGroup {
            get { return _annotationsGroup; }
            set {
                _annotationsGroup = value;
                OnPropertyChanged("AnnotationsGroup");
            }
        }

        /// <summary>
        /// Set once per run before sampling starts, and read only for Current conversions.
        /// </summary>
        private UInt32 _u32RatedCurrentValue;
    }
}
