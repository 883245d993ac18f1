using System;
using System.Windows;
using MCLocalization.Resources;
using Telerik.Windows.Controls;

namespace MCManager.Views
{
    /// <summary>
    /// The buttons a UserInteractionWindow offers: the left one answers yes (DialogResult true),
    /// the right one no (false).
    /// </summary>
    public enum UserWindowType
    {
        Question,
        YesNo,
        YesNOAction,
        OkCancel,
        AcceptCancel
    }

    /// <summary>
    /// A modal question: title, message and two buttons. Empty button texts take the type's own
    /// texts. DialogResult (in the Closed event) is true for the left button, false for the right
    /// one and null when the window is closed without an answer.
    /// </summary>
    public partial class UserInteractionWindow : RadWindow
    {
        public UserInteractionWindow(UserWindowType eType, String sTitle, String sMessage, String sLeftText, String sRightText)
        {
            InitializeComponent();
            Header = sTitle;
            MessageText.Text = sMessage;
            LeftButton.Content = String.IsNullOrEmpty(sLeftText) ? GetDefaultLeftText(eType) : sLeftText;
            RightButton.Content = String.IsNullOrEmpty(sRightText) ? GetDefaultRightText(eType) : sRightText;
        }

        private static String GetDefaultLeftText(UserWindowType eType)
        {
            switch (eType)
            {
                case UserWindowType.OkCancel: return ResourceTexts.OkButtonText;
                case UserWindowType.AcceptCancel: return "Accept";
                default: return "Yes";
            }
        }

        private static String GetDefaultRightText(UserWindowType eType)
        {
            switch (eType)
            {
                case UserWindowType.OkCancel:
                case UserWindowType.AcceptCancel: return ResourceTexts.CancelButtonText;
                default: return "No";
            }
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
