/*
 * Returns a selected or unselected colour for a bool flag. Both colours come from the application
 * resource dictionary, not from constants.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class BoolToSelectedColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The keys SelectionColor and TextColor2 are read and cast to Color on every call, so
            // they must exist in Application.Current.Resources and hold Color values.
            Color selected = (Color)Application.Current.Resources["SelectionColor"];
            Color notSelected = (Color)Application.Current.Resources["TextColor2"];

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
