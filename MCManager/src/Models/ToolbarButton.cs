using System;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCManager.Models
{
    /// <summary>
    /// A toolbar button: Text and image (a pack URI or path) shown, Tooltip on hover; a click runs
    /// ToolbarCommand unless the toolbar's view handles the button by its Name.
    /// </summary>
    public class ToolbarButton : ViewModelBase, IToolbarElement
    {
        private bool _bIsEnabled = true;

        public ToolbarButton(String sName, String sText, String sImagePath, String sTooltip, ICommand toolbarCommand)
        {
            Name = sName;
            Text = sText;
            ImagePath = sImagePath;
            Tooltip = sTooltip;
            ToolbarCommand = toolbarCommand;
        }

        public String Name { get; private set; }
        public String Text { get; private set; }
        public String ImagePath { get; private set; }
        public String Tooltip { get; private set; }
        public ICommand ToolbarCommand { get; private set; }

        public bool IsEnabled
        {
            get { return _bIsEnabled; }
            set { _bIsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }
    }
}
