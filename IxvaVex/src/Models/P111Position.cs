/*
 * Describes one programmed axis position: a text index, five integer input values, and nullable
 * pulse, speed, acceleration and deceleration figures. It is a Telerik ViewModelBase whose setters
 * notify bindings only when a value actually changes. The motion values are nullable, so a
 * position can exist with any of them left empty.
 */
using Telerik.Windows.Controls;

namespace IxvaVex.Models
{
    public class P111Position : ViewModelBase
    {

        //Position
        private string _positionIndex;
        /// <summary>
        /// Uses string inequality, which compares content, so assigning an equal string from
        /// another source raises no event. Switching between null and an empty string does raise
        /// one.
        /// </summary>
        public string PositionIndex
        {
            get { return _positionIndex; }
            set
            {
                if (_positionIndex != value)
                {
                    _positionIndex = value;
                    this.OnPropertyChanged(() => this.PositionIndex);
                }
            }
        }

        private int _IN1;

        /// <summary>
        /// IN1 to IN5 follow one pattern: the backing int starts at 0, so assigning 0 to a fresh
        /// instance raises no PropertyChanged.
        /// </summary>
        public int IN1
        {
            get { return _IN1; }
            set
            {
                if (_IN1 != value)
                {
                    _IN1 = value;
                    this.OnPropertyChanged(() => this.IN1);
                }
            }
        }

        private int _IN2;

        public int IN2
        {
            get { return _IN2; }
            set
            {
                if (_IN2 != value)
                {
                    _IN2 = value;
                    this.OnPropertyChanged(() => this.IN2);
                }
            }
        }

        private int _IN3;

        public int IN3
        {
            get { return _IN3; }
            set
            {
                if (_IN3 != value)
                {
                    _IN3 = value;
                    this.OnPropertyChanged(() => this.IN3);
                }
            }
        }

        private int _IN4;

        public int IN4
        {
            get { return _IN4; }
            set
            {
                if (_IN4 != value)
                {
                    _IN4 = value;
                    this.OnPropertyChanged(() => this.IN4);
                }
            }
        }

        private int _IN5;

        public int IN5
        {
            get { return _IN5; }
            set
            {
                if (_IN5 != value)
                {
                    _IN5 = value;
                    this.OnPropertyChanged(() => this.IN5);
                }
            }
        }

        private double? _position_pulses;
        /// <summary>
        /// Uses lifted nullable comparison: null against null counts as equal and stays silent,
        /// while null against any number, or a number against null, counts as a change and
        /// notifies.
        /// </summary>
        public double? PositionPulses
        {
            get { return _position_pulses; }
            set
            {
                if (_position_pulses != value)
                {
                    _position_pulses = value;
                    // The lambda names the property for ViewModelBase, so renaming the property
                    // keeps the notification name in step without a string literal.
                    this.OnPropertyChanged(() => PositionPulses);
                }
            }
        }

        private double? _speed_rpm;
        public double? Speed
        {
            get { return _speed_rpm; }
            set
            {
                if (_speed_rpm != value)
                {
                    _speed_rpm = value;
                    this.OnPropertyChanged(() => Speed);
                }
            }
        }

        private double? _acceleration_rpm_s;
        public double? Acceleration
        {
            get { return _acceleration_rpm_s; }
            set
            {
                if (_acceleration_rpm_s != value)
                {
                    _acceleration_rpm_s = value;
                    this.OnPropertyChanged(() => Acceleration);
                }
            }
        }

        private double? _deceleration_rpm_s;
        public double? Deceleration
        {
            get { return _deceleration_rpm_s; }
            set
            {
                if (_deceleration_rpm_s != value)
                {
                    _deceleration_rpm_s = value;
                    this.OnPropertyChanged(() => Deceleration);
                }
            }
        }

    }
}
