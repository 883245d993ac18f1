/*
 * Holds one optional position for data binding, stores it in native units and converts it back to
 * user units on each read through two injected delegates. Writing the position converts it to
 * native units, raises a change notification and then updates the delete flag, so bound controls
 * refresh both. The capture flag is only set from outside.
 */
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    public class MultiPoint : ViewModelBase
    {
        /// <summary>
        /// Stored position in native units; null means no position is set.
        /// </summary>
        private double? _dPosition_c;
        private bool _canCapturePosition;
        private bool _canDeletePosition;
        private readonly GetUserPositionValueDelegate _getUserPositionValueDelegate;
        private readonly GetNativePositionValueDelegate _getNativePositionValueDelegate;

        public MultiPoint(double? dPosition, GetUserPositionValueDelegate getUserPositionValueDelegate, GetNativePositionValueDelegate getNativePositionValueDelegate)
        {
            // Goes through the Position setter, which also sets CanDeletePosition from whether a
            // value was given.
            Position = dPosition;
            _canCapturePosition = false;
            _getUserPositionValueDelegate = getUserPositionValueDelegate;
            _getNativePositionValueDelegate = getNativePositionValueDelegate;
        }

        public double? Position
        {
            get
            {
                // With no user delegate, or a null stored value, the stored value is returned
                // unchanged.
                if (_dPosition_c != null && _getUserPositionValueDelegate != null)
                    return _getUserPositionValueDelegate((double)_dPosition_c);

                return _dPosition_c;
            }
            set
            {
                if (value != null && _getNativePositionValueDelegate != null)
                    _dPosition_c = _getNativePositionValueDelegate((double)value);
                else
                    _dPosition_c = value;
                OnPropertyChanged("Position");
                // Deleting is enabled only while a value is stored; assigning null disables it.
                CanDeletePosition = _dPosition_c != null;
            }

        }

        public bool CanCapturePosition
        {
            get { return _canCapturePosition; }
            set
            {
                // Notification is raised on every assignment, even when the value is unchanged.
                _canCapturePosition = value;
                OnPropertyChanged("CanCapturePosition");
            }
        }

        public bool CanDeletePosition
        {
            get { return _canDeletePosition; }
            set
            {
                _canDeletePosition = value;
                OnPropertyChanged("CanDeletePosition");
            }
        }
    }
}
