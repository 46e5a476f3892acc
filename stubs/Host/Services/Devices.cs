// Stands in for the Android head's NFC reader, camera and GPS.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Syrovex.Core;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Services.Nfc;
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.Host.Services
{
    /// <summary>The NFC reader: while a page listens, a card presented to it is read and sent to the app.</summary>
    public class NfcReader : INfcService
    {
        public bool IsAvailable => true;
        public bool IsEnabled { get; set; } = true;
        public bool IsListening { get; private set; }

        public void StartListener() => IsListening = IsEnabled;
        public void StopListener() => IsListening = false;
        public void RestartListener() => StartListener();

        /// <summary>A CSCS card read as this model. False when no page listens.</summary>
        public bool PresentCscsCard(CSCSCardModel card) =>
            Send(new CscsNfcMessage { CscsNfcMessageStatus = CscsNfcMessageStatus.ON_PROGRESS_UPDATE, OnProgressUpdate = "Reading CSCS card... please wait" }, "CscsMessage")
            && Send(new CscsNfcMessage { CscsNfcMessageStatus = CscsNfcMessageStatus.GET_IMAGE, cardModel = card }, "CscsMessage");

        /// <summary>A Mifare Classic card holding this PIN; status tells how the read went.</summary>
        public bool PresentMifareCard(string pin, MifareClassicNfcMessageStatus status = MifareClassicNfcMessageStatus.ON_VALID_CARD) =>
            Send(new MifareClassicNfcMessage { MifareNfcMessageStatus = status, CardModel = new MifareClassicCardModel { Pin = pin } }, "MifareMessage");

        /// <summary>A card that is neither CSCS nor Mifare Classic.</summary>
        public bool PresentUnreadableCard() => Send(new InvalidNFCCardTypeMessage(), "INVALID_NFC_CARD_TYPE_MESSAGE");

        private bool Send<T>(T message, string name) where T : class
        {
            if (IsListening) MessagingCenter.Send(message, name);
            return IsListening;
        }
    }

    /// <summary>
    /// The camera. Photo is what is in front of it: the picture it takes, also for Plugin.Media. Taken, it goes where
    /// the page in use reads it (face template, failed-report photo or sign-in/out photo) and PhotoClicked is sent.
    /// With face detection set on the device, a face in front of the open camera is taken without being asked where the
    /// page watches for one: the face pages, a failed report, and the sign-in/out photo page with preview 1 or 3.
    /// </summary>
    public class Camera : ICustomCamera
    {
        private bool _open;
        private byte[] _photo;

        public Camera()
        {
            CrossMedia.PhotoSource = () => Photo;
            MessagingCenter.Subscribe<CameraCaptureInitMessage>(this, "InitCamera", m =>
            {
                _open = true;
                DetectFace();
            });
        }

        public byte[] Photo
        {
            get => _photo;
            set
            {
                _photo = value;
                DetectFace();
            }
        }

        public void LoadPhoto(string imageFile) => Photo = File.ReadAllBytes(imageFile);

        public void ResetCamera() => _open = false;
        public void CloseCamera() => _open = false;
        public void RetakePhoto() => DetectFace();

        public void TakePhoto(bool isFaceDetectionOn)
        {
            if (isFaceDetectionOn) DetectFace();
            else Capture();
        }

        public Task CapturePhoto()
        {
            Capture();
            return Task.CompletedTask;
        }

        private void DetectFace()
        {
            var settings = AppSettingsRepository.GetInstance();
            bool watches = LocalPropertiesStorage.isFaceRecPage || UserEnrolmentRepository.GetInstance().IsCameraPageForEnrol
                || ReportFailedSignInOutRepository.GetInstance.IsReportingFailed || settings.Preview == (int)PreviewSetting.PreviewWithFaceDetection
                || settings.Preview == (int)PreviewSetting.PreviewWithMandatoryFaceDetection;
            if (_open && _photo != null && settings.NumberOfFaceDetection > 0 && watches)
                Device.BeginInvokeOnMainThread(Capture);
        }

        private void Capture()
        {
            byte[] photo = _photo;
            if (photo != null)
            {
                if (UserEnrolmentRepository.GetInstance().IsCameraPageForEnrol) UserEnrolmentRepository.GetInstance().FaceTemplatePhoto = photo;
                else if (ReportFailedSignInOutRepository.GetInstance.IsReportingFailed) ReportFailedSignInOutRepository.GetInstance.CapturePhoto = photo;
                else SignInSignOutRepository.GetInstance().SignInOutPhoto = photo;
            }
            MessagingCenter.Send(new CameraCaptureMessage { CameraMessageStatus = photo == null ? CameraStatus.ImageError : CameraStatus.VerifyingImage }, "PhotoClicked");
        }
    }

    /// <summary>The GPS: location on, at the position set here (inside the seeded project's perimeter by default).</summary>
    public class GeoLocationService : IGeoLocationService
    {
        public double Latitude { get; set; } = 51.5074;
        public double Longitude { get; set; } = -0.1278;

        public bool IsLocationOn() => true;
        public double GetLatitude() => Latitude;
        public double GetLongitude() => Longitude;

        /// <summary>Reports a fix at the current position, as the Android head did once location was granted.</summary>
        public void SendLocationUpdate() => Device.BeginInvokeOnMainThread(() =>
        {
            AppSettingsRepository.GetInstance().CurrLatitude = Latitude;
            AppSettingsRepository.GetInstance().CurrLongitude = Longitude;
            MessagingCenter.Send(new LocationUpdateMessage { locationStatus = LocationStatus.Authorized }, "Location");
            MessagingCenter.Send(new LocationChangedMessage(), "LOCATION_CHANGED_MESSAGE");
        });
    }
}
