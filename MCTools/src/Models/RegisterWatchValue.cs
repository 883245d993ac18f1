/*
 * Holds one register row for a watch view: index, sub-index, name, data type, value text and a
 * validity flag. Every setter raises a change notification so bound controls refresh. All values
 * are plain strings except the flag, and nothing here reads, parses or converts them.
 */
using MCLocalization;
using System;
using Telerik.Windows.Controls;

namespace MCTools.Models
{
    public class RegisterWatchValue : ViewModelBase
    {
        private string _sIndex;
        private string _sSubIndex;
        private string _sName;
        private string _dataType;
        private string _sValue;
        private bool _bIsValid;

        /// <summary>
        /// Index and SubIndex start null, unlike the text fields, which start empty, and the row
        /// starts as not valid.
        /// </summary>
        public RegisterWatchValue()
        {
            _sIndex = null;
            _sSubIndex = null;
            _sName = "";
            _dataType = "";
            _sValue = "";
            _bIsValid = false;
        }

        public string Index
        {
            get
            {
                return _sIndex;
            }
            set
            {
                _sIndex = value;
                OnPropertyChanged("Index");
            }
        }

        public string SubIndex
        {
            get
            {
                return _sSubIndex;
            }
            set
            {
                _sSubIndex = value;
                OnPropertyChanged("SubIndex");
            }
        }

        public string Name
        {
            get
            {
                return _sName;
            }
            set
            {
                _sName = value;
                OnPropertyChanged("Name");
                
            }
        }

        public string DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
                OnPropertyChanged("DataType");
            }
        }

        public string Value
        {
            get
            {
                return _sValue;
            }
            set
            {
                // The notification fires on every assignment, even when the value is unchanged.
                _sValue = value;
                OnPropertyChanged("Value");
            }
        }

        public bool IsValidRegister
        {
            get
            {
                return _bIsValid;
            }
            set
            {
                // Starts false and changes only when a caller sets it.
                _bIsValid = value;
                OnPropertyChanged("IsValidRegister");
            }
        }
    }
}
