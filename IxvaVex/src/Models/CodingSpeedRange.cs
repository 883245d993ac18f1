/*
 * Holds one row of coding speed settings: two integer values paired with a speed range and a flow
 * range. It is a bindable object whose setters raise change notifications through the Telerik
 * ViewModelBase, so a bound view refreshes when any value is edited.
 */
using Telerik.Windows.Controls;

namespace IxvaVex.Models
{
    internal class CodingSpeedRange : ViewModelBase
    {

        /// <summary>
        /// Assigns through the properties rather than the fields, so each argument that differs
        /// from its default of 0 raises a PropertyChanged event during construction. Nothing checks
        /// that MinSpeed is at most MaxSpeed, or that MinFlow is at most MaxFlow.
        /// </summary>
        public CodingSpeedRange(int IN1, int IN2, double MinSpeed, double MaxSpeed, double MinFlow, double MaxFlow)
        {
            this.IN1 = IN1;
            this.IN2 = IN2;
            this.MinSpeed = MinSpeed;
            this.MaxSpeed = MaxSpeed;
            this.MinFlow = MinFlow;
            this.MaxFlow = MaxFlow;
        }

        private int _IN1;
        public int IN1
        {
            get { return _IN1; }
            set
            {
                if (_IN1 != value)
                {
                    _IN1 = value;
                    OnPropertyChanged(() => IN1);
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
                    OnPropertyChanged(() => IN2);
                }
            }
        }
        private double _MinSpeed;
        public double MinSpeed
        {
            get { return _MinSpeed; }
            set
            {
                // Skips the notification when the value is unchanged. With double, NaN never
                // equals itself, so assigning NaN raises the event every time, even when the field
                // already holds NaN.
                if (_MinSpeed != value)
                {
                    _MinSpeed = value;
                    OnPropertyChanged(() => MinSpeed);
                }
            }
        }
        private double _MaxSpeed;
        public double MaxSpeed
        {
            get { return _MaxSpeed; }
            set
            {
                if (_MaxSpeed != value)
                {
                    _MaxSpeed = value;
                    OnPropertyChanged(() => MaxSpeed);
                }
            }
        }
        private double _MinFlow;
        public double MinFlow
        {
            get { return _MinFlow; }
            set
            {
                if (_MinFlow != value)
                {
                    _MinFlow = value;
                    OnPropertyChanged(() => MinFlow);
                }
            }
        }
        private double _MaxFlow;
        public double MaxFlow
        {
            get { return _MaxFlow; }
            set
            {
                if (_MaxFlow != value)
                {
                    _MaxFlow = value;
                    OnPropertyChanged(() => MaxFlow);
                }
            }
        }
    }
}
