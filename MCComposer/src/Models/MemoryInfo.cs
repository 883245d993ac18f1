/*
 * Holds three memory figures for the controller (used, free and reserved) as bindable properties.
 * Each value is an unsigned 16-bit number, so it ranges from 0 to 65535. Each setter raises a
 * change notification named after its property so bound views update.
 */
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    /// <summary>
    /// Represents the memory info of the controller.
    /// </summary>
    public class MemoryInfo : ViewModelBase
    {
        private ushort _u16UsedMemory, _u16FreeMemory, _u16ReservedMemory;

        /// <summary>
        /// Default Constructor that sets all the memory fields to 0.
        /// </summary>
        public MemoryInfo()
        {
            _u16UsedMemory = 0;
            _u16FreeMemory = 0;
            _u16ReservedMemory = 0;
        }

        /// <summary>
        /// The setter stores the value and notifies even when the new value equals the old one.
        /// </summary>
        public ushort UsedMemory
        {
            get
            {
                return _u16UsedMemory;
            }

            set
            {
                _u16UsedMemory = value;
                OnPropertyChanged("UsedMemory");
            }
        }

        public ushort FreeMemory
        {
            get
            {
                return _u16FreeMemory;
            }

            set
            {
                _u16FreeMemory = value;
                OnPropertyChanged("FreeMemory");
            }
        }

        public ushort ReservedMemory
        {
            get
            {
                return _u16ReservedMemory;
            }

            set
            {
                _u16ReservedMemory = value;
                OnPropertyChanged("ReservedMemory");
            }
        }
    }
}
