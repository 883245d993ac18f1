using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using MCLIB_NET;
using MCLocalization.Resources;
using MCManager.Models.Enums;
using Microsoft.Practices.Prism.Commands;

namespace MCManager.Models
{
    /// <summary>
    /// The status bar: the current drive's state, DC bus voltage and fault (and the number of
    /// faults in its history, kept in CurrentDriveInfo), read from the drive every
    /// POLLING_PERIOD_MS while CanPoolDriveInformation is true (windows moving the motor pause it);
    /// the panic command (F12) stops the current drive and leaves it disabled.
    /// </summary>
    public class Statusbar : INotifyPropertyChanged
    {
        public const String NO_FAULT = "N/A";
        private const int POLLING_PERIOD_MS = 500;
        private static readonly Lazy<Statusbar> _instance = new Lazy<Statusbar>(() => new Statusbar());
        private readonly System.Threading.Timer _pollingTimer;
        private int _iPolling;
        private StateMachine _eDriveStatus = StateMachine.Unknown;
        private double _dDriveVoltage;
        private String _sFaultMessage = NO_FAULT;

        public event PropertyChangedEventHandler PropertyChanged;

        private Statusbar()
        {
            CanPoolDriveInformation = true;
            PanicCommand = new DelegateCommand<object>(OnPanic);
            _pollingTimer = new System.Threading.Timer(state => PollDriveInformation(), null, POLLING_PERIOD_MS, POLLING_PERIOD_MS);
        }

        public static Statusbar Instance
        {
            get { return _instance.Value; }
        }

        #region Properties
        public bool CanPoolDriveInformation { get; set; }

        public StateMachine DriveStatus
        {
            get { return _eDriveStatus; }
            private set
            {
                if (_eDriveStatus != value)
                {
                    _eDriveStatus = value;
                    OnPropertyChanged("DriveStatus");
                    OnPropertyChanged("DriveStatusText");
                    OnPropertyChanged("DriveStatusBackground");
                }
            }
        }

        /// <summary>
        /// The drive's state as shown to the user.
        /// </summary>
        public String DriveStatusText
        {
            get { return GetFriendlyDriveStatusText(DriveStatus); }
        }

        public Brush DriveStatusBackground
        {
            get
            {
                switch (DriveStatus)
                {
                    case StateMachine.OperationEnabled: return Brushes.Green;
                    case StateMachine.QuickStopActive: return Brushes.DarkOrange;
                    case StateMachine.FaultReactionActive:
                    case StateMachine.Fault: return Brushes.Red;
                    default: return Brushes.Gray;
                }
            }
        }

        /// <summary>
        /// DC bus voltage in V.
        /// </summary>
        public double DriveVoltage
        {
            get { return _dDriveVoltage; }
            private set
            {
                if (_dDriveVoltage != value)
                {
                    _dDriveVoltage = value;
                    OnPropertyChanged("DriveVoltage");
                }
            }
        }

        /// <summary>
        /// The text of the drive's fault; NO_FAULT when there is none.
        /// </summary>
        public String FaultMessage
        {
            get { return _sFaultMessage; }
            private set
            {
                if (_sFaultMessage != value)
                {
                    _sFaultMessage = value;
                    OnPropertyChanged("FaultMessage");
                    OnPropertyChanged("FaultMessageBackground");
                }
            }
        }

        public Brush FaultMessageBackground
        {
            get { return FaultMessage == NO_FAULT ? Brushes.Transparent : Brushes.Red; }
        }

        public ICommand PanicCommand { get; private set; }
        #endregion

        public static String GetFriendlyDriveStatusText(StateMachine eStatus)
        {
            String sKey = eStatus == StateMachine.SwitchOn ? "SwitchedOn" : eStatus.ToString();
            return ResourceTexts.ResourceManager.GetString(sKey, ResourceTexts.Culture) ?? sKey;
        }

        private static MotionController CurrentDrive
        {
            get { return MCManagerClass.Instance.getOnlineMCByName(MCManagerClass.Instance.CurrentDriveInfo.Name); }
        }

        /// <summary>
        /// One reading at a time; a drive that does not answer shows as unknown.
        /// </summary>
        private void PollDriveInformation()
        {
            if (!CanPoolDriveInformation || Interlocked.Exchange(ref _iPolling, 1) == 1)
            {
                return;
            }
            try
            {
                MotionController mc = CurrentDrive;
                if (mc == null)
                {
                    DriveStatus = StateMachine.Unknown;
                    DriveVoltage = 0;
                    FaultMessage = NO_FAULT;
                    return;
                }
                DriveStatus = (StateMachine)mc.getCurrentState();
                DriveVoltage = mc.readMCObjectFromNetwork(mc.getObjectByIndex("0x6079", "0x00")).SyncValue.getNumericValueU32() / 1000.0;
                FaultMessage = DriveStatus == StateMachine.Fault
                    ? mc.GetErrorDescription(mc.readMCObjectFromNetwork(mc.getObjectByIndex("0x603F", "0x00")).SyncValue.getNumericValueU16())
                    : NO_FAULT;
                // Read into a copy: the drive-faults pane clears the history through the object itself.
                MCManagerClass.Instance.CurrentDriveInfo.NumberOfFaults = mc.readMCObjectFromNetwork(new MCObject(mc.getObjectByIndex("0x1003", "0x00"))).SyncValue.getNumericValueU8();
            }
            catch (Exception)
            {
                DriveStatus = StateMachine.Unknown;
            }
            finally
            {
                Interlocked.Exchange(ref _iPolling, 0);
            }
        }

        /// <summary>
        /// Quick stop: the motor stops at the quick stop deceleration and the drive is left in
        /// Switch on disabled.
        /// </summary>
        private void OnPanic(object arg)
        {
            MotionController mc = CurrentDrive;
            if (mc == null)
            {
                return;
            }
            try
            {
                mc.setStateMachine(EStateMachineStatusManaged.QuickStopActive);
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError("Panic", e.Message);
            }
        }

        private void OnPropertyChanged(String sPropertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
    }
}
