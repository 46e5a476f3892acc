/*
 * Maps a bool presence flag to an on or off status icon file name. The converter parameter selects
 * NFC or GPS icons.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class BoolToNfcGpsStausConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter is required, because ToString is called on it. Only "NFC" gives the NFC
            // icons, and any other parameter gives the GPS icons.
            string on = string.Equals(parameter.ToString(), "NFC") ? "nfc_on_icon.png" : "gps_on_icon.png";
            string off = string.Equals(parameter.ToString(), "NFC") ? "nfc_off_icon.png" : "gps_off_icon.png";

            if (value != null)
            {
                if (value is bool)
                {
                    bool isPresent = (bool)value;
                    if (isPresent)
                    {
                        return on;
                    }
                }
            }
            return off;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
