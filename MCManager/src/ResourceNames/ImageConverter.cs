using System;
using System.Globalization;

namespace MCManager.ResourceNames
{
    /// <summary>
    /// Gives the pack URI of one of the core's images from its file name (the parameter).
    /// </summary>
    public static class ImageConverter
    {
        private const String IMAGES_URI = "pack://application:,,,/MCManager;component/src/Resources/";

        public static Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            String sFileName = parameter as String;
            return String.IsNullOrEmpty(sFileName) ? null : IMAGES_URI + sFileName;
        }
    }
}
