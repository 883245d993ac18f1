/*
 * Holds the three hall levels of one state, fixed at construction, and a bindable IsActive flag
 * that raises PropertyChanged for IsActive.
 */
using System;
using System.ComponentModel;

namespace MCSettings.Models
{
    /// <summary>
    /// One combination of the three digital hall signals; IsActive marks the one the motor is in.
    /// </summary>
    public class DigitalHallsState : INotifyPropertyChanged
    {
        private bool _bIsActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public DigitalHallsState(Byte u8DigitalHall1, Byte u8DigitalHall2, Byte u8DigitalHall3)
        {
            DigitalHall1 = u8DigitalHall1;
            DigitalHall2 = u8DigitalHall2;
            DigitalHall3 = u8DigitalHall3;
        }

        public Byte DigitalHall1 { get; private set; }
        public Byte DigitalHall2 { get; private set; }
        public Byte DigitalHall3 { get; private set; }

        public bool IsActive
        {
            get { return _bIsActive; }
            set
            {
                // The notice is raised on every set, even when the value does not change.
                _bIsActive = value;
                // Copying the handler first means that a subscriber removed between the null check
                // and the call cannot leave a null delegate to invoke.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("IsActive"));
                }
            }
        }
    }
}
