using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using MCManager.Models;
using MCTools.Models;

namespace MCTools.Models
{
    /// <summary>
    /// Scope register channel class
    /// </summary>
    public class ScopeRegisterChannel : ViewModelBase, IScopeChannel
    {
        #region Private Members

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
        /// Selected Chart
        /// </summary>
        private string _sSelectedChart;

        /// <summary>
        /// Available Charts
        /// </summary>
        private ObservableCollection<string> _availableCharts;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mc_obj">MC object</param>
        /// <param name="reg_type">Register type</param>
        /// <param name="sUnits">Units</param>
        /// <param name="sTimeUnits">Time units</param>
        public ScopeRegisterChannel(MCObject mc_obj, RegisterType reg_type, string sUnits, string sTimeUnits)
        {
            // This overload always uses GreenYellow; the next overload takes a colour.
            _color = Colors.GreenYellow;
            _brush = new SolidColorBrush(_color);
            _isHidden = false;

            _object = mc_obj;
            _regType = reg_type;
            _sUnits = sUnits;
            _sTimeUnits = sTimeUnits;
            _bIsChannelEnabled = true;

            _deleteEnabled = true;

            _callChartViewDelegateCommand = null;

            CreateAvailableCharts();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mc_obj">MC object</param>
        /// <param name="channel_color">Channel color</param>
        /// <param name="reg_type">Register type</param>
        /// <param name="sUnits">Units</param>
        /// <param name="sTimeUnits">Time units</param>
        public ScopeRegisterChannel(MCObject mc_obj, Color channel_color, RegisterType reg_type, string sUnits, string sTimeUnits)
        {
            _color = channel_color;
            _brush = new SolidColorBrush(_color);
            _isHidden = false;

            _object = mc_obj;
            _regType = reg_type;
            _sUnits = sUnits;
            _sTimeUnits = sTimeUnits;
            _bIsChannelEnabled = true;

            _deleteEnabled = true;

            _callChartViewDelegateCommand = null;

            CreateAvailableCharts();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channel">Scope register channel</param>
        public ScopeRegisterChannel(ScopeRegisterChannel channel)
        {
            _color                 = channel._color;
            // The brush is shared with the source channel, so a colour set on either one recolours
            // both; the object and chart points are shared too.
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
            CreateAvailableCharts();

            // This restores the source's chart after CreateAvailableCharts has reset it to
            // "Chart1".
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
                // A channel with no object shows an empty name instead of throwing.
                if (null == _object)
                {
                    return string.Empty;
                }
                return _object.Name; 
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
                OnPropertyChanged("SelectedChart");

                // The command is null until the chart view assigns one; while it is null, only the
                // property change is raised.
                if (null != _callChartViewDelegateCommand)
                {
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
                OnPropertyChanged("AvailableCharts");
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
                // The getter creates the collection when needed, so it never returns null.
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
                _color   = value;
                _brush.Color = value;
                
                OnPropertyChanged("Color");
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
            get 
            {
                return "../Resources/remove.png";
            }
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
        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Create the available Charts based on an expected maximum of 4 charts
        /// </summary>
        private void CreateAvailableCharts()
        {
            _availableCharts = new ObservableCollection<string>();
            for (int i = 0; i < 4; i++)
            {
                _availableCharts.Add("Chart" + (i + 1).ToString());
            }

            _sSelectedChart = _availableCharts.ElementAt(0);

            OnPropertyChanged("SelectedChart");
        }

        #endregion Private Methods
    }
}
