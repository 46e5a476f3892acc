/*
 * Returns the selected radio image when the value is true. For false, null or any non-bool value
 * it returns the green outline circle.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class BoolToRadioImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string selected = "radio_select.png";
            string notSelected = "circle_green_outline.png";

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
