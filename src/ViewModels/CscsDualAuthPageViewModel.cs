/*
 * Checks that a CSCS card read over NFC belongs to the person already identified by fingerprint.
 * While the page is shown, it subscribes to CscsNfcMessage messages; a read card image leads to a
 * comparison of the card's registration number with SignInSignOutRepository's CardNumber. A match
 * runs the next command, which navigates to IdentificationPage; a mismatch shows an alert and runs
 * the cancel command. OnNavigatedTo subscribes and OnNavigatedFrom unsubscribes, so messages are
 * handled only between those calls.
 */
using System;
using Syrovex.Messages;
using Syrovex.Services;
using Syrovex.Services.Nfc;
using Syrovex.Utils;
using Syrovex.ViewModels.Base;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Syrovex.ViewModels
{
    public class CscsDualAuthPageViewModel : BaseNavigationViewModel, IInitialize
    {
        private readonly INfcService _nfcServices;
        #region Properties
        public int ProfileImageSize
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        return 85;
                    default:
                        return 100;
                }
            }
        }
        
        private string _loadingMessage;

        public string LoadingMessage { get => _loadingMessage; set => SetProperty(ref _loadingMessage, value); }
        #endregion
        #region Constructure
        public CscsDualAuthPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IAppSettingsService appSettingsService,
            INfcService nfcServices)
            : base(
                  navigationService,
                  null,
                  pageDialogService,
                  null,
                  appSettingsService)
        {
            // A null NFC service fails at construction instead of at the first navigation.
            _nfcServices = nfcServices ?? throw new ArgumentNullException(nameof(nfcServices));
        }
        #endregion


        public void Initialize(INavigationParameters parameters)
        {
            SubTitle = "Verify the details of your CSCS card";
        }

        #region MessagingCenter
        public void RegisterMessagingCenterForCSCSNFC()
        {
            AppCenterLogging.LogEvent("CSCSDualAuthPageViewModel -> RegisterMessagingCenterForCSCSNFC()");
            // The handler is keyed to this instance and the "CscsMessage" name, and it marshals to
            // the main thread because it sets bound properties and shows dialogs.
            MessagingCenter.Subscribe<CscsNfcMessage>(this, "CscsMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (message.CscsNfcMessageStatus)
                    {
                        case CscsNfcMessageStatus.GET_IMAGE:
                            LoadingMessage = string.Empty;
                            IsBusy = false;

                            // An expired card stops processing after the alert, with no navigation
                            // and no cancel.
                            if (message.cardModel.CardExpired)
                            {
                                await PageDialogService.DisplayAlertAsync("CSCS Card Error", "Your card is expired.", "OK");
                                return;
                            }

                            string cardNumber = message.cardModel.CardRegNo;
                            // A null registration number is ignored, leaving the page waiting for
                            // another card.
                            if (cardNumber != null)
                            {
                                await ProceedwithCard(cardNumber);
                            }

                            break;
                        case CscsNfcMessageStatus.ON_PROGRESS_UPDATE:
                            LoadingMessage = message.OnProgressUpdate;
                            IsBusy = true;
                            break;
                        // Errors only clear the busy state; no alert is shown.
                        case CscsNfcMessageStatus.ON_ERROR_OCCURED:
                            LoadingMessage = string.Empty;
                            IsBusy = false;
                            break;
                        default:
                            break;
                    }
                });
            });
        }

        public void DeRegisterMessagingCenter()
        {
            // Must use the same message type and name as the subscription; without it the handler
            // would keep reacting after the page is left.
            MessagingCenter.Unsubscribe<CscsNfcMessage>(this, "CscsMessage");
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Logging.LogEvent("");
            DeRegisterMessagingCenter();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Logging.LogEvent("");

            // The NFC listener starts only when CSCSSettings is above 0, but the subscription
            // below is made either way.
            if (AppSettingsRepository.GetInstance().CSCSSettings > 0)
            {
                _nfcServices.StartListener();
            }

            RegisterMessagingCenterForCSCSNFC();
        }
        #endregion
        private async Task ProceedwithCard(string cardNumber)
        {
            AppCenterLogging.LogEvent("CSCSDualAuthPageViewModel -> ProceedwithCard -> CardNumber -> " + cardNumber);
            
            string userCardNumberFromFP = SignInSignOutRepository.GetInstance().CardNumber;

            // Exact, case-sensitive string comparison, so a null stored number never matches a
            // card number that got this far.
            if(userCardNumberFromFP == cardNumber)
            {
                NextButtonCommand.Execute(true);
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("Alert", "The given fingerprints do not match those stored for the CSCS card presented.", "OK");
                CancelButtonCommand.Execute(true);
            }
        }
       
        /// <summary>
        /// Reached through NextButtonCommand after a matching card.
        /// </summary>
        protected override Task NextButtonClicked()
        {
            Logging.LogEvent("");
            return NavigateToPage("IdentificationPage");
        }
    }
}
