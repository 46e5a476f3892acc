/*
 * Runs the startup screen that prepares the app for its first sync. OnNavigatedTo fetches the
 * device id and camera permission and subscribes to "Location" messages. If GPS is not required,
 * it sends itself an Unavailable message; if GPS is required and location is off, it routes to an
 * error page. A usable or unavailable location status requests push permission, may clear stale
 * data, and starts FirstSyncHelper, which gets this view model as its ISyncProcessCallback. The
 * public ShowMessage, ShowProgress and MoveToNextPage methods update the bound Status, Progress
 * and loading flags and navigate on the main thread.
 */
using System;
using Syrovex.Database;
using Syrovex.Helper;
using Syrovex.Messages;
using static Syrovex.Network.WebServerSettings;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Syrovex.Events;

namespace Syrovex.ViewModels
{
    public class FirstSyncPageViewModel : LegacyBaseViewModel, ISyncProcessCallback
    {
        private string _status = "Loading...";
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// Starts true, so the loading state shows before any progress is reported. ShowProgress
        /// keeps it opposite to IsProgressVisible.
        /// </summary>
        private bool _isLoading = true;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        private bool _isProgressVisible = false;
        public bool IsProgressVisible
        {
            get => _isProgressVisible;
            set => SetProperty(ref _isProgressVisible, value);
        }

        private float _progress = 0;
        public float Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }
        public DelegateCommand RegisterCommand { get; set; }

        private IGeoLocationService _geoLocationService;
        private IRequestPermission _requestPermission;
        private ILocalLogsService _localLogsService;
        private ISQLDatabaseService _sqlDatabaseService;
        /// <summary>
        /// Filled in OnNavigatedTo and handed to FirstSyncHelper when sync starts.
        /// </summary>
        private string _uniqueDeviceId;

        public FirstSyncPageViewModel(IPageDialogService pageDialogService, INavigationService navigationService,
                                    IGeoLocationService geoLocationService, IRequestPermission requestPermission,
                                    ILocalLogsService localLogsService, ISQLDatabaseService sQLDatabaseService)
        {
            _pageDialogService = pageDialogService;
            _navigationService = navigationService;
            _requestPermission = requestPermission;
            _geoLocationService = geoLocationService;
            _localLogsService = localLogsService;
            _sqlDatabaseService = sQLDatabaseService;
            // Takes the database singleton rather than an injected instance.
            _database = DatabaseManager.GetInstance();
            RegisterCommand = new DelegateCommand(GotoRegistration);
            // Runs as async void and is not awaited, so the constructor returns before the id
            // reaches crash reporting.
            SetUniqueDeviceIdInCrashlytics();
        }

        private async void SetUniqueDeviceIdInCrashlytics()
        {
            DependencyService.Get<IDeviceInfoService>().SetDeviceUniqueIdInCrashlytics(await DeviceInfoHelper.GetInstance.GetUniqueDeviceId());
        }

        /// <summary>
        /// Navigation always runs on the main thread. On Android the relative page string is
        /// pushed. Elsewhere it is prefixed with an absolute URI, which in Prism replaces the
        /// navigation stack.
        /// </summary>
        private void GotoPage(string page)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Device.RuntimePlatform == "Android")
                {
                    await _navigationService.NavigateAsync(page);
                }
                else
                {
                    await _navigationService.NavigateAsync("Syrovex:///" + page);
                }
            });
        }

        private async void GotoRegistration()
        {
            await _navigationService.NavigateAsync("Syrovex:///DeviceRegistrationPage");
        }

        /// <summary>
        /// Drops the location subscription before leaving, so a later Location message cannot
        /// restart the sync steps. MainPage is then opened with an absolute path inside a
        /// NavigationPage.
        /// </summary>
        private async void GoToMainPage()
        {
            MessagingCenter.Unsubscribe<LocationUpdateMessage>(this, "Location");

            Device.BeginInvokeOnMainThread(async () =>
            {
                await _navigationService.NavigateAsync("/NavigationPage/MainPage");
            });
        }

        public void ShowMessage(string message)
        {
            Status = message;
        }

        /// <summary>
        /// A null or empty pageName does nothing. "MainPage" navigates regardless of pageUrl. Any
        /// other name navigates to pageUrl only if it is non-empty. For example, ("Registration",
        /// "") clears both loading flags but stays on this page.
        /// </summary>
        public void MoveToNextPage(string pageName, string pageUrl)
        {
            if (!string.IsNullOrEmpty(pageName))
            {
                IsProgressVisible = IsLoading = false;
                if (pageName.Equals("MainPage"))
                {
                    GoToMainPage();
                }
                else
                {
                    if (!string.IsNullOrEmpty(pageUrl))
                    {
                        GotoPage(pageUrl);
                    }
                }
            }
        }

        /// <summary>
        /// For example, ShowProgress(0.4f, true) sets Progress to 0.4, shows the progress view and
        /// turns IsLoading off. Passing false reverses the two flags.
        /// </summary>
        public void ShowProgress(float progress, bool isProgressVisible)
        {
            Progress = progress;
            IsProgressVisible = isProgressVisible;
            IsLoading = !isProgressVisible;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            MessagingCenter.Unsubscribe<LocationUpdateMessage>(this, "Location");
        }

        /// <summary>
        /// The device id is awaited before anything else because ReadyToSync passes it to
        /// FirstSyncHelper.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            _uniqueDeviceId = await DeviceInfoHelper.GetInstance.GetUniqueDeviceId();
            bool cam =  await _requestPermission.GetCameraPermission();
            Status = "Initialising application... please wait.";
            // Subscribes before the Unavailable message below is sent, so this view model receives
            // its own message.
            RegisterMessagingCenterForLocation();
            if (LocalPropertiesStorage.IsReqGPS())
            {
                // With location on, nothing more happens here; the flow continues only when a
                // Location message reaches the subscriber.
                if (_geoLocationService.IsLocationOn())
                {
                }
                else
                {
                    GotoPage("ErrorMessagePage?tag=LocationOff");
                    return;
                }
            }
            else
            {
                // When GPS is not required, sending Unavailable starts the same path an authorised
                // location status would.
                LocationUpdateMessage message = new LocationUpdateMessage { locationStatus = LocationStatus.Unavailable };
                MessagingCenter.Send(message, "Location");
            }
        }

        /// <summary>
        /// Authorized, AuthorizedWhenInUse and Unavailable all continue to sync. Restricted and
        /// Denied route to the error page. NotDetermined waits for a later message.
        /// </summary>
        private void RegisterMessagingCenterForLocation()
        {
            MessagingCenter.Subscribe<LocationUpdateMessage>(this, "Location", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (message.locationStatus)
                    {
                        case LocationStatus.Authorized:
                        case LocationStatus.AuthorizedWhenInUse:
                        case LocationStatus.Unavailable:
                            _requestPermission.GetPushNotificationPermission();
                            IsAppReadyForSync();
                            break;
                        case LocationStatus.Restricted:
                        case LocationStatus.Denied:
                            GotoPage("ErrorMessagePage?tag=LocationDenied");
                            break;
                        case LocationStatus.NotDetermined:
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// Compares the saved last-sync time, in "dd/MM/yy @ HH:mm:ss" form, with now. For example,
        /// a gap of 31 days clears data and restarts for the current server type, while 30 days
        /// does not. An empty saved value skips the check. ReadyToSync runs in every case.
        /// </summary>
        private void IsAppReadyForSync()
        {
            string lastUpdatedString = LocalPropertiesStorage.GetSavedLastSyncDateTime();
            if (!string.IsNullOrEmpty(lastUpdatedString))
            {
                int days = AppDateTime.GetDateTimeDifferenceInDaysFromCurrent(lastUpdatedString, "dd/MM/yy @ HH:mm:ss");
                if (days > 30)
                {
                    ServerType server = GetServerType();
                    ResetDatabaseHelper resetDataService = new ResetDatabaseHelper();
                    resetDataService.ClearDataAndRestartApp(server);
                }
            }
            ReadyToSync();
        }

        /// <summary>
        /// A pending reset flag triggers the reset with false before sync starts. FirstSyncHelper
        /// then uses the id from OnNavigatedTo and gets this view model for callbacks.
        /// </summary>
        private async void ReadyToSync()
        {
            if (LocalPropertiesStorage.IsResetDB())
            {
                ResetDatabaseHelper resetDataService = new ResetDatabaseHelper();
                await resetDataService.PushNotificationResetData(false);
            }
            FirstSyncHelper firstSyncHelper = new FirstSyncHelper(_uniqueDeviceId, _localLogsService, this);
            firstSyncHelper.CheckForSync();
        }
    }
}
