/*
 * Builds ImageSource values for operative photos from either an OperativeDetailModel or raw bytes,
 * using man_tmp.jpg as the placeholder. Each converter wraps the bytes in a factory that opens a
 * new MemoryStream on every request. The sign-in converter also reads AppSettingsRepository to
 * choose between the stored photo and the login image, and shrinks the bytes with
 * CommonUtil.GetSmallSizeImage before display.
 */
using System;
using System.Globalization;
using System.IO;
using Syrovex.Core;
using Syrovex.Models;
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.Converters
{
    public class ObjectToImageFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource sourceImage = null;
            if (value != null)
            {
                // The value must be an OperativeDetailModel, or the cast throws.
                var operativeModel = (OperativeDetailModel)value;
                byte[] imageAsBytes = operativeModel.photo;
                // A model with no photo returns a null source, not the placeholder. Only a null
                // value falls back to man_tmp.jpg.
                if (imageAsBytes != null)
                {
                    sourceImage = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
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

    public class ByteToImageFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource sourceImage = null;
            if (value != null)
            {
                // The bytes are used at their full size, with no call to GetSmallSizeImage, unlike
                // the sign-in and list converters.
                byte[] imageAsBytes = (byte[])value;
                sourceImage = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
            }
            else
            {
                sourceImage = "man_tmp.jpg";
            }
            return sourceImage;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    // This condition was added to convert image at signin/out screen
    // value is either a byte array or operative model
    public class ByteToImageFieldAtSignInConverter : IValueConverter
    {
        /// <summary>
        /// Accepts either model or byte array. Values of any other type leave imageAsBytes null and
        /// so give the placeholder.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource sourceImage = null;
            byte[] imageAsBytes = null;

            if (value != null)
            {
                if (value is OperativeDetailModel)
                {
                    OperativeDetailModel operativeModel = (OperativeDetailModel)value;
                    // The preview setting is read on every conversion. PreviewOff uses the stored
                    // photo, and every other preview mode uses login_image. Both are reduced
                    // through GetSmallSizeImage.
                    if (AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewOff)
                    {
                        imageAsBytes = CommonUtil.GetSmallSizeImage(operativeModel.photo);
                    } else
                    {
                        imageAsBytes = CommonUtil.GetSmallSizeImage(operativeModel.login_image);
                    }
                } else
                {
                    // Raw bytes are used as given and are not shrunk, unlike the model path.
                    if (value is byte[]) imageAsBytes = value as byte[];
                }

                if (imageAsBytes != null)
                {
                    sourceImage = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                }
                else
                {
                    // The placeholder is also used when the chosen model image, or the shrunk
                    // result, is null.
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
}
