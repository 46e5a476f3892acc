/*
 * Returns the tick icon when the value is true. False, null or any non-bool value gives the white
 * tick image.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class BoolToTickImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string selected = "tick_icon.png";
            string notSelected = "tick_white.png";

            if (value != null)
            { 
                if (value is bool)
                {
                    bool isPresent = (bool)value;
                    if (isPresent)
                    {
                        return selected;
                    }
                }
            }
            return notSelected;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
