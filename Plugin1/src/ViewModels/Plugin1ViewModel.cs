/*
 * Presents a motion controller's velocity to a WPF view. The target velocity is stored in native
 * units and converted to and from user units through the controller's UnitsConverter on each
 * access. It is written to the device on command, on each change while auto-send is on, or after
 * the motor is enabled. A BackgroundWorker started by Load reads the actual-velocity object about
 * every 200 ms and publishes it through ActualVelocity until Unload asks it to cancel.
 * MotionController must be assigned before the unit-dependent members or Load are used, because
 * they dereference it.
 */
using MCManager.Models;
using Telerik.Windows.Controls;
using System.Windows.Input;
using System;
using System.ComponentModel;

namespace Plugin1.ViewModels
{
    public class Plugin1ViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned only through the MotionController property; every converter-backed property and
        /// network call goes through this reference.
        /// </summary>
        private MotionController _motionController;
        private BackgroundWorker _backgroundWorkerPolling;

        /// <summary>
        /// Held in user units, already converted by the polling loop before it is stored.
        /// </summary>
        private double _actualVelocity;
        /// <summary>
        /// Kept in the controller's native units, so a change of VelocityUnits changes what
        /// TargetVelocity returns without touching this field.
        /// </summary>
        private double _targetVelocity;
        private bool _autoSendVelocity;

        public Plugin1ViewModel()
        {
            _actualVelocity = 0;
            _targetVelocity = 0;
            _autoSendVelocity = false;

            // The handlers ignore the command parameter and act on the view model's current state.
            SetTargetVelocityCommand = new DelegateCommand(OnSetTargetVelocity);
            EnableMotorCommand = new DelegateCommand(OnEnableMotor);
            DisableMotorCommand = new DelegateCommand(OnDisableMotor);
            
            _backgroundWorkerPolling = new BackgroundWorker();
            _backgroundWorkerPolling.WorkerSupportsCancellation = true;
            // The worker is only wired here; Load starts it.
            _backgroundWorkerPolling.DoWork += new DoWorkEventHandler(StartPolling);
        }

        public MotionController MotionController 
        {
            get { return _motionController; }
            set
            {
                _motionController = value;
            }
        }

        public double ActualVelocity
        {
            get { return _actualVelocity; }
            set
            {
                _actualVelocity = value;
                OnPropertyChanged(() => ActualVelocity);
            }
        }

        public double TargetVelocity
        {
            get { return _motionController.UnitsConverter.velocityNativeToUser(_targetVelocity, VelocityUnits); }
            set
            {
                // Converts before any send, so SendTargetVelocity always writes the native value.
                // With auto-send on, every set writes to the device, including one made by
                // LoadConfiguration.
                _targetVelocity = _motionController.UnitsConverter.velocityUserToNative(value, VelocityUnits);
                if (_autoSendVelocity)
                {
                    SendTargetVelocity();
                }
                OnPropertyChanged(() => TargetVelocity);
            }
        }

        public bool AutoSendVelocity
        {
            get { return _autoSendVelocity;  }
            set
            {
                _autoSendVelocity = value;
                OnPropertyChanged(() => AutoSendVelocity);
            }
        }

        public String VelocityUnits
        {
            get { return _motionController.UnitsConverter.VelocityUnit; }
        }

        public bool IsIntegerVelocity
        {
            get { return _motionController.UnitsConverter.IsIntegerVelocity(); }
        }

        public void Load()
        {
            // RunWorkerAsync throws if the worker is still busy, so Load must not run again before
            // an earlier polling run has ended.
            _backgroundWorkerPolling.RunWorkerAsync();
        }

        public void Unload()
        {
            // CancelAsync only sets CancellationPending, so the loop may keep running for up to
            // one sleep (about 200 ms) after this returns.
            _backgroundWorkerPolling.CancelAsync();
        }

        private void SendTargetVelocity()
        {
            try
            {
                // Looks up the object at index 0x60FF, sub-index 0x00, and writes the native
                // target velocity as its string value. Any failure, including a missing object, is
                // shown to the user instead of being thrown.
                MCObject mcObject = _motionController.getObjectByIndex("0x60FF", "0x00");
                mcObject.Value = _targetVelocity.ToString();
                _motionController.writeMCObjectToNetwork(mcObject);
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Error", "Error sending target velocity:" + Environment.NewLine + ex.Message);
            }
        }

        public ICommand SetTargetVelocityCommand { get; set; }

        void OnSetTargetVelocity(object parameter)
        {
            SendTargetVelocity();
        }

        public ICommand EnableMotorCommand { get; set; }

        void OnEnableMotor(object parameter)
        {
            try
            {
                // Reaches the device node through the first channel of the online device, matched
                // by the controller's NodeID.
                _motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).MotionController.EnableMotor();
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Error", "Error on enable motor:" + Environment.NewLine + ex.Message);
            }

            // Runs even when enabling failed, because the exception above is caught and not
            // rethrown.
            if (_autoSendVelocity)
            {
                SendTargetVelocity();
            }
        }

        public ICommand DisableMotorCommand { get; set; }

        void OnDisableMotor(object parameter)
        {
            try
            {
                _motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).MotionController.DisableMotor();
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Error", "Error on disable motor:" + Environment.NewLine + ex.Message);
            }
        }

        private void StartPolling(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Polling runs only if the object at 0x606C/0x0 exists; otherwise DoWork returns at
            // once and ActualVelocity keeps its value.
            MCObject mcObject = _motionController.getObjectByIndex("0x606C", "0x0");
            if (mcObject != null)
            {
                // Force a first read to display a fisrt value
                try
                {
                    // The read returns the object that later reads reuse. Its value is taken as a
                    // 32-bit number and converted to user units. Read errors are ignored, so the
                    // display keeps the last good value.
                    mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                    ActualVelocity = _motionController.UnitsConverter.velocityNativeToUser(
                        DataConverter.getNumericValue32(mcObject.Value), VelocityUnits);
                }
                catch (Exception)
                {
                }

                // Watch for cancellation while going to sleep
                Timer timer = new Timer();
                // Target time between reads, in milliseconds, as measured by
                // getEllapsedMilliseconds.
                uint uiThreadTarget = 200;
                timer.getTick();
                long uiThreadTick = timer.getTick();
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    else
                    {
                        long currentTick = timer.getTick();
                        double ellapsed = timer.getEllapsedMilliseconds(uiThreadTick, currentTick);
                        // The comparison is strict. For example, after 120 ms the loop sleeps 80
                        // ms, and the next pass then finds more than 200 ms and reads. At exactly
                        // 200 ms it sleeps 0 ms and checks again.
                        if (ellapsed > uiThreadTarget)
                        {
                            try
                            {
                                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                                ActualVelocity = _motionController.UnitsConverter.velocityNativeToUser(
                                    DataConverter.getNumericValue32(mcObject.Value), VelocityUnits);
                            }
                            catch (Exception)
                            {
                            }

                            // Reset timing info
                            uiThreadTick = timer.getTick();
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(Math.Max((int)uiThreadTarget - (int)ellapsed, 0));
                        }
                    }
                }
            }
        }
    }
}
