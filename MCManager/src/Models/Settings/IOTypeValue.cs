/*
 * Holds one drive input or output for display and editing. The field-backed properties raise
 * PropertyChanged on each set so bound views follow, while Name, Index, ADCBits and
 * DOUpdateDelegate are plain auto-properties that never notify. State differs from the others: it
 * ignores a write of its current value, and after a real change it calls DOUpdateDelegate with
 * Index and the new state. With no delegate set, State only updates and notifies.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace MCManager.Models
{
    /// <summary>
    /// One input or output of the drive: its name and number, its function (the mode chosen),
    /// polarity, and its live state (digital) or value (analog). Changing the State of an output
    /// reports it through DOUpdateDelegate (number, new state).
    /// </summary>
    public class IOTypeValue : INotifyPropertyChanged
    {
        private bool _bState;
        private UInt32 _u32Value;
        private bool _bActiveHighPolarity;
        private String _sSelectedDInputMode;
        private String _sSelectedDOutputMode;
        private ObservableCollection<String> _availableDInputModes;
        private ObservableCollection<String> _availableDOutputModes;
        private Brush _digitalInputColor;
        private Brush _digitalOutputColor;
        private Brush _polarityColor;

        public event PropertyChangedEventHandler PropertyChanged;

        public String Name { get; set; }
        public UInt32 Index { get; set; }
        public double ADCBits { get; set; }
        public Action<UInt32, bool> DOUpdateDelegate { get; set; }

        public bool State
        {
            get { return _bState; }
            set
            {
                // Setting the value State already holds does nothing, so refreshing it with an
                // unchanged value neither notifies nor calls the delegate again.
                if (_bState == value)
                {
                    return;
                }
                _bState = value;
                // The field is set and the change announced before the delegate runs, so if the
                // delegate throws, State already holds the new value.
                OnPropertyChanged("State");
                if (DOUpdateDelegate != null)
                {
                    DOUpdateDelegate(Index, value);
                }
            }
        }

        /// <summary>
        /// Unlike State, these setters notify on every set, even when the value is unchanged.
        /// </summary>
        public UInt32 Value { get { return _u32Value; } set { _u32Value = value; OnPropertyChanged("Value"); } }
        public bool ActiveHighPolarity { get { return _bActiveHighPolarity; } set { _bActiveHighPolarity = value; OnPropertyChanged("ActiveHighPolarity"); } }
        public String SelectedDInputMode { get { return _sSelectedDInputMode; } set { _sSelectedDInputMode = value; OnPropertyChanged("SelectedDInputMode"); } }
        public String SelectedDOutputMode { get { return _sSelectedDOutputMode; } set { _sSelectedDOutputMode = value; OnPropertyChanged("SelectedDOutputMode"); } }
        public ObservableCollection<String> AvailableDInputModes { get { return _availableDInputModes; } set { _availableDInputModes = value; OnPropertyChanged("AvailableDInputModes"); } }
        public ObservableCollection<String> AvailableDOutputModes { get { return _availableDOutputModes; } set { _availableDOutputModes = value; OnPropertyChanged("AvailableDOutputModes"); } }
        public Brush DigitalInputColor { get { return _digitalInputColor; } set { _digitalInputColor = value; OnPropertyChanged("DigitalInputColor"); } }
        public Brush DigitalOutputColor { get { return _digitalOutputColor; } set { _digitalOutputColor = value; OnPropertyChanged("DigitalOutputColor"); } }
        public Brush PolarityColor { get { return _polarityColor; } set { _polarityColor = value; OnPropertyChanged("PolarityColor"); } }

        private void OnPropertyChanged(String sPropertyName)
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
    }
}
