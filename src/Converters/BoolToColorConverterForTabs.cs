/*
 * Returns a tab colour for a bool selected flag, with the palette chosen by the converter
 * parameter. A null value or a non-bool value counts as not selected.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class BoolToColorConverterForTabs : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is required, because ToString is called on it. "Text" selects the text
            // palette, "CSCS" changes only the unselected colour, and any other parameter gives
            // the default blue/grey pair.
            Color selectedBg = string.Equals(parameter.ToString(), "Text") ? Color.FromHex("#323232") : Color.FromHex("#0870cf");
            Color notSelectedBg = string.Equals(parameter.ToString(), "Text") ? Color.FromHex("#7f7f7f") : string.Equals(parameter.ToString(), "CSCS") ? Color.FromHex("#e67e20") : Color.FromHex("#d8d8d8");

            if (value != null)
            { 
                if (value is bool)
                {
                    bool isSelected = (bool)value;
                    if (isSelected)
                    {
                        return selectedBg;
                    }
                }
            }
            return notSelectedBg;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
