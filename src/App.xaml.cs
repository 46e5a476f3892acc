using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism;
using Prism.Ioc;
using Syrovex.ViewModels;
using Syrovex.Views;
using Prism.Unity;
using Prism.Navigation;
using Syrovex.Database;
using Syrovex.Utils;
using Syrovex.Services;
using Prism.Plugin.Popups;
using Syrovex.ViewModels.Qualification;
using Syrovex.Views.Qualification;
using System;
using System.Threading.Tasks;
using Syrovex.Helper;

namespace Syrovex
{
    public partial class App : PrismApplication
    {
        #region Props & Fields
        public static string DatabasePath { get; set; }
        public static string DatabaseEncrptionKey { get; set; }
        public static string CellPhoneSignalStrength { get; set; }
        public static int WifiSignalStrength { get; set; }
        public static int BatteryChargedLevel { get; set; }
        /// <summary>
        /// Set true in OnStart and OnResume, and false in OnSleep.
        /// </summary>
        public static bool IsAppInForground { get; set; }
        public static string PushToken { get; set; }
        #endregion Props & Fields

        #region Contructors
        public App(IPlatformInitializer initializer = null) : base(initializer) { }

        /// <summary>
        /// async void: Prism does not await this method, so a failure in the navigation below is
        /// not passed back to any caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            AppSettingsRepository.GetInstance().SetDefault();
            LocalPropertiesStorage.WriteInLocalLog($"App started v{DeviceInfoHelper.GetInstance.AppVersionNo} ({DeviceInfoHelper.GetInstance.AppBuildNo})");
            LocalPropertiesStorage.WriteInLocalLog($"OS Version: {DeviceInfoHelper.GetInstance.DeviceOSVersion}");
            LocalPropertiesStorage.WriteInLocalLog($"Device Manufacturer: {DeviceInfoHelper.GetInstance.DeviceManufacturer}");
            LocalPropertiesStorage.WriteInLocalLog($"Device Model: {DeviceInfoHelper.GetInstance.DeviceModel}");

            // Cleared on every launch so a running-sync flag stored by an earlier run does not
            // carry over into this one.
            LocalPropertiesStorage.SaveIsSyncRunning(false);

            await NavigationService.NavigateAsync($"{nameof(FirstSyncPage)}");
        }
        #endregion Contructors

        #region Methods
        private void RegisterServices(IContainerRegistry containerRegistry)
        {
            // Registers the popup-aware navigation service, so popup views can be opened through
            // the same navigation calls as pages.
            containerRegistry.RegisterPopupNavigationService<NavigationService>();
            
            // The factories hand back the existing instances, so objects resolved from the
            // container and GetInstance() callers share the same object.
            containerRegistry.RegisterSingleton<DatabaseManager>(x => DatabaseManager.GetInstance());
            containerRegistry.RegisterSingleton<SignInSignOutRepository>(x => SignInSignOutRepository.GetInstance());
            containerRegistry.RegisterSingleton<AppSettingsRepository>(x => AppSettingsRepository.GetInstance());
            containerRegistry.RegisterSingleton<DeviceInfoHelper>(x => DeviceInfoHelper.GetInstance);
            containerRegistry.RegisterSingleton<IAppSettingsService, AppSettingsService>();
        }

        private void RegisterForNavigation(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<NavigationPage>();

            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();

            containerRegistry.RegisterForNavigation<Views.VerifyCscs.CscsVerifyPage, CscsVerifyPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.CscsDualAuth.CscsDualAuthPage, CscsDualAuthPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.FingerprintSignInOut.FingerprintSignInOutPage, FingerprintSignInOutPageViewModel>();
            containerRegistry.RegisterForNavigation<QualificationPopupView,QualificationPopupViewModel>();
            containerRegistry.RegisterForNavigation<Views.HealthSafety.HealthAndSafetyPage,HealthAndSafetyPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Identification.IdentificationPage,IdentificationPageViewModel>();

            //Popups
            containerRegistry.RegisterForNavigation<QualificationPopupView, QualificationPopupViewModel>();
        }

        public Task AppDisplayAlert(string message)
        {
            // Needs Current.MainPage to be set, so call this only after a page has been shown.
            return Current.MainPage.DisplayAlert("Alert", message, "Ok");
        }

        public Task StartAppFromFirstPage()
        {
            return NavigationService.NavigateAsync($"{nameof(FirstSyncPage)}");
        }

        public Task GotoErrorPage(string error)
        {
            NavigationParameters param = new NavigationParameters()
            {
                { "tag", error }
            };

            // The page is looked up by this string name, and the error text is passed under the
            // "tag" key.
            return NavigationService.NavigateAsync("ErrorMessagePage", param);
        }
        #endregion Methods

        #region Overrides
        protected override void OnStart()
        {
            try
            {
                IsAppInForground = true;

                // Only an Android secret is given, so App Center starts with a key for that
                // platform alone. Any failure is logged and not rethrown, so start-up carries on.
                Microsoft.AppCenter.AppCenter.Start("android=" + Constants.APP_SECRET,
                       typeof(Microsoft.AppCenter.Analytics.Analytics),
                       typeof(Microsoft.AppCenter.Crashes.Crashes),
                       typeof(Microsoft.AppCenter.Distribute.Distribute));
            }
            catch (Exception e)
            {
                Logging.LogEvent($"ERROR -> App -> OnStart -> {e}");
            }
        }

        protected override void OnSleep()
        {
            try
            {
                // The base call runs first and inside the try, so if it throws, the foreground
                // flag keeps its old value.
                base.OnSleep();
                IsAppInForground = false;

                Logging.LogEvent("X.OnSleep");
            }
            catch (Exception e)
            {
                Logging.LogEvent($"ERROR -> App -> OnSleep -> {e}");
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                IsAppInForground = true;

                Logging.LogEvent("X.OnResume");
            }
            catch (Exception e)
            {
                Logging.LogEvent($"ERROR -> App -> OnResume -> {e}");
            }
        }
        #endregion Overrides
    }
}
