/*
 * Wraps one controller object as a selectable channel for plotting. It adds a display colour,
 * units, time units and a choice among four chart slots. The constructor stores every input and
 * builds the chart list. After that, views bind to the properties, and most setters raise change
 * notifications so bound controls refresh. Index, SubIndex and the base name come straight from
 * the wrapped object, while Name adds the parent register name as a prefix when one is set.
 */
using MCManager.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace MCTools.Models
{
    public class AvailableChannel : ViewModelBase
    {
        /// <summary>
        /// Starts false and changes only through IsSelected.
        /// </summary>
        private bool _selected;
        private MCObject _object;
        private Color _color;
        private RegisterType _regType;
        private string _sUnits;
        private string _sTimeUnits;
        private string _sSelectedChart;
        private ObservableCollection<string> _availableCharts;
        /// <summary>
        /// Empty means the channel has no parent register, so Name shows the object's name alone.
        /// </summary>
        private string _sParentRegisterName = string.Empty;

        public AvailableChannel(MCObject obj, string parentRegisterName, RegisterType reg_type, string sUnits,
            string sTimeUnits, Color channelColor)
        {
            _selected = false;
            _object = obj;
            _regType = reg_type;
            _sUnits = sUnits;
            _sTimeUnits = sTimeUnits;
            _color = channelColor;
            _sParentRegisterName = parentRegisterName;
            // Runs last so SelectedChart already holds a value when the object is handed out. Its
            // change notification fires while no view can be listening yet.
            CreateAvailableCharts();
        }

        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string Index
        {
            get
            {
                return _object.Index;
            }
        }

        public string SubIndex
        {
            get
            {
                return _object.SubIndex;
            }
        }

        public string Name
        {
            get
            {
                // With parent "Axis1" and object name "Position" this yields "Axis1 - Position";
                // with an empty parent it yields "Position".
                if (_sParentRegisterName != string.Empty)
                    return _sParentRegisterName + " - " + _object.Name;
                else
                    return _object.Name;
            }
        }

        public string ParentRegisterName
        {
            // Raises no change notification, so bindings on Name pick up the new prefix only when
            // they read Name again.
            set
            {
                _sParentRegisterName = value;
            }
        }

        public MCObject MCObj
        {
            get
            {
                return _object;
            }
        }

        public RegisterType RegType
        {
            get
            {
                return _regType;
            }
        }

        public Color ChannelColor
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                OnPropertyChanged("ChannelColor");
            }
        }

        public string Units
        {
            get
            {
                return _sUnits;
            }
            set
            {
                _sUnits = value;
                OnPropertyChanged("Units");
            }
        }

        public string TimeUnits
        {
            get
            {
                return _sTimeUnits;
            }
            set
            {
                _sTimeUnits = value;
                OnPropertyChanged("TimeUnits");
            }
        }

        public string SelectedChart
        {
            get
            {
                return _sSelectedChart;
            }
            set
            {
                _sSelectedChart = value;
                OnPropertyChanged("SelectedChart");
            }
        }

        public ObservableCollection<string> AvailableCharts
        {
            get
            {
                return _availableCharts;
            }
            // Replacing the list leaves SelectedChart as it was, so it keeps naming whatever entry
            // was chosen before.
            set
            {
                _availableCharts = value;
                OnPropertyChanged("AvailableCharts");
            }
        }

        private void CreateAvailableCharts()
        {
            // Builds "Chart1" through "Chart4": i runs 0 to 3 and each label uses i + 1. The first
            // entry then becomes the default selection.
            _availableCharts = new ObservableCollection<string>();

            for (int i = 0; i < 4; i++)
            {
                _availableCharts.Add("Chart" + (i + 1).ToString());
            }

            _sSelectedChart = _availableCharts.ElementAt(0);
            OnPropertyChanged("SelectedChart");
        }
    }
}
