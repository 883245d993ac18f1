/*
 * Holds five integer values and one double as bindable properties. Each setter writes its field
 * and raises a change notification through the Telerik ViewModelBase only when the value differs,
 * so bound views update once per real change.
 */
using Telerik.Windows.Controls;

namespace IxvaVex.Models
{
    //Class name WormGearPosition
    public class WormGearPosition : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Each field backs exactly one property below. Writing a field directly would change the
        /// value without notifying bound views.
        /// </summary>
        private int _IN1;
        private int _IN2;
        private int _IN3;
        private int _IN4;
        private int _IN5;
        private double _position_mm;
        #endregion

        #region Properties
        public int IN1
        {
            get { return _IN1; }
            set
            {
                if (_IN1 != value)
                {
                    _IN1 = value;
                    OnPropertyChanged(() => this.IN1);
                }
            }
        }

        public int IN2
        {
            get { return _IN2; }
            set
            {
                if (_IN2 != value)
                {
                    _IN2 = value;
                    OnPropertyChanged(() => this.IN2);
                }
            }
        }

        public int IN3
        {
            get { return _IN3; }
            set
            {
                if (_IN3 != value)
                {
                    _IN3 = value;
                    OnPropertyChanged(() => this.IN3);
                }
            }
        }

        public int IN4
        {
            get { return _IN4; }
            set
            {
                if (_IN4 != value)
                {
                    _IN4 = value;
                    OnPropertyChanged(() => this.IN4);
                }
            }
        }

        public int IN5
        {
            get { return _IN5; }
            set
            {
                if (_IN5 != value)
                {
                    _IN5 = value;
                    OnPropertyChanged(() => this.IN5);
                }
            }
        }

        public double Position_mm
        {
            get { return _position_mm; }
            set
            {
                // The comparison is exact: assigning 12.5 after 12.5 raises nothing, while
                // 12.50001 raises a notification, and NaN raises one on every assignment.
                if (_position_mm != value)
                {
                    _position_mm = value;
                    // The expression form resolves the property name at compile time, so renaming
                    // the property keeps the raised name correct.
                    OnPropertyChanged(() => this.Position_mm);
                }
            }
        }
        #endregion
    } //Class
}//Namespace
