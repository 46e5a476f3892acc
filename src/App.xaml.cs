/*
 * Starts the Prism and Xamarin.Forms application and holds state that is static and so shared
 * across the process. Prism calls RegisterTypes first, which fills the Unity container with
 * services and then with page and view-model pairs. Only after that does it call OnInitialized,
 * which sets default settings, logs device details, clears the sync flag and navigates to
 * FirstSyncPage. IsAppInForground is kept in step by the OnStart, OnSleep and OnResume lifecycle
 * overrides. StartAppFromFirstPage and GotoErrorPage let other code restart navigation or show an
 * error through the same navigation service.
 */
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

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace Syrovex
{
    public partial class App : PrismApplication
    {
        #region Props & Fields
        /// <summary>
        /// These are static, so each holds one value per process that any code can read or set
        /// through App; nothing in this class assigns the database, signal, battery or push-token
        /// values.
        /// </summary>
        public static string DatabasePath { get; set; }
        public static string DatabaseEncrptionKey { get; set; }
        public static string CellPhoneSignalStrength { get; set; }
        public static int WifiSignalStrength { get; set; }
        public static int BatteryChargedLevel { get; set; }
        /// <summary>
        /// OnStart and OnResume set this to true and OnSleep sets it to false, so it reflects the
        /// last lifecycle event delivered. It is false until OnStart runs.
        /// </summary>
        public static bool IsAppInForground { get; set; }
        public static string PushToken { get; set; }
        #endregion Props & Fields

        #region Contructors
        /// <summary>
        /// The optional initializer lets a platform project register its own types before the
        /// shared RegisterTypes runs; with null, no platform registrations are made.
        /// </summary>
        public App(IPlatformInitializer initializer = null) : base(initializer) { }

        /// <summary>
        /// Prism calls this after RegisterTypes, so NavigationService and every registered page can
        /// be used here. Because the method is async void, its caller does not wait for the final
        /// navigation.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loads the App XAML, including any resources it defines, before the later steps that
            // might use them.
            InitializeComponent();

            // Runs before the first navigation, so whatever it sets is already in place when
            // FirstSyncPage's view model starts.
            AppSettingsRepository.GetInstance().SetDefault();
            // Writes one local-log line each for the app version and build, OS version,
            // manufacturer and model on every launch. Entries written later can then be tied to
            // the build and device that produced them.
            LocalPropertiesStorage.WriteInLocalLog($"App started v{DeviceInfoHelper.GetInstance.AppVersionNo} ({DeviceInfoHelper.GetInstance.AppBuildNo})");
            LocalPropertiesStorage.WriteInLocalLog($"OS Version: {DeviceInfoHelper.GetInstance.DeviceOSVersion}");
            LocalPropertiesStorage.WriteInLocalLog($"Device Manufacturer: {DeviceInfoHelper.GetInstance.DeviceManufacturer}");
            LocalPropertiesStorage.WriteInLocalLog($"Device Model: {DeviceInfoHelper.GetInstance.DeviceModel}");

            // Stores the sync-running flag as false on each launch, so the new session starts with
            // no sync recorded as in progress, whatever value was saved before.
            LocalPropertiesStorage.SaveIsSyncRunning(false);

            // The navigation key is the class name, because the RegisterForNavigation overload
            // without a name registers each page under its type name; nameof keeps the two in step
            // if the class is renamed.
            await NavigationService.NavigateAsync($"{nameof(FirstSyncPage)}");
        }
        #endregion Contructors

        #region Methods
        /// <summary>
        /// Prism calls this once during start-up, after any platform initializer and before
        /// OnInitialized. Nothing is resolved here; both halves only register types.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            RegisterServices(containerRegistry);
            RegisterForNavigation(containerRegistry);
        }

        private void RegisterServices(IContainerRegistry containerRegistry)
        {
            // Replaces Prism's plain navigation service with the popup-aware one from
            // Prism.Plugin.Popups, so NavigateAsync can also open popup pages such as
            // QualificationPopupView.
            containerRegistry.RegisterPopupNavigationService<NavigationService>();
            
            // Each factory returns the class's own static instance, so code that calls GetInstance
            // directly and code that has the type injected share one object.
            containerRegistry.RegisterSingleton<DatabaseManager>(x => DatabaseManager.GetInstance());
            containerRegistry.RegisterSingleton<SignInSignOutRepository>(x => SignInSignOutRepository.GetInstance());
            containerRegistry.RegisterSingleton<AppSettingsRepository>(x => AppSettingsRepository.GetInstance());
            containerRegistry.RegisterSingleton<DeviceInfoHelper>(x => DeviceInfoHelper.GetInstance);
            // For these interface-to-class singletons, the container builds each one on first
            // request and returns that same instance afterwards, so any state it keeps is shared
            // by every view model that receives it.
            containerRegistry.RegisterSingleton<IAppSettingsService, AppSettingsService>();
            containerRegistry.RegisterSingleton<IDynamicAlertService, DynamicAlertService>();
            containerRegistry.RegisterSingleton<IFacialRecognitionService, FacialRecognitionService>();
            containerRegistry.RegisterSingleton<IFaceDetectionService, FaceDetectionService>();
            containerRegistry.RegisterSingleton<IFaceRecognitionSignInOutService, FaceRecognitionSignInOutService>();
            containerRegistry.RegisterSingleton<IConsoleLogger, ConsoleLogger>();
            containerRegistry.RegisterSingleton<ISignInSignOutService, SignInSignOutService>();
            containerRegistry.RegisterSingleton<IDataService, DataService>();
            containerRegistry.RegisterSingleton<ILocalStorageService, LocalStorageService>();
            containerRegistry.RegisterSingleton<IModelMapper, ModelMapper>();
            containerRegistry.RegisterSingleton<ICommonService, CommonService>();
        }

        private void RegisterForNavigation(IContainerRegistry containerRegistry)
        {
            // Registered without a view model so that a NavigationPage segment can appear in
            // navigation URIs.
            containerRegistry.RegisterForNavigation<NavigationPage>();

            // Each call maps a page to its view model and registers it under the page's class
            // name, which is the string NavigateAsync expects; GotoErrorPage, for example, uses
            // "ErrorMessagePage".
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();

            containerRegistry.RegisterForNavigation<Views.VerifyCscs.CscsVerifyPage, CscsVerifyPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.CscsDualAuth.CscsDualAuthPage, CscsDualAuthPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.FingerprintSignInOut.FingerprintSignInOutPage, FingerprintSignInOutPageViewModel>();
            containerRegistry.RegisterForNavigation<QualificationPopupView,QualificationPopupViewModel>();
            containerRegistry.RegisterForNavigation<Views.HealthSafety.HealthAndSafetyPage,HealthAndSafetyPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Identification.IdentificationPage,IdentificationPageViewModel>();

            //Popups
            containerRegistry.RegisterForNavigation<QualificationPopupView, QualificationPopupViewModel>();

            containerRegistry.RegisterForNavigation<SignInOutPage, SignInOutPageViewModel>();
            containerRegistry.RegisterForNavigation<PinNumberInputPage, PinNumberInputPageViewModel>();
            // Views and view models from other namespaces are fully qualified, but the key is
            // still the bare class name, so page class names must stay unique across namespaces.
            containerRegistry.RegisterForNavigation<UnidentifiedFingerprintPage, ViewModels.UserEnrollment.UnidentifiedFingerprintPageViewModel>();
            containerRegistry.RegisterForNavigation<FaceRecognitionSignInOutPage, FaceRecognitionSignInOutPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.ProjectSignInOut.ProjectSignInOutPage, ProjectSignInOutPageViewModel>();
            containerRegistry.RegisterForNavigation<DataProtectionStatementPage, DataProtectionStatementPageViewModel>();
            containerRegistry.RegisterForNavigation<PPEPage, PPEPageViewModel>();
            containerRegistry.RegisterForNavigation<CarbonCapturePage, CarbonCapturePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.WorkBreakStructure.WorkBreakStructurePage, WorkBreakStructurePageViewModel>();
            containerRegistry.RegisterForNavigation<LabourTrackingPage, LabourTrackingPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.InOutFinish.SignInOutCameraPage, SignInOutCameraPageViewModel>();
            containerRegistry.RegisterForNavigation<SigninDetailPage, SigninDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<FirstSyncPage, FirstSyncPageViewModel>();
            containerRegistry.RegisterForNavigation<ErrorMessagePage, ErrorMessagePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.RegisterDevice.DeviceRegistrationPage, DeviceRegistrationPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Home.HomePage, HomePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.OnSite.OnSitePage, OnSitePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Sync.SyncPage, SyncPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.DeviceInfo.DeviceInfoPage, DeviceInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Setting.SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<SyncDescriptionPage, SyncDescriptionPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceLogsPage, DeviceLogsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Evacuation.EvacuationTypePage, ViewModels.Evacuation.EvacuationTypePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Evacuation.EvacuationUserListPage, ViewModels.Evacuation.EvacuationUserListPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Evacuation.EvacuationAllUserListPage, ViewModels.Evacuation.EvacuationAllUserListPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Evacuation.UserSignaturePage, ViewModels.Evacuation.UserSignaturePageViewModel>();
            containerRegistry.RegisterForNavigation<FPUserVerifyPage, FPUserVerifyPageViewModel>();
            containerRegistry.RegisterForNavigation<ManualUserSearchPage, ManualUserSearchPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.ReportFailedSignInOut.ReportFailedSignInOutPage, ReportFailedSignInOutPageViewModel>();
            containerRegistry.RegisterForNavigation<AdminOptionsPage, AdminOptionsPageViewModel>();
            containerRegistry.RegisterForNavigation<ChangeProjectPage, ChangeProjectPageViewModel>();
            containerRegistry.RegisterForNavigation<ChangeServerPage, ChangeServerPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.SearchOperative.SearchOperativePage, ViewModels.UserEnrollment.SearchOperativePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.AddNewOperativePage, ViewModels.UserEnrollment.AddNewOperativePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.ContractorSearchPage, ViewModels.UserEnrollment.ContractorSearchPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.OperativeTypePage, ViewModels.UserEnrollment.OperativeTypePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.TradeTypePage, ViewModels.UserEnrollment.TradeTypePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.FingerprintCaptureGuidePage, ViewModels.UserEnrollment.FingerprintCaptureGuidePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.FingerSelectionPage, ViewModels.UserEnrollment.FingerSelectionPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.FingerprintCapturePage, ViewModels.UserEnrollment.FingerprintCapturePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.FaceTemplatePage, ViewModels.UserEnrollment.FaceTemplatePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.PhotoCapture.PhotoCapturePage, ViewModels.UserEnrollment.PhotoCapturePageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.OperativeCSCSCard.OperativeCSCSCardPage, ViewModels.UserEnrollment.OperativeCSCSCardPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.UserEnrollment.MifareScanPage, ViewModels.UserEnrollment.MifareScanPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.EditOperativeDetails.SelectOperativeToEditPage, ViewModels.EditOperativeDetails.SelectOperativeToEditPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.EditOperativeDetails.OptionsToEditPage, ViewModels.EditOperativeDetails.OptionsToEditPageViewModel>();
        }

        /// <summary>
        /// Shows a one-button alert on whichever page is the application's MainPage, so MainPage
        /// must already be set by a completed navigation. The returned Task completes when the user
        /// taps Ok.
        /// </summary>
        public Task AppDisplayAlert(string message)
        {
            return Current.MainPage.DisplayAlert("Alert", message, "Ok");
        }

        /// <summary>
        /// Navigates to FirstSyncPage again without repeating the settings, logging and sync-flag
        /// steps that OnInitialized runs before its own navigation.
        /// </summary>
        public Task StartAppFromFirstPage()
        {
            return NavigationService.NavigateAsync($"{nameof(FirstSyncPage)}");
        }

        public Task GotoErrorPage(string error)
        {
            // The error text is passed under the key "tag", so the receiving view model must read
            // that same key from its navigation parameters.
            NavigationParameters param = new NavigationParameters()
            {
                { "tag", error }
            };

            return NavigationService.NavigateAsync("ErrorMessagePage", param);
        }
        #endregion Methods

        #region Overrides
        /// <summary>
        /// Marks the app as foregrounded and starts App Center analytics, crash reporting and
        /// distribution. The secret is given with the "android=" prefix that App Center uses for
        /// per-platform secrets.
        /// </summary>
        protected override void OnStart()
        {
            // Any exception from App Center start-up is logged and not rethrown, so the app keeps
            // running without telemetry.
            try
            {
                IsAppInForground = true;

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
                // Prism's base handling runs first and the flag and log line follow; an exception
                // at any of these steps is logged rather than allowed to escape the lifecycle
                // callback.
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
                // This mirrors OnSleep: the base runs first, then the flag goes back to true, with
                // any exception logged and not rethrown.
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
