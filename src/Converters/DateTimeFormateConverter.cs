/*
 * Reformats a date value for display as day-month-year with 24-hour time.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class DateTimeFormateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string dtFormatted = "";
            if (value != null)
            {
                // The value's string form is parsed with DateTime.Parse under the current culture,
                // not the converter's culture argument.
                dtFormatted = value.ToString();
                if (!string.IsNullOrEmpty(dtFormatted))
                {
                    try
                    {
                        dtFormatted = DateTime.Parse(value.ToString()).ToString("dd-MM-yyyy HH:mm:ss");
                    } catch (Exception ex)
                    {
                        // When parsing fails, the stack trace is written and the unformatted
                        // string is returned. A null value returns an empty string.
                        Console.WriteLine(ex.StackTrace);
                    }
                }
            }
            return dtFormatted;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
