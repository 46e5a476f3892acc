/*
 * Turns profile picture bytes into an ImageSource and falls back to the bundled
 * profile_picture.png when the value is null.
 */
using System;
using System.IO;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class ByteToImageProfilePicConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource sourceImage = "profile_picture.png";
            if (value != null)
            {
                // The value must be a byte array, because a value of any other type makes this
                // cast throw.
                byte[] imageAsBytes = (byte[])value;
                if (imageAsBytes != null)
                {
                    // The factory opens a new MemoryStream over the same bytes each time the image
                    // source asks for a stream, so the image can be reloaded.
                    sourceImage = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                }
                else
                {
                    sourceImage = "profile_picture.png";
                }
            }
            else
            {
                sourceImage = "profile_picture.png";
            }
            return sourceImage;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
