// Stand-in for Xam.Plugin.Media (Plugin.Media): the camera's photo is the image the host's camera stand-in holds.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>Set by the host: returns the photo the camera currently holds, or null when none is held.</summary>
        public static Func<byte[]> PhotoSource { get; set; }

        public static IMedia Current { get; } = new Media();

        class Media : IMedia
        {
            public bool IsCameraAvailable => PhotoSource != null;
            public bool IsTakePhotoSupported => PhotoSource != null;

            /// <summary>
            /// The options are ignored here, unlike Plugin.Media, which saves the photo as a file
            /// under Directory and Name and scales it by PhotoSize.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var photo = PhotoSource?.Invoke();
                return Task.FromResult(photo == null ? null : new MediaFile(photo));
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum PhotoSize { Medium }

    public enum CameraDevice { Front }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool? AllowCropping { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class MediaFile : IDisposable
    {
        byte[] photo;

        internal MediaFile(byte[] photo) => this.photo = photo;

        public Stream GetStream() => new MemoryStream(photo ?? throw new ObjectDisposedException(nameof(MediaFile)), false);

        public void Dispose() => photo = null;
    }
}
