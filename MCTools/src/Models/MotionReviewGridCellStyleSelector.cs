/*
 * Chooses a grid cell style per row item. ReviewParameterInfo rows get ActiveCellStyle or
 * NotActivedCellStyle according to IsActive.
 */
using MCManager.Models;
using System.Windows;
using System.Windows.Controls;

namespace MCTools.Models
{
    public class MotionReviewGridCellStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style myCellStyle = null;

            if (item is ReviewParameterInfo)
            {
                // Any IsActive other than true picks NotActivedCellStyle; items of other types get
                // null, which leaves the default style.
                myCellStyle = ((ReviewParameterInfo)item).IsActive == true ? ActiveCellStyle : NotActivedCellStyle;
            }

            return myCellStyle;
        }

        public Style ActiveCellStyle { get; set; }
        public Style NotActivedCellStyle { get; set; }
    }
}
