/*
 * Chooses a grid row style from the item's Active flag. IComposerFunction items get either the
 * active style or the not-active style set through the two properties, and any other item gets
 * null, so WPF applies the default row style.
 */
using System.Windows;
using System.Windows.Controls;
using MCComposer.Models;

namespace MCComposer.ViewModels
{
    public class MacroGridRowStyleSelector : StyleSelector
    {
        /// <summary>
        /// Both styles stay null until they are assigned, and in that case SelectStyle returns null
        /// for function rows as well.
        /// </summary>
        public Style NotExpandableNotActiveStyle { get; set; }
        public Style NotExpandableActiveStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is IComposerFunction)
            {
                IComposerFunction function = (IComposerFunction)item;

                EFunctionType eType = function.Type;

                if (function.Active)
                {
                    return this.NotExpandableActiveStyle;
                }
                else
                {
                    return this.NotExpandableNotActiveStyle;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
