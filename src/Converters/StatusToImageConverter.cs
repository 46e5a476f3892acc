/*
 * Maps a status string to a result icon.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syrovex.Converters
{
    public class StatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string checkedImage = "checked.png";
            string crossImage = "cancel.png";

            if (value != null)
            {
                if (value is string)
                {
                    string valueString = (string)value;
                    // The match is exact and case-sensitive. Only "Cancel" and "Fail" give the
                    // cross. "Success", any other string, null and non-string values all fall
                    // through to the check image.
                    switch (valueString)
                    {
                        case ("Cancel"):
                        case ("Fail"):
                            return crossImage;
                        case ("Success"):
                            return checkedImage;
                    }
                }
            }
            return checkedImage;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
