/*
 * Turns byte arrays into ImageSource values for operative lists. ByteToImageConverter uses
 * man_tmp.jpg as its placeholder and can shrink the image. CSCSByteToImageConverter returns an
 * empty source when there is no image.
 */
using System;
using System.IO;
using Xamarin.Forms;
using System.Globalization;
using Syrovex.Utils;

namespace Syrovex.Converters
{
    public class ByteToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource sourceImage = null;
            if (value != null)
            {
                byte[] imageAsBytes = (byte[])value;
                if (imageAsBytes != null)
                {
                    // The parameter "LARGE" keeps the full-size bytes. Any other parameter,
                    // including none, passes the bytes through CommonUtil.GetSmallSizeImage first.
                    if (!object.Equals(parameter, "LARGE"))
                        imageAsBytes = CommonUtil.GetSmallSizeImage(imageAsBytes);

                    sourceImage = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                }
                else
                {
                    sourceImage = "man_tmp.jpg";
                }
            }
            else
            {
                sourceImage = "man_tmp.jpg";
            }
            return sourceImage;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    public class CSCSByteToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource sourceImage = null;
            if (value != null)
            {
                // The value must be a byte array, or the cast throws.
                byte[] imageAsBytes = (byte[])value;
                if (imageAsBytes != null)
                {
                    sourceImage = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                }
                else
                {
                    sourceImage = "";
                }
            }
            else
            {
                // With no bytes the result is an empty source, so nothing is shown instead of a
                // placeholder.
                sourceImage = "";
            }
            return sourceImage;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
