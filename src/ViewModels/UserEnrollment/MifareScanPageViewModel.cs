/*
 * Reads a replacement Mifare card while the page is shown. The NFC listener and the message
 * subscription are started on arrival and both stopped on leaving. A read that is not a valid
 * card, or a card number already held under token type 53, is refused with an alert, and the page
 * stays open for another try. An accepted card is stored on the enrolment repository before moving
 * to FaceTemplatePage.
 */
using Syrovex.Messages;
using Syrovex.Services.Nfc;
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Syrovex.ViewModels.UserEnrollment
{
    /// <summary>
    /// Edit step that reads the operative's new Mifare card; the card is kept in the repository
    /// and saved with a new face template on FaceTemplatePage.
    /// </summary>
    public class MifareScanPageViewModel : LegacyBaseViewModel
    {
        private readonly INfcService _nfcService;
        private readonly UserEnrolmentRepository _userRepository;

        public MifareScanPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, INfcService nfcService)
        {
            Initialize(navigationService, pageDialogService);
            _nfcService = nfcService;
            _userRepository = UserEnrolmentRepository.GetInstance();
            SubTitle = "Edit Operative Details - " + _userRepository.FirstName + " " + _userRepository.LastName;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Listening starts on every arrival and is paired with StopListener and Unsubscribe in
            // OnNavigatedFrom.
            _nfcService.StartListener();
            MessagingCenter.Subscribe<MifareClassicNfcMessage>(this, "MifareMessage", message =>
                Device.BeginInvokeOnMainThread(() => OnCardRead(message)));
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            _nfcService.StopListener();
            MessagingCenter.Unsubscribe<MifareClassicNfcMessage>(this, "MifareMessage");
        }

        private async void OnCardRead(MifareClassicNfcMessage message)
        {
            // After a refused read the listener keeps running, so another card can be tapped
            // without leaving the page.
            if (message.MifareNfcMessageStatus != MifareClassicNfcMessageStatus.ON_VALID_CARD)
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "Mifare card not recognised. Please try again", "OK");
                return;
            }
            // Token type 53 is the Mifare card; a card already held by anyone is refused.
            if (await _database.GetTokenHolderIdByTokenTypeIdAndNumber(53, message.CardModel.Pin) != null)
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "This card already exists. Please contact your system administrator", "Ok");
                return;
            }
            // The card is stored only after both checks pass.
            _userRepository.MifareCardModel = message.CardModel;
            // The "Page=MifareScanPage" query parameter names this step as the page
            // FaceTemplatePage was reached from.
            await _navigationService.NavigateAsync("FaceTemplatePage?Page=MifareScanPage");
        }
    }
}
