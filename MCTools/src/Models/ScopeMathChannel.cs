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

namespace MCTools.Models
{
    /// <summary>
    /// Scope math channel class
    /// </summary>
    public class ScopeMathChannel : ViewModelBase, IScopeChannel
    {
        #region Private Members

        /// <summary>
        /// Channel points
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
        /// Math operation
        /// </summary>
        private OperationType _operation;

        /// <summary>
        /// Motion control objects
        /// </summary>
        private ObservableCollection<MCObject> _objects;

        /// <summary>
        /// Display name
        /// </summary>
        private string _displayName;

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
        /// <param name="operation">The math operation</param>
        /// <param name="objects">Motion control objects</param>
        /// <param name="reg_type">Register type</param>
        /// <param name="sUnits">Units</param>
        /// <param name="sTimeUnits">Time units</param>
        public ScopeMathChannel(OperationType operation, ObservableCollection<MCObject> objects, RegisterType reg_type, string sUnits, string sTimeUnits)
        {
            // Math channels always start GreenYellow; the colour can be changed later through
            // Color.
            _color = Colors.GreenYellow;
            _brush = new SolidColorBrush(_color);
            _isHidden = false;

            _operation      = operation;
            _objects        = objects;
            _displayName    = "";

            // Names are joined in list order. With two objects A and B under Sub the name
            // is "A - B". For any other operation the names are run together with no separator,
            // and an empty list gives an empty name.
            for (int i = 0; i < _objects.Count; i++)
            {
                MCObject obj = _objects[i];
                _displayName += obj.Name;

                if ( (i < (_objects.Count - 1)) && (_operation == OperationType.Sub) )
                {
                    _displayName += " - ";
                }
            }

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
        /// <param name="channel">Scope math channel</param>
        public ScopeMathChannel(ScopeMathChannel channel)
        {
            _color = channel._color;
            // Unlike the register channel copy, this copy gets its own brush, so recolouring one
            // channel leaves the other unchanged.
            _brush = new SolidColorBrush(_color);
            _isHidden = channel._isHidden;

            _operation = channel._operation;
            // The object list and the chart points are shared with the source channel, not copied.
            _objects = channel._objects;
            _displayName = channel._displayName;
            _regType = channel._regType;
            _sUnits = channel._sUnits;
            _sTimeUnits = channel._sTimeUnits;
            _chartPoints           = channel._chartPoints;

            _bIsChannelEnabled     = channel._bIsChannelEnabled;

            _deleteEnabled = channel._deleteEnabled;

            // The delegate command is not carried over, so the copy must be given one before chart
            // changes are passed on.
            _callChartViewDelegateCommand = null;

            CreateAvailableCharts();

            // The chart list rebuild above selects "Chart1", so the source's selection is restored
            // after it.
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
                return _displayName;
            }
        }

        /// <summary>
        /// Math subtype
        /// </summary>
        public string ChannelType
        {
            get { return ScopeChannelConstants.sCChannelTypeMath; }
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
            // The type is read-only here; it is fixed at construction.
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
                // As with the register and monitor channels, changing the chart runs the chart view
                // delegate command once one has been assigned.
                _sSelectedChart = value;
                OnPropertyChanged("SelectedChart");
                if (_callChartViewDelegateCommand != null)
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
                _brush.Color = value;
                // Only Color is raised; the brush is recoloured in place, so bindings to
                // ChannelBrush still see the new colour through the same brush.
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
        /// The math operation
        /// </summary>
        public OperationType Operation
        {
            get { return _operation; }
        }

        /// <summary>
        /// The MC objects
        /// </summary>
        public ObservableCollection<MCObject> Objects
        {
            get { return _objects; }
            set
            {
                _objects = value;
                OnPropertyChanged("Objects");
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

            // A new list always selects the first chart; copies overwrite this selection
            // afterwards.
            _sSelectedChart = _availableCharts.ElementAt(0);

            OnPropertyChanged("SelectedChart");
        }

        #endregion Private Methods
    }
}
