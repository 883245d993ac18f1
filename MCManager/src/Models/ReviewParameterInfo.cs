using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// One line of the review shown before parameters are written: a category with the settings
    /// that change (ParametersInfoValues), or one of those settings with its value on the drive
    /// (OldValue) and the value to write (NewValue). Only active settings are written; a
    /// category is active when all its settings are, inactive when none is, and null otherwise.
    /// </summary>
    public class ReviewParameterInfo : INotifyPropertyChanged
    {
        private bool? _bIsActive = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public ReviewParameterInfo(String sName, Category category)
        {
            Name = sName;
            Category = category;
            ParametersInfoValues = new ObservableCollection<ReviewParameterInfo>();
        }

        public String Name { get; private set; }
        public Category Category { get; private set; }
        public String OldValue { get; set; }
        public String NewValue { get; set; }
        public ObservableCollection<ReviewParameterInfo> ParametersInfoValues { get; private set; }

        /// <summary>
        /// The drive object of a setting and the number to write to it.
        /// </summary>
        internal MCObject Object { get; set; }
        internal Int64 DriveValue { get; set; }

        /// <summary>
        /// Setting a category active or inactive sets all its settings the same way.
        /// </summary>
        public bool? IsActive
        {
            get { return _bIsActive; }
            set
            {
                _bIsActive = value;
                if (value != null)
                {
                    foreach (ReviewParameterInfo parameter in ParametersInfoValues)
                    {
                        parameter.IsActive = value;
                    }
                }
                OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Takes a category's state from its settings after one of them changed.
        /// </summary>
        public void UpdateRecursiveIsActiveProperty()
        {
            if (ParametersInfoValues.Count == 0)
            {
                return;
            }
            foreach (ReviewParameterInfo parameter in ParametersInfoValues)
            {
                parameter.UpdateRecursiveIsActiveProperty();
            }
            bool? bFirst = ParametersInfoValues[0].IsActive;
            _bIsActive = ParametersInfoValues.All(p => p.IsActive == bFirst) ? bFirst : null;
            OnPropertyChanged("IsActive");
        }

        private void OnPropertyChanged(String sPropertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
    }
}
