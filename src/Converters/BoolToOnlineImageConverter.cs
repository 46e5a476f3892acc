/*
 * Returns the online image file name when the value is true. For false, null or any non-bool value
 * it returns the offline image.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    /// <summary>
    /// The check is "value is bool", so a string such as "true" still gives the offline image.
    /// </summary>
    public class BoolToOnlineImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string onlineImg = "internet_on.png";
            string offlineImg = "internet_off.png";

            if (value != null)
            {
                if (value is bool)
                {
                    bool isPresent = (bool)value;
                    if (isPresent)
                    {
                        return onlineImg;
                    }
                }
            }
            return offlineImg;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
