/*
 * Holds one labelled text field of a toolbar row whose shown value, enabled state and colour can
 * change later, each change reported to bindings.
 */
using System;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace MCManager.Models
{
    /// <summary>
    /// A labelled text field (Text shown, the field TextSize pixels wide) showing Value in Color.
    /// </summary>
    public class ToolbarTextBox : ViewModelBase, IToolbarElement
    {
        private String _sValue;
        private bool _bIsEnabled = true;
        private Color _color;

        public ToolbarTextBox(String sName, String sText, String sValue, int iTextSize, bool bIsReadOnly, Color color)
        {
            Name = sName;
            Text = sText;
            // Starting value and colour go into the fields, so construction raises no change
            // event.
            _sValue = sValue;
            TextSize = iTextSize;
            // Fixed at construction; only Value, IsEnabled and Color notify.
            IsReadOnly = bIsReadOnly;
            _color = color;
        }

        public String Name { get; private set; }
        public String Text { get; private set; }
        public int TextSize { get; private set; }
        public bool IsReadOnly { get; private set; }

        public String Value
        {
            get { return _sValue; }
            // Notifies on every set, even when the text is unchanged.
            set { _sValue = value; OnPropertyChanged("Value"); }
        }

        public bool IsEnabled
        {
            get { return _bIsEnabled; }
            set { _bIsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public Color Color
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged("Color"); }
        }
    }
}
