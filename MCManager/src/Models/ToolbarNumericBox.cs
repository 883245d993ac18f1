/*
 * Holds one number field of a toolbar row with its label, sizes and limits, and runs a command
 * with each new value the field receives.
 */
using System;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCManager.Models
{
    /// <summary>
    /// A labelled number box (Text shown in TextSize pixels, the box Width pixels wide, between
    /// Minimum and Maximum). Each new Value is handed to Command.
    /// </summary>
    public class ToolbarNumericBox : ViewModelBase, IToolbarElement
    {
        private int _iValue;

        public ToolbarNumericBox(String sName, int iTextSize, int iWidth, String sText, int iValue, int iMinimum, int iMaximum, ICommand command)
        {
            Name = sName;
            TextSize = iTextSize;
            Width = iWidth;
            Text = sText;
            // Stored in the field, so the starting value neither notifies nor runs Command.
            _iValue = iValue;
            Minimum = iMinimum;
            Maximum = iMaximum;
            Command = command;
        }

        public String Name { get; private set; }
        public int TextSize { get; private set; }
        public int Width { get; private set; }
        public String Text { get; private set; }
        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
        public ICommand Command { get; private set; }

        public int Value
        {
            get { return _iValue; }
            set
            {
                // Setting the current value again does nothing; the setter does not compare
                // against Minimum or Maximum.
                if (_iValue != value)
                {
                    _iValue = value;
                    OnPropertyChanged("Value");
                    // Command may be null or refuse the value; either way the new value stays and
                    // only the binding is told.
                    if (Command != null && Command.CanExecute(value))
                    {
                        Command.Execute(value);
                    }
                }
            }
        }
    }
}
