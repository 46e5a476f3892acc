/*
 * Maps a bool to black text when true. False, null or any non-bool value gives grey.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class BoolToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color selected = Color.FromHex("#000000");
            Color notSelected = Color.FromHex("#808080");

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
