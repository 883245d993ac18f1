/*
 * Holds one interrupt entry for the composer: its vector, display name, active flag and the macro
 * assigned to it, as bindable properties. Each setter stores the new value and then raises a
 * change notification with the property's name, so a bound view refreshes. The macro choices are
 * built once in the constructor and shared through AvailableMacros.
 */
using Telerik.Windows.Controls;
using System.Collections.ObjectModel;
using System.Linq;

namespace MCComposer.Models
{
    /// <summary>
    /// Model that represents an interruption composer view model.
    /// </summary>
    public class ComposerInterruption : ViewModelBase
    {
        private bool _bIsActive;
        private string _sInterruptVector, _sName, _sMacroNumber;
        private ObservableCollection<string> _availableMacros;

        public ComposerInterruption(string sInterruptVector, string sName)
        {
            _sInterruptVector = sInterruptVector;
            _sName = sName;
            _bIsActive = false;

            _availableMacros = new ObservableCollection<string>();
            _availableMacros.Add("--");
            // Builds the choice list "--" followed by "1" through "59"; the loop stops before 60,
            // so the list holds 60 entries in all.
            for (ushort i = 1; i < 60; i++)
                _availableMacros.Add(i.ToString());

            // A new entry starts inactive, with the first choice, "--", as its macro number.
            _sMacroNumber = _availableMacros.ElementAt(0);
        }

        /// <summary>
        /// This is the command inside the DSP driver.
        /// </summary>
        public string InterruptVector
        {
            get
            {
                return _sInterruptVector;
            }

            set
            {
                _sInterruptVector = value;
                OnPropertyChanged("InterruptVector");
            }
        }

        public bool IsActive
        {
            get
            {
                return _bIsActive;
            }

            set
            {
                _bIsActive = value;
                OnPropertyChanged("IsActive");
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

        public string MacroNumber
        {
            get
            {
                return _sMacroNumber;
            }

            set
            {
                _sMacroNumber = value;
                OnPropertyChanged("MacroNumber");
            }
        }

        /// <summary>
        /// There is only a getter, so callers can't replace the list, but they can still add or
        /// remove items in it.
        /// </summary>
        public ObservableCollection<string> AvailableMacros
        {
            get { return _availableMacros; }
        }
    }
}
