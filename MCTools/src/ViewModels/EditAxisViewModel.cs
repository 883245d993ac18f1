/*
 * Lets the user edit a chart axis's maximum and minimum, applies each change to the axis at once
 * and keeps the starting values for RestoreInitialValues. An infinite maximum or minimum means
 * that end is sized automatically, and turning auto-size off puts the edited limit back on the
 * axis. OK sets SaveParameters and closes the window, while Cancel only closes it. That leaves the
 * caller to read SaveParameters and decide whether to call RestoreInitialValues.
 */
using System;
using System.Windows.Input;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

using Microsoft.Practices.Prism.Commands;

namespace MCTools.ViewModels
{
    public class EditAxisViewModel : ViewModelBase
    {
        /// <summary>
        /// Gap kept between the limits through MaximumMinimumValue and MinimumMaximumValue.
        /// </summary>
        private const double MINIMUM_LIMIT_DIFFERENCE = 1;

        private RadWindow _window;

        private bool _isMaximumAutoSizeActive;
        private bool _isMinimumAutoSizeActive;

        private LinearAxis _originalLinearAxisValues;
        private LinearAxis _editedLinearAxis;

        private double _dMaximumLimit;
        private double _dMinimumLimit;

        private bool _saveParameters;

        public EditAxisViewModel(LinearAxis editedLinearAxis)
        {
            this._editedLinearAxis = editedLinearAxis;

            // Only Maximum and Minimum are copied; this separate axis just holds the values that
            // RestoreInitialValues writes back.
            this._originalLinearAxisValues = new LinearAxis()
            {
                Maximum = this._editedLinearAxis.Maximum,
                Minimum = this._editedLinearAxis.Minimum
            };

            // Positive infinity on Maximum, or negative infinity on Minimum, marks that end as
            // auto-sized.
            this._isMaximumAutoSizeActive = this._editedLinearAxis.Maximum == Double.PositiveInfinity;
            this._isMinimumAutoSizeActive = this._editedLinearAxis.Minimum == Double.NegativeInfinity;

            // With auto-size on, the editable limit starts from the range the axis actually shows,
            // so turning auto-size off keeps the current view; for example, an actual range of 0
            // to 80 starts MaximumLimit at 80.
            _dMaximumLimit = this._isMaximumAutoSizeActive ? this._editedLinearAxis.ActualRange.Maximum : this._editedLinearAxis.Maximum;
            _dMinimumLimit = this._isMinimumAutoSizeActive ? this._editedLinearAxis.ActualRange.Minimum : this._editedLinearAxis.Minimum;

            this.OnPropertyChanged("MaximumAutoSizeActive");
            this.OnPropertyChanged("MinimumAutoSizeActive");
            this.OnPropertyChanged("MaximumLimit");
            this.OnPropertyChanged("MinimumLimit");
            this.OkCommand = new DelegateCommand<object>(OnOk);
            this.CancelCommand = new DelegateCommand<object>(OnCancel);
            this._saveParameters = false;
        }

        public RadWindow Window
        {
            get
            {
                return this._window;
            }
            set
            {
                this._window = value;
                this.OnPropertyChanged("Window");
            }
        }

        public bool IsMinimumAutoSizeActive
        {
            get
            {
                return _isMinimumAutoSizeActive;
            }
            set
            {
                _isMinimumAutoSizeActive = value;
                // Turning auto-size off applies the stored limit, which may have been edited while
                // auto-size was on.
                _editedLinearAxis.Minimum = _isMinimumAutoSizeActive ? Double.NegativeInfinity : MinimumLimit;
                this.OnPropertyChanged("IsMinimumAutoSizeActive");
            }
        }

        public bool IsMaximumAutoSizeActive
        {
            get
            {
                return _isMaximumAutoSizeActive;
            }
            set
            {
                _isMaximumAutoSizeActive = value;
                _editedLinearAxis.Maximum = _isMaximumAutoSizeActive ? Double.PositiveInfinity : MaximumLimit;
                OnPropertyChanged("IsMaximumAutoSizeActive");
            }
        }

        public double MaximumLimit
        {
            get
            {
                return _dMaximumLimit;
            }
            set
            {
                _dMaximumLimit = value;
                // While auto-size is on, a new limit is only stored and reaches the axis when
                // auto-size is turned off.
                if (!IsMaximumAutoSizeActive)
                {
                    _editedLinearAxis.Maximum = _dMaximumLimit;
                }
                OnPropertyChanged("MaximumLimit");
                OnPropertyChanged("MaximumMinimumValue");
            }
        }

        public double MinimumLimit
        {
            get
            {
                return _dMinimumLimit;
            }
            set
            {
                _dMinimumLimit = value;
                if (!IsMinimumAutoSizeActive)
                {
                    _editedLinearAxis.Minimum = _dMinimumLimit;
                }
                OnPropertyChanged("MinimumLimit");
                OnPropertyChanged("MinimumMaximumValue");
            }
        }

        public double MaximumMinimumValue
        {
            get
            {
                // One below the maximum limit, so 100 gives 99; positive infinity while the
                // maximum is automatic.
                return IsMaximumAutoSizeActive ? Double.PositiveInfinity : MaximumLimit - MINIMUM_LIMIT_DIFFERENCE;
            }
        }

        public double MinimumMaximumValue
        {
            get
            {
                // One above the minimum limit, so -20 gives -19; negative infinity while the
                // minimum is automatic.
                return IsMinimumAutoSizeActive ? Double.NegativeInfinity : MinimumLimit + MINIMUM_LIMIT_DIFFERENCE;
            }
        }

        public bool SaveParameters
        {
            get { return _saveParameters; }
        }

        public void RestoreInitialValues()
        {
            // Writes back the values captured at construction, infinities included, so an axis
            // that started auto-sized becomes auto-sized again.
            _editedLinearAxis.Maximum = _originalLinearAxisValues.Maximum;
            _editedLinearAxis.Minimum = _originalLinearAxisValues.Minimum;
        }

        public ICommand OkCommand
        {
            get;
            private set;
        }

        public void OnOk(object arg)
        {
            // Window must be set before OK or Cancel runs, since both close it directly.
            _saveParameters = true;
            _window.Close();
        }

        public ICommand CancelCommand
        {
            get;
            private set;
        }

        public void OnCancel(object arg)
        {
            _window.Close();
        }
    }
}
