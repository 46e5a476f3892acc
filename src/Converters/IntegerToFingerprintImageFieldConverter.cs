/*
 * Shows a badge image when the bound finger count is positive.
 */
using System;
using Syrovex.Utils;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class IntegerToFingerprintImageFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The badge is the fingerprint icon when LocalPropertiesStorage reports a sensor, and
            // the keypad icon otherwise. This is checked on every conversion.
            var fingerIcon = LocalPropertiesStorage.GetIsSensorPresent() ? "fingerprint_badge_icon.png" : "keypad_badge_icon.png";
            ImageSource sourceImage = "";
            if (value != null)
            {
                // The value must be a boxed int. Zero, a negative count or null gives an empty
                // image source.
                int fingers = (int)value;
                sourceImage = fingers > 0 ? fingerIcon : "";
            }
            return sourceImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
