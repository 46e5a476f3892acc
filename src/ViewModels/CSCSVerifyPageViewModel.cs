/*
 * Drives the CSCS card verification screen. On navigation it may start the NFC listener, and it
 * subscribes to "CscsMessage" messages. Each message is handled on the main thread and moves the
 * page into a progress, error or success state. On success the card model is copied into display
 * properties, and both image sides are kept so that a tap can swap between them. Leaving the page
 * stops the listener, clears the shared settings flags and unsubscribes, so OnNavigatedTo and
 * OnNavigatedFrom must run as a pair.
 */
using System;
using System.Windows.Input;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Services.Nfc;
using Syrovex.Utils;
using Syrovex.ViewModels.Base;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    public class CscsVerifyPageViewModel : BaseNavigationViewModel, IInitialize
    {
        private readonly INfcService _nfcServices;

        private string _headerText;
        /// <summary>
        /// Both card sides are held here after a scan so OnImageTap can swap CSCSCardImage between
        /// them without reading the card again.
        /// </summary>
        private byte[] _cardBack;
        private byte[] _cardFront;
        private byte[] _cscsCardImage;
        private byte[] _cscsUserImage;
        private string _cscsUserName;
        private string _cscsCardNumber;
        private string _cscsCardType;
        private string _cscsCardColor;
        private bool _isCSCSScanSuccessful;
        private bool _isCSCSCardExpired;
        private bool _isLoading;
        private string _loadingMessage;

        /// <summary>
        /// Tracks which side CSCSCardImage currently shows. It starts true because a scan first
        /// displays the front image.
        /// </summary>
        private bool _isFront = true;

        public string HeaderText
        {
            get => _headerText;
            set => SetProperty(ref _headerText, value);
        }

        public byte[] CSCSCardImage
        {
            get => _cscsCardImage;
            set => SetProperty(ref _cscsCardImage, value);
        }

        public byte[] CSCSUserImage
        {
            get => _cscsUserImage;
            set => SetProperty(ref _cscsUserImage, value);
        }

        public string CSCSUserName
        {
            get => _cscsUserName;
            set => SetProperty(ref _cscsUserName, value);
        }

        public string CSCSCardNumber
        {
            get => _cscsCardNumber;
            set => SetProperty(ref _cscsCardNumber, value);
        }

        public string CSCSCardType
        {
            get => _cscsCardType;
            set => SetProperty(ref _cscsCardType, value);
        }

        public string CSCSCardColor
        {
            get => _cscsCardColor;
            set => SetProperty(ref _cscsCardColor, value);
        }

        public bool IsCSCSScanSuccessful
        {
            get => _isCSCSScanSuccessful;
            set => SetProperty(ref _isCSCSScanSuccessful, value);
        }

        /// <summary>
        /// The initial text offers the back side, matching the front image that is shown first.
        /// OnImageTap rewrites it on every tap.
        /// </summary>
        private String flipCardText = $"Tap on the card image to view the {"back"} side";
        public String FlipCardText
        {
            get { return flipCardText; }
            set => SetProperty(ref flipCardText, value);
        }

        public bool IsCSCSCardExpired
        {
            get => _isCSCSCardExpired;
            set => SetProperty(ref _isCSCSCardExpired, value);
        }

        public int ProfileImageSize
        {
            get
            {
                // Returns 85 on Android and 100 on any other platform.
                return Device.RuntimePlatform switch
                {
                    Device.Android => 85,
                    _ => 100,
                };
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set => SetProperty(ref _loadingMessage, value);
        }

        private ICommand _itemTappedCommand;
        /// <summary>
        /// Commands are created on first access and then reused for the life of the view model.
        /// </summary>
        public ICommand ItemTappedCommand => _itemTappedCommand ??= new DelegateCommand(OnImageTap);
        private ICommand _rescanCommand;
        public ICommand RescanCommand => _rescanCommand ??= new DelegateCommand(RescanClicked);

        public CscsVerifyPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IAppSettingsService appSettingsService, INfcService nfcService)
            : base(navigationService, null, pageDialogService, null, appSettingsService)
        {
            // The NFC service is required because the navigation handlers call StartListener and
            // StopListener on it.
            _nfcServices = nfcService ?? throw new ArgumentNullException(nameof(nfcService));
        }

        public void Initialize(INavigationParameters parameters)
        {
            SubTitle = "Verify the details of your CSCS card";
        }

        private void RescanClicked()
        {
            // Only the success flag is cleared. The card fields keep their old values until the
            // next GET_IMAGE message overwrites them.
            IsCSCSScanSuccessful = false;
        }

        private void OnImageTap()
        {
            AppCenterLogging.LogEvent("CSCSVerifyPageViewModel -> OnImageTap()");
            // Example: with _isFront true, the first tap shows the back image and changes the text
            // to offer the front. The flag then becomes false, so the next tap shows the front and
            // offers the back again.
            CSCSCardImage = _isFront ? _cardBack : _cardFront;
            FlipCardText = $"Tap on the card image to view the {(_isFront ? "front" : "back")} side";
            _isFront = !_isFront;
        }

        /// <summary>
        /// Copies the scanned card into the bound properties and adds a label before the number,
        /// color and type. It also stores both sides for flipping and shows the front first.
        /// </summary>
        private void SetCSCSCardInfo(CSCSCardModel message)
        {
            CSCSUserImage = message.HolderPicture;
            CSCSUserName = message.HolderFullName;
            CSCSCardNumber = $"Card Number: {message.CardRegNo}";
            CSCSCardColor = $"Card Color: {message.CardColor}";
            CSCSCardType = $"Card Type: {message.CardType}";
            CSCSCardImage = message.FrontImage;
            IsCSCSCardExpired = message.CardExpired;
            _cardBack = message.BackImage;
            _cardFront = message.FrontImage;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            var settings = AppSettingsRepository.GetInstance();

            // The NFC listener starts only when the CSCSSettings value is positive. IsVerify and
            // the message subscription are set up either way.
            if (settings.CSCSSettings > 0)
            {
                settings.IsNFCPage = true;
                _nfcServices.StartListener();
            }
            settings.IsVerify = true;
            RegisterMessagingCenterForCSCSNFC();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // StopListener is called even when OnNavigatedTo did not start the listener.
            _nfcServices.StopListener();
            AppSettingsRepository.GetInstance().IsNFCPage = false;
            AppSettingsRepository.GetInstance().IsVerify = false;
            // Unsubscribing here stops the handler from updating this view model after the page is
            // left.
            DeRegisterMessagingCenter();
        }

        public void RegisterMessagingCenterForCSCSNFC()
        {
            MessagingCenter.Subscribe<CscsNfcMessage>(this, "CscsMessage", (message) =>
            {
                // Messages may arrive off the UI thread, so the property changes that drive
                // bindings are marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Statuses not listed here are ignored and leave the current state unchanged.
                    switch (message.CscsNfcMessageStatus)
                    {
                        case CscsNfcMessageStatus.GET_IMAGE:
                            // Success ends the loading state and fills the card fields from the
                            // message's card model.
                            IsCSCSScanSuccessful = true;
                            SetCSCSCardInfo(message.cardModel);
                            HeaderText = $"Card scan successful";
                            LoadingMessage = string.Empty;
                            IsLoading = false;
                            IsBusy = false;
                            break;

                        // Progress messages hide any earlier result and show the message text in
                        // the loading indicator.
                        case CscsNfcMessageStatus.ON_PROGRESS_UPDATE:
                            IsCSCSScanSuccessful = false;
                            HeaderText = string.Empty;
                            LoadingMessage = message.OnProgressUpdate;
                            IsLoading = true;
                            IsBusy = true;
                            break;

                        // Errors clear both the result and the loading indicator, which returns
                        // the page to its idle state.
                        case CscsNfcMessageStatus.ON_ERROR_OCCURED:
                            IsCSCSScanSuccessful = false;
                            HeaderText = string.Empty;
                            LoadingMessage = string.Empty;
                            IsLoading = false;
                            IsBusy = false;
                            break;
                    }
                });
            });
        }

        public void DeRegisterMessagingCenter()
        {
            MessagingCenter.Unsubscribe<CscsNfcMessage>(this, "CscsMessage");
        }
    }
}
