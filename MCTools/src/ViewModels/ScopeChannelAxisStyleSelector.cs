/*
 * Chooses a style for scope channel axis items: every IScopeChannel gets PrimaryChannelStyle, and
 * any other item gets null.
 */
using MCManager.ViewModels.ViewHelpers;
using MCTools.Models;
using System.Windows;
using System.Windows.Controls;

namespace MCTools.ViewModels
{
    internal class ScopeChannelAxisStyleSelector : StyleSelector
    {
        public Style PrimaryChannelStyle { get; set; }
        public Style SecondaryChannelStyle { get; set; }
        public Style ThirdChannelStyle { get; set; }
        public Style FourthChannelStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container) {
            if (item is IScopeChannel) {
                return PrimaryChannelStyle;
            }
            // With a null result, this selector applies no style to that container.
            return null;

        }
    }
}
