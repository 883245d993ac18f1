/*
 * Holds the current drive's name and fault count for binding, raising PropertyChanged only when a
 * value really changes. A real name change also calls WarningsDelegate with the new name, after
 * the property notice.
 */
using System;
using System.ComponentModel;

namespace MCManager.Models
{
    /// <summary>
    /// The drive the user works on now (MCManagerClass.CurrentDriveInfo); "N/A" when none.
    /// Changing the name also refreshes the warnings list through WarningsDelegate.
    /// </summary>
    public class DriveInfo : INotifyPropertyChanged
    {
        private String _sName = "N/A";
        private int _iNumberOfFaults;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Optional; while null, name changes only raise the property notice.
        /// </summary>
        public UpdateWarningsDelegate WarningsDelegate { get; set; }

        public String Name
        {
            get { return _sName; }
            set
            {
                // Setting the same name does nothing: no notice and no delegate call.
                if (_sName != value)
                {
                    _sName = value;
                    OnPropertyChanged("Name");
                    if (WarningsDelegate != null)
                    {
                        WarningsDelegate(value);
                    }
                }
            }
        }

        public int NumberOfFaults
        {
            get { return _iNumberOfFaults; }
            set
            {
                if (_iNumberOfFaults != value)
                {
                    _iNumberOfFaults = value;
                    OnPropertyChanged("NumberOfFaults");
                }
            }
        }

        public override String ToString()
        {
            return Name;
        }

        private void OnPropertyChanged(String sPropertyName)
        {
            // Copied to a local so a handler removed between the null test and the call cannot
            // leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
    }
}
