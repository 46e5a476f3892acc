/*
 * Turns a bool into a grid column width.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class BoolToWidthConverterForGrid : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True gives one star, so the column shares the remaining space. Anything else gives
            // an absolute width of zero, which hides the column.
            if (value is bool && (bool)value)
            {
                return new GridLength(1, GridUnitType.Star);
            }
            return new GridLength(0);
            
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
