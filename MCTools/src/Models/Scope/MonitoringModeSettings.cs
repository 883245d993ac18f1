using MCManager.Models;
using MCTools.Models.Scope.Enums;
using MCTools.ViewModels;
using MCLIB_NET;

namespace MCTools.Models.Scope
{
    public class MonitoringModeSettings
    {
        /// <summary>
        /// Default value of the monitoring time in ms
        /// </summary>
        private const uint DEFAULT_MONITORING_TIME_MILLISECONDS = 1000;

        /// <summary>
        /// Minimum value of the monitoring time in ms
        /// </summary>
        public const uint MINIMUM_MONITORING_TIME_MILLISECONDS = 1;

        /// <summary>
        /// Maximum value of the monitoring time in ms
        /// </summary>
        public const uint MAXIMUM_MONITORING_TIME_MILLISECONDS = 60000;

        /// <summary>
        /// Default value of the auto rearm delay in ms
        /// </summary>
        private const ushort DEFAULT_AUTO_REARM_DELAY_MILLISECONDS = 1000;

        /// <summary>
        /// Default value of the monitoring sampling rate in ms
        /// </summary>
        private const ushort DEFAULT_MONITORING_SAMPLING_RATE_MILLISECONDS = 50;

        /// <summary>
        /// Default value of the max sampling rate
        /// </summary>
        private const ushort DEFAULT_MAX_SAMPLING_RATE = 10000;

        /// <summary>
        /// Default value of the trigger delay in ms
        /// </summary>
        private const uint DEFAULT_TRIGGER_DELAY = 0;

        /// <summary>
        /// True if the auto rearm parameter is enabled, false if disabled.
        /// </summary>
        private bool _bAutoRearmEnabled;

        /// <summary>
        /// The auto rearm delay
        /// </summary>
        private ushort _u16AutoRearmDelay;

        /// <summary>
        /// The sampling rate of the channel
        /// </summary>
        private ushort _u16MonitoringSamplingRate;

        /// <summary>
        /// The baseline sampling rate 
        /// </summary>
        private ushort _u16MaxSamplingRate;

        /// <summary>
        /// The MonitoringTrigger value for the monitoring channel
        /// </summary>
        private MonitoringTriggers _monitoringTrigger;

        /// <summary>
        /// Monitoring time and trigger delay are stored only on this object, so settings that share
        /// it also share those values.
        /// </summary>
        private Monitoring _monitoring;

        /// <summary>
        /// Constructor with default values
        /// </summary>
        public MonitoringModeSettings(Monitoring monitoring)
        {
            _monitoring = monitoring;
            _u16MaxSamplingRate = DEFAULT_MAX_SAMPLING_RATE;
            _u16MonitoringSamplingRate = DEFAULT_MONITORING_SAMPLING_RATE_MILLISECONDS;
            _monitoringTrigger = MonitoringTriggers.OnMotion;
            _bAutoRearmEnabled = false;
            _u16AutoRearmDelay = DEFAULT_AUTO_REARM_DELAY_MILLISECONDS;

            // These go through the properties, so the defaults are written to the shared
            // monitoring object.
            MonitoringTime = DEFAULT_MONITORING_TIME_MILLISECONDS;
            TriggerDelay = DEFAULT_TRIGGER_DELAY;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="monitoringModeSettings">Settings to copy</param>
        public MonitoringModeSettings(MonitoringModeSettings monitoringModeSettings)
        {
            // The monitoring object is shared, not cloned, so assigning MonitoringTime and
            // TriggerDelay below writes the source's values back to that same object.
            _monitoring = monitoringModeSettings._monitoring;
            MonitoringTime = monitoringModeSettings.MonitoringTime;
            MaxSamplingRate = monitoringModeSettings.MaxSamplingRate;
            MonitoringSamplingRate = monitoringModeSettings.MonitoringSamplingRate;
            TriggerValue = monitoringModeSettings.TriggerValue;
            AutoRearmEnabled = monitoringModeSettings.AutoRearmEnabled;
            AutoRearmDelay = monitoringModeSettings.AutoRearmDelay;
            TriggerDelay = monitoringModeSettings.TriggerDelay;
        }

        /// <summary>
        /// Get/Set the monitoring time
        /// </summary>
        public double MonitoringTime
        {
            get { return _monitoring.Duration; }
            set { _monitoring.Duration = value; }
        }

        /// <summary>
        /// Min monitoring time
        /// </summary>
        public uint MinMonitoringTime
        {
            get { return MINIMUM_MONITORING_TIME_MILLISECONDS; }
        }

        /// <summary>
        /// Max monitoring time
        /// </summary>
        public uint MaxMonitoringTime
        {
            get { return MAXIMUM_MONITORING_TIME_MILLISECONDS; }
        }

        /// <summary>
        /// Get/Set the max sampling rate
        /// </summary>
        public ushort MaxSamplingRate
        {
            get { return _u16MaxSamplingRate; }
            set { _u16MaxSamplingRate = value; }
        }

        /// <summary>
        /// Get/Set the monitoring sampling rate
        /// </summary>
        public ushort MonitoringSamplingRate
        {
            get { return _u16MonitoringSamplingRate; }
            set { _u16MonitoringSamplingRate = value; }
        }

        /// <summary>
        /// Get the actual drive sampling rate
        /// </summary>
        public double ActualDriveSamplingRate
        {
            // The ushort maximum is divided by the monitoring object's sampling rate. With the
            // default maximum of 10000 and a divisor of 50, the result is 200. The result is only
            // well defined when that divisor is non-zero.
            get { return MaxSamplingRate / _monitoring.SamplingRate; }
        }

        /// <summary>
        /// Get/Set the monitoring trigger value
        /// </summary>
        public MonitoringTriggers TriggerValue
        {
            get { return _monitoringTrigger; }
            set { _monitoringTrigger = value; }
        }

        /// <summary>
        /// Get/Set the trigger delay
        /// </summary>
        public double TriggerDelay
        {
            get { return _monitoring.TriggerDelay; }
            set { _monitoring.TriggerDelay = value; }
        }

        /// <summary>
        /// Get/Set the auto rearm
        /// </summary>
        public bool AutoRearmEnabled
        {
            get { return _bAutoRearmEnabled; }
            set { _bAutoRearmEnabled = value; }
        }

        /// <summary>
        /// Get/Set the auto rearm delay
        /// </summary>
        public ushort AutoRearmDelay
        {
            get { return _u16AutoRearmDelay; }
            set { _u16AutoRearmDelay = value; }
        }

        /// <summary>
        /// Get/set whether cursor dots are turned on or off
        /// </summary>
        public bool DisplayCursorDot
        {
            // The cursor dot setting is stored in a brush on a shared global instance, so it
            // applies to every settings object; any brush other than Transparent counts as on.
            get { return MCManagerClass.Instance.ScopeDotBrush != System.Windows.Media.Brushes.Transparent; }
            set
            {
                MCManagerClass.Instance.ScopeDotBrush = value ? System.Windows.Media.Brushes.LightGray : System.Windows.Media.Brushes.Transparent;
            }
        }
    }
}
