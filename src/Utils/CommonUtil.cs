using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Syrovex.Core;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Helper;
using Syrovex.Services;
using Xamarin.Forms;
using XF.UniversalSDKPlugin;

namespace Syrovex.Utils
{
    /// <summary>
    /// Static helpers shared by view models, converters and the database layer: the sign-in step
    /// decisions, enrolment start, config strings, images, lists and device log rows.
    /// </summary>
    public static class CommonUtil
    {
        // The location and client of this visit: a project chosen for it wins over the device's.
        private static int LocationId => SignInSignOutRepository.GetInstance().LocationOverride ?? AppSettingsRepository.GetInstance().LocationDetails.location_id;
        private static int ClientId => SignInSignOutRepository.GetInstance().ClientIdOverride ?? AppSettingsRepository.GetInstance().LocationDetails.client_id;

        #region Sign-in steps
        /// <summary>
        /// Goes on with the sign-in steps after the project choice or the admin PIN: data
        /// protection, health and safety, PPE, then the camera step. In a flow started on the face
        /// recognition page only the camera step (going back there) is left.
        /// </summary>
        public static async void SigninNextPage(INavigationService navigationService)
        {
            var database = DatabaseManager.GetInstance();
            var settings = AppSettingsRepository.GetInstance();
            if (!Constants.IsFaceTemplateHomePage)
            {
                if (await IsDataProtectionPageVisible(database))
                {
                    await navigationService.NavigateAsync("DataProtectionStatementPage");
                    return;
                }
                if (await IsHSPageVisible(database) || settings.ShouldConfirmHealthAndSafety)
                {
                    await navigationService.NavigateAsync("HealthAndSafetyPage");
                    return;
                }
                if (await IsPPEPageVisible(database) || settings.ShouldConfirmPPE)
                {
                    await navigationService.NavigateAsync("PPEPage");
                    return;
                }
            }
            GoToCameraSignInPage(navigationService);
        }

        /// <summary>
        /// The same choice as NavigationServiceExtensions.GoToCameraSignInPage for callers that
        /// only hold a navigation service: back to the face recognition page that started the
        /// flow, else BREEAM, WBS type, zones, facial recognition, then the camera.
        /// </summary>
        public static async void GoToCameraSignInPage(INavigationService navigationService)
        {
            var settings = AppSettingsRepository.GetInstance();
            if (Constants.IsFaceTemplateHomePage)
            {
                Constants.IsFaceTemplateHomePage = false;
                // The face page completes the sign in when it sees the page it comes back from.
                var parameters = new NavigationParameters();
                parameters.Add("NavigatedFromPage", (navigationService as IPageAware)?.Page?.GetType().Name);
                await navigationService.GoBackAsync(parameters);
                return;
            }

            var direction = SignInSignOutRepository.GetInstance().IsSignInItem ? "?Page=Sign in" : "?Page=Sign out";
            string page = "SignInOutCameraPage" + direction;
            if (settings.LocationDetails.use_BREEAM.Equals(1))
                page = "CarbonCapturePage" + direction;
            else if (settings.CaptureWBSType.Equals((int)CaptureWBSType.AtSignIn))
                page = "WorkBreakStructurePage?Page=Sign in";
            else if (settings.CaptureWBS.Equals((int)CaptureWBS.AtSignIn) && (await DatabaseManager.GetInstance().GetAllLocationZones()).Any())
                page = "LabourTrackingPage?Page=Sign in";
            else if (settings.IsFacialRecognition)
                page = "FaceRecognitionSignInOutPage";
            await navigationService.NavigateAsync(page);
        }

        /// <summary>
        /// Shown when the client has a statement and the operative has not accepted it here yet.
        /// </summary>
        public static async Task<bool> IsDataProtectionPageVisible(DatabaseManager database)
        {
            return !string.IsNullOrEmpty(await database.GetDataProtectionText())
                && !await database.IsDataProtectionAccepted(LocationId, SignInSignOutRepository.GetInstance().UserID);
        }

        /// <summary>
        /// Shown when the location has a notice and the operative has not been inducted here yet.
        /// </summary>
        public static async Task<bool> IsHSPageVisible(DatabaseManager database)
        {
            return !string.IsNullOrEmpty(await database.GetHealthAndSafetyText(LocationId, ClientId))
                && !await database.IsHealthAndSafetyAccepted(LocationId, SignInSignOutRepository.GetInstance().UserID);
        }

        /// <summary>
        /// Shown when the location lists PPE and the operative has not confirmed it here, has not
        /// chosen every mandatory item, or must confirm daily and has not signed in today.
        /// </summary>
        public static async Task<bool> IsPPEPageVisible(DatabaseManager database)
        {
            var ppeList = await database.GetLocationPPEList(LocationId, ClientId);
            if (ppeList == null || ppeList.Count == 0)
                return false;

            int userId = SignInSignOutRepository.GetInstance().UserID;
            return !await database.IsPPEFoundInUserLocation(LocationId, userId)
                || !await database.IsAllMandatePPESeleced(LocationId, userId)
                || (AppSettingsRepository.GetInstance().IsConfirmPPEDaily && !await database.IsUserSignedInToday(userId));
        }

        /// <summary>
        /// True, after telling the operative, when the online induction for the project is
        /// rejected, or pending while pending operatives are not allowed.
        /// </summary>
        public static async Task<bool> FailedOnlineInductionCheck(IPageDialogService pageDialogService, int? state)
        {
            string message = null;
            if (state == (int)OnlineInductionState.Pending && !AppSettingsRepository.GetInstance().IsAllowPendingOliUser)
                message = "Online induction pending for this project. Please contact your site administrator.";
            else if (state == (int)OnlineInductionState.Rejected)
                message = "Online induction rejected for this project. Please contact your site administrator.";

            if (message == null)
                return false;
            await pageDialogService.DisplayAlertAsync("Alert", message, "OK");
            return true;
        }
        #endregion

        #region Enrolment
        /// <summary>
        /// Starts enrolment from outside the admin menu, behind the admin PIN. Returns false, after
        /// telling why, when enrolment is off on this device, a sync runs, or facial recognition
        /// is on while offline; the caller keeps its card only on true.
        /// </summary>
        public static bool GoToEnrolment(INavigationService navigationService, IPageDialogService pageDialogService, IDynamicAlertService dynamicAlert)
        {
            var settings = AppSettingsRepository.GetInstance();
            if (settings.UserEnrolment == 0 || settings.IsSingleUserMode != (int)DonSingleUserMode.Unknown)
            {
                pageDialogService.DisplayAlertAsync("Alert", "Enrolment is not enabled on this device. Please see site administrator.", "OK");
                return false;
            }
            if (LocalPropertiesStorage.GetIsSyncRunning())
            {
                if (dynamicAlert != null)
                    dynamicAlert.ShowIconDialog("Sync In Progress", "Data sync in progress... please wait for sync to complete.", IconType.OrangeExclamation, settings.IsFacialRecognition);
                else
                    pageDialogService.DisplayAlertAsync("Sync In Progress", "Data sync in progress... please wait for sync to complete.", "OK");
                return false;
            }
            if (settings.IsFacialRecognition && !DeviceInfoHelper.GetInstance.IsDeviceConnected)
            {
                pageDialogService.DisplayAlertAsync("Alert", "This device is currently offline. To enrol using Facial Recognition please ensure the device is online", "OK");
                return false;
            }

            settings.CurrentFlowProcess = TypeOfFlow.Enrol;
            UserEnrolmentRepository.GetInstance().Reset();
            navigationService.NavigateAsync("PinNumberInputPage?Page=Enrol");
            return true;
        }

        /// <summary>
        /// Enrolment offered after a failed identification; the result is only logged.
        /// </summary>
        public static bool GoToEnrolment(INavigationService navigationService, IPageDialogService pageDialogService, FaceMatchResult faceMatchResult)
        {
            LocalPropertiesStorage.WriteInLocalLog("Enrolment after failed identification, face match: " + faceMatchResult);
            return GoToEnrolment(navigationService, pageDialogService, (IDynamicAlertService)null);
        }
        #endregion

        #region Config strings
        /// <summary>
        /// "fd=1;pv=0" to {fd:1, pv:0}. With a key twice the first wins, so global settings, which
        /// come first, beat the device's own; items without one "=" are skipped.
        /// </summary>
        public static Dictionary<string, string> ConfigStringToDictionary(string config)
        {
            var keyValues = new Dictionary<string, string>();
            foreach (string item in (config ?? "").Split(';'))
            {
                string[] keyValue = item.Split('=');
                if (keyValue.Length == 2 && !keyValues.ContainsKey(keyValue[0]))
                    keyValues.Add(keyValue[0], keyValue[1]);
            }
            return keyValues;
        }

        public static string DictionaryToConfigString(Dictionary<string, string> keyValues)
        {
            return string.Join(";", keyValues.Select(x => x.Key + "=" + x.Value));
        }
        #endregion

        #region Images
        /// <summary>
        /// Scaling and re-encoding are done by the platform's IDeviceInfoService.
        /// </summary>
        public static byte[] ResizeImage(byte[] image, int width, int height, int quality)
        {
            return image == null ? null : DependencyService.Get<IDeviceInfoService>().ResizeImg(image, width, height, quality);
        }

        /// <summary>
        /// The platform's thumbnail of a photo, for lists.
        /// </summary>
        public static byte[] GetSmallSizeImage(byte[] image)
        {
            return image == null ? null : DependencyService.Get<IDeviceInfoService>().ResizeImage(image);
        }

        public static async Task<byte[]> ImageStreamToByte(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }
        #endregion

        #region Lists
        /// <summary>
        /// The first mid items go to first, the rest to second.
        /// </summary>
        public static void DivideList<T>(IList<T> list, out List<T> first, out List<T> second, int mid)
        {
            first = list.Take(mid).ToList();
            second = list.Skip(mid).ToList();
        }

        /// <summary>
        /// Two halves; with an odd count the first holds one more.
        /// </summary>
        public static void DivideEqualList<T>(List<T> list, out List<T> first, out List<T> second)
        {
            DivideList(list, out first, out second, (list.Count + 1) / 2);
        }
        #endregion

        #region Device data
        /// <summary>
        /// Reloads the device settings and location details from the local database, e.g. after
        /// a sync; a null device is read from the database.
        /// </summary>
        public static async Task UpdateRepository(DeviceModel deviceModel = null)
        {
            var database = DatabaseManager.GetInstance();
            await database.SetDeviceSettingsToRepository(deviceModel);
            await database.SetLocationDetails();
        }

        /// <summary>
        /// Takes the current GPS position, which the server calls then report.
        /// </summary>
        public static void UpdateDeviceInfo()
        {
            var geoLocation = DependencyService.Get<IGeoLocationService>();
            if (geoLocation != null && geoLocation.IsLocationOn())
            {
                AppSettingsRepository.GetInstance().CurrLatitude = geoLocation.GetLatitude();
                AppSettingsRepository.GetInstance().CurrLongitude = geoLocation.GetLongitude();
            }
        }

        /// <summary>
        /// Adds a row to tblDeviceLogs (type 1 info, 2 warning) for the next sync to send.
        /// </summary>
        public static async Task<bool> UpdateDeviceLogesTable(int logTypeId, string shortDescription, string fullDescription)
        {
            bool isInserted = await DatabaseManager.GetInstance().InsertToDeviceLogs(LocalPropertiesStorage.GetDeviceId(), shortDescription, fullDescription, logTypeId);
            if (isInserted)
                LocalPropertiesStorage.SaveIsDBHasChanges(true);
            return isInserted;
        }

        /// <summary>
        /// Stores the time log export as info rows, in pieces that fit the 128-character full
        /// description. True when every piece was stored.
        /// </summary>
        public static async Task<bool> UpdateTimeLogsToDeviceLogesTable(string shortDescription, string csv)
        {
            bool isStored = true;
            for (int i = 0; i < csv.Length; i += 128)
            {
                isStored &= await UpdateDeviceLogesTable(1, shortDescription, csv.Substring(i, Math.Min(128, csv.Length - i)));
            }
            return isStored;
        }
        #endregion

        #region Text
        /// <summary>
        /// "live" gives "Live".
        /// </summary>
        public static string CapitalizeWord(string word)
        {
            return string.IsNullOrEmpty(word) ? word : char.ToUpper(word[0]) + word.Substring(1).ToLower();
        }

        /// <summary>
        /// Each word capitalised, e.g. "JOHN SMITH" or "john smith" gives "John Smith".
        /// </summary>
        public static string GetCaptilizedName(string name)
        {
            return string.IsNullOrEmpty(name) ? name : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name.Trim().ToLower());
        }

        public static bool IsHasOnlyNumeric(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }

        /// <summary>
        /// The label and value of the operative's company line, as the operative details setting
        /// chooses them.
        /// </summary>
        public static void GetCompanyNameAndValue(out string companyText, out string companyValue)
        {
            switch (AppSettingsRepository.GetInstance().OperativeDetails)
            {
                case (int)OperativeConstants.Supplier: companyText = "Company"; break;
                case (int)OperativeConstants.Trade: companyText = "Trade"; break;
                case (int)OperativeConstants.Department: companyText = "Department"; break;
                default: companyText = ""; break;
            }
            companyValue = SignInSignOutRepository.GetInstance().CompanyName;
        }

        /// <summary>
        /// Today's file name for the kind, e.g. "12_20260305.txt" for device 12's log.
        /// </summary>
        public static string GetTodayFileName(FileNameEnumeration fileName)
        {
            string prefix = LocalPropertiesStorage.GetDeviceId() + "_";
            string today = AppDateTime.GetCurrentDateTimeString("yyyyMMdd");
            switch (fileName)
            {
                case FileNameEnumeration.LogZipFile: return prefix + "Logs_" + today + ".zip";
                case FileNameEnumeration.DBZipFile: return prefix + "DB_" + today + ".zip";
                default: return prefix + today + ".txt";
            }
        }

        /// <summary>
        /// The value of the named public property, or null when there is none.
        /// </summary>
        public static object GetPropValue(object src, string propertyName)
        {
            return src.GetType().GetProperty(propertyName)?.GetValue(src, null);
        }

        /// <summary>
        /// 32 hex digits in the 8-4-4-4-12 groups of a GUID; other text is returned as it is.
        /// </summary>
        public static string GetHyphenSeparatedHexGuid(this string hexGuid)
        {
            if (hexGuid == null || hexGuid.Length != 32)
                return hexGuid;
            return string.Join("-", hexGuid.Substring(0, 8), hexGuid.Substring(8, 4), hexGuid.Substring(12, 4), hexGuid.Substring(16, 4), hexGuid.Substring(20));
        }
        #endregion
    }
}
