/*
 * Chooses a style for a drive macro selection button by reading the button's text as a macro index
 * into the online motion controller that matches the current drive. Macros with instructions get a
 * "used" style and empty ones a "free" style, and index zero gets its own "Start" variant of each.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls;
using MCManager.Models;

namespace MCComposer.ViewModels
{
    class DriveMacrosGridStyleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var button = values[0] as RadButton;

            // In the designer, the controller lookup is skipped and the start-free style is
            // returned.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                return button.TryFindResource("MacroSelectionStartFreeButtonStyle");
            }

            MotionController mc = MCManagerClass.Instance.getOnlineMCByName(MCManagerClass.Instance.CurrentDriveInfo.Name);

            if (mc != null)
            {
                // The content must be a numeric string within ushort range, so "3" selects the
                // fourth macro.
                ushort index = System.Convert.ToUInt16((string)button.Content);
                DriveMacroInfo macro = mc.MacrosInfoData.ElementAt(index);
                if (macro != null && macro.MacroInstructionsCount > 0)
                {
                    if (index == 0)
                    {
                        return button.TryFindResource("MacroSelectionStartUsedButtonStyle");
                    }
                    return button.TryFindResource("MacroSelectionUsedButtonStyle");
                }
                else
                {
                    if (index == 0)
                    {
                        return button.TryFindResource("MacroSelectionStartFreeButtonStyle");
                    }
                    return button.TryFindResource("MacroSelectionFreeButtonStyle");
                }
            }
            // With no online controller, every button gets the start-free style, whatever its
            // index.
            return button.TryFindResource("MacroSelectionStartFreeButtonStyle");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so this converter works only in one-way bindings.
            throw new NotImplementedException();
        }
    }
}
