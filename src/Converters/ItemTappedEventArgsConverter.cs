/*
 * Takes the tapped item out of ItemTappedEventArgs, so bindings that receive the tap event get the
 * item itself.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Syrovex.Converters
{
    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ItemTappedEventArgs itemTappedEventArgs = value as ItemTappedEventArgs;
            // Any other input, including null, throws an ArgumentException instead of passing
            // through.
            if (itemTappedEventArgs is null)
            {
                throw new ArgumentException("Expected value to be of type ItemTappedEventArgs", nameof(value));
            }

            return itemTappedEventArgs.Item;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
