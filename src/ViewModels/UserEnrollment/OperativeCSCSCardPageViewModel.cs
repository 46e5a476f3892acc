/*
 * Edits the chosen operative's CSCS card over NFC. Arriving on the page starts the NFC listener
 * and subscribes to "CscsMessage". Progress messages mark the page as reading and show the
 * progress text, and an image message passes the read card to SaveCard. SaveCard refuses the card
 * when _database returns holders for its registration number. Otherwise it puts the card on the
 * shared UserEnrolmentRepository singleton for the save call, then clears it. On success it flags
 * local database changes and goes back one page; on failure it goes back to the root. Leaving the
 * page stops the listener and unsubscribes, so messages are handled only while the page is shown.
 */
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services.Nfc;
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Syrovex.ViewModels.UserEnrollment
{
    /// <summary>
    /// Edit step that reads an operative's CSCS card over NFC and stores it for them, as the
    /// enrolment's SaveCSCSCardData does: qualification, card images and CSCS token.
    /// </summary>
    public class OperativeCSCSCardPageViewModel : LegacyBaseViewModel
    {
        private readonly INfcService _nfcService;
        private readonly UserEnrolmentRepository _userRepository;

        private string _titleText = "CSCS Card Scan";
        public string TitleText
        {
            get => _titleText;
            set => SetProperty(ref _titleText, value);
        }

        private string _subTitleText = "Place your card on the scanner";
        public string SubTitleText
        {
            get => _subTitleText;
            set => SetProperty(ref _subTitleText, value);
        }

        private bool _isReading;
        public bool IsReading
        {
            get => _isReading;
            set => SetProperty(ref _isReading, value);
        }

        public OperativeCSCSCardPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, INfcService nfcService)
        {
            Initialize(navigationService, pageDialogService);
            _nfcService = nfcService;
            _userRepository = UserEnrolmentRepository.GetInstance();
            // The name is read once here, so later changes to the repository's names don't update
            // this subtitle.
            SubTitle = "Edit Operative Details - " + _userRepository.FirstName + " " + _userRepository.LastName;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            _nfcService.StartListener();
            // Handlers are marshalled to the main thread because they set bound properties. The
            // subscription is keyed to this instance and removed in OnNavigatedFrom, so coming
            // back to the page doesn't add a second handler.
            MessagingCenter.Subscribe<CscsNfcMessage>(this, "CscsMessage", message => Device.BeginInvokeOnMainThread(() =>
            {
                if (message.CscsNfcMessageStatus == CscsNfcMessageStatus.ON_PROGRESS_UPDATE)
                {
                    IsReading = true;
                    SubTitleText = message.OnProgressUpdate;
                }
                else if (message.CscsNfcMessageStatus == CscsNfcMessageStatus.GET_IMAGE)
                {
                    // Any other status is ignored.
                    SaveCard(message.cardModel);
                }
            }));
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            _nfcService.StopListener();
            MessagingCenter.Unsubscribe<CscsNfcMessage>(this, "CscsMessage");
        }

        private async void SaveCard(CSCSCardModel card)
        {
            // The prompt is reset before the first await, so it is back whether the card is
            // refused, saved or fails.
            IsReading = false;
            SubTitleText = "Place your card on the scanner";
            if (await _database.GetRegisteredCardNumberHolders(card.CardRegNo, true) != null)
            {
                await _pageDialogService.DisplayAlertAsync("CSCS Card Error", "CSCS Card number " + card.CardRegNo + " is already in use. Please contact your system administrator.", "OK");
                return;
            }
            // The save call is passed no card, so the card sits on the shared repository only
            // around this call and is set back to null once the call returns, whatever the result.
            _userRepository.cardModel = card;
            bool saved = await new EnrolmentHelper().SaveCSCSCardData(_pageDialogService, _userRepository.UserID);
            _userRepository.cardModel = null;
            if (saved)
            {
                LocalPropertiesStorage.SaveIsDBHasChanges(true);
                await _pageDialogService.DisplayAlertAsync("Message", "CSCS Card has been updated successfully.", "Ok");
                await _navigationService.GoBackAsync();
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again later.", "Ok");
                await _navigationService.GoBackToRootAsync();
            }
        }
    }
}
