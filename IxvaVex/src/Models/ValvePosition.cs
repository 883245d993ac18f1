/*
 * Holds five integer values and two double values as bindable properties. Each setter stores the
 * new value and raises a property-changed notification through the Telerik ViewModelBase, so a
 * bound view refreshes only when a value actually differs.
 */
using Telerik.Windows.Controls;

namespace IxvaVex.Models
{
    //Class name ValvePosition
    public class ValvePosition : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// The fields start at 0 and 0.0, so a first assignment of those same values raises no
        /// notification because the setter sees no change.
        /// </summary>
        private int _IN1;
        private int _IN2;
        private int _IN3;
        private int _IN4;
        private int _IN5;
        private double _positionTurn;
        private double _positionPulse;
        #endregion

        #region Properties
        public int IN1
        {
            get { return _IN1; }
            set
            {
                // The equality guard stops repeated writes of the same number from firing
                // PropertyChanged, which avoids needless refreshes of bound controls.
                if (_IN1 != value)
                {
                    _IN1 = value;
                    // The lambda names the property by expression, so renaming the property keeps
                    // the notification name in step.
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

        public double PositionTurn
        {
            get { return _positionTurn; }
            set
            {
                // Doubles are compared exactly, so 1.0 followed by 1.0000001 notifies. Assigning
                // NaN notifies every time because NaN never equals itself.
                if (_positionTurn != value)
                {
                    _positionTurn = value;
                    OnPropertyChanged(() => this.PositionTurn);
                }
            }
        }

        public double PositionPulse
        {
            get { return _positionPulse; }
            set
            {
                if (_positionPulse != value)
                {
                    _positionPulse = value;
                    OnPropertyChanged(() => this.PositionPulse);
                }
            }
        }


        #endregion
    } //Class
}//Namespace
