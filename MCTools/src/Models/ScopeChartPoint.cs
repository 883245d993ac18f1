namespace MCTools.Models
{
    /// <summary>
    /// A single plotted sample, a time paired with a value that may be null.
    /// </summary>
    public class ScopeChartPoint
    {
        #region Private Members

        /// <summary>
        /// The scope point value (nullable as some channels have different sampling rates (eg. capture rate vs. monitoring rate))
        /// </summary>
        private decimal? _value;

        /// <summary>
        /// The scope channel time
        /// </summary>
        private double _time;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ScopeChartPoint(){ }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="time">The scope channel time</param>
        public ScopeChartPoint(double time)
        {
            _time = time;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The scope value</param>
        /// <param name="time">The scope channel time</param>
        public ScopeChartPoint(decimal? value, double time)
        {
            _value = value;
            _time = time;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The scope value
        /// </summary>
        public decimal? Value 
        {
            // A null value marks a time at which this channel has no sample, because channels can
            // be sampled at different rates.
            get{ return _value; }
            set 
            { 
                _value = value; 
            }
        }

        /// <summary>
        /// The scope time
        /// </summary>
        public double Time 
        {
            get
            {
                return _time; 
            }
            set
            {
                _time = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Scope channel constants
    /// </summary>
    public class ScopeChannelConstants
    {
        #region Properties

        /// <summary>
        /// These are the ChannelType strings that tell register channels from math channels;
        /// monitor channels also report the register value.
        /// </summary>
        public const string sCChannelTypeRegister    = "_REGISTER_";
        public const string sCChannelTypeMath        = "_MATH_";
        #endregion
    }
}
