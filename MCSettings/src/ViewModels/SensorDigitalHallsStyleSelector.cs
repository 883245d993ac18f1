/*
 * Chooses a cell style for each item: a DigitalHallsState whose IsActive is true gets
 * ActiveStateCellStyle, and any other DigitalHallsState gets NormalCellStyle.
 */
using MCSettings.Models;
using System.Windows;
using System.Windows.Controls;

namespace MCSettings.ViewModels
{
    public class SensorDigitalHallsStyleSelector : StyleSelector
    {
        public Style NormalCellStyle { get; set; }
        public Style ActiveStateCellStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is DigitalHallsState)
            {
                if (((DigitalHallsState)item).IsActive)
                {
                    return ActiveStateCellStyle;
                }
                return NormalCellStyle;
            }
            // Items of any other type get null, so WPF applies no selected style and the container
            // keeps its default look.
            return null;
        }
    }
}
