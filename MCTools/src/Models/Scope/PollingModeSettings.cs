using MCManager.Models;
using MCTools.Models.Scope.Enums;
using MCTools.ViewModels;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;
using MCLIB_NET;

namespace MCTools.Models.Scope
{
    /// <summary>
    /// Polling Mode Settings class includes the properties used in the Polling mode for
    /// the capture mode window and scope chart.
    /// </summary>
    public class PollingModeSettings
    {
        #region Private Members

        /// <summary>
        /// Default value of the channel sample rate in milliseconds
        /// </summary>
        private const uint DEFAULT_SAMPLE_RATE_MILLISECONDS = 50;

        /// <summary>
        /// Minimum value of the channel sample rate in milliseconds
        /// </summary>
        private const uint VENUS_MINIMUM_SAMPLE_RATE_MILLISECONDS = 40;

        /// <summary>
        /// Minimum value of the channel sample rate in milliseconds
        /// </summary>
        private const uint DEFAULT_MINIMUM_SAMPLE_RATE_MILLISECONDS = 25;

        /// <summary>
        /// Maximum value of the channel sample rate in milliseconds
        /// </summary>
        private const uint MAXIMUM_SAMPLE_RATE_MILLISECONDS = 1200000;

        /// <summary>
        /// Default value of the scope time scale in seconds
        /// </summary>
        private const uint DEFAULT_TIME_SCALE_SECONDS = 10;

        /// <summary>
        /// Max value of the scope time scale in seconds
        /// </summary>
        private const uint MAX_TIME_SCALE_SECONDS = 60;

        /// <summary>
        /// Min value of the scope time scale in seconds
        /// </summary>
        private const uint MIN_TIME_SCALE_SECONDS = 1;

        /// <summary>
        /// The sampling rate of the channel
        /// </summary>
        private uint _u32SampleRate;

        /// <summary>
        /// Timescale value
        /// </summary>
        private uint _u32TimeScale;

        /// <summary>
        /// The motion controller associated with the scope channel
        /// </summary>
        private MotionController _motionController;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public PollingModeSettings(MotionController motionController)
        {
            _motionController = motionController;
            _u32SampleRate = DEFAULT_SAMPLE_RATE_MILLISECONDS;
            _u32TimeScale = DEFAULT_TIME_SCALE_SECONDS;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pollingModeSettings">Settings to copy</param>
        public PollingModeSettings(PollingModeSettings pollingModeSettings)
        {
            // The motion controller is shared with the source, so MinSampleRate in the copy
            // depends on the same controller.
            _u32SampleRate = pollingModeSettings._u32SampleRate;
            _u32TimeScale = pollingModeSettings._u32TimeScale;
            _motionController = pollingModeSettings._motionController;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Get/Set the sample rate
        /// </summary>
        public uint SampleRate
        {
            get { return _u32SampleRate; }
            set { _u32SampleRate = value; }
        }

        /// <summary>
        /// Min sample rate
        /// </summary>
        public uint MinSampleRate
        {
            get 
            {
                // The product name must match "Venus" exactly for the 40 ms minimum to apply; any
                // other name gives 25 ms. This needs the controller's online info to be present.
                if (_motionController.OnlineInfo.ProductNameStr == "Venus")
                {
                    return VENUS_MINIMUM_SAMPLE_RATE_MILLISECONDS;
                }
                else
                {
                    return DEFAULT_MINIMUM_SAMPLE_RATE_MILLISECONDS;
                }
            }
        }

        /// <summary>
        /// Max sample rate
        /// </summary>
        public uint MaxSampleRate
        {
            get { return MAXIMUM_SAMPLE_RATE_MILLISECONDS; }
        }

        /// <summary>
        /// Get/Set the time scale
        /// </summary>
        public uint TimeScale
        {
            get { return _u32TimeScale; }
            set { _u32TimeScale = value; }
        }

        /// <summary>
        /// Min time scale
        /// </summary>
        public uint MinTimeScale
        {
            get { return MIN_TIME_SCALE_SECONDS; }
        }

        /// <summary>
        /// Max time scale
        /// </summary>
        public uint MaxTimeScale
        {
            get { return MAX_TIME_SCALE_SECONDS; }
        }

        /// <summary>
        /// Get/set whether cursor dots are turned on or off
        /// </summary>
        public bool DisplayCursorDot
        {
            // Reads and writes the same global brush as the monitoring settings, so switching dots
            // on in either mode switches them on in both.
            get { return MCManagerClass.Instance.ScopeDotBrush != System.Windows.Media.Brushes.Transparent; }
            set
            {
                MCManagerClass.Instance.ScopeDotBrush = value ? System.Windows.Media.Brushes.LightGray : System.Windows.Media.Brushes.Transparent;
            }
        }

        #endregion Properties
    }
}
