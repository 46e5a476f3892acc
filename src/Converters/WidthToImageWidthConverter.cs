/*
 * Derives an image width from a container width by dividing it by three, four or five, so that
 * many images fit across.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syrovex.Converters
{
    public class WidthToImageWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If the value is not a double, the width falls back to 120. This includes a boxed
            // int, because the check is "is double" and does not convert. With a width of 360 the
            // result is 120.
            double imgwidth = 120;
            if (value != null)
            {
                if (value is double)
                {
                    imgwidth = (double)value / 3;
                }
            }
            return imgwidth;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    public class WidthToImageWidthByFourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The fallback is again 120. A width of 360 gives 90, so four images fit.
            double imgwidth = 120;
            if (value != null)
            {
                if (value is double)
                {
                    imgwidth = (double)value / 4;
                }
            }
            return imgwidth;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    public class WidthToImageWidthByFiveConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The fallback is again 120. A width of 360 gives 72, so five images fit.
            double imgwidth = 120;
            if (value != null)
            {
                if (value is double)
                {
                    imgwidth = (double)value / 5;
                }
            }
            return imgwidth;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

}
