/*
 * Builds label/value rows covering the device, app version, location, sync state, server,
 * fingerprint sensor and configuration settings, and publishes them in InfoList. The load is
 * driven by activation: becoming active subscribes to location change messages and loads the list,
 * and becoming inactive unsubscribes. Each load clears the shared _localInfoList, refills it from
 * device info and then from configuration settings, and replaces InfoList with a new collection
 * built from it. The Android path builds the rows on a background task, then returns to the main
 * thread to publish them and, on tablets, split them into InfoListOne and InfoListTwo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Syrovex.Database;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;


namespace Syrovex.ViewModels
{
    public class DeviceInfoPageViewModel : CommonViewModel
    {
        /// <summary>
        /// Scratch buffer that each load clears and refills; InfoList is then replaced with a copy
        /// of it rather than edited item by item.
        /// </summary>
        private List<DeviceInfoModel> _localInfoList { get; set; }
        public ObservableCollection<DeviceInfoModel> _infoList;
        public ObservableCollection<DeviceInfoModel> InfoList
        {
            get
            {
                return _infoList;
            }

            set
            {
                SetProperty(ref _infoList, value);
            }
        }

        /// <summary>
        /// InfoListOne and InfoListTwo are the two halves of InfoList for tablet layouts, built in
        /// DivideIntoTwoLists.
        /// </summary>
        private ObservableCollection<DeviceInfoModel> _infoListOne;
        public ObservableCollection<DeviceInfoModel> InfoListOne
        {
            get
            {
                return _infoListOne;
            }

            set
            {
                SetProperty(ref _infoListOne, value);
            }
        }

        private ObservableCollection<DeviceInfoModel> _infoListTwo;
        public ObservableCollection<DeviceInfoModel> InfoListTwo
        {
            get
            {
                return _infoListTwo;
            }

            set
            {
                SetProperty(ref _infoListTwo, value);
            }
        }

        public ICommand LoadLogsCommand { get; set; }
        /// <summary>
        /// Resolved through the Xamarin.Forms DependencyService in the constructor; it is used only
        /// to refresh sensor details before an Android load.
        /// </summary>
        IFingerprintSyncService _fingerprintSyncService;

        public DeviceInfoPageViewModel(ILocalLogsService localLogsService, INavigationService navigationService)
        {
            _localLogsServices = localLogsService;
            _navigationService = navigationService;
            _database = DatabaseManager.GetInstance();
            LoadLogsCommand = new DelegateCommand(LoadLogsClicked);
            _localInfoList = new List<DeviceInfoModel>();
            InfoList = new ObservableCollection<DeviceInfoModel>();
            // Loading and the location subscription are tied to activation, so nothing loads until
            // the page is first marked active.
            IsActiveChanged += HandleIsActive;
            _fingerprintSyncService = DependencyService.Get<IFingerprintSyncService>();
        }

        private void HandleIsActive(object sender, EventArgs args)
        {
            // Becoming active subscribes and also loads at once; each later
            // LOCATION_CHANGED_MESSAGE reloads, so the Location row stays current.
            if (IsActive)
            {
                SubscribeForLocationChangedEvent();

                if (Device.RuntimePlatform == Device.iOS)
                {
                    LoadListForIOS();
                }
                else
                {
                    LoadListForAndroid();
                }
            }
            else
            {
                UnSubscribeFromLocationChangedEvent();
            }
        }

        private async void LoadListForIOS()
        {
            // The loading indicator appears only when there is nothing to show yet, so a reload
            // with rows already listed, such as after a location change, refreshes without it.
            if (InfoList == null || InfoList.Count <= 0)
            {
                StartLoading(true);
            }

            _localInfoList.Clear();
            AddMobileInfoToList();
            await AddConfigSettingToListAsync();
            InfoList.Clear();
            // A fresh collection is assigned, so SetProperty reports InfoList as changed as a
            // whole.
            InfoList = new ObservableCollection<DeviceInfoModel>(_localInfoList);
            StartLoading(false);
        }

        private void LoadListForAndroid()
        {
            if (InfoList == null || InfoList.Count <= 0)
            {
                StartLoading(true);
            }

            // The sensor query and list building run off the main thread. The continuation runs
            // whether the task succeeds or fails, then moves to the main thread, where InfoList is
            // replaced.
            _ = System.Threading.Tasks.Task.Run(async () =>
              {
                  // Sensor details are fetched only when a sensor is present and no rebuild is
                  // running.
                  if (LocalPropertiesStorage.GetIsSensorPresent() && !AppSettingsRepository.GetInstance().IsRebuildRunning)
                  {
                      _fingerprintSyncService.GetSensorDetails();
                  }

                  _localInfoList.Clear();
                  AddMobileInfoToList();
                  await AddConfigSettingToListAsync();
              })
             .ContinueWith((antecedent) =>
             {
                 Device.BeginInvokeOnMainThread(() =>
                 {
                     InfoList.Clear();
                     InfoList = new ObservableCollection<DeviceInfoModel>(_localInfoList);
                     // Splitting comes after InfoList is replaced, so the halves reflect the new
                     // rows.
                     DivideIntoTwoLists();
                     StartLoading(false);
                 });
             });
        }

        private void AddMobileInfoToList()
        {
            // Row order here sets display order. Eight rows are always added, and two sensor user
            // counts follow only when a sensor is present. Coordinates are rounded to six
            // decimals; for example, 51.5073509 becomes 51.507351.
            _localInfoList.Add(new DeviceInfoModel("Database Size", DeviceInfoHelper.GetInstance.DatabaseSize + " KB"));
            _localInfoList.Add(new DeviceInfoModel("App Version", DeviceInfoHelper.GetInstance.AppVersionNo + " (" + DeviceInfoHelper.GetInstance.AppBuildNo + ")"));
            _localInfoList.Add(new DeviceInfoModel("Device ID", AppSettingsRepository.GetInstance().DeviceID.ToString()));
            _localInfoList.Add(new DeviceInfoModel("Location", Math.Round(AppSettingsRepository.GetInstance().CurrLatitude, 6).ToString() + "," + Math.Round(AppSettingsRepository.GetInstance().CurrLongitude, 6).ToString()));
            _localInfoList.Add(new DeviceInfoModel("Time Between Sync", AppSettingsRepository.GetInstance().SyncFreq.ToString() + " Mins"));
            _localInfoList.Add(new DeviceInfoModel("Last Successful Sync", LocalPropertiesStorage.GetSavedLastSyncDateTime()));
            _localInfoList.Add(new DeviceInfoModel("Connectivity", DeviceInfoHelper.GetInstance.IsDeviceConnected ? "Online" : "Offline"));
            _localInfoList.Add(new DeviceInfoModel("Server", CommonUtil.CapitalizeWord(WebServerSettings.GetCurrentServerName())));
            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                _localInfoList.Add(new DeviceInfoModel("Sensor Maximum Users", AppSettingsRepository.GetInstance().FPMaxUsers));
                _localInfoList.Add(new DeviceInfoModel("Sensor Current Users", AppSettingsRepository.GetInstance().FPCurrentUsers));
            }            
        }

        private void LoadLogsClicked()
        {
            _navigationService.NavigateAsync("DeviceLogsPage");
        }

        private async void AddConfigSettingToList()
        {
            try
            {
                var configSettings = _database.GetConfigSettingValuePairs();
                if (configSettings != null && configSettings.Count > 0)
                {
                    foreach (var entry in configSettings)
                    {
                        switch (entry.Key.ToLower())
                        {
                            case "pushkittoken":
                                _localInfoList.Add(new DeviceInfoModel(entry.Key, "Yes"));
                                break;
                            default:
                                _localInfoList.Add(new DeviceInfoModel(entry.Key, entry.Value));
                                break;
                        }
                    }
                }
                else
                {
                    configSettings = await _database.GetGlobalConfigSettingValuePairs();
                    foreach (var entry in configSettings)
                    {
                        switch (entry.Key.ToLower())
                        {
                            case "pushkittoken":
                                _localInfoList.Add(new DeviceInfoModel(entry.Key, "Yes"));
                                break;
                            default:
                                _localInfoList.Add(new DeviceInfoModel(entry.Key, entry.Value));
                                break;
                        }
                    }
                }
            }
            catch (IndexOutOfRangeException) { }
            catch (Exception) { }
        }

        private async System.Threading.Tasks.Task AddConfigSettingToListAsync()
        {
            try
            {
                // Uses the device's config pairs when there are any; a null or empty result falls
                // back to the global pairs. A key equal to pushkittoken in any letter case is
                // listed with the value "Yes" instead of its stored value. Any exception ends the
                // loop with no message, keeping the rows already added.
                var configSettings = await _database.GetConfigSettingValuePairsAsync();
                if (configSettings != null && configSettings.Count > 0)
                {
                    foreach (var entry in configSettings)
                    {
                        switch (entry.Key.ToLower())
                        {
                            case "pushkittoken":
                                _localInfoList.Add(new DeviceInfoModel(entry.Key, "Yes"));
                                break;
                            default:
                                _localInfoList.Add(new DeviceInfoModel(entry.Key, entry.Value));
                                break;
                        }
                    }
                }
                else
                {
                    configSettings = await _database.GetGlobalConfigSettingValuePairs();
                    foreach (var entry in configSettings)
                    {
                        switch (entry.Key.ToLower())
                        {
                            case "pushkittoken":
                                _localInfoList.Add(new DeviceInfoModel(entry.Key, "Yes"));
                                break;
                            default:
                                _localInfoList.Add(new DeviceInfoModel(entry.Key, entry.Value));
                                break;
                        }
                    }
                }
            }
            catch (IndexOutOfRangeException) { }
            catch (Exception) { }
        }

        private void DivideIntoTwoLists()
        {
            if (IsTablet)
            {
                // The midpoint rounds .5 away from zero: 11 rows give 5.5, which becomes 6 and is
                // passed to DivideList as the split point. When IsTablet is false, the halves are
                // left unchanged.
                int mid = (int)Math.Round(InfoList.Count / 2.0, MidpointRounding.AwayFromZero);
                CommonUtil.DivideList(InfoList, out List<DeviceInfoModel> first, out List<DeviceInfoModel> second, mid);

                InfoListOne = new ObservableCollection<DeviceInfoModel>(first);
                InfoListTwo = new ObservableCollection<DeviceInfoModel>(second);
            }
        }

        private void SubscribeForLocationChangedEvent()
        {
            // Subscribes with this instance as the subscriber, so the matching Unsubscribe, with
            // the same message type and name, removes it when the page goes inactive.
            MessagingCenter.Subscribe<LocationChangedMessage>(this, "LOCATION_CHANGED_MESSAGE", (message) =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    LoadListForIOS();
                }
                else
                {
                    LoadListForAndroid();
                }
            });
        }

        private void UnSubscribeFromLocationChangedEvent()
        {
            MessagingCenter.Unsubscribe<LocationChangedMessage>(this, "LOCATION_CHANGED_MESSAGE");
        }
    }
}
