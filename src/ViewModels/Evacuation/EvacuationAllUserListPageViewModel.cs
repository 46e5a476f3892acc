/*
 * Builds the set of operatives accounted for in an evacuation, either by searching the database on
 * the Find tab or by identifying them with the fingerprint sensor, and lets the user review and
 * remove them on the Selected tab. Changes to the search text go through a throttled Rx pipeline
 * into GetOperativeDetailModels, and UpdateList shows the results on the main thread. Selected
 * operatives are kept in a dictionary keyed by user_id. On Next, the keys are copied into the
 * shared EvacuationRepository before the page navigates on. The sensor is started and stopped only
 * through InitialiseSensor and DeinitialiseSensor, which are guarded by isDeInitCalled. Each exit
 * path stops the sensor if it is running and unsubscribes from FINGERPRINT_MESSAGE.
 */
using Syrovex.Database.Tables;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syrovex.ViewModels.Evacuation
{
    class EvacuationAllUserListPageViewModel : CommonViewModel
    {
        private readonly EvacuationRepository _evacuationRepository;

        /// <summary>
        /// True means the sensor is not running. InitialiseSensor only acts while this is true, and
        /// DeinitialiseSensor only while it is false. It starts as true so that the first
        /// initialise call reaches the service.
        /// </summary>
        private bool isDeInitCalled = true;

        /// <summary>
        /// Set only by the fingerprint path just before OnOperativeSelected. AddOperativeToList
        /// uses it to show a success alert for that one add and then clears it.
        /// </summary>
        private bool isOperativeAddedThroughFingerprint = false;

        private readonly IFingerprintIdentifyService _fingerprintIdentifyService = null;


        /// <summary>
        /// Remembers the user's switch choice apart from IsFingerprintSensorOn. Tab changes can
        /// then stop and restart the sensor (with isBySwitch false) without losing that choice.
        /// </summary>
        private bool isFPSensorSwitchOn = false;
        private int _selectedOperativesCount = 0;
        private bool _isFindOperativesTabActive;
        public bool _isSelectedOperativesTabActive;

        private ObservableCollection<OperativeDetailModel> _evacuationUserList;

        public int SelectedOperativesCount
        {
            get => _selectedOperativesCount;
            set => SetProperty(ref _selectedOperativesCount, value);
        }

        public bool IsFindOperativesTabActive
        {
            get => _isFindOperativesTabActive;
            set => SetProperty(ref _isFindOperativesTabActive, value);    
        }

        public bool IsSelectedOperativesTabActive
        {
            get => _isSelectedOperativesTabActive;
            set => SetProperty(ref _isSelectedOperativesTabActive, value);
        }

        /// <summary>
        /// A plain property with no change notification. DisplayAlert sets it while a dialog is
        /// open, so the foreground handler does not restart the sensor underneath an alert.
        /// </summary>
        public bool IsAlertVisible { get; set; } = false;
        
        private bool _isFingerprintSensorAvaliable = false;
        public bool IsFingerprintSensorAvaliable
        {
            get => _isFingerprintSensorAvaliable;
            set => SetProperty(ref _isFingerprintSensorAvaliable, value);
        }


        private bool _isFingerprintSensorOn = false;
        public bool IsFingerprintSensorOn
        {
            get => _isFingerprintSensorOn;
            // FingerprintOnOffToggled runs only on a real change and before the backing field is
            // updated. It passes isBySwitch true, so the remembered switch state follows the
            // user's toggle.
            set
            {
                if (_isFingerprintSensorOn != value)
                {
                    FingerprintOnOffToggled(value, true);
                }
                SetProperty(ref _isFingerprintSensorOn, value);
            }
        }

        private bool _showTelephoneDetails = false;
        public bool ShowTelephoneDetails
        {
            get => _showTelephoneDetails;
            // Acts only on a real change, so assigning the same value again (as OnNavigatedTo
            // does) does not repeat the PIN navigation in ShowUserTelephoneDetails.
            set
            {
                if (_showTelephoneDetails != value)
                {
                    SetProperty(ref _showTelephoneDetails, value);
                    ShowUserTelephoneDetails();
                }
            }
        }

        private bool _telephoneDetailsVisible = false;
        public bool TelephoneDetailsVisible
        {
            get => _telephoneDetailsVisible;
            set => SetProperty(ref _telephoneDetailsVisible, value);
        }

        private string _searchText = "";
        public string SearchText
        {
            get => _searchText;
            // Any real change marks the data as not ready and shows loading. SetProperty then
            // raises PropertyChanged for "SearchText", which is the event RxSearchEvent listens
            // for.
            set
            {
                if (!_searchText.Equals(value))
                {
                    IsDataNotReady = true;
                    IsLoading = true;
                    LoadingMessage = "";
                }
                SetProperty(ref _searchText, value);
            }
        }
        public ObservableCollection<OperativeDetailModel> EvacuationUserList
        {
            get => _evacuationUserList;
            set => SetProperty(ref _evacuationUserList, value);
        }

        public DelegateCommand SearchCommand { get; set; }

        public DelegateCommand TextChangedCommand { get; set; }

        public DelegateCommand<string> TabTappedCommand { get; set; }

        public Command<OperativeDetailModel> UserListItemTappedCommand { get; set; }

        /// <summary>
        /// Keyed by user_id, so an operative can be held only once; the keys become
        /// EvacUserIdsToInsert on Next.
        /// </summary>
        private Dictionary<int, OperativeDetailModel> _selectedOperativesDict = new Dictionary<int, OperativeDetailModel>();

        public EvacuationAllUserListPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IFingerprintIdentifyService fingerprintIdentifyService)
        {
            Initialize(navigationService, pageDialogService);
            _evacuationRepository = EvacuationRepository.GetInstance();
            _fingerprintIdentifyService = fingerprintIdentifyService;
            NavTitle = _evacuationRepository.EvacuationTypeName;
            SubTitle = "Confirmation";
            TabTappedCommand = new DelegateCommand<string>(TabChanged);
            UserListItemTappedCommand = new Command<OperativeDetailModel>(OnOperativeSelected);
            // The chain assigns right to left. When a sensor is present, the IsFingerprintSensorOn
            // setter sees a change and calls FingerprintOnOffToggled(true, true). Because
            // isDeInitCalled is still true, this starts the sensor here, which is why
            // _fingerprintIdentifyService must already be assigned.
            IsFingerprintSensorAvaliable = IsFingerprintSensorOn = isFPSensorSwitchOn = LocalPropertiesStorage.GetIsSensorPresent();
            _selectedOperativesDict = new Dictionary<int, OperativeDetailModel>();
            EvacuationUserList = new ObservableCollection<OperativeDetailModel>();
            SetupUI();
            // Subscribes to this object's own PropertyChanged, so later SearchText assignments
            // start searches.
            RxSearchEvent();
        }

        private void SetupUI()
        {
            ErrorMessage("Search operatives by name, id, mobile\nor contractor.");
            IsFindOperativesTabActive = true;
            IsSelectedOperativesTabActive = false;
            SelectedOperativesCount = _selectedOperativesDict.Count;
        }

        /// <summary>
        /// Stops the sensor only if it is running and drops fingerprint messages. It also revokes
        /// admin access, so telephone details need the PIN again next time.
        /// </summary>
        public override void BackClicked()
        {
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                if (!isDeInitCalled)
                {
                    DeinitialiseSensor(true);
                }
                MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
            }
            AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
            _navigationService.NavigateAsync("EvacuationTypePage");
        }

        public override void CancelYesClicked()
        {
            // Clears the shared evacuation state before the base cancel handling runs.
            _evacuationRepository.Reset();
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                if (!isDeInitCalled)
                {
                    DeinitialiseSensor(true);
                }
                MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
            }
            base.CancelYesClicked();
        }

        private void ShowUserTelephoneDetails()
        {
            // Turning details on without admin access releases the sensor and opens the PIN page,
            // passing this page as the return target. Turning them off while access is granted
            // revokes the access and hides the details. Turning them on while access is already
            // granted does nothing here; OnNavigatedTo sets the visibility.
            if (ShowTelephoneDetails && !AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
            {
                if (LocalPropertiesStorage.GetIsSensorPresent())
                {
                    if (!isDeInitCalled)
                    {
                        DeinitialiseSensor(true);
                    }
                    MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
                }
                _navigationService.NavigateAsync("PinNumberInputPage?Page=EvacuationAllUserListPage");
            }
            else if (!ShowTelephoneDetails && AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
            {
                AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
                TelephoneDetailsVisible = false;
            }
        }

        /// <summary>
        /// Asks for confirmation using the current count; for example, with 3 selected it reads
        /// "You have accounted for 3 operatives". Cancelling leaves everything unchanged.
        /// </summary>
        public async override void NextClicked()
        {
            if (IsNextButtonEnable)
            {
                string msg = "";
                msg = string.Format("You have accounted for {0} operatives. Are you sure you wish to continue?", SelectedOperativesCount);

                bool result = await _pageDialogService.DisplayAlertAsync("Confirmation", msg, "Ok", "Cancel");
                if (result)
                {
                    // Copies the keys into a new list, so the repository gets a snapshot rather
                    // than a live view of the dictionary.
                    _evacuationRepository.EvacUserIdsToInsert = new List<int>(_selectedOperativesDict.Keys);
                    GotoNextPage();
                }
            }
        }

        private void GotoNextPage()
        {
            // With a sensor present, the flow releases it and continues to the fingerprint
            // verification page; otherwise it goes to the manual search page.
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                if (!isDeInitCalled)
                {
                    DeinitialiseSensor(true);
                }
                MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
                _navigationService.NavigateAsync("FPUserVerifyPage?Page=Evacuation");
            }
            else
            {
                _navigationService.NavigateAsync("ManualUserSearchPage?Page=Evacuation");
            }
        }

        private void FingerprintOnOffToggled(bool value, bool isBySwitch)
        {
            // Only the switch setter passes isBySwitch true. Turning on starts the sensor only if
            // it is stopped. Turning off relies on DeinitialiseSensor to skip when the sensor is
            // already stopped.
            if (isBySwitch)
                isFPSensorSwitchOn = value;
            if (value)
            {
                if (isDeInitCalled)
                {
                    InitialiseSensor(false);
                }
            }
            else
            {
                DeinitialiseSensor(true);
            }
        }


        private void TabChanged(string selectedTab)
        {
            // "1" selects the Find tab and any other number selects the Selected tab; a
            // non-numeric parameter makes int.Parse throw.
            int tabNumber = int.Parse(selectedTab);
            if (tabNumber == 1)
            {
                FindOperativesTabClicked();
            }
            else
            {
                SelectedOperativesTabClicked();
            }
            // If the text was not empty, clearing it raises a throttled search for the new tab. If
            // it was already empty, no event fires and the list set by the tab method stays.
            SearchText = "";
        }

        /// <summary>
        /// The Find tab starts with an empty list until the user searches. It restores sensor
        /// availability and restarts the sensor on a background task only if the user had switched
        /// it on.
        /// </summary>
        private async void FindOperativesTabClicked()
        {
            IsFindOperativesTabActive = true;
            IsSelectedOperativesTabActive = false;
            ObservableCollection<OperativeDetailModel> list = new ObservableCollection<OperativeDetailModel>();
            UpdateList(list);
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                IsFingerprintSensorAvaliable = true;
            }
            await Task.Run(() =>
            {
                if (LocalPropertiesStorage.GetIsSensorPresent())
                {
                    if (isFPSensorSwitchOn)
                        FingerprintOnOffToggled(true, false);
                }
            });
        }

        /// <summary>
        /// Shows every selected operative and hides the sensor controls. It stops the sensor but
        /// leaves isFPSensorSwitchOn unchanged, so returning to Find can turn it back on.
        /// </summary>
        private void SelectedOperativesTabClicked()
        {
            IsFindOperativesTabActive = false;
            IsSelectedOperativesTabActive = true;
            IsFingerprintSensorAvaliable = false;
            ObservableCollection<OperativeDetailModel> selectedOperativesList = new ObservableCollection<OperativeDetailModel>(_selectedOperativesDict.Values);
            UpdateList(selectedOperativesList);
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                IsFingerprintSensorAvaliable = false;
                if (isFPSensorSwitchOn)
                    FingerprintOnOffToggled(false, false);
            }
        }

        private void RxSearchEvent()
        {
            // Throttle waits 700 ms after the last SearchText change, so typing "smith" quickly
            // runs a single search. Switch discards a search still in flight when a newer one
            // starts, and a cancelled search yields an empty list.
            Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(x => x.EventArgs.PropertyName == "SearchText")
                .Throttle(TimeSpan.FromMilliseconds(700))
                .Select(_ => Observable.FromAsync(async cancellationToken =>
                {
                    // ConfigureAwait(false) lets the continuation run off the UI thread, which is
                    // why the subscriber marshals UpdateList with BeginInvokeOnMainThread.
                    ObservableCollection<OperativeDetailModel> myList = await GetOperativeDetailModels(SearchText).ConfigureAwait(false);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return new ObservableCollection<OperativeDetailModel>();
                    }
                    return myList;
                }))
                .Switch()
                .Subscribe(mydata => Device.BeginInvokeOnMainThread(() => UpdateList(mydata)));
        }

        private async Task<ObservableCollection<OperativeDetailModel>> GetOperativeDetailModels(string searchStr)
        {
            ObservableCollection<OperativeDetailModel> operatives = new ObservableCollection<OperativeDetailModel>();
            // A null search string would throw here.
            searchStr = searchStr.Trim();
            // On the Find tab, blank or whitespace-only text returns an empty list without
            // querying the database. On the Selected tab, the search is filtered in memory.
            if (IsFindOperativesTabActive)
            {
                if (!string.IsNullOrEmpty(searchStr))
                {
                    operatives = await _database.FindOperatives(searchStr, true, false);
                }
            }
            else
            {
                operatives = SearchInSelectedOperatives(searchStr);
            }
            return operatives;
        }

        /// <summary>
        /// Empty text returns all selected operatives. Digits-only text does a substring match on
        /// mobile or user_id; for example, "07" matches a mobile containing 07 or user id 1070. Any
        /// other text does a case-insensitive substring match on supplier_name or FullName.
        /// </summary>
        private ObservableCollection<OperativeDetailModel> SearchInSelectedOperatives(string searchString)
        {
            ObservableCollection<OperativeDetailModel> operatives = new ObservableCollection<OperativeDetailModel>();
            if (!string.IsNullOrEmpty(searchString))
            {
                if (CommonUtil.IsHasOnlyNumeric(searchString))
                {

                    foreach (OperativeDetailModel model in _selectedOperativesDict.Values)
                    {
                        if (model.mobile.Contains(searchString) || model.user_id.ToString().Contains(searchString))
                        {
                            operatives.Add(model);
                        }
                    }
                }
                else
                {
                    foreach (OperativeDetailModel model in _selectedOperativesDict.Values)
                    {
                        if (model.supplier_name.ToLower().Contains(searchString.ToLower()) || model.FullName.ToLower().Contains(searchString.ToLower()))
                        {
                            operatives.Add(model);
                        }
                    }
                }
            }
            else
            {
                operatives = new ObservableCollection<OperativeDetailModel>(_selectedOperativesDict.Values);
            }
            return operatives;
        }

        /// <summary>
        /// A non-empty list hides the loading and message state. An empty list with search text
        /// shows "No operatives found". An empty list without search text shows the same message on
        /// the Selected tab and the search prompt on the Find tab.
        /// </summary>
        private void UpdateList(ObservableCollection<OperativeDetailModel> operativeDetailModels)
        {
            EvacuationUserList = operativeDetailModels;
            if (EvacuationUserList.Count > 0)
            {
                StartLoadingPage(false);
            }
            else
            {
                if (!string.IsNullOrEmpty(SearchText))
                {
                    ErrorMessage("No operatives found");
                }
                else
                {
                    ErrorMessage(IsSelectedOperativesTabActive ? "No operatives found" : "Search operatives by name, id, mobile\nor contractor.");
                }
            }
        }

        /// <summary>
        /// A tap adds on the Find tab and removes on the Selected tab. AddOperativeToList updates
        /// the count before its first await, so the Next button state computed below is already
        /// current.
        /// </summary>
        public void OnOperativeSelected(OperativeDetailModel itemModel)
        {
            if (IsFindOperativesTabActive)
            {
                itemModel.IsSelected = true;
                AddOperativeToList(itemModel);
            }
            else
            {
                RemoveOperativeFromList(itemModel.user_id);
            }
            IsNextButtonEnable = SelectedOperativesCount > 0 ? true : false;
        }

        private async void AddOperativeToList(OperativeDetailModel itemModel)
        {
            // A duplicate only shows an alert and leaves the dictionary and count unchanged.
            if (_selectedOperativesDict.ContainsKey(itemModel.user_id))
            {
                await _pageDialogService.DisplayAlertAsync("Message", "Operative has been added already.", "Ok");
            }
            else
            {
                _selectedOperativesDict.Add(itemModel.user_id, itemModel);
                SelectedOperativesCount = _selectedOperativesDict.Count;
                if (isOperativeAddedThroughFingerprint)
                {
                    await _pageDialogService.DisplayAlertAsync("Message", itemModel.FullName + " has been added successfully.", "Ok");
                    isOperativeAddedThroughFingerprint = false;
                }
            }
            // Restarts the sensor if it is present and stopped. The fingerprint path marks it
            // stopped before calling here, so the next scan can begin.
            if (LocalPropertiesStorage.GetIsSensorPresent() && isDeInitCalled)
            {
                InitialiseSensor(false);
            }
        }

        /// <summary>
        /// An id that is not in the dictionary is ignored. The shown list is rebuilt from the whole
        /// dictionary, so any active search filter is dropped.
        /// </summary>
        private void RemoveOperativeFromList(int userId)
        {
            if (_selectedOperativesDict.ContainsKey(userId))
            {
                _selectedOperativesDict.Remove(userId);
                var selectedOperativesList = new ObservableCollection<OperativeDetailModel>(_selectedOperativesDict.Values);
                UpdateList(selectedOperativesList);
                SelectedOperativesCount = _selectedOperativesDict.Count;
            }
        }

        #region Fingerprint Sensor

        public void RegisterLifeCycleMessagingCenter()
        {

            // On foreground, unless an alert is open, a stopped sensor is restarted and the switch
            // is forced on. Because the sensor is already running by then, the setter does not
            // initialise it a second time; it only records the switch as on. On background, a
            // running sensor is stopped.
            MessagingCenter.Subscribe<AppLifeCycleMessage>(this, "AppLifeCycleMessage", (AppLifeCycleMessage message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    switch (message.AppLifeCycleState)
                    {
                        case AppLifeCycleState.FORGROUND:
                            if (!IsAlertVisible)
                            {
                                if (isDeInitCalled)
                                {
                                    InitialiseSensor(false);
                                    if (!IsFingerprintSensorOn)
                                    {
                                        IsFingerprintSensorOn = true;
                                    }
                                }
                            }
                            break;
                        case AppLifeCycleState.BACKGROUND:
                            if (!isDeInitCalled)
                            {
                                DeinitialiseSensor(true);
                            }
                            break;
                    }
                });
            });
        }

        public void RegisterFingerprintMessagingCenter()
        {

            // Only the IdentifyUserId status is acted on; handling runs on the main thread.
            MessagingCenter.Subscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE", (FingerPrintCaptureMessage message) =>
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        switch (message.fingerPrintStatus)
                                        {
                                            case FingerPrintStatus.IdentifyUserId:
                                                IdentifyUserId(message.result, message.sensorId);
                                                break;
                                        }
                                    });
                                });
        }

        public async void IdentifyUserId(int result, string sensorId)
        {
            try
            {
                // For -11, the user is told the sensor is empty and returned to the root page. For
                // -46 and -8, "Operative not found" is shown and scanning restarts. For -19, a
                // timeout alert is shown and scanning restarts. -26 is ignored. For 0, the
                // operative is looked up by sensorId; if none is found, nothing further happens
                // and the sensor is not restarted.
                switch (result)
                {
                    case -46:
                    case -11:
                    case -8:
                        if (result == -11)
                        {
                            await DisplayAlert("Alert", "Fingerprint sensor appears empty, please sync device and try again", "OK");
                            await _navigationService.GoBackToRootAsync();
                        }
                        else
                        {
                            await DisplayAlert("Alert", "Operative not found", "Ok");
                            // Forces the flag to "stopped" so the guard in InitialiseSensor lets
                            // the restart through.
                            isDeInitCalled = true;
                            InitialiseSensor(false);
                        }
                        break;
                    case -19:
                        await DisplayAlert("Sensor TimeOut", "Fingerprint sensor timed out. Press Ok to rescan",
                            "OK");
                        isDeInitCalled = true;
                        InitialiseSensor(false);
                        break;
                    case -26:
                        break;
                    case 0:
                        OperativeDetailModel operative = await _database.GetUserFromFingerprint(sensorId, false);
                        if (operative != null)
                        {
                            // Both flags are set before OnOperativeSelected because
                            // AddOperativeToList reads them to show the success alert and to
                            // restart the sensor.
                            isOperativeAddedThroughFingerprint = true;
                            isDeInitCalled = true;
                            OnOperativeSelected(operative);
                        }
                        break;
                    case 229:
                        // Unlike the branches above, this branch and the default branch do not
                        // reset isDeInitCalled, so InitialiseSensor only acts if the flag already
                        // says stopped.
                        LocalPropertiesStorage.WriteInLocalLog($"EvacuationUserListPageViewModel -> IdentifyUserId -> Unknown Issue -> result: {result}" + $" sensorId: {sensorId}");
                        InitialiseSensor(false);
                        break;
                    default:
                        AppCenterLogging.LogEvent($"EvacuationUserListPageViewModel -> IdentifyUserId -> Error -> result: {result}" + $" sensorId: {sensorId}");
                        LocalPropertiesStorage.WriteInLocalLog($"EvacuationUserListPageViewModel -> IdentifyUserId -> Error -> result: {result}" + $" sensorId: {sensorId}");
                        InitialiseSensor(false);
                        break;
                }
            }
            catch (Exception e)
            {
                LocalPropertiesStorage.WriteInLocalLog($"EvacuationAllUserListPageViewModel -> IdentifyUserId() ->{e.StackTrace}");
                await DisplayAlert("Alert", "Something went wrong, please try again.", "OK");
                CancelYesClicked();
            }
        }

        /// <summary>
        /// Wraps dialogs so IsAlertVisible is true exactly while one is open.
        /// </summary>
        private async Task DisplayAlert(string title, string message, string cancelButton)
        {
            IsAlertVisible = true;
            await _pageDialogService.DisplayAlertAsync(title, message, cancelButton);
            IsAlertVisible = false;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Locks rotation on tablets set to automatic orientation; OnNavigatedFrom unlocks it.
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(false);
            }
            IsNextButtonEnable = false;

            // Subscribes to sensor and lifecycle messages. The initialise call is a no-op when the
            // constructor has already started the sensor.
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                RegisterFingerprintMessagingCenter();
                RegisterLifeCycleMessagingCenter();
                InitialiseSensor(false);
            }

            // Restores the telephone-details state from the admin flag; for example, after
            // returning from the PIN page with access granted, both become true.
            ShowTelephoneDetails = AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList;
            TelephoneDetailsVisible = ShowTelephoneDetails;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(true);
            }
            // Only the lifecycle subscription is dropped here; fingerprint messages are
            // unsubscribed in the exit paths.
            if (LocalPropertiesStorage.GetIsSensorPresent())
                MessagingCenter.Unsubscribe<AppLifeCycleMessage>(this, "AppLifeCycleMessage");
        }

        /// <summary>
        /// The argument becomes the new flag value; every caller passes false, meaning "running".
        /// </summary>
        public void InitialiseSensor(bool isDeinit)
        {
            if (isDeInitCalled)
            {
                isDeInitCalled = isDeinit;
                _fingerprintIdentifyService.InitSensor();
            }
        }

        /// <summary>
        /// Mirror of InitialiseSensor; every caller passes true, meaning "stopped".
        /// </summary>
        public void DeinitialiseSensor(bool Deinit)
        {
            if (!isDeInitCalled)
            {
                isDeInitCalled = Deinit;
                _fingerprintIdentifyService.DeInitSensor();
            }
        }

        #endregion Fingerprint Sensor
    }
}
