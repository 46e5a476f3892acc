/*
 * Runs an admin options screen. It builds grouped menu entries whose numeric ids decide what a tap
 * does, and five taps on the layout add two database entries. A tapped id is routed through a
 * switch to navigation or to long-running work: log upload, database upload, sensor rebuild or
 * reset. IsOneProcessRunning is a shared busy flag. Each long task sets it, hides the list and
 * reports through Status and ImageName, then clears it when done. While the flag is set, further
 * taps and back navigation only show an alert.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syrovex.Models;
using Syrovex.Helper;
using Syrovex.ViewModels;
using Syrovex.Services;
using Syrovex.Utils;
using Syrovex.Network;
using Syrovex.Core;
using Syrovex.Messages;
using Syrovex.Events;

namespace Syrovex.ViewModels
{
    public class AdminOptionsPageViewModel : LegacyBaseViewModel, ISyncStatusCallback
    {
        #region Variables

        UploadDataHelper _uploadDataHelper;
        AdminCommandsHelper _adminCommandsHelper;

        /// <summary>
        /// Busy flag checked by AdminOptionsListItemTapped and CancelYesClicked to refuse a second
        /// task while one is running.
        /// </summary>
        bool _isOneProcessRunning = false;
        bool _isListVisible = false;

        /// <summary>
        /// Counts layout taps and is never reset, so it keeps growing after the extra options
        /// appear.
        /// </summary>
        int easterEggTaps = 0;
        /// <summary>
        /// Stops group3 from being appended more than once once the tap count passes five.
        /// </summary>
        bool _areExtraAdminOptionsShown = false;
        readonly IDynamicAlertService _dynamicAlert;

        #endregion

        #region Property
        public DelegateCommand<string> ButtonClick { get; set; }
        public DelegateCommand OnLayoutTapped { get; set; }
        public DelegateCommand CloseCommand { get; set; }

        public bool IsOneProcessRunning
        {
            get => _isOneProcessRunning;
            set
            {
                SetProperty(ref _isOneProcessRunning, value);
            }
        }

        public bool IsListVisible
        {
            get => _isListVisible;
            set
            {
                SetProperty(ref _isListVisible, value);
            }
        }

        private string _navigationParam;

        private string _status;
        public string Status
        {
            get { return _status; }
            set
            {
                SetProperty(ref _status, value);
            }
        }

        private string _imageName;
        public string ImageName
        {
            get { return _imageName; }
            set
            {
                SetProperty(ref _imageName, value);
            }
        }

        private ObservableCollection<GroupedAdminOptionsModel> _groupedAdminOptionsModel;
        public ObservableCollection<GroupedAdminOptionsModel> GroupedAdminOptionsModel
        {
            get
            {
                return _groupedAdminOptionsModel;
            }
            set
            {
                SetProperty(ref _groupedAdminOptionsModel, value);
            }
        }


        /// <summary>
        /// Receives the tapped NameIdModel, whose id selects the action in
        /// AdminOptionsListItemTapped.
        /// </summary>
        public DelegateCommand<NameIdModel> ItemTappedCommand { get; set; }
        #endregion

        #region Methods

        public AdminOptionsPageViewModel(INavigationService navigationService,
           IPageDialogService pageDialogService,
           IDynamicAlertService dynamicAlert)
        {
            // Marks the app as in the settings flow. GoToEnrolmentFlow later switches this to
            // Enrol before it leaves the page.
            AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.Settings;

            Initialize(navigationService, pageDialogService);
            SubTitle = "Manage device and operatives";

            OnLayoutTapped = new DelegateCommand(LayoutClicked);
            _uploadDataHelper = new UploadDataHelper();
            _adminCommandsHelper = new AdminCommandsHelper();
            ItemTappedCommand = new DelegateCommand<NameIdModel>(AdminOptionsListItemTapped);
            CloseCommand = new DelegateCommand(CloseClicked);

            // The list starts visible. Long tasks hide it to show the status view, and
            // CloseCommand shows it again.
            IsListVisible = true;
            CreateAdminOptionsList();

            _dynamicAlert = dynamicAlert;
        }

        /// <summary>
        /// Ids set here are the keys matched by the switch in AdminOptionsListItemTapped, so the
        /// two must change together. Id 5 is not used, and ids 2, 3 and 4 depend on settings. For
        /// example, with AllowUserEdit false, UserEnrolment 0 and no sensor, group1 holds only id 1
        /// and group2 holds ids 6 and 7.
        /// </summary>
        private void CreateAdminOptionsList()
        {
            GroupedAdminOptionsModel = new ObservableCollection<GroupedAdminOptionsModel>();
            var group1 = new GroupedAdminOptionsModel();
            var group2 = new GroupedAdminOptionsModel();

            group1.Add(new NameIdModel
            {
                id = 1,
                name = "Change to different project"

            });
            if (AppSettingsRepository.GetInstance().AllowUserEdit)
            {
                group1.Add(new NameIdModel
                {
                    id = 2,
                    name = "Edit operative details"

                });
            }
            // Enrolment needs a positive UserEnrolment and IsSingleUserMode exactly 0.
            // UserEnrolment 1 with IsSingleUserMode 1 hides the entry.
            if (AppSettingsRepository.GetInstance().UserEnrolment > 0 && AppSettingsRepository.GetInstance().IsSingleUserMode == 0)
            {
                group1.Add(new NameIdModel
                {
                    id = 3,
                    name = "Enrol new operative"
                });
            }
            group1.Heading = "";

            // The rebuild entry only appears when the device reports a fingerprint sensor.
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                group2.Add(new NameIdModel
                {
                    id = 4,
                    name = "Rebuild fingerprint sensor templates"
                });
            }

            group2.Add(new NameIdModel
            {
                id = 6,
                name = "Upload device log files"

            });
            group2.Add(new NameIdModel
            {
                id = 7,
                name = "Upload device database"
            });

            group1.Heading = "";


            GroupedAdminOptionsModel.Add(group1);
            GroupedAdminOptionsModel.Add(group2);
        }

        /// <summary>
        /// The fifth tap (count 5) appends a third group with ids 8 and 9. Taps after that pass the
        /// count check but fail the flag check, so nothing is added again.
        /// </summary>
        private void LayoutClicked()
        {
            easterEggTaps++;

            if (easterEggTaps >= 5 && !_areExtraAdminOptionsShown)
            {
                var group3 = new GroupedAdminOptionsModel();

                group3.Add(new NameIdModel
                {
                    id = 8,
                    name = "Change database"
                });

                group3.Add(new NameIdModel
                {
                    id = 9,
                    name = "Reset database"
                });

                group3.Heading = "";

                GroupedAdminOptionsModel.Add(group3);

                _areExtraAdminOptionsShown = true;
            }
        }

        /// <summary>
        /// Only brings the list back. It does not touch the busy flag, so a running task still
        /// blocks taps.
        /// </summary>
        private void CloseClicked()
        {
            IsListVisible = true;
        }

        /// <summary>
        /// While busy, taps only raise an alert that is not awaited. Ids with no case, such as 5,
        /// do nothing.
        /// </summary>
        private void AdminOptionsListItemTapped(NameIdModel AdminOptionsModel)
        {
            if (!IsOneProcessRunning)
            {
                switch (AdminOptionsModel.id)
                {
                    case 1:
                        ChangeProject();
                        break;
                    case 2:
                        GoToEditDetailsFlow();
                        break;
                    case 3:
                        GoToEnrolmentFlow();
                        break;
                    case 4:
                        RebuildFPSensor();
                        break;
                    case 6:
                        UploadLogs();
                        break;
                    case 7:
                        UploadDB();
                        break;
                    case 8:
                        ChangeWS();
                        break;
                    case 9:
                        ResetApp();
                        break;
                }
            }
            else {
                _pageDialogService.DisplayAlertAsync("Alert", "One task in process. Please wait.", "Ok");
            }
        }

        /// <summary>
        /// Returns to the root page only when no task is running. Otherwise it alerts and stays on
        /// this page.
        /// </summary>
        public override async void CancelYesClicked()
        {
            if (!IsOneProcessRunning)
                await _navigationService.GoBackToRootAsync();
            else
                await _pageDialogService.DisplayAlertAsync("Alert", "One task in process. Please wait.", "Ok");
        }


        private async void ChangeWS()
        {
            LocalPropertiesStorage.WriteInLocalLog("Admin option selected: change device database");
            await _navigationService.NavigateAsync("ChangeServerPage");
        }

        /// <summary>
        /// Asks for confirmation first, and "No" leaves everything unchanged.
        /// ClearDataAndRestartApp is called without await, so the flag and Status are cleared as
        /// soon as it returns.
        /// </summary>
        private async void ResetApp()
        {
            LocalPropertiesStorage.WriteInLocalLog("Admin option selected: reset device database");
            bool result = await _pageDialogService.DisplayAlertAsync("Alert", "Do you want to reset database?", "Yes", "No");
            if (result)
            {
                IsListVisible = false;
                IsOneProcessRunning = true;
                Status = "Cleaning local database";
                ServerType serverType = WebServerSettings.GetServerType();
                ResetDatabaseHelper resetDataService = new ResetDatabaseHelper();
                // Passes the server type read just before, with true as the second argument.
                resetDataService.ClearDataAndRestartApp(serverType, true);
                IsOneProcessRunning = false;
                Status = "";
            }
        }

        /// <summary>
        /// Status shows a progress message until the helper invokes the callback. The busy flag
        /// stays set until then, and the list stays hidden until the user closes the status view.
        /// </summary>
        private void UploadDB()
        {
            LocalPropertiesStorage.WriteInLocalLog("Admin option selected: upload device database");
            IsListVisible = false;
            IsOneProcessRunning = true;
            Status = "DB file uploading in process...";
            _uploadDataHelper.UploadDB((uploadState, message) =>
            {
                // UploadState.Success shows the green check. Every other state shows the red
                // cross, with the helper's message as the status text.
                ImageName = uploadState == UploadState.Success ? "check_green_icon.png" : "cross_red_icon.png";
                Status = message;
                IsOneProcessRunning = false;
            });
        }

        /// <summary>
        /// Same pattern as UploadDB, with the log upload helper and its own progress text.
        /// </summary>
        private void UploadLogs()
        {
            LocalPropertiesStorage.WriteInLocalLog("Admin option selected: upload device logs");
            IsListVisible = false;
            IsOneProcessRunning = true;
            Status = "Log file uploading in process...";
            _uploadDataHelper.UploadLogs((uploadState, message) =>
            {
                ImageName = uploadState == UploadState.Success ? "check_green_icon.png" : "cross_red_icon.png";
                Status = message;
                IsOneProcessRunning = false;
            });

        }

        private void ChangeProject()
        {
            LocalPropertiesStorage.WriteInLocalLog("Admin option selected: change device project");
            // The navigation call is not awaited, so this method returns before the page change
            // finishes.
            _navigationService.NavigateAsync("ChangeProjectPage");
        }

        /// <summary>
        /// Two guards run before the enrol flow starts. A sync in progress shows an icon dialog,
        /// and facial recognition on an offline device shows an alert. Only when both pass is the
        /// flow set to Enrol and the enrolment repository reset, so SearchOperativePage starts from
        /// cleared enrolment state.
        /// </summary>
        private void GoToEnrolmentFlow()
        {
            if (LocalPropertiesStorage.GetIsSyncRunning())
            {
                _dynamicAlert.ShowIconDialog("Sync In Progress",
                    "Data sync in progress... please wait for sync to complete.",
                    IconType.OrangeExclamation,
                    false,
                    5,
                    "OK",
                    "");
                return;
            }

            if (AppSettingsRepository.GetInstance().IsFacialRecognition && !DeviceInfoHelper.GetInstance.IsDeviceConnected)
            {
                _pageDialogService.DisplayAlertAsync("Alert", "This device is currently offline. To enrol using Facial Recognition please ensure the device is online", "OK");
                return;
            }

            AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.Enrol;
            UserEnrolmentRepository.GetInstance().Reset();
            _navigationService.NavigateAsync("SearchOperativePage");
        }

        private void GoToEditDetailsFlow()
        {
            _navigationService.NavigateAsync("SelectOperativeToEditPage");
        }

        /// <summary>
        /// Unlike the uploads, this sets no starting Status. This view model is passed in, and its
        /// sync callbacks can update Status and clear the busy flag. The completion callback also
        /// sets the result icon and message.
        /// </summary>
        private void RebuildFPSensor()
        {
            LocalPropertiesStorage.WriteInLocalLog("Admin option selected: rebuild fingerprint sensor");
            IsListVisible = false;
            IsOneProcessRunning = true;
            _adminCommandsHelper.RebuildFingerprintSensor(this, (isSuccess, message) =>
            {
                ImageName = isSuccess ? "check_green_icon.png" : "cross_red_icon.png";

                Status = message;
                IsOneProcessRunning = false;
            });
        }

        #endregion

        /// <summary>
        /// Only the text is shown. The numeric progress and the isProgress flag are ignored.
        /// </summary>
        public void SyncProgressCallback(string progressString, float progress, bool isProgress)
        {
            Status = progressString;
        }

        /// <summary>
        /// Clears the busy flag so taps and back navigation work again. List visibility is left
        /// unchanged.
        /// </summary>
        public void SyncCompletedCallback()
        {
            IsOneProcessRunning = false;
        }

        /// <summary>
        /// The error status is ignored. Only the busy flag is cleared, and Status keeps its last
        /// progress text.
        /// </summary>
        public void SyncErrorCallback(SyncResultStatus syncResultState)
        {
            IsOneProcessRunning = false;
        }
    }
}
