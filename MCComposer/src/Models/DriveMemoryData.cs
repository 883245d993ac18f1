/*
 * Holds one category label with a numeric value, and raises a change notification when either
 * property is set so that bound views refresh.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class DriveMemoryData : ViewModelBase
    {
        private string _sCategory;
        private double _dValue;
        
        /// <summary>
        /// The constructor writes the fields directly, so no change notification is raised for the
        /// starting values.
        /// </summary>
        public DriveMemoryData(string sCategory, double dValue)
        {
            _sCategory = sCategory;
            _dValue = dValue;
        }

        public string Category
        {
            get { return _sCategory; }
            set
            {
                _sCategory = value;
                OnPropertyChanged("Category");
            }
        }

        public double Value
        {
            get { return _dValue; }
            set
            {
                _dValue = value;
                OnPropertyChanged("Value");
            }
        }
    }
}
