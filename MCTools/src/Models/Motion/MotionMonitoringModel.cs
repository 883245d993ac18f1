/*
 * Records motion signals with a drive's monitoring recorder and turns the samples into chart
 * points for a WPF view model. The constructor resolves three object indices into register
 * channels and finds the recorder of the controller's online node. Only the actual and demand
 * channels are recorded. The background worker maps their registers to recorder entries, starts a
 * recording on the UI thread and polls its state, reporting changes through ScopeStateChanged. It
 * then reads the samples on the dispatcher, converting them to user units, and repeats while
 * auto-rearm is on. When the worker finishes, the horizontal axis range is set from the first and
 * last sample times.
 */
using MCLIB_NET;
using MCManager.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using MCTools.Models.Scope.Enums;
using MCLocalization.Resources;

namespace MCTools.Models.Motion
{
    public class MotionMonitoringModel : ViewModelBase
    {
        /// <summary>
        /// Supplies object lookup, network reads, unit conversion, the operation mode and the
        /// online device info used throughout.
        /// </summary>
        private MotionController _motionController;
        /// <summary>
        /// Runs WorkerDoWorkMonitoring. Only DoWork is handled, so all UI updates go through
        /// Application.Current.Dispatcher rather than progress or completion events.
        /// </summary>
        private BackgroundWorker _bWorkerMonitoring;
        private ScopeRegisterChannel _motionActualChannel;
        private ScopeRegisterChannel _motionTargetChannel;
        private ScopeRegisterChannel _motionDemandChannel;
        /// <summary>
        /// The order of this list sets the recorder entry ids: UpdateMonitoringChannels maps and
        /// the worker reads in the same order from 1, so actual is entry 1 and demand is entry 2.
        /// </summary>
        private List<IScopeChannel> _channels;
        private string _actualIndex;
        private string _targetIndex;
        private string _demandIndex;
        /// <summary>
        /// Horizontal axis range, written after each run from the recorded sample times.
        /// </summary>
        private double _minX = 0;
        private double _maxX = 0;
        /// <summary>
        /// Written directly by the worker as 0 and 1 after each recording, without change
        /// notification.
        /// </summary>
        private double _dPanZoomStart = 0;
        private double _dPanZoomStop = 0;
        private RegisterType registerType;
        private string _annotationsGroup = "";
        /// <summary>
        /// Milliseconds the worker waits before re-arming the recorder on each pass after the
        /// first.
        /// </summary>
        private int AutoRearmDelay = 1000;
        private Monitoring _monitoring;
        /// <summary>
        /// When true, the worker keeps re-arming and re-reading until cancellation. Otherwise it
        /// records once.
        /// </summary>
        private bool AutoRearmEnabled;

        private Visibility _busyIndicatorVisibility;
        private double _dBusyIndicatorProgressValue;
        private int _maxNumberOfSamples;
        private bool _isBusyIndicatorIndeterminate = false;
        private string _sEmptyContentText;

        /// <summary>
        /// Each index is looked up at sub-index "0x0". The monitoring object is taken from the
        /// first channel of the online device, using the controller's NodeID, so the controller
        /// must have online info when this runs.
        /// </summary>
        public MotionMonitoringModel(MotionController motionController, string actualIndex, string targetIndex, string demandIndex, RegisterType registerType)
        {
            // Cancellation support lets the polling loop and the read step check
            // CancellationPending.
            _bWorkerMonitoring = new BackgroundWorker();
            _bWorkerMonitoring.DoWork += WorkerDoWorkMonitoring;
            _bWorkerMonitoring.WorkerSupportsCancellation = true;
            
            _motionController = motionController;
            _actualIndex = actualIndex;
            _targetIndex = targetIndex;
            _demandIndex = demandIndex;

            MCObject objActual = _motionController.getObjectByIndex(_actualIndex, "0x0");
            MCObject objTarget = _motionController.getObjectByIndex(_targetIndex, "0x0");
            MCObject objDemand = _motionController.getObjectByIndex(_demandIndex, "0x0");
            this.registerType = registerType;

            _motionActualChannel = new ScopeRegisterChannel(objActual, registerType, "c", "s");
            _motionTargetChannel = new ScopeRegisterChannel(objTarget, registerType, "c", "s");
            _motionDemandChannel = new ScopeRegisterChannel(objDemand, registerType, "c", "s");
            // The target channel is built and exposed, but it is not in this list, so recordings
            // never fill its chart points.
            _channels = new List<IScopeChannel>() { _motionActualChannel , _motionDemandChannel };
            _annotationsGroup = "";

            _monitoring = _motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).Monitoring;
        }

        /// <summary>
        /// Puts the recorder in a known state before each run: it re-initialises it, sets sampling
        /// rate 5 and trigger delay 0, clears entries, then maps each channel's register to
        /// consecutive entries. For example, with two channels, actual goes to entry 1 and demand
        /// to entry 2.
        /// </summary>
        public void UpdateMonitoringChannels()
        {
            _monitoring.Init();
            _monitoring.SamplingRate = 5;
            _monitoring.TriggerDelay = 0;

            // Entries 1 to 4 are cleared whatever the channel count, so no mapping from an earlier
            // setup is left behind.
            _monitoring.UnmapRegisterFromEntry(1);
            _monitoring.UnmapRegisterFromEntry(2);
            _monitoring.UnmapRegisterFromEntry(3);
            _monitoring.UnmapRegisterFromEntry(4);

            byte deviceEntryId = 1;
            foreach (IScopeChannel ch in _channels)
            {
                // Each channel is cast to ScopeRegisterChannel. A channel of another IScopeChannel
                // type would throw InvalidCastException here.
                Register r = new MCLIB_NET.Register();
                // Index and sub-index are parsed from the object's text with DataConverter as
                // unsigned 32-bit and 8-bit values.
                r.address = new Address()
                {
                    index = DataConverter.getNumericValueU32(((ScopeRegisterChannel)ch).Object.Index),
                    subIndex = DataConverter.getNumericValueU8(((ScopeRegisterChannel)ch).Object.SubIndex)
                };
                r.dataSize = GetDataSizeManagedFromDataType(((ScopeRegisterChannel)ch).Object.DataType);

                // The post-increment maps with the current id and then advances it for the next
                // channel.
                _monitoring.MapRegisterToEntry(deviceEntryId++, r);
            }
        }
        
        /// <summary>
        /// Maps an object dictionary data type to a recorder sample size. Any type not listed, for
        /// example INTEGER64, falls back to INT32.
        /// </summary>
        public static EDataSizeManaged GetDataSizeManagedFromDataType(DataTypeValue dataTypeValue)
        {
            EDataSizeManaged dataSizeManaged;
            switch (dataTypeValue)
            {
                case DataTypeValue.Void: dataSizeManaged = EDataSizeManaged.VOID; break;
                case DataTypeValue.UNSIGNED8: dataSizeManaged = EDataSizeManaged.UINT8; break;
                case DataTypeValue.INTEGER8: dataSizeManaged = EDataSizeManaged.INT8; break;
                case DataTypeValue.UNSIGNED16: dataSizeManaged = EDataSizeManaged.UINT16; break;
                case DataTypeValue.INTEGER16: dataSizeManaged = EDataSizeManaged.INT16; break;
                case DataTypeValue.UNSIGNED32: dataSizeManaged = EDataSizeManaged.UINT32; break;
                case DataTypeValue.INTEGER32: dataSizeManaged = EDataSizeManaged.INT32; break;
                case DataTypeValue.UNSIGNED64:
                    {
                        dataSizeManaged = EDataSizeManaged.UINT64;
                        break;
                    }
                default:
                    {
                        dataSizeManaged = EDataSizeManaged.INT32;
                        break;
                    }
            }
            return dataSizeManaged;
        }

        /// <summary>
        /// The class never calls RunWorkerAsync or CancelAsync itself, so this property is how a
        /// recording is started and stopped.
        /// </summary>
        public BackgroundWorker Worker
        {
            get
            {
                return _bWorkerMonitoring;
            }
        }

        public ScopeRegisterChannel MotionActualChannel
        {
            get
            {
                return _motionActualChannel;
            }
            set
            {
                _motionActualChannel = value;
                OnPropertyChanged("MotionActualChannel");
            }
        }

        public ScopeRegisterChannel MotionTargetChannel
        {
            get
            {
                return _motionTargetChannel;
            }
            set
            {
                _motionTargetChannel = value;
                OnPropertyChanged("MotionTargetChannel");
            }
        }

        public ScopeRegisterChannel MotionDemandChannel
        {
            get
            {
                return _motionDemandChannel;
            }
            set
            {
                _motionDemandChannel = value;
                OnPropertyChanged("MotionDemandChannel");
            }
        }

        /// <summary>
        /// Fixed text that does not depend on the register type.
        /// </summary>
        public string ChartHorizontalAxisTitle
        {
            get
            {
                return "Time (s)";
            }
        }

        /// <summary>
        /// The unit is read from the converter each time the getter runs. Any register type other
        /// than Position, Velocity or Torque, such as Current, gives an empty title.
        /// </summary>
        public string ChartVerticalAxisTitle
        {
            get
            {
                string result = "";
                switch (registerType)
                {
                    case RegisterType.Position:
                        result = "Position (" + _motionController.UnitsConverter.PositionUnit + ")";
                        break;
                    case RegisterType.Velocity:
                        result = "Velocity (" + _motionController.UnitsConverter.VelocityUnit + ")";
                        break;
                    case RegisterType.Torque:
                        result = "Torque (" + _motionController.UnitsConverter.RotaryTorqueUnit + ")";
                        break;
                }
                return result;
            }
        }

        public string ActualIndex
        {
            get
            {
                return _actualIndex;
            }
            set
            {
                _actualIndex = value;
                OnPropertyChanged("ActualIndex");
            }
        }
        public string TargetIndex
        {
            get
            {
                return _targetIndex;
            }
            set
            {
                _targetIndex = value;
                OnPropertyChanged("TargetIndex");
            }
        }
        public string DemandIndex
        {
            get
            {
                return _demandIndex;
            }
            set
            {
                _demandIndex = value;
                OnPropertyChanged("DemandIndex");
            }
        }

        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public double MinX
        {
            get
            {
                return _minX;
            }
            set
            {
                if (_minX != value)
                {
                    _minX = value;
                    OnPropertyChanged("MinX");
                }
            }
        }

        /// <summary>
        /// The getter adds 1 to the stored value, while the setter compares with the raw stored
        /// value. For example, storing 2.5 makes the getter return 3.5, and assigning that 3.5 back
        /// stores 3.5 so the getter then returns 4.5.
        /// </summary>
        public double MaxX
        {
            get
            {
                return _maxX + 1;
            }
            set
            {
                if (_maxX != value)
                {
                    _maxX = value;
                    OnPropertyChanged("MaxX");
                }
            }
        }

        public double PanZoomStart
        {
            get
            {
                return _dPanZoomStart;
            }
            set
            {
                if (_dPanZoomStart != value)
                {
                    _dPanZoomStart = value;
                    OnPropertyChanged("PanZoomStart");
                }
            }
        }

        public double PanZoomStop
        {
            get
            {
                return _dPanZoomStop;
            }
            set
            {
                if (_dPanZoomStop != value)
                {
                    _dPanZoomStop = value;
                    OnPropertyChanged("PanZoomStop");
                }
            }
        }

        public string AnnotationsGroup
        {
            get
            {
                return _annotationsGroup;
            }
            set
            {
                _annotationsGroup = value;
                OnPropertyChanged("AnnotationsGroup");
            }
        }


        /// <summary>
        /// Runs on the worker thread. It remaps entries, reads the rated current once, and starts
        /// the recorder. It then loops: wait, re-arm if not the first pass, poll until Complete or
        /// cancelled, and fill chart points on the UI thread. After the loop it updates the axis
        /// range.
        /// </summary>
        private void WorkerDoWorkMonitoring(object sender, DoWorkEventArgs e)
        {
            // The sender is the worker created in the constructor. Its CancellationPending flag is
            // what ends the polling and the outer loop.
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                // Remapping on every run keeps the recorder entries in line with the order of
                // _channels that the read step relies on.
                UpdateMonitoringChannels();

                #region read rated current value
                // Object 0x6075 is re-read from the network each run. Its value is used only to
                // scale channels of type Current.
                MCObject objActual = _motionController.getObjectByIndex("0x6075", "0x0");
                objActual = _motionController.readMCObjectFromNetwork(objActual);
                UInt32 u32RatedCurrentValue = DataConverter.getNumericValueU32(objActual.Value);
                #endregion

                // The recorder is started once before the loop, so the first pass must skip the
                // delay and the second RunAsync.
                bool first = true;

                // Invoke blocks the worker until RunAsync has been called on the UI thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    _monitoring.RunAsync();
                }));

                do
                {
                    try
                    {
                        if (!first)
                        {
                            // From the second pass on, the worker waits AutoRearmDelay, 1000 ms by
                            // default, before starting a new recording.
                            System.Threading.Thread.Sleep(AutoRearmDelay);
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate
                            {
                                _monitoring.RunAsync();
                            }));
                        }
                        else
                        {
                            first = false;
                        }

                        EMonitoringStateManaged state = _monitoring.State;

                        // Polls every 1 ms and reports only state changes. If the state already
                        // reads Complete, polling is skipped and the samples are read at once.
                        // Cancellation also breaks out of this loop.
                        while (state != EMonitoringStateManaged.Complete &&
                                 !worker.CancellationPending)
                        {
                            EMonitoringStateManaged newState = _monitoring.State;
                            if (newState != state)
                            {
                                // UI state is sent only for Preparing, FillingEntries and
                                // CollectingData. Complete and any other state send nothing.
                                switch (newState)
                                {
                                    case EMonitoringStateManaged.Preparing:
                                        ScopeStateChanged(ScopeState.Preparing);
                                        break;
                                    case EMonitoringStateManaged.FillingEntries:
                                        ScopeStateChanged(ScopeState.FillingEntries);
                                        break;
                                    case EMonitoringStateManaged.CollectingData:
                                        ScopeStateChanged(ScopeState.CollectingData);
                                        break;
                                    case EMonitoringStateManaged.Complete:
                                        break;
                                }
                                // The state is updated for every new value, including unlisted
                                // ones, so each change is handled once.
                                state = newState;
                            }
                            // A 1 ms sleep between polls keeps the loop from spinning at full
                            // speed.
                            System.Threading.Thread.Sleep(1);
                        }

                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                        delegate
                                        {
                                            // Cancellation is checked again on the UI thread, so a
                                            // cancel during polling leaves the previous chart
                                            // points as they were.
                                            if (!worker.CancellationPending)
                                            {
                                                // A single list of time values is shared by all
                                                // entries. Sample i of each entry is paired with
                                                // timeValues[i], and too few time values would
                                                // throw, to be caught by the pass's catch.
                                                List<double> timeValues = _monitoring.GetTimeValues();
                                                // Fields are set directly, so no change notification
                                                // is raised for PanZoomStart or PanZoomStop.
                                                _dPanZoomStart = 0;
                                                _dPanZoomStop = 1;

                                                byte deviceEntryId = 1;
                                                foreach (IScopeChannel ch in _channels)
                                                {
                                                    // Points are cleared before refilling, so each run
                                                    // replaces the previous plot rather than appending
                                                    // to it.
                                                    ch.ChartPoints.Clear();

                                                    // deviceEntryId follows the same order and starting
                                                    // value as the mapping in UpdateMonitoringChannels,
                                                    // so each channel reads its own entry.
                                                    List<int> samples = _monitoring.GetSamplesForEntry(deviceEntryId);
                                                    for (int i = 0; i < samples.Count; ++i)
                                                    {
                                                        double val;
                                                        // The conversion is chosen by each channel's own
                                                        // Type, and the unit comes from the converter at the
                                                        // time of reading.
                                                        switch (ch.Type)
                                                        {
                                                            case RegisterType.Position:
                                                                val = _motionController.UnitsConverter.positionNativeToUser(samples[i], _motionController.UnitsConverter.PositionUnit);
                                                                break;
                                                            case RegisterType.Velocity:
                                                                val = _motionController.UnitsConverter.velocityNativeToUser(samples[i], _motionController.UnitsConverter.VelocityUnit);
                                                                break;
                                                            case RegisterType.Acceleration:
                                                                val = _motionController.UnitsConverter.accelerationNativeToUser(samples[i], _motionController.UnitsConverter.AccelerationUnit);
                                                                break;
                                                            case RegisterType.Torque:
                                                                val = _motionController.UnitsConverter.torqueNativeToUser(samples[i], _motionController.UnitsConverter.RotaryTorqueUnit);
                                                                break;
                                                            case RegisterType.Current:
                                                                // Current samples are scaled against the rated
                                                                // current read from 0x6075 at the start of the run.
                                                                val = _motionController.UnitsConverter.currentRatedToValue((double)samples[i], u32RatedCurrentValue);
                                                                break;
                                                            case RegisterType.Motion:
                                                                // Motion channels follow the operation mode, which
                                                                // is read again for every sample. A mode that is not
                                                                // position, velocity or torque keeps the raw sample
                                                                // value.
                                                                if (SettingsMotion.IsPositionOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                                                {
                                                                    val = _motionController.UnitsConverter.positionNativeToUser(samples[i], _motionController.UnitsConverter.PositionUnit);
                                                                }
                                                                else if (SettingsMotion.IsVelocityOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                                                {
                                                                    val = _motionController.UnitsConverter.velocityNativeToUser(samples[i], _motionController.UnitsConverter.VelocityUnit);
                                                                }
                                                                else if (SettingsMotion.IsTorqueOperationMode(_motionController.ConfigHelperSync.MotionSettings.OperationMode))
                                                                {
                                                                    val = _motionController.UnitsConverter.torqueNativeToUser(samples[i], _motionController.UnitsConverter.RotaryTorqueUnit);
                                                                }
                                                                else
                                                                {
                                                                    val = samples[i];
                                                                }
                                                                break;
                                                            case RegisterType.Regular:
                                                            default:
                                                                val = (double)samples[i];
                                                                break;
                                                        }
                                                        // The value becomes a decimal and the time is
                                                        // rounded to 4 places, so 0.123456 s is plotted at
                                                        // 0.1235.
                                                        ch.ChartPoints.Add(new ScopeChartPoint((decimal)val, Math.Round(timeValues[i], 4)));
                                                    }
                                                    // Advances after each channel, whether or not it had
                                                    // samples.
                                                    deviceEntryId++;
                                                }
                                            }
                                        }));
                        }
                    }
                    catch (Exception)
                    {
                        // An exception in one pass is swallowed, and the loop goes on to the next
                        // pass only if auto-rearm is on and no cancel is pending.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                       delegate
                                       {
                                       }));
                    }
                }
                while (AutoRearmEnabled && !worker.CancellationPending);
            }
            catch (Exception)
            {
            }

            {
                // After the loop ends, change notifications for the two plotted channels are
                // raised on the UI thread, and the axis range is set from the earliest first time
                // and the latest last time.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                        delegate
                                        {
                                            OnPropertyChanged<ScopeRegisterChannel>(() => MotionActualChannel);
                                            OnPropertyChanged<ScopeRegisterChannel>(() => MotionDemandChannel);
                                            try
                                            {
                                                // For example, demand times 0.0 to 2.0 and actual
                                                // times 0.001 to 1.999 give MinX 0 and a stored MaxX
                                                // of 2.0, which reads as 3.0. If either list is
                                                // empty, First throws, the exception is caught, and
                                                // both bounds keep their old values.
                                                MinX = Math.Min(MotionDemandChannel.ChartPoints.First().Time, MotionActualChannel.ChartPoints.First().Time);
                                                MaxX = Math.Max(MotionDemandChannel.ChartPoints.Last().Time, MotionActualChannel.ChartPoints.Last().Time);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }));
            }
        }

        /// <summary>
        /// Set to localized resource text by ScopeStateChanged to describe the current recording
        /// state.
        /// </summary>
        public string EmptyContentText
        {
            get
            {
                return this._sEmptyContentText;
            }
            set
            {
                this._sEmptyContentText = value;
                OnPropertyChanged("EmptyContentText");
            }
        }

        /// <summary>
        /// Notifies through the expression-based overload on every set, even when the value is
        /// unchanged.
        /// </summary>
        public Visibility BusyIndicatorVisibility
        {
            get
            {
                return this._busyIndicatorVisibility;
            }
            set
            {
                _busyIndicatorVisibility = value;
                OnPropertyChanged(() => BusyIndicatorVisibility);
            }
        }

        public bool BusyIndicatorIsIndeterminate
        {
            get
            {
                return this._isBusyIndicatorIndeterminate;
            }
            set
            {
                _isBusyIndicatorIndeterminate = value;
                OnPropertyChanged(() => BusyIndicatorIsIndeterminate);
            }
        }

        /// <summary>
        /// Reset to 0 when entries start filling. Nothing in this class sets any other value.
        /// </summary>
        public double BusyIndicatorProgressValue
        {
            get
            {
                return this._dBusyIndicatorProgressValue;
            }
            set
            {
                _dBusyIndicatorProgressValue = value;
                OnPropertyChanged(() => BusyIndicatorProgressValue);
            }
        }

        /// <summary>
        /// Called from the worker thread, so the property updates are marshalled to the UI thread
        /// with Invoke. States not listed leave all indicator properties unchanged.
        /// </summary>
        internal void ScopeStateChanged(ScopeState newScopeState)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                       delegate
                       {
                           switch (newScopeState)
                           {
                               case ScopeState.IDLE:
                                   BusyIndicatorVisibility = Visibility.Collapsed;
                                   EmptyContentText = ResourceTexts.ScopeEmptyContentStoppedWithChannelsText;
                                   break;

                               case ScopeState.Preparing:
                                   BusyIndicatorVisibility = Visibility.Visible;
                                   BusyIndicatorIsIndeterminate = true;
                                   EmptyContentText = ResourceTexts.ScopeEmptyContentPreparingText;
                                   break;

                               case ScopeState.WaitingForTrigger:
                                   BusyIndicatorVisibility = Visibility.Visible;
                                   BusyIndicatorIsIndeterminate = true;
                                   EmptyContentText = ResourceTexts.ScopeEmptyContentWaitingForTriggerText;
                                   break;

                               // The indicator stays indeterminate while entries fill, and the
                               // progress value is reset for the collecting phase that follows.
                               case ScopeState.FillingEntries:
                                   BusyIndicatorVisibility = Visibility.Visible;
                                   BusyIndicatorIsIndeterminate = true;
                                   BusyIndicatorProgressValue = 0;
                                   EmptyContentText = ResourceTexts.ScopeEmptyContentRecordingText;
                                   break;

                               // Switches the indicator to determinate but leaves the progress
                               // value as it is, which is 0 after the filling phase.
                               case ScopeState.CollectingData:
                                   BusyIndicatorVisibility = Visibility.Visible;
                                   BusyIndicatorIsIndeterminate = false;
                                   EmptyContentText = ResourceTexts.ScopeEmptyContentCollectingDataText;
                                   break;
                           }
                       }));
        }
    }
}
