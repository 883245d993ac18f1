using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using MCManager.Models;
using MCTools.ViewModels;

namespace MCTools.Models
{
    /// <summary>
    /// Monitor channel class
    /// </summary>
    public class MonitorChannel : ViewModelBase, IScopeChannel
    {
        #region Private Members

        /// <summary>
        /// Display name
        /// </summary>
        private string _sDisplayName;

        /// <summary>
        /// Chart points
        /// </summary>
        private RadObservableCollection<ScopeChartPoint> _chartPoints;

        /// <summary>
        /// Channel color
        /// </summary>
        private Color _color;

        /// <summary>
        /// Channel brush
        /// </summary>
        private SolidColorBrush _brush;

        /// <summary>
        /// Channel hidden
        /// </summary>
        private bool _isHidden;

        /// <summary>
        /// Motion controller associated with the object
        /// </summary>
        private MCObject _object;

        /// <summary>
        /// The Register type
        /// </summary>
        private RegisterType _regType;

        /// <summary>
        /// The units
        /// </summary>
        private string _sUnits;

        /// <summary>
        /// The time scale
        /// </summary>
        private string _sTimeUnits;

        /// <summary>
        /// Channel enabled
        /// </summary>
        private bool _bIsChannelEnabled;

        /// <summary>
        /// True to enable, false to disable the delete
        /// </summary>
        private bool _deleteEnabled;

        /// <summary>
        /// The call chart view delegate command
        /// </summary>
        private ICommand _callChartViewDelegateCommand;

        /// <summary>
        /// True if this channel is selected
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Selected Chart
        /// </summary>
        private string _sSelectedChart;

        /// <summary>
        /// Available Charts
        /// </summary>
        private ObservableCollection<string> _availableCharts;

        /// <summary>
        /// Available unit types
        /// </summary>
        private ObservableCollection<RegisterType> _availableUnitTypes;

        /// <summary>
        /// The number of points for monitoring mode
        /// </summary>
        private ushort _numberOfSamples;

        /// <summary>
        /// The max number of points for monitoring mode
        /// </summary>
        private ushort _maxNumberOfSamples;

        /// <summary>
        /// The motion controller associated with this channel
        /// </summary>
        private MotionController _motionController;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="motionController">Motion controller</param>
        /// <param name="mc_obj">MC object</param>
        /// <param name="sDisplayName">Display name</param>
        /// <param name="channel_color">Channel color</param>
        /// <param name="reg_type">Register type</param>
        /// <param name="sUnits">Units</param>
        /// <param name="sTimeUnits">Time units</param>
        public MonitorChannel(MotionController motionController, MCObject mc_obj, string sDisplayName, Color channel_color, RegisterType reg_type, string sUnits, string sTimeUnits)
        {
            // Both the motion controller and the object are kept because changing Type looks up
            // new units from them; a null object makes the Type setter fail.
            _motionController = motionController;
            _sDisplayName = sDisplayName;
            _color = channel_color;
            // The brush is created once and its colour is changed in place later, so anything
            // bound to ChannelBrush keeps the same brush instance.
            _brush = new SolidColorBrush(_color);
            _isHidden = false;

            _object = mc_obj;
            _regType = reg_type;
            _sUnits = sUnits;
            _sTimeUnits = sTimeUnits;
            
            _bIsChannelEnabled = true;

            _deleteEnabled = true;

            _callChartViewDelegateCommand = null;

            _isSelected = false;

            // Both counts start at the ushort maximum, 65535, so the MaxNumberOfSamples setter can
            // only lower NumberOfSamples from here.
            _numberOfSamples = 65535;
            _maxNumberOfSamples = 65535;

            CreateAvailableCharts();
            CreateAvailableUnitTypes();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channel">Monitor channel</param>
        public MonitorChannel(MonitorChannel channel)
        {
            // This copy shares the brush, the object and the chart point collection with the
            // source channel, so a colour change or an added point on either one shows on both.
            _motionController      = channel._motionController;
            _sDisplayName          = channel._sDisplayName;
            _color                 = channel._color;
            _brush                 = channel._brush;
            _isHidden              = channel._isHidden;
            _object                = channel._object;
            _regType               = channel._regType;
            _sUnits                = channel._sUnits;
            _sTimeUnits            = channel._sTimeUnits;
            _chartPoints           = channel._chartPoints;
            _bIsChannelEnabled     = channel._bIsChannelEnabled;
            _deleteEnabled         = channel._deleteEnabled;
            _callChartViewDelegateCommand = channel._callChartViewDelegateCommand;
            _isSelected            = channel._isSelected;
            _maxNumberOfSamples    = channel._maxNumberOfSamples;
            _numberOfSamples       = channel._numberOfSamples;

            // The chart list is rebuilt, which resets the selection to "Chart1", so the source's
            // selected chart is restored afterwards.
            CreateAvailableCharts();
            // This runs after _regType is copied, so the unit type list is built from the copied
            // type and _regType may be reset to the first entry of that list.
            CreateAvailableUnitTypes();

            _sSelectedChart = channel._sSelectedChart;
        }

        #endregion Constructors

        #region IScopeChannel

        /// <summary>
        /// Display Name
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _sDisplayName;
            }
        }

        /// <summary>
        /// Register subtype
        /// </summary>
        public string ChannelType
        {
            get { return ScopeChannelConstants.sCChannelTypeRegister; }
        }

        /// <summary>
        /// Channel enabled
        /// </summary>
        public bool ChannelEnabled
        {
            get { return _bIsChannelEnabled; }
            set 
            { 
                _bIsChannelEnabled = value; 
                OnPropertyChanged("ChannelEnabled");
            }
        }

        /// <summary>
        /// Type
        /// </summary>
        public RegisterType Type
        {
            get { return _regType; }
            set
            {
                _regType = value;
                // Units are looked up again on every type change, so the unit string follows the
                // register type; this needs _object to be non-null.
                Units = AddMonitorChannelViewModel.GetUnitsFromRegisterType(_regType, _motionController, _object.Index, _object.SubIndex);

                OnPropertyChanged(() => Type);
            }
        }

        /// <summary>
        /// Units
        /// </summary>
        public string Units
        {
            get { return _sUnits; }
            set
            {
                _sUnits = value;
                OnPropertyChanged("Units");
            }
        }

        /// <summary>
        /// Time units
        /// </summary>
        public string TimeUnits
        {
            get { return _sTimeUnits; }
            set
            {
                _sTimeUnits = value;
                OnPropertyChanged("TimeUnits");
            }
        }

        /// <summary>
        /// Selected Chart
        /// </summary>
        public string SelectedChart
        {
            get { return _sSelectedChart; }
            set
            {
                _sSelectedChart = value;

                OnPropertyChanged(() => SelectedChart);

                // The command is null until the chart view assigns one, so a chart change made
                // before then only raises the property change.
                if (null != _callChartViewDelegateCommand)
                {
                    // Moving the channel to another chart asks the chart view to rebuild its
                    // channel layout.
                    _callChartViewDelegateCommand.Execute(ChartDelegates.UpdateChannels);
                }
            }
        }

        /// <summary>
        /// Available Charts
        /// </summary>
        public ObservableCollection<string> AvailableCharts
        {
            get { return _availableCharts; }
            set
            {
                _availableCharts = value;
                OnPropertyChanged(() => AvailableCharts);
            }
        }

        /// <summary>
        /// Available Unit Types
        /// </summary>
        public ObservableCollection<RegisterType> AvailableUnitTypes
        {
            get { return _availableUnitTypes; }
            set
            {
                _availableUnitTypes = value;
                OnPropertyChanged(() => AvailableUnitTypes);
            }
        }

        #endregion IScopeChannel

        #region Properties

        /// <summary>
        /// Chart points
        /// </summary>
        public RadObservableCollection<ScopeChartPoint> ChartPoints
        {
            get
            {
                // Points are created lazily, so the getter never returns null, even after null is
                // assigned.
                if (null == _chartPoints)
                {
                    _chartPoints = new RadObservableCollection<ScopeChartPoint>();
                }
                return _chartPoints;
            }
            set
            {
                _chartPoints = value;
                OnPropertyChanged("ChartPoints");
            }
        }

        /// <summary>
        /// Channel brush
        /// </summary>
        public SolidColorBrush ChannelBrush
        {
            get
            {
                return _brush;
            }
        }

        /// <summary>
        /// Channel color
        /// </summary>
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                // The shared brush is recoloured in place, and ChannelBrush is raised too so
                // bindings that watch the brush property also refresh.
                _brush.Color = value;

                OnPropertyChanged(() => Color);
                OnPropertyChanged(() => ChannelBrush);
            }
        }

        /// <summary>
        /// Channel hidden
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return _isHidden;
            }
            set
            {
                _isHidden = value;
                OnPropertyChanged("IsHidden");
                // Visible is derived from IsHidden, so its change is raised here as well.
                OnPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// Channel visibility
        /// </summary>
        public Visibility Visible
        {
            get
            {
                if (_isHidden)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Delete Image
        /// </summary>
        public string DeleteImage
        {
            get { return "../Resources/remove.png"; }
        }

        /// <summary>
        /// Channel delete enabled
        /// </summary>
        public bool DeleteEnabled
        {
            get { return _deleteEnabled; }
            set
            {
                _deleteEnabled = value;
                OnPropertyChanged("DeleteEnabled");
            }
        }

        /// <summary>
        /// The motion controller associated with the channel
        /// </summary>
        public MCObject Object
        {
            get { return _object; }
            set
            {
                _object = value;
                OnPropertyChanged("Object");
            }
        }

        /// <summary>
        /// Gets the index
        /// </summary>
        public string Index
        {
            get { return _object.Index; }
        }

        /// <summary>
        /// Gets the sub index
        /// </summary>
        public string SubIndex
        {
            get { return _object.SubIndex; }
        }

        /// <summary>
        /// Call delegate for the ChartView, i.e. so the time units conversion is performed.
        /// </summary>
        public ICommand CallChartViewDelegateCommand
        {
            get { return _callChartViewDelegateCommand; }
            set
            {
                _callChartViewDelegateCommand = value;
                OnPropertyChanged("CallChartViewDelegateCommand");
            }
        }

        /// <summary>
        /// Get / Sets whether this channel is selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// The number of samples to collect on the monitor channel
        /// </summary>
        public ushort NumberOfSamples
        {
            get { return _numberOfSamples; }
            set
            {
                _numberOfSamples = value;
                OnPropertyChanged(() => NumberOfSamples);
            }
        }

        /// <summary>
        /// The max number of samples that can be acquired
        /// </summary>
        public ushort MaxNumberOfSamples
        {
            get { return _maxNumberOfSamples; }
            set
            {
                _maxNumberOfSamples = value;
                // A NumberOfSamples of zero is treated as unset and takes the new maximum; any
                // other value is capped at it. For example, 500 with a new maximum of 200 becomes
                // 200, while 0 becomes 200.
                _numberOfSamples = (_numberOfSamples == 0) ? _maxNumberOfSamples : Math.Min(_numberOfSamples, _maxNumberOfSamples);
                OnPropertyChanged(() => MaxNumberOfSamples);
                // NumberOfSamples may have changed through the field above, so its change is
                // raised explicitly.
                OnPropertyChanged(() => NumberOfSamples);
            }
        }

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Create the available Charts based on an expected maximum of 4 charts
        /// </summary>
        private void CreateAvailableCharts()
        {
            _availableCharts = new ObservableCollection<string>();
            // This always gives exactly four entries, "Chart1" to "Chart4".
            for (int i = 0; i < 4; i++)
            {
                _availableCharts.Add("Chart" + (i + 1).ToString());
            }

            // A new list always selects the first chart; callers that need another selection must
            // set it after this call.
            _sSelectedChart = _availableCharts.ElementAt(0);

            OnPropertyChanged(() => AvailableCharts);
            OnPropertyChanged(() => SelectedChart);
        }

        /// <summary>
        /// Create the available unit types
        /// </summary>
        private void CreateAvailableUnitTypes()
        {
            _availableUnitTypes = new ObservableCollection<RegisterType>();

            // An Acceleration channel may be switched among four unit types; any other type offers
            // only itself.
            if (_regType == RegisterType.Acceleration)
            {
                _availableUnitTypes.Add(RegisterType.Acceleration);
                _availableUnitTypes.Add(RegisterType.Current);
                _availableUnitTypes.Add(RegisterType.Position);
                _availableUnitTypes.Add(RegisterType.Velocity);
            }
            else
            {
                _availableUnitTypes.Add(_regType);
            }
            
            // This leaves _regType as the first list entry, which is ACCELERATION itself for that
            // case and the original type otherwise.
            _regType = _availableUnitTypes.ElementAt(0);

            // Only the chart properties are raised here; no change is raised for
            // AvailableUnitTypes.
            OnPropertyChanged(() => AvailableCharts);
            OnPropertyChanged(() => SelectedChart);
        }

        #endregion Private Methods
    }

    /// <summary>
    /// Parameter passed to a chart delegate
    /// </summary>
    public struct DelegateParam
    {
        /// <summary>
        /// The delegate type
        /// </summary>
        public ChartDelegates Type { get; set; }

        /// <summary>
        /// The object the delegate acts on
        /// </summary>
        public object DelegateObject { get; set; }

        /// <summary>
        /// The value passed to the delegate
        /// </summary>
        public object Value { get; set; }
    }
}
