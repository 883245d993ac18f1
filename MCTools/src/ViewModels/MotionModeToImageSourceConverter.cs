/*
 * Maps a boxed MotionModes value to a one-character string for a WPF binding, giving each mode a
 * fixed private-use code point that a glyph font renders. The conversion runs one way only,
 * because ConvertBack throws.
 */
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;
using System;
using System.Windows.Data;

namespace MCTools.ViewModels
{
    public class MotionModeToImageSourceConverter : BaseConverter, IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            var i = new ConfigKeyToImageSourceConverter();

            // This is an unboxing cast, so a null value or an object of another type throws here
            // instead of reaching the default branch.
            var conversion = (MotionModes)value;
            string result;

            switch (conversion) {
                case MotionModes.STEP_AND_SHOOT:
                    result = "\uF041";
                    break;
                case MotionModes.MOTION:
                    result = "\uF0E4";
                    break;
                // FREERUN and SCAN_MOTION return the same code point, so those two modes display
                // identically.
                case MotionModes.FREERUN:
                    result = "\uF14C";
                    break;
                case MotionModes.SCAN_MOTION:
                    result = "\uF14C";
                    break;
                case MotionModes.CONTROLLER_SELECT:
                    result = "\uF0CB";
                    break;
                case MotionModes.SPOT:
                    result = "\uF0E2";
                    break;
                case MotionModes.USER_CONTROL:
                    result = "\uF127";
                    break;
                case MotionModes.NONE:
                    result = "\uF015";
                    break;
                // Any enum number outside the listed cases falls back to the same code point as
                // NONE.
                default:
                    result = "\uF015";
                    break;
            }

            return result;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cant convert back");
        }
    }
}
