/*
 * Chooses the style of a macro selection button from the macro's number and from whether that
 * macro has any functions. The first bound value must be a RadButton whose Content is the macro
 * number as a string and whose Tag holds the open ComposerFile. The converter looks up the macro
 * in that file and returns one of four styles, and macro 0 gets its own Start variants.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using MCComposer.Models;

namespace MCComposer.ViewModels
{
    class MenuStyleConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            RadButton button = values[0] as RadButton;
            // Content must be numeric text within the ushort range. For example, "12" gives macro
            // 12, while text that is not a number throws FormatException and a value above 65535
            // throws OverflowException.
            ushort number = System.Convert.ToUInt16((string)button.Content);

            // Without a Tag there is no file to query, so the converter returns null instead of a
            // style.
            if (button.Tag != null)
            {
                ComposerFile OpenFile = (ComposerFile)button.Tag;

                ComposerMacro macro = OpenFile.GetMacro(number);

                ObservableCollection<IComposerFunction> functions = macro.Functions;

                // A function list that is null or empty makes the macro count as free.
                if (functions != null && functions.Count > 0)
                {
                    if (number == 0)
                    {
                        // TryFindResource searches the resources visible from the button and
                        // returns null rather than throwing when the key is missing.
                        return button.TryFindResource("MacroSelectionStartUsedButtonStyle");
                    }
                    else
                    {
                        return button.TryFindResource("MacroSelectionUsedButtonStyle");
                    }
                }
                else
                {
                    if (number == 0)
                    {
                        return button.TryFindResource("MacroSelectionStartFreeButtonStyle");
                    }
                    else
                    {
                        return button.TryFindResource("MacroSelectionFreeButtonStyle");
                    }
                }
            }
            else
            {
                return null;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target binding is supported.
            throw new NotSupportedException();
        }

        #endregion
    }
}
