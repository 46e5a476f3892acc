/*
 * Drives the first enrolment step, where the operator either finds an existing operative by text
 * search or scans a CSCS or Mifare card over NFC to start a new one. Typing into SearchText raises
 * PropertyChanged, and a throttled Rx pipeline turns that into a database query whose result
 * replaces the bound list on the main thread. Tapping a result checks online induction, copies the
 * operative into the shared UserEnrolmentRepository singleton, and then, depending on the
 * fingerprint sensor and token count, shows an alert or calls GotoNextPage, which sets the step
 * counts. Card tabs start the NFC listener and subscribe to MessagingCenter messages, and a card
 * not already registered is stored on the repository before NextClicked opens AddNewOperativePage.
 * OnNavigatedTo works out which card tabs are enabled and resets the UI, and OnNavigatedFrom stops
 * the listener and drops the subscriptions.
 */
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Utils;
using Syrovex.Services;
using Syrovex.Services.Fingerprint;
using Syrovex.Services.Nfc;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syrovex.ViewModels.UserEnrollment
{
    /// <summary>
    /// View model for the search or scan page, built on CommonViewModel, which supplies the
    /// navigation, dialog and database members used here.
    /// </summary>
    class SearchOperativePageViewModel : CommonViewModel
    {
        /// <summary>
        /// Format with two placeholders, the current step and the total, so 1 and 4 would give
        /// "Step 1 of 4 - Your Name".
        /// </summary>
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Your Name";

        private string _searchText = "";
        /// <summary>
        /// Bound to the search box, and its PropertyChanged event is the source that RxSearchEvent
        /// listens to.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                // The page is put into its loading state only when the text really changes, and
                // before SetProperty raises PropertyChanged, so the loading indicator is already
                // up when the throttled search starts.
                if (!_searchText.Equals(value))
                {
                    IsDataNotReady = true;
                    IsLoading = true;
                    LoadingMessage = "";
                }
                SetProperty(ref _searchText, value);
            }
        }

        /// <summary>
        /// Texts and images for the CSCS panel; SetupCSCSScanUI and SetupCSCSScanFailedUI switch
        /// between the ready set and the failed set.
        /// </summary>
        private const string SCAN_CSCS_IMAGE = "cscs_card_icon.png";
        private const string SCAN_CSCS_FAIL_IMAGE = "cscs_card_fail_icon.png";
        private const string SCAN_CSCS_TITLE = "CSCS Card Scan";
        private const string SCAN_CSCS_FAILED_TITLE = "CSCS Card Scan Failed";
        private const string SCAN_CSCS_SUB_TITLE = "Place your card on the scanner";
        private const string SCAN_CSCS_FAILED_SUB_TITLE = "For some reason the scanner was not able to scan your card";

        /// <summary>
        /// Mifare panel texts, used in the same way by SetupMifareScanUI and
        /// SetupMifareScanFailedUI.
        /// </summary>
        private const string SCAN_MIFARE_IMAGE = "cscs_card_icon.png";
        private const string SCAN_MIFARE_FAIL_IMAGE = "cscs_card_fail_icon.png";
        private const string SCAN_MIFARE_TITLE = "Mifare Card Scan";
        private const string SCAN_MIFARE_SUB_TITLE = "Place your card on the scanner";
        private const string SCAN_MIFARE_FAILED_TITLE = "Mifare Card Scan Failed";
        private const string SCAN_MIFARE_FAILED_SUB_TITLE = "Scan failed. Please try again.";

        /// <summary>
        /// Shared singleton that carries the enrolment data between pages; this page writes the
        /// chosen operative or the scanned card into it and sets the step counts.
        /// </summary>
        private UserEnrolmentRepository _userRepository;

        // Enrolment started from an unregistered card: the operative is new, so no search tabs.
        public bool IsNewUserEnrolment => _userRepository.cardModel != null || _userRepository.MifareCardModel != null;

        private string _imageName = "";
        public string ImageName
        {
            get => _imageName;
            set => SetProperty(ref _imageName, value);
        }

        private string _titleText = "";
        public string TitleText
        {
            get => _titleText;
            set => SetProperty(ref _titleText, value);
        }

        private string _subTitleText = "";
        public string SubTitleText
        {
            get => _subTitleText;
            set => SetProperty(ref _subTitleText, value);
        }

        private string _imageMifareName = "";
        public string ImageMifareName
        {
            get => _imageMifareName;
            set => SetProperty(ref _imageMifareName, value);
        }

        private string _titleMifareText = "";
        public string TitleMifareText
        {
            get => _titleMifareText;
            set => SetProperty(ref _titleMifareText, value);
        }

        private string _subTitleMifareText = "";
        public string SubTitleMifareText
        {
            get => _subTitleMifareText;
            set => SetProperty(ref _subTitleMifareText, value);
        }

        /// <summary>
        /// Copied from a CSCS GET_IMAGE message; GetUserInfo uses the card number for the duplicate
        /// check and stores the card model when the number is free.
        /// </summary>
        private string _holderFullName;
        private byte[] _holderPicture;
        private string _holderCardNum;
        private Models.CSCSCardModel _holderCardModel;

        private string _holderMobile;

        // NFC
        private readonly INfcService _nfcService;

        /// <summary>
        /// TabChanged and SetupSearchUI set exactly one of the three tab flags to true, and
        /// RetryClicked reads them to decide which card type to re-arm.
        /// </summary>
        private bool _isFindNameTabActive=false;
        public bool IsFindNameTabActive
        {
            get => _isFindNameTabActive;
            set => SetProperty(ref _isFindNameTabActive, value);
        }

        private bool _isCSCSCardTabActive=false;
        public bool IsCSCSCardTabActive
        {
            get => _isCSCSCardTabActive;
            set => SetProperty(ref _isCSCSCardTabActive, value);
        }
        /// <summary>
        /// Set true by SetupCSCSScanUI and after a card is accepted, and false only by
        /// SetupCSCSScanFailedUI.
        /// </summary>
        public bool _isCSCSCardScanSuccessful;
        public bool IsCSCSCardScanSuccessful
        {
            get => _isCSCSCardScanSuccessful;
            set => SetProperty(ref _isCSCSCardScanSuccessful, value);
        }

        private bool _isMifareCardTabActive = false;
        public bool IsMifareCardTabActive
        {
            get => _isMifareCardTabActive;
            set => SetProperty(ref _isMifareCardTabActive, value);
        }
        public bool _isMifareCardScanSuccessful;
        public bool IsMifareCardScanSuccessful
        {
            get => _isMifareCardScanSuccessful;
            set => SetProperty(ref _isMifareCardScanSuccessful, value);
        }

        /// <summary>
        /// Recomputed on every OnNavigatedTo; it gates tab 2 and decides whether the CSCS
        /// subscription is dropped when leaving the tab or the page.
        /// </summary>
        private bool _isCSCSEnabled;
        public bool IsCSCSEnabled
        {
            get => _isCSCSEnabled;
            set => SetProperty(ref _isCSCSEnabled, value);
        }

        /// <summary>
        /// Needs both Mifare scanning and facial recognition switched on in app settings, as set in
        /// OnNavigatedTo.
        /// </summary>
        private bool _isMifareEnabled;
        public bool IsMifareEnabled
        {
            get => _isMifareEnabled;
            set => SetProperty(ref _isMifareEnabled, value);
        }

        /// <summary>
        /// ShowLoader, IsLoaderActive and LoaderText are raised by CSCS ON_PROGRESS_UPDATE messages
        /// and cleared once GET_IMAGE arrives.
        /// </summary>
        public bool _showLoader=false;
        public bool ShowLoader
        {
            get => _showLoader;
            set => SetProperty(ref _showLoader, value);
        }

        public bool _isLoaderActive;
        public bool IsLoaderActive
        {
            get => _isLoaderActive;
            set => SetProperty(ref _isLoaderActive, value);
        }

        private string _loaderText = "";
        public string LoaderText
        {
            get => _loaderText;
            set => SetProperty(ref _loaderText, value);
        }

        /// <summary>
        /// Replaced as a whole by UpdateList on each search result rather than changed item by
        /// item.
        /// </summary>
        private ObservableCollection<OperativeDetailModel> _operativeSearchList;

        public ObservableCollection<OperativeDetailModel> OperativeSearchList
        {
            get => _operativeSearchList;
            set => SetProperty(ref _operativeSearchList, value);
        }

        public DelegateCommand<string> TabTappedCommand { get; set; }
        public DelegateCommand<OperativeDetailModel> ItemTappedCommand { get; set; }
        public DelegateCommand RetryCommand { get; set; }
        public Command<OperativeDetailModel> UserListItemTappedCommand { get; set; }
        /// <summary>
        /// Reads fingerprint state and sets the subtitle, creates the commands and wires up the
        /// search pipeline; tab setup happens later, in OnNavigatedTo.
        /// </summary>
        public SearchOperativePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IFingerprintCaptureService fingerprintCaptureService, INfcService nfcService) : base()
        {
            Initialize(navigationService, pageDialogService);
            _userRepository = UserEnrolmentRepository.GetInstance();
            _nfcService = nfcService;
            // In edit mode the subtitle names the operative from the repository; otherwise it
            // shows the fixed first-step text.
            if (_userRepository.IsEditModeActive)
            {
                SubTitle = "Edit Operative Details - " + _userRepository.FirstName + " " + _userRepository.LastName;
            }
            else
            {
                SubTitle = "Step 1 - Your Name";
            }
            int tokenCount = _userRepository.TokenCount;
            bool IsFingerAvailableInDBNotInSensor = _userRepository.IsFingerAvailableInDBNotInSensor;
            int fingerPos1 = fingerprintCaptureService.GetFingerPosition1();
            int fingerPos2 = fingerprintCaptureService.GetFingerPosition2();
            // When the repository holds no tokens, both finger positions stored in the capture
            // service are cleared.
            if (tokenCount == 0)
            {
                fingerprintCaptureService.ResetFingerPosition1();
                fingerprintCaptureService.ResetFingerPosition2();
            }

            // Starts as an empty collection so that TabChanged and UpdateList never see a null
            // list before the first search.
            OperativeSearchList = new ObservableCollection<OperativeDetailModel>();

            // The tab parameter arrives as a string and TabChanged parses it as an integer.
            TabTappedCommand = new DelegateCommand<string>(TabChanged);

            RetryCommand = new DelegateCommand(RetryClicked);
            UserListItemTappedCommand = new Command<OperativeDetailModel>(OnOperativeSelected);

            NextButtonText = "Add";
            IsNextButtonEnable = true;


            LocalPropertiesStorage.WriteInLocalLog("New Enrollment started at SearchOperativePage");
            // Subscribed once per instance, so each later change to SearchText goes through the
            // same pipeline.
            RxSearchEvent();
        }

        /// <summary>
        /// Shows the search prompt and makes the name tab the active one with Next enabled.
        /// </summary>
        private void SetupSearchUI()
        {
            ErrorMessage("Search operatives by name, id, mobile\nor contractor.");
            IsFindNameTabActive = true;
            IsCSCSCardTabActive = false;
            IsMifareCardTabActive = false;
            IsNextButtonEnable = true;
        }

        /// <summary>
        /// Parses the tab number: 1 is name search, 2 is CSCS, and any other number, for example 3,
        /// is Mifare. A non-numeric string makes int.Parse throw.
        /// </summary>
        private async void TabChanged(string selectedTab)
        {
            int tabIndex = int.Parse(selectedTab);
            if (tabIndex == 1)//Search operative
            {
                Logging.LogEvent("Search Operative Tab");
                IsNextButtonEnable = true;
                IsFindNameTabActive=true;
                IsCSCSCardTabActive = false;
                IsMifareCardTabActive = false;
                // IsDataNotReady stays true while the list is empty, so the prompt shows again
                // instead of an empty list.
                IsDataNotReady = OperativeSearchList == null || OperativeSearchList.Count <= 0;

                // Both card panels go back to their ready state, so a failed scan image does not
                // remain when a card tab is opened again.
                SetupCSCSScanUI();
                SetupMifareScanUI();

                // Only enabled card types were ever subscribed, so only those are dropped, and the
                // listener is stopped if either type could have started it.
                if (IsCSCSEnabled)
                {
                    DeRegisterCSCSMessagingCenter();
                }

                if (IsMifareEnabled)
                {
                    DeRegisterMifareMessagingCenter();
                }
                if (IsCSCSEnabled || IsMifareEnabled)
                {
                    _nfcService.StopListener();
                }
            }
            else if (tabIndex == 2)//Scan CSCS card
            {
                Logging.LogEvent("CSCS Card Scanning Tab");
                // Tapping a disabled CSCS tab does nothing and leaves the current tab and flags as
                // they were.
                if (!IsCSCSEnabled)
                    return;

                _nfcService.StartListener();
                
                IsNextButtonEnable = false;
                IsCSCSCardTabActive = true;
                IsMifareCardTabActive = false;
                IsFindNameTabActive = false;
                IsDataNotReady = false;

                // The Mifare subscription is dropped first, so only CSCS messages are handled
                // while this tab is active.
                if (IsMifareEnabled)
                {
                    DeRegisterMifareMessagingCenter();
                }
                RegisterMessagingCenterForCSCSNFC();
            }
            else
            {
                Logging.LogEvent("MiFare Card Scanning Tab");
                if (!IsMifareEnabled)
                {
                    return;
                }
                // The Mifare tab requires a connection; when offline the alert is shown and the
                // previous tab stays active with the listener untouched.
                if (!DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    await _pageDialogService.DisplayAlertAsync("Alert", "This device is currently offline. To enrol using Facial Recognition please ensure the device is online", "OK");
                    return;
                }

                _nfcService.StartListener();

                IsNextButtonEnable = false;
                IsMifareCardTabActive = true;
                IsFindNameTabActive = false;
                IsCSCSCardTabActive = false;
                IsDataNotReady = false;

                if (IsCSCSEnabled)
                {
                    DeRegisterCSCSMessagingCenter();
                }
                RegisterMessagingCenterForMifareNFC();
            }
        }

        private void RxSearchEvent()
        {
            // Keeps only SearchText changes, waits until 700 ms pass with no further change
            // (typing "Jo" then "Joh" within 700 ms gives one query), and starts an async query
            // for each value. Switch keeps only the newest query, so a slow older result never
            // overwrites a newer one. The query reads the current SearchText, not the value
            // carried by the event, and results are posted to the main thread because the list is
            // bound to the UI.
            Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
            .Where(x => x.EventArgs.PropertyName == "SearchText")
            .Throttle(TimeSpan.FromMilliseconds(700))
            .Select(x => Observable.FromAsync(async arg =>
            {
                // ConfigureAwait(false) means the rest of this lambda may run off the UI thread.
                // UpdateList is run on the main thread.
                ObservableCollection<OperativeDetailModel> myList = await GetOperativeDetailModels(SearchText).ConfigureAwait(false);

                // A query cancelled by Switch returns an empty list instead of its results.
                if (arg.IsCancellationRequested)
                {
                    return new ObservableCollection<OperativeDetailModel>();
                }

                return myList;
            })).Switch()
            .Subscribe(mydata => Device.BeginInvokeOnMainThread(() => UpdateList(mydata)));
        }

        /// <summary>
        /// Installs the new list; a non-empty result ends the loading state, while an empty one
        /// picks a message depending on whether any text was entered.
        /// </summary>
        private void UpdateList(ObservableCollection<OperativeDetailModel> operativeDetailModels)
        {
            OperativeSearchList = operativeDetailModels;
            
            if (OperativeSearchList.Count > 0)
            {
                StartLoadingPage(false);
            }
            else
            {
                // Non-empty text with no match offers to add the typed name as a new user, and the
                // Add button then copies that text into FirstName.
                if (!string.IsNullOrEmpty(SearchText))
                {
                    string errMsg = $"We couldn't find “{SearchText}”.\n Would you like to add this person as a new user?";
                    ErrorMessage(errMsg);
                }
                else
                {
                    ErrorMessage("Search operatives by name, id, mobile\nor contractor.");
                }
            }
        }

        /// <summary>
        /// Trims the text first, so an input of only spaces returns an empty collection without
        /// touching the database.
        /// </summary>
        private async Task<ObservableCollection<OperativeDetailModel>> GetOperativeDetailModels(string searchStr)
        {
            ObservableCollection<OperativeDetailModel> operatives = new ObservableCollection<OperativeDetailModel>();
            searchStr = searchStr.Trim();
            if (!string.IsNullOrEmpty(searchStr))
            {
                operatives = await _database.FindOperatives(searchStr, false, false);
            }
            return operatives;
        }

        /// <summary>
        /// Online induction is checked only when multi-project sign-in is off or the database
        /// reports only one location. A null, Accepted, or allowed Pending state passes; any other
        /// state goes to FailedOnlineInductionCheck, and a true result stops the selection.
        /// </summary>
        public async void OnOperativeSelected(OperativeDetailModel itemModel)
        {
            if (AppSettingsRepository.GetInstance().MultiProjectSignIn != (int)Core.MultiProjectSignIn.Enabled || !await _database.HasManyLocations())
            {
                // The induction state is read for the tapped item's user_id and the current
                // location.
                int? state = await _database.GetOnlineInductionState(itemModel.user_id, AppSettingsRepository.GetInstance().LocationDetails.location_id);
                if(state == null || (state == (int)Core.OnlineInductionState.Pending && AppSettingsRepository.GetInstance().IsAllowPendingOliUser) || state == (int)Core.OnlineInductionState.Accepted)
                {
                    
                }
                else if(await CommonUtil.FailedOnlineInductionCheck(_pageDialogService, state))
                {
                    return;
                }
            }
            // The operative is copied into the repository before routing, so the following pages
            // read it from there.
            _userRepository.SetData(itemModel);
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                // add a finger into sensor or not
                FingerprintSensorAvaliable(itemModel);
            }
            else
            {
                // manual sign in
                ManualSignInAvaliable(itemModel);
            }
        }

        /// <summary>
        /// Works out which fingers are already registered and either just informs the operator or
        /// continues the enrolment with the matching step count.
        /// </summary>
        private async void FingerprintSensorAvaliable(OperativeDetailModel itemModel)
        {
            string finger1 = "";
            string finger2 = "";
            string msg = "";
            // TokenCount above zero means fingerprint tokens exist in the database. They are
            // loaded to name the registered fingers.
            if (itemModel.TokenCount > 0)
            {
                // Both the fingerprint tokens from the database and whether the sensor already
                // holds this operative are read before the messages are built.
                List<TableUserTokens> tableUserTokensList = await _database.GetTblUserTokens(itemModel.user_id, (int)DonTokenTypeName.Fingerprint);
                bool isFPInSensor = await _database.IsFingerprintAvailableInSensor(itemModel.user_id);
                for (int i = 0; i < tableUserTokensList.Count; i++)
                {
                    //Check fingers token position number
                    if (Constants.TOTAL_FINGER_LIST.Length > (tableUserTokensList[i].token_number - 21))
                    {
                        // A token number minus 21 indexes the finger name list, so token 23 names
                        // entry 2; only the first two tokens are named, and a number past the list
                        // end is logged and skipped.
                        if(i==0) finger1 = Constants.TOTAL_FINGER_LIST[tableUserTokensList[i].token_number - 21];
                        if(i==1) finger2 = Constants.TOTAL_FINGER_LIST[tableUserTokensList[i].token_number - 21];
                    }
                    else
                    {
                        LocalPropertiesStorage.WriteInLocalLog("SearchOperativePageViewModel -> FingerprintSensorAvaliable -> Wrong token number");
                    }
                }
                // Registered in the sensor and in the database: an alert only, with no navigation,
                // so the operator stays on the search page.
                if (isFPInSensor && tableUserTokensList.Count > 0)
                {
                    _userRepository.IsFingerAvailableInDBNotInSensor = false;
                    if (string.IsNullOrEmpty(finger2))
                        msg = $"This operative is already registered on this device and can sign in/out using their {finger1} finger.";
                    else
                        msg = $"This operative is already registered on this device and can sign in/out using their {finger1} or {finger2} fingers.";
                    await _pageDialogService.DisplayAlertAsync("Alert", msg, "Ok");
                }
                else
                {
                    // Templates exist but are not in the sensor; the flag tells later steps to
                    // register them, and the shorter FPPresentInDbNotInSensor route is taken.
                    _userRepository.IsFingerAvailableInDBNotInSensor = true;
                    if (string.IsNullOrEmpty(finger2))
                        msg = $"This operative already has fingerprint templates for {finger1} finger registered, you don't need to enrol their fingerprints as these will automatically get registered on this device if you continue with the enrolment";
                    else
                        msg = $"This operative already has fingerprint templates for {finger1} and {finger2} fingers registered, you don't need to enrol their fingerprints as these will automatically get registered on this device if you continue with the enrolment";
                    
                    await _pageDialogService.DisplayAlertAsync("Alert", msg, "Ok");
                    GotoNextPage(NextPageType.FPPresentInDbNotInSensor);
                }
            }
            else
            {
                // No tokens at all, so the fingerprint enrolment route is taken.
                _userRepository.IsFingerAvailableInDBNotInSensor = false;
                GotoNextPage(NextPageType.FPNotFound);
            }
        }

        /// <summary>
        /// Without a sensor, an operative who already has tokens only gets an alert; otherwise the
        /// operator must confirm before the manual route is taken.
        /// </summary>
        private async void ManualSignInAvaliable(OperativeDetailModel itemModel)
        {
            if (itemModel.TokenCount > 0)
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "The operative is already enroled and has the manual sign-in option enabled, hence should already be able to sign in/out.", "Ok");
            }
            else
            {
                var result = await _pageDialogService.DisplayAlertAsync("Alert", "Are you sure you wish to enrol this operative for manual sign in/out option?", "Ok", "Cancel");
                if (result)
                {
                    GotoNextPage(NextPageType.ManualNotFound);
                }
            }
        }

        /// <summary>
        /// Unsubscribes before subscribing, so repeated calls from tab switches and retries leave
        /// one handler instead of stacking them. Each message is handled on the main thread, and
        /// statuses other than the two handled here are ignored.
        /// </summary>
        public void RegisterMessagingCenterForCSCSNFC()
        {
            MessagingCenter.Unsubscribe<CscsNfcMessage>(this, "CscsMessage");
            MessagingCenter.Subscribe<CscsNfcMessage>(this, "CscsMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (message.CscsNfcMessageStatus)
                    {
                        // GET_IMAGE carries the read card; its details are kept for GetUserInfo
                        // and the progress loader is cleared.
                        case CscsNfcMessageStatus.GET_IMAGE:
                                _holderFullName = message.cardModel.HolderFullName;
                                _holderPicture = message.cardModel.HolderPicture;
                                _holderCardNum = message.cardModel.CardRegNo;
                                _holderCardModel = message.cardModel;

                                GetUserInfo();

                                ShowLoader = false;
                                IsLoaderActive = false;
                                LoaderText = null;


                            break;
                        // Progress updates show the loader with the text sent by the reader.
                        case CscsNfcMessageStatus.ON_PROGRESS_UPDATE:
                            ShowLoader = true;
                            IsLoaderActive = true;
                            LoaderText = message.OnProgressUpdate;

                            break;
                    }
                });
            });
        }

        /// <summary>
        /// A card number with no registered holder is stored on the repository, which makes
        /// IsNewUserEnrolment true. A number already in use shows an error and goes back one page.
        /// On success the subscription is dropped before moving on, so a second read cannot trigger
        /// another navigation.
        /// </summary>
        public async void GetUserInfo()
        {
            OperativeDetailModel cardUser = await _database.GetRegisteredCardNumberHolders(_holderCardNum, true);

            //If holder model is null then the card is not in use
            if (cardUser == null)
            {
                UserEnrolmentRepository.GetInstance().cardModel = _holderCardModel;
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("CSCS Card Error", "CSCS Card number " + _holderCardNum + " is already in use. Please contact your system administrator.", "OK");
                await _navigationService.GoBackAsync();
                return;
            }

            IsCSCSCardScanSuccessful = true;
            DeRegisterCSCSMessagingCenter();
            NextClicked(true);
        }

        public void DeRegisterCSCSMessagingCenter()
        {
            MessagingCenter.Unsubscribe<CscsNfcMessage>(this, "CscsMessage");
        }

        /// <summary>
        /// Publishes on the same "CscsMessage" key that RegisterMessagingCenterForCSCSNFC
        /// subscribes to, so a live subscription here receives it.
        /// </summary>
        private void SendMessage(CscsNfcMessageStatus cscsNfcStatus)
        {
            CscsNfcMessage nfcMessage = new CscsNfcMessage
            {
                CscsNfcMessageStatus = cscsNfcStatus
            };
            MessagingCenter.Send(nfcMessage, "CscsMessage");
        }

        /// <summary>
        /// Ready state of the CSCS panel; it is also applied each time the search tab is selected.
        /// </summary>
        private void SetupCSCSScanUI()
        {
            ImageName = SCAN_CSCS_IMAGE;
            TitleText = SCAN_CSCS_TITLE;
            SubTitleText = SCAN_CSCS_SUB_TITLE;
            IsCSCSCardScanSuccessful = true;
        }

        /// <summary>
        /// Besides the failure texts, this drops the CSCS subscription, so no card is read until
        /// RetryClicked registers it again.
        /// </summary>
        private void SetupCSCSScanFailedUI()
        {
            ImageName = SCAN_CSCS_FAIL_IMAGE;
            TitleText = SCAN_CSCS_FAILED_TITLE;
            SubTitleText = SCAN_CSCS_FAILED_SUB_TITLE;
            IsCSCSCardScanSuccessful = false;
            DeRegisterCSCSMessagingCenter();
        }

        /// <summary>
        /// Re-arms whichever card tab is active; with the search tab active nothing happens.
        /// </summary>
        private void RetryClicked()
        {
            if (_isCSCSCardTabActive)
            {
                SetupCSCSScanUI();
                RegisterMessagingCenterForCSCSNFC();
            }
            else if (_isMifareCardTabActive)
            {
                SetupMifareScanUI();
                RegisterMessagingCenterForMifareNFC();
            }
        }

        /// <summary>
        /// Subscribes the Mifare handler, removing any earlier one first. Every message is checked
        /// for a connection before its status is looked at. Error statuses only show an alert and
        /// keep the subscription, so the operator can simply scan again.
        /// </summary>
        public void RegisterMessagingCenterForMifareNFC()
        {
            MessagingCenter.Unsubscribe<MifareClassicNfcMessage>(this, "MifareMessage");
            MessagingCenter.Subscribe<MifareClassicNfcMessage>(this, "MifareMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!DeviceInfoHelper.GetInstance.IsDeviceConnected)
                    {
                        await _pageDialogService.DisplayAlertAsync("Alert", "This device is currently offline. To enrol using Facial Recognition please ensure the device is online", "OK");
                        return;
                    }
                    switch (message.MifareNfcMessageStatus)
                    {
                        case MifareClassicNfcMessageStatus.ON_VALID_CARD:
                            await HandleMifareCard(message.CardModel);
                            break;
                        case MifareClassicNfcMessageStatus.ON_INVALID_PIN:
                        case MifareClassicNfcMessageStatus.ON_INVALID_MANUFACTURER:
                            await _pageDialogService.DisplayAlertAsync("Alert", "Mifare card not recognised. Please try again", "OK");
                            break;
                        case MifareClassicNfcMessageStatus.ON_CARD_READER_IO_ERROR:
                            await _pageDialogService.DisplayAlertAsync("Alert", "Please remove the Mifare card from the sensor and try again", "OK");
                            break;
                        case MifareClassicNfcMessageStatus.ON_CARD_MOVED_TO_QUICKLY:
                            await _pageDialogService.DisplayAlertAsync("Alert", "Please remove the Mifare card from the sensor and try again", "OK");
                            break;
                        case MifareClassicNfcMessageStatus.ON_UNSUCCESSFUL_SCAN:
                            await _pageDialogService.DisplayAlertAsync("Alert", "There was an unknown error with the Mifare card reader. Please try again", "OK");
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// Looks up any holder of the card's Pin under token type 53. A card with a holder shows an
        /// alert and returns to the root page; a free card is stored on the repository, the
        /// subscription is dropped, and the page moves on.
        /// </summary>
        public async Task HandleMifareCard(MifareClassicCardModel card)
        {
            int? cardHolderId = await _database.GetTokenHolderIdByTokenTypeIdAndNumber(53, card.Pin);
            //If holder model is null then the card is not in use
            if (cardHolderId != null)
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "This card already exists. Please contact your system administrator", "Ok");
                await _navigationService.GoBackToRootAsync();
                return;
            }
            _userRepository.MifareCardModel = card;
            IsMifareCardScanSuccessful = true;
            DeRegisterMifareMessagingCenter();
            NextClicked(true);
        }

        private void SetupMifareScanUI()
        {
            ImageMifareName = SCAN_MIFARE_IMAGE;
            TitleMifareText = SCAN_MIFARE_TITLE;
            SubTitleMifareText = SCAN_MIFARE_SUB_TITLE;
            IsMifareCardScanSuccessful = true;
        }

        private void SetupMifareScanFailedUI()
        {
            ImageMifareName = SCAN_MIFARE_FAIL_IMAGE;
            TitleMifareText = SCAN_MIFARE_FAILED_TITLE;
            SubTitleMifareText = SCAN_MIFARE_FAILED_SUB_TITLE;
            IsMifareCardScanSuccessful = false;
            DeRegisterMifareMessagingCenter();
        }

        public void DeRegisterMifareMessagingCenter()
        {
            MessagingCenter.Unsubscribe<MifareClassicNfcMessage>(this, "MifareMessage");
        }

        /// <summary>
        /// The Next button passes its enabled state on to the overload below.
        /// </summary>
        public override void NextClicked()
        {
            NextClicked(IsNextButtonEnable);
        }

        /// <summary>
        /// Disables Next to block repeated taps. Repository data is cleared only when no card was
        /// scanned, so a scanned card stays for the next page. The trimmed search text becomes the
        /// first name with its first letter upper-cased, so "  john smith " gives "John smith" and
        /// "j" gives "J".
        /// </summary>
        private void NextClicked(bool nextButtonEnabled)
        {
            IsNextButtonEnable = false;
            if (_userRepository.cardModel == null && _userRepository.MifareCardModel == null)
            {
                _userRepository.SetDataEmpty();
            }
            string user_name = SearchText;
            if (!string.IsNullOrEmpty(user_name))
            {
                user_name = user_name.Trim();
                if (user_name.Length > 1)
                {
                    _userRepository.FirstName = char.ToUpper(user_name[0]) + user_name.Substring(1);
                }
                else
                {
                    _userRepository.FirstName = user_name.ToUpper();
                }
            }
            _navigationService.NavigateAsync("AddNewOperativePage");
        }

        /// <summary>
        /// Runs on each arrival. It works out which card types are enabled, resets the tabs and
        /// panels, and clears the search; clearing a non-empty search also goes through the
        /// SearchText setter and the pipeline.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Logging.LogEvent();
            IsNextButtonEnable = true;
            IsCSCSEnabled = _nfcService.IsEnabled && AppSettingsRepository.GetInstance().CSCSSettings != 0;
            IsMifareEnabled = AppSettingsRepository.GetInstance().IsMifareNfcScanAvaliable && AppSettingsRepository.GetInstance().IsFacialRecognition;
            SetupSearchUI();
            SetupCSCSScanUI();
            SetupMifareScanUI();
            SearchText = "";

            // A UserEnrolment setting above 2 hides the Next button, leaving only search and card
            // scans.
            if (AppSettingsRepository.GetInstance().UserEnrolment > 2)
            {
                IsNextButtonVisible = false;
            }

            // When the repository already holds a CSCS card, the CSCS tab is disabled for this
            // visit.
            if (_userRepository.cardModel != null)
            {
                IsCSCSEnabled = false;
            }
        }
        /// <summary>
        /// Stops the listener whatever tab was active, clears the search, and drops the
        /// subscriptions for the enabled card types.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Logging.LogEvent();
            _nfcService.StopListener();
            SearchText = "";
            if (IsCSCSEnabled)
            {
                DeRegisterCSCSMessagingCenter();
            }
            if (IsMifareEnabled)
            {
                DeRegisterMifareMessagingCenter();
            }
        }

        /// <summary>
        /// Sets the step count for the route: FPPresentInDbNotInSensor 3; FPNotFound 4 with sensor
        /// enrolment or 3 without; NewUser 7 or 6; ManualNotFound 3. Facial recognition adds one,
        /// so FPNotFound with the sensor gives 5. Then it stops NFC and opens the data protection
        /// page with Page=Enrolment.
        /// </summary>
        private void GotoNextPage(NextPageType nextPageType)
        {
            _userRepository.CurrentStep = 1;
            switch (nextPageType)
            {
                case NextPageType.FPPresentInDbNotInSensor:
                    if (_userRepository.IsEnrolUsingSensorNotManual)
                    {
                        _userRepository.TotalSteps = 3;
                    }
                    else
                    {
                        _userRepository.TotalSteps = 3;
                    }
                    break;
                case NextPageType.FPNotFound:
                    if (_userRepository.IsEnrolUsingSensorNotManual)
                    {
                        _userRepository.TotalSteps = 4;
                    }
                    else
                    {
                        _userRepository.TotalSteps = 3;
                    }
                    break;
                case NextPageType.NewUser:
                    if (_userRepository.IsEnrolUsingSensorNotManual)
                    {
                        _userRepository.TotalSteps = 7;
                    }
                    else
                    {
                        _userRepository.TotalSteps = 6;
                    }
                    break;
                case NextPageType.ManualNotFound:
                    _userRepository.TotalSteps = 3;
                    break;
            }
            if (IsCSCSEnabled || IsMifareEnabled)
            {
                _nfcService.StopListener();
            }
            if (AppSettingsRepository.GetInstance().IsFacialRecognition)
            {
                _userRepository.TotalSteps++;
            }
            _navigationService.NavigateAsync("DataProtectionStatementPage?Page=Enrolment");
        }
    }
}
