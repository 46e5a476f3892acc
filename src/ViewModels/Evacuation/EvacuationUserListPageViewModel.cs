/*
 * Drives the evacuation roll-call screen: it loads the signed-in operatives, lets the user mark
 * each one as accounted for by tapping a row or by a fingerprint match, then asks for confirmation
 * and moves on to a verification page. Selected user ids build up in the shared
 * EvacuationRepository's EvacUserIdsToInsert. originalEvacuationUserList holds everyone loaded,
 * unaccountableUsersList holds those not yet marked, and EvacuationUserList is the filtered copy
 * shown on screen. Sensor start and stop go through InitialiseSensor and DeinitialiseSensor, and
 * the isDeInitCalled flag keeps either from running twice in a row. OnNavigatedTo must run first
 * to load the list and, when a sensor is present, subscribe to fingerprint and lifecycle messages;
 * the back, cancel, PIN and next paths stop the sensor and drop the fingerprint subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Syrovex.Models;
using Syrovex.Utils;
using Syrovex.Helper;
using Syrovex.Services;
using Syrovex.Messages;
using Syrovex.Services.Fingerprint;

namespace Syrovex.ViewModels.Evacuation
{
    public class EvacuationUserListPageViewModel : CommonViewModel
    {
        private readonly EvacuationRepository _evacuationRepository;
        string _description = "";
        string _accountedUsers = "";
        bool _isEnabled = false;
        bool _isFingerprintSensorAvaliable = false;
        bool _isFingerprintSensorOn = false;
        /// <summary>
        /// True when the sensor is stopped or was never started; InitialiseSensor only acts while
        /// it is true and DeinitialiseSensor only while it is false, so repeated calls are
        /// harmless.
        /// </summary>
        bool isDeInitCalled;
        /// <summary>
        /// Every operative from the last load, used as the denominator in the "x of y" count and as
        /// the source for unfiltered lists.
        /// </summary>
        List<OperativeDetailModel> originalEvacuationUserList;
        /// <summary>
        /// Starts as a full copy of the loaded list; operatives are removed when marked and
        /// appended back when a manual tap unmarks them.
        /// </summary>
        List<OperativeDetailModel> unaccountableUsersList;
        bool _areUnaccountableUsersOnly = false;
        bool _showTelephoneDetails = false;
        bool _telephoneDetailsVisible = false;
        readonly IFingerprintIdentifyService _fingerprintIdentifyService;
        /// <summary>
        /// Set only while DisplayAlert awaits a dialog, so a foreground lifecycle message doesn't
        /// restart the sensor underneath an open alert.
        /// </summary>
        public bool IsAlertVisible { get; set; } = false;

        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand TextChangedCommand { get; set; }

        public DelegateCommand ResetCommand { get; set; }
        public Command<OperativeDetailModel> UserListItemTappedCommand { get; set; }

        ObservableCollection<OperativeDetailModel> _evacuationUserList;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        public ObservableCollection<OperativeDetailModel> EvacuationUserList
        {
            get { return _evacuationUserList; }
            set { SetProperty(ref _evacuationUserList, value); }
        }

        public string AccountedUsers
        {
            get { return _accountedUsers; }
            set { SetProperty(ref _accountedUsers, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public bool IsFingerprintSensorAvaliable
        {
            get { return _isFingerprintSensorAvaliable; }
            set { SetProperty(ref _isFingerprintSensorAvaliable, value); }
        }
        public bool IsFingerprintSensorOn
        {
            get { return _isFingerprintSensorOn; }
            set
            {
                // The toggle handler runs before the backing field changes, and only on a real
                // change; in the constructor the false-to-true change calls it while
                // isDeInitCalled is still false, so no sensor start happens then.
                if (IsFingerprintSensorOn != value)
                {
                    FingerprintOnOffToggled(value);                    
                }
                SetProperty(ref _isFingerprintSensorOn, value);
            }
        }
        public bool ShowTelephoneDetails
        {
            get { return _showTelephoneDetails; }
            // Guarding on a change keeps a repeated assignment from navigating to the PIN page
            // again.
            set { if (_showTelephoneDetails != value)
                {
                    SetProperty(ref _showTelephoneDetails, value);
                    ShowUserTelephoneDetails();
                }
            }
        }
        public bool TelephoneDetailsVisible
        {
            get { return _telephoneDetailsVisible; }
            set { SetProperty(ref _telephoneDetailsVisible, value); }
        }      
        public bool AreUnaccountableUsersOnly
        {
            get { return _areUnaccountableUsersOnly; }
            set
            {
                // The handler runs on every assignment, even an unchanged one, so setting false in
                // the constructor or in ResetClicked rebuilds the displayed list.
                SetProperty(ref _areUnaccountableUsersOnly, value);
                UnaccountableUsersOnlyToggled();
            }
        }
        public EvacuationUserListPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IFingerprintIdentifyService fingerprintIdentifyService)
        {           
            _evacuationRepository = EvacuationRepository.GetInstance();
            Initialize(navigationService, pageDialogService);
            NavTitle = _evacuationRepository.EvacuationTypeName;
            SubTitle = "Confirmation";
            _fingerprintIdentifyService = fingerprintIdentifyService;
            SearchCommand = new DelegateCommand(TextChanged);
            TextChangedCommand = new DelegateCommand(TextChanged);
            ResetCommand = new DelegateCommand(ResetClicked, () => IsEnabled);
            NextCommand = new DelegateCommand(NextClicked, () => IsEnabled);
            UserListItemTappedCommand = new Command<OperativeDetailModel>(OnOperativeSelected);
            originalEvacuationUserList = new List<OperativeDetailModel>();
            EvacuationUserList = new ObservableCollection<OperativeDetailModel>();
            // The repository is a shared instance, so the selected ids from an earlier roll-call
            // are dropped here.
            _evacuationRepository.EvacUserIdsToInsert = new List<int>();
            // Example: with a sensor present, avaliable is 1, so the sensor is flagged as both
            // available and on.
            var avaliable = LocalPropertiesStorage.GetIsSensorPresent() ? 1 : 0;
            var fingerpintSensorAvaliable = avaliable == 1 ? true : false;
            this.IsFingerprintSensorOn = avaliable == 1 ? true : false;  
            this.IsFingerprintSensorAvaliable = fingerpintSensorAvaliable;
            // unaccountableUsersList is still null here, but with the filter off the rebuild reads
            // originalEvacuationUserList instead.
            AreUnaccountableUsersOnly = false;
        }

        public override void BackClicked()
        {
            // The sensor is stopped and fingerprint messages unsubscribed before leaving, and the
            // admin detail access is revoked, so the next visit starts without it.
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {               
                 if (!isDeInitCalled)
                 {
                   DeinitialiseSensor();
                 }
                MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");             
            }
            AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
            _navigationService.NavigateAsync("EvacuationTypePage");
        }
        public override void CancelYesClicked()
        {
            // The repository is reset before the base cancel handling runs.
            _evacuationRepository.Reset();
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {               
                if (!isDeInitCalled)
                {
                    DeinitialiseSensor();
                }
                MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
            }
            base.CancelYesClicked();
        }
        void FingerprintOnOffToggled(bool value)
        {
            if (value)
            {
                // Turning on only starts the sensor when it is currently stopped; turning off
                // always calls DeinitialiseSensor, which is itself a no-op if already stopped.
                if (isDeInitCalled)
                {
                    InitialiseSensor();
                }                
            }
            else
            {
                DeinitialiseSensor();
            }
        }
        void UnaccountableUsersOnlyToggled()
        {
            // With no search text the visible list is rebuilt from the unaccounted or the full
            // list; with search text, the text is cleared instead, and TextChanged, on an empty
            // description, calls back here to do the rebuild.
            if (string.IsNullOrEmpty(Description))
            {
                EvacuationUserList = new ObservableCollection<OperativeDetailModel>
                    (AreUnaccountableUsersOnly ? unaccountableUsersList : originalEvacuationUserList);
            }
            else
            {
                Description = null;
            }           
        }
        void ShowUserTelephoneDetails()
        {
            // Turning details on without admin access stops the sensor and opens the PIN page with
            // the current page as a parameter; turning them off while access is held revokes it
            // and hides the details. Other combinations change nothing.
            if (ShowTelephoneDetails && !AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
            {                
                if (LocalPropertiesStorage.GetIsSensorPresent())
                {                                       
                    if (!isDeInitCalled)
                    {
                        DeinitialiseSensor();
                    }
                    MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
                }
           
                _navigationService.NavigateAsync("PinNumberInputPage?Page=EvacuationUserListPage");
            }
            else if (!ShowTelephoneDetails && AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
            {
                AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
                TelephoneDetailsVisible = false;
            }
        }
        /// <summary>
        /// Not awaited by its callers: the code after the first await runs later and replaces
        /// EvacuationUserList and originalEvacuationUserList with the loaded data.
        /// </summary>
        async void GetEvacuationUserList()
        {
            try
            {
                StartLoading(true);
                EvacuationUserList = await _database.GetSignedInUsers(null, -1);
                if (EvacuationUserList != null && EvacuationUserList.Count > 0)
                {
                    originalEvacuationUserList = EvacuationUserList.ToList();
                    // Nobody is marked yet, so the unaccounted list begins as a copy of everyone
                    // loaded.
                    unaccountableUsersList = new List<OperativeDetailModel>(originalEvacuationUserList);
                    StartLoading(false);
                    if (LocalPropertiesStorage.GetIsSensorPresent())
                    {
                        // OnNavigatedTo sets isDeInitCalled to true, so the first successful load
                        // starts the sensor; setting IsFingerprintSensorOn afterwards finds the
                        // flag already false and does not start it twice.
                        if (isDeInitCalled)
                        {
                          InitialiseSensor();
                          IsFingerprintSensorOn = true;
                        }                        
                    }
                }
                else
                {
                    // On an empty result or an error the unaccounted list is left empty, which
                    // also makes fingerprint messages without a sensor id stop the sensor.
                    unaccountableUsersList = new List<OperativeDetailModel>();
                    ErrorMessage("No signed-in operatives");
                }
            }
            catch (Exception)
            {
                unaccountableUsersList = new List<OperativeDetailModel>();
                ErrorMessage("Something went wrong. Please try again.");
            }
            // Runs on every path, so the count label is refreshed even after a failed load.
            UpdateAccountedUsers();
        }
        void UpdateAccountedUsers()
        {
            // Example: 3 ids selected out of 10 loaded operatives gives "(3 of 10)".
            AccountedUsers = "("+_evacuationRepository.EvacUserIdsToInsert.Count.ToString()+ " of "+originalEvacuationUserList.Count.ToString()+")";
        }
        void TextChanged()
        {
            StartLoading(true);
            // The displayed collection is a separate copy, so clearing it leaves the source lists
            // untouched.
            EvacuationUserList.Clear();
            string desc = Description;
            if (!string.IsNullOrEmpty(desc))
            {
                if (AreUnaccountableUsersOnly)
                {
                    foreach (var item in unaccountableUsersList)
                    {
                        // Matching is a case-insensitive substring test on FullName: "ann" matches
                        // "Joanne Smith".
                        if (item.FullName.ToLower().Contains(desc.ToLower()))
                        {
                            EvacuationUserList.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (var item in originalEvacuationUserList)
                    {
                        if (item.FullName.ToLower().Contains(desc.ToLower()))
                        {
                            EvacuationUserList.Add(item);
                        }
                    }
                }
            }
            else
            {
                UnaccountableUsersOnlyToggled();
            }
            StartLoading(false);
        }

        void ResetClicked()
        {
            // The command predicates read IsEnabled and the handler checks it again; it is true
            // only while at least one operative is selected.
            if (IsEnabled)
            {
                IsEnabled = false;
                // Ids are cleared before the reload so the count shown once loading finishes reads
                // "(0 of n)".
                _evacuationRepository.EvacUserIdsToInsert.Clear();
                GetEvacuationUserList();
                AreUnaccountableUsersOnly = false;
            }
        }

        public async override void NextClicked()
        {
            if (IsEnabled)
            {
                string msg = "";
                // Example: 10 loaded and 10 selected gives "All 10 signed in personnel accounted
                // for. Continue?"; 7 of 10 gives the "only accounted for 7 out of 10" warning
                // instead.
                if (originalEvacuationUserList.Count == _evacuationRepository.EvacUserIdsToInsert.Count)
                {
                     msg = "All " + _evacuationRepository.EvacUserIdsToInsert.Count.ToString() + " signed in personnel accounted for. Continue?";
                }
                else
                {
                    msg = "You have only accounted for " + _evacuationRepository.EvacUserIdsToInsert.Count.ToString() + " out of " 
                        + originalEvacuationUserList.Count.ToString() + ". Are you sure you wish to continue?";
                }
                bool result = await _pageDialogService.DisplayAlertAsync("Confirmation", msg, "Ok", "Cancel");
                if (result)
                {
                    GotoNextPage();
                }
            }
        }

        void GotoNextPage()
        {            
            // With a sensor the sensor is stopped and fingerprint messages dropped before going to
            // the fingerprint verify page; otherwise the manual search page is used, both with
            // Page=Evacuation.
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {                
                if (!isDeInitCalled)
                {
                    DeinitialiseSensor();
                }
                MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
                _navigationService.NavigateAsync("FPUserVerifyPage?Page=Evacuation");
            }
            else
            {
                _navigationService.NavigateAsync("ManualUserSearchPage?Page=Evacuation");
            }
        }
       
        /// <summary>
        /// Manual taps toggle an operative on and off; fingerprint matches (isManual false) only
        /// mark, so matching an already-marked operative changes no lists but still refreshes the
        /// count and the sensor state.
        /// </summary>
        void ActionOnSelectItem(OperativeDetailModel itemModel, bool isManual)
        {
            if (itemModel != null)
            {                              
                if (itemModel.IsSelected)
                {
                    if (isManual)
                    {
                        itemModel.IsSelected = false;
                        // Unmarking appends the operative to the unaccounted list, but does not
                        // add it back to the visible list when the unaccounted-only filter is on.
                        unaccountableUsersList.Add(itemModel);
                        // List.Remove drops only the first matching id.
                        _evacuationRepository.EvacUserIdsToInsert.Remove(itemModel.user_id);
                    }
                }
                else
                {
                    itemModel.IsSelected = true;
                    unaccountableUsersList.Remove(itemModel);
                    if (AreUnaccountableUsersOnly)
                    {
                        EvacuationUserList.Remove(itemModel);
                    }
                    _evacuationRepository.EvacUserIdsToInsert.Add(itemModel.user_id);
                }
                UpdateAccountedUsers();
                // Example: removing the last selected id leaves a count of 0, which disables Reset
                // and Next.
                IsEnabled = _evacuationRepository.EvacUserIdsToInsert.Count > 0 ? true : false;
                if (LocalPropertiesStorage.GetIsSensorPresent() && IsFingerprintSensorOn)
                {
                    // Once every loaded operative is marked the sensor is stopped; while any
                    // remain it is restarted, and only when the sensor toggle is on.
                    if (_evacuationRepository.EvacUserIdsToInsert.Count == originalEvacuationUserList.Count)
                    {
                        if (!isDeInitCalled)
                        {
                            DeinitialiseSensor();                            
                        }
                    }
                    else
                    {
                        if (isDeInitCalled)
                        {
                            InitialiseSensor();                           
                        }
                    }
                }                
            }
        }
        public void OnOperativeSelected(OperativeDetailModel itemModel)
        {
            ActionOnSelectItem(itemModel, true);
        }
        public void RegisterLifeCycleMessagingCenter()
        {
            // Lifecycle changes are marshalled to the main thread: returning to the foreground
            // restarts the sensor unless an alert is open, and going to the background stops it.
            MessagingCenter.Subscribe<AppLifeCycleMessage>(this, "AppLifeCycleMessage", (AppLifeCycleMessage message) => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (message.AppLifeCycleState)
                    {
                        case AppLifeCycleState.FORGROUND:
                            if (!IsAlertVisible)
                            {
                                InitialiseSensor();
                            }
                        break;
                        case AppLifeCycleState.BACKGROUND:
                            DeinitialiseSensor();
                        break;
                    } 
                });
            }, null);
        }
        public void RegisterFingerprintMessagingCenter()
        {
            MessagingCenter.Subscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE", (FingerPrintCaptureMessage message) => {

                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (message.fingerPrintStatus)
                    {
                        case FingerPrintStatus.IdentifyUserId:
                            // A message is processed when it carries a sensor id, or when
                            // operatives are still unaccounted, the toggle is on and the app is in
                            // the foreground; otherwise the sensor is stopped.
                            if (!String.IsNullOrEmpty(message.sensorId) || (unaccountableUsersList.Count > 0 && IsFingerprintSensorOn && App.IsAppInForground))
                            {
                                IdentifyUserId(message.result, message.sensorId);                                
                            }
                            else
                            {
                                DeinitialiseSensor();
                            }
                            break;
                    }
                });

            }, null);
        }
        public async void IdentifyUserId(int result, string sensorId)
        {
            try
            {
                // Each alert branch stops the sensor before showing the alert and restarts it only
                // after the alert is dismissed, so no scan runs while a dialog is open.
                switch (result)
                {
                    case 0: // for success
                        OperativeDetailModel user = await _database.GetUserFromFingerprint(sensorId, false);
                        // When the lookup returns null nothing further runs here.
                        if (user != null)
                        {
                            OperativeDetailModel matchedUser = originalEvacuationUserList.Find(item => item.user_id == user.user_id);
                            if (matchedUser != null)
                            {
                                // When a search or the unaccounted filter shows fewer rows than
                                // were loaded, the search text is cleared and the full list shown;
                                // for example 3 visible out of 10 loaded becomes all 10.
                                if (originalEvacuationUserList.Count > EvacuationUserList.Count)
                                {
                                    Description = null;
                                    EvacuationUserList = new ObservableCollection<OperativeDetailModel>(originalEvacuationUserList);                                        
                                }
                                EvacuationUserList.Remove(matchedUser);
                                // The matched operative is moved to the top of the visible list.
                                EvacuationUserList.Insert(0, matchedUser);
                                // Marking the sensor as stopped without calling DeInitSensor makes
                                // the ActionOnSelectItem call that follows start the sensor again
                                // if operatives remain, and skip stopping it when everyone is now
                                // accounted for.
                                isDeInitCalled = true;
                                ActionOnSelectItem(matchedUser, false);
                            }
                            else
                            {
                                    DeinitialiseSensor();
                                    await DisplayAlert("Alert", "Operative not signed in", "Ok");
                                    InitialiseSensor();
                            }
                        }
                        break;
                    case -11:
                    case -8:
                    case -46:
                        // This code shows an empty-sensor alert and returns to the root page; -8
                        // and -46 show "Operative not found" and then resume scanning.
                        if (result == -11)
                        {
                            await DisplayAlert("Alert", "Fingerprint sensor appears empty, please sync device and try again", "OK");
                            await _navigationService.GoBackToRootAsync();
                        }
                        else
                        {
                            DeinitialiseSensor();
                            await DisplayAlert("Alert", "Operative not found", "Ok");
                            InitialiseSensor();
                        }                           
                        break;
                    case -19: // for timeout
                    case -26:
                        // -26 only stops the sensor; -19 shows a timeout alert and restarts
                        // scanning once it is dismissed.
                        if (result == -26)
                        {
                            DeinitialiseSensor();
                        }
                        else
                        {
                            DeinitialiseSensor();
                            await DisplayAlert("Sensor TimeOut", "Fingerprint sensor timed out. Press Ok to rescan", "OK");
                            InitialiseSensor();
                        }                                      
                        break;
                    case 229:
                        // This code is written to the local log only, while unlisted codes are
                        // also sent through AppCenterLogging; both restart the sensor.
                        LocalPropertiesStorage.WriteInLocalLog("EvacuationUserListPageViewModel -> IdentifyUserId -> Unknown Issue -> result: " + result.ToString()
                            + " sensorId: " + sensorId);
                        InitialiseSensor();
                        break;
                    default:                  
                        AppCenterLogging.LogEvent("EvacuationUserListPageViewModel -> IdentifyUserId -> Error -> result: " + result.ToString()
                            + " sensorId: " + sensorId);
                        LocalPropertiesStorage.WriteInLocalLog("EvacuationUserListPageViewModel -> IdentifyUserId -> Error -> result: " + result.ToString()
                            + " sensorId: " + sensorId);
                        InitialiseSensor();
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception ends the roll-call through CancelYesClicked, which resets the
                // repository and stops the sensor.
                await DisplayAlert("Alert", "Something went wrong, please try again.", "OK");
                CancelYesClicked();
            }          
        }

        private async Task DisplayAlert(string title, string message, string cancelButton)
        {
            IsAlertVisible = true;
            await _pageDialogService.DisplayAlertAsync(title, message, cancelButton);
            IsAlertVisible = false;
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // On tablets set to automatic orientation, rotation is locked while this page is shown
            // and allowed again in OnNavigatedFrom.
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(false);
            }
            IsEnabled = false;
            // Treating the sensor as stopped lets the load that follows start it.
            isDeInitCalled = true;
            HeaderText = "Select operatives for "+_evacuationRepository.EvacuationTypeName.ToLower();
            GetEvacuationUserList();
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                RegisterFingerprintMessagingCenter();
                RegisterLifeCycleMessagingCenter();
            }            
            // These resets run after GetEvacuationUserList has started; when its database call
            // yields, they come before the loaded data is assigned, so that data replaces these
            // empty values.
            originalEvacuationUserList = new List<OperativeDetailModel>();
            EvacuationUserList = new ObservableCollection<OperativeDetailModel>();
            _evacuationRepository.EvacUserIdsToInsert = new List<int>();           
            // Assigning the stored admin flag through the guarded setter only reacts to a change,
            // so a true value carried over from the PIN page does not navigate there again.
            ShowTelephoneDetails = AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList;           
            TelephoneDetailsVisible = ShowTelephoneDetails;
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {          
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(true);
            }
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                // Only the lifecycle subscription is dropped here; the fingerprint subscription is
                // removed on the back, cancel, PIN and next paths.
                MessagingCenter.Unsubscribe<AppLifeCycleMessage>(this, "AppLifeCycleMessage");
            }         
        }

        public void InitialiseSensor()
        {
            // The flag is flipped before calling the service, so a second call before any stop
            // does nothing.
            if (isDeInitCalled)
            {
                isDeInitCalled = false;
                _fingerprintIdentifyService.InitSensor();
            }           
        }

        public void DeinitialiseSensor()
        {
            // Mirrors InitialiseSensor: the service is only told to stop when the sensor is
            // believed to be running.
            if (!isDeInitCalled)
            {
                isDeInitCalled = true;
                _fingerprintIdentifyService.DeInitSensor();
            }
        }
    }
}
