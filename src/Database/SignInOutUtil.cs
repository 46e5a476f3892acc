/*
 * Records a worker's sign-in and sign-out in the local database and reports each outcome through
 * the callback given to the constructor. The values to write come from the SignInSignOutRepository
 * passed in, with location, zone and device fallbacks read from the AppSettingsRepository
 * singleton. Sign-in inserts a time log row, reads it back by timestamp and user id to learn its
 * time_id, then attaches geolocation, WBS, photo, BREEAM and acknowledgement records to it.
 * Sign-out finds that row through the repository's LoginDate, stamps the logoff fields and updates
 * the same linked records. A static helper separately stores a failed attempt taken from the
 * ReportFailedSignInOutRepository singleton.
 */
using Syrovex.Database.Tables;
using Syrovex.Events;
using Syrovex.Services;
using Syrovex.Utils;
using System;
using Xamarin.Forms;

namespace Syrovex.Database
{
    /// <summary>
    /// Unless an awaited database call throws, each public entry point ends with one call to
    /// OnSuccess or OnFailure on the callback.
    /// </summary>
    public class SignInOutUtil
    {
        private ISignInOutCallback _signInOutCallback;
        private DatabaseManager _database;
        private IGeoLocationService _geoLocationService;
        /// <summary>
        /// Holds the values for the current sign-in or sign-out; this class only reads it after the
        /// constructor stores it.
        /// </summary>
        SignInSignOutRepository SignInSignOutRepository;

        /// <summary>
        /// Stores the dependencies as given; no argument is checked for null here.
        /// </summary>
        public SignInOutUtil(ISignInOutCallback callback, DatabaseManager database, IGeoLocationService geoLocationService, SignInSignOutRepository signInSignOutRepository)
        {
            this._signInOutCallback = callback;
            this._database = database;
            this._geoLocationService = geoLocationService;
            this.SignInSignOutRepository = signInSignOutRepository;
        }
        /// <summary>
        /// Sign-in entry point. Any negative SupplierID stops it before anything is written, and
        /// the callback gets NOT_FOUND.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateOnSignInTime()
        {
            if (SignInSignOutRepository.SupplierID < 0)
            {
                LocalPropertiesStorage.WriteInLocalLog("Sign in failed because supplierId : -1");
                _signInOutCallback.OnFailure(SignInOutErrorEnum.NOT_FOUND, "Problem obtaining Supplier. Returning to try again.");
                return;
            }

            // The visit purpose update runs before the time log insert, so it stays in place even
            // if the insert then fails.
            if (SignInSignOutRepository.IsUpdateVisitType)
            {
                await _database.UpdateUserByVisitPurpose(SignInSignOutRepository.UserID, SignInSignOutRepository.VisitTypeId);
            }

            var isTimeLogsUpdated = await UpdateTimesTableOnSignIn();

            if (isTimeLogsUpdated == false)
            {
                // The failure message is empty here; the cause is only in the local log written by
                // UpdateTimesTableOnSignIn.
                _signInOutCallback.OnFailure(SignInOutErrorEnum.FAIL_TO_ADD, "");
                return;
            }
            LocalPropertiesStorage.WriteInLocalLog("UpdateOnSignInTime() -> Successfully updated sign in time in the database");
            _signInOutCallback.OnSuccess();
        }

        /// <summary>
        /// Returns false only when the insert fails. If the read-back finds no row, the linked
        /// records are skipped and true is still returned.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateTimesTableOnSignIn()
        {
            // The timestamp has second precision and is also the lookup key for the read-back, so
            // the same string must go into login_date and into GetTimeLogsData.
            string currentDateTime = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss");

            // location_id uses LocationOverride when it has a value, else the device's configured
            // location; for example, a null override with configured location 12 stores 12.
            TimeLogsModel timeLogs = new TimeLogsModel
            {
                is_login_manual_entry = IsManualInOut(),
                location_id = SignInSignOutRepository.LocationOverride ?? AppSettingsRepository.GetInstance().LocationDetails.location_id,
                login_date = currentDateTime,
                visit_type_id = SignInSignOutRepository.VisitTypeId,
                supplier_id = SignInSignOutRepository.SupplierID,
                user_id = SignInSignOutRepository.UserID,
                user_type_id = SignInSignOutRepository.UserTypeId,
                login_device_id = AppSettingsRepository.GetInstance().DeviceID,
                trade_id = SignInSignOutRepository.TradeID,
                location_wbs_id = SignInSignOutRepository.WBSId
            };

            bool isTimeLogSaved = await _database.InsertTimeLog(timeLogs);
            if (isTimeLogSaved == false)
            {
                LocalPropertiesStorage.WriteInLocalLog("Sign in failed because unable to insert timelog");
                return false;
            }

            // InsertTimeLog reports only success, so the new row's time_id is recovered by
            // matching login_date and user_id.
            TimeLogsModel timeLogsRow = await _database.GetTimeLogsData(currentDateTime, SignInSignOutRepository.UserID);
            if (timeLogsRow != null)
            {
                // Coordinates are stored only while location services are on.
                bool isgeoLocation = _geoLocationService.IsLocationOn();
                if (isgeoLocation)
                {
                    // A LoginZoneId above zero is used; 0 or a negative value falls back to the
                    // device's configured zone.
                    int zoneId = SignInSignOutRepository.LoginZoneId > 0 ? SignInSignOutRepository.LoginZoneId : AppSettingsRepository.GetInstance().LocationDetails.zone_id;
                    await _database.InsertTimeLogGeoLocation(_geoLocationService.GetLatitude(), _geoLocationService.GetLongitude(), timeLogsRow.time_id, zoneId);
                }
                if (SignInSignOutRepository.TimeLogsLocationWBSId != null)
                {
                    // The cast runs only after the null check, so a null TimeLogsLocationWBSId
                    // never reaches it.
                    await _database.AddOrUpdateTimeLogGeoLocationWBSTypeId(timeLogsRow.time_id, (int)SignInSignOutRepository.TimeLogsLocationWBSId);
                }
                byte[] userImage = SignInSignOutRepository.SignInOutPhoto;
                // An empty array counts as no photo, so no image row is created. Sign-out can
                // store its logoff photo only on a row made here.
                if (userImage != null && userImage.Length > 0)
                {
                    TimeLogsImagesModel imagesModel = new TimeLogsImagesModel { time_id = timeLogsRow.time_id, login_image = userImage };
                    await _database.InsertData<TimeLogsImagesModel>(imagesModel);
                }
                if (SignInSignOutRepository.breeamTemplateModel != null)
                {
                    await _database.InsertBreeamTimeModel(timeLogsRow.time_id, SignInSignOutRepository.breeamTemplateModel);
                }

                // Uses the same rule as the row's location_id, so the acknowledgement flags go to
                // the location the time log was filed under.
                int locationId = SignInSignOutRepository.LocationOverride ?? AppSettingsRepository.GetInstance().LocationDetails.location_id;

                if (SignInSignOutRepository.IsUpdateDataProtection)
                {
                    await _database.UpdateDataProtectionVisible(locationId, SignInSignOutRepository.UserID);
                    await _database.UpdateDataProtectionVisible(locationId, SignInSignOutRepository.UserID);

                }
                if (SignInSignOutRepository.IsUpdateHealthAndSafety)
                {
                    await _database.UpdateHealthAndSafetyVisible(locationId, SignInSignOutRepository.UserID);
                }
                // PPE choices are replaced, not merged: the user's rows for this location are
                // deleted before SelectedPPEList is inserted.
                if (SignInSignOutRepository.IsUpdateJobSafety)
                {
                    await _database.UpdatePPEJobSafetyVisible(locationId, SignInSignOutRepository.UserID);
                    await _database.DeleteUserPPEDataForUserAndLocation(SignInSignOutRepository.UserID, locationId);
                    await _database.InsertUserPPEData(SignInSignOutRepository.UserID, locationId, SignInSignOutRepository.SelectedPPEList);
                }
            }
            return true;
        }

        /// <summary>
        /// Sign-out entry point. LoginDate must hold the exact login_date string written at
        /// sign-in; if no row matches, nothing is written and the callback gets NOT_FOUND.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateOnSignOutTime()
        {
            TimeLogsModel timeLogs = await _database.GetTimeLogsData(SignInSignOutRepository.LoginDate, SignInSignOutRepository.UserID);

            if (timeLogs == null)
            {
                LocalPropertiesStorage.WriteInLocalLog("Sign out failed because unable to find sign in timelog");
                _signInOutCallback.OnFailure(SignInOutErrorEnum.NOT_FOUND, "Problem obtaining In Sign-out. Please try again.");
                return;
            }

            var isTimeLogsUpdated = await UpdateTimesTableOnSignOut(timeLogs);

            if (isTimeLogsUpdated == false)
            {
                _signInOutCallback.OnFailure(SignInOutErrorEnum.FAIL_TO_ADD, "");
                return;
            }

            LocalPropertiesStorage.WriteInLocalLog("UpdateOnSignOutTime() -> Successfully updated sign out time in the database");
            _signInOutCallback.OnSuccess();

            return;
        }

        /// <summary>
        /// Updates the existing row in place with logoff time, device and manual flag, then updates
        /// the linked records. Returns false only when UpdateTimeLog fails; the later writes do not
        /// affect the result.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateTimesTableOnSignOut(TimeLogsModel timeLogsModel)
        {
            string currentDateTime = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss");
            bool isWBSCalledOnSignout = false;
            timeLogsModel.logoff_date = currentDateTime;
            timeLogsModel.logoff_device_id = AppSettingsRepository.GetInstance().DeviceID;
            timeLogsModel.is_logoff_manual_entry = IsManualInOut();

            // The WBS value replaces the one stored at sign-in only when it is positive, and
            // isWBSCalledOnSignout tells UpdateTimeLog that it did.
            if (SignInSignOutRepository.WBSId > 0)
            {
                timeLogsModel.location_wbs_id = SignInSignOutRepository.WBSId;
                isWBSCalledOnSignout = true;
            }

            bool isTimelogsUpdated = await _database.UpdateTimeLog(timeLogsModel, isWBSCalledOnSignout);
            if (isTimelogsUpdated == false)
            {
                LocalPropertiesStorage.WriteInLocalLog("Sign out failed because unable to update timelog for timeLogId: " + timeLogsModel.time_id.ToString());
                return false;
            }

            bool isgeoLocation = _geoLocationService.IsLocationOn();
            if (isgeoLocation)
            {
                // Same rule as at sign-in, but using LogoutZoneId.
                int zoneId = SignInSignOutRepository.LogoutZoneId > 0 ? SignInSignOutRepository.LogoutZoneId : AppSettingsRepository.GetInstance().LocationDetails.zone_id;
                // Updates the geolocation record instead of inserting one, so it works on the
                // record made at sign-in.
                await _database.UpdateTimeLogGeoLocation(_geoLocationService.GetLatitude(), _geoLocationService.GetLongitude(), timeLogsModel.time_id, zoneId);
            }
            if (SignInSignOutRepository.TimeLogsLocationWBSId != null)
            {
                await _database.AddOrUpdateTimeLogGeoLocationWBSTypeId(timeLogsModel.time_id, (int)SignInSignOutRepository.TimeLogsLocationWBSId);
            }
            byte[] userImage = SignInSignOutRepository.SignInOutPhoto;
            if (userImage != null && userImage.Length > 0)
            {
                // The logoff photo is added to the image row from sign-in. If sign-in stored no
                // photo, there is no row and the logoff photo is not saved.
                TimeLogsImagesModel timeLogsImagesModel = await _database.GetTimeLogsImage(timeLogsModel.time_id);
                if (timeLogsImagesModel != null)
                {
                    timeLogsImagesModel.logoff_image = userImage;
                    await _database.UpdateData<TimeLogsImagesModel>(timeLogsImagesModel);
                }
            }
            if (SignInSignOutRepository.breeamTemplateModel != null)
            {
                await _database.UpdateBreeamTimeModel(timeLogsModel.time_id, timeLogsModel.time_id, SignInSignOutRepository.breeamTemplateModel);
            }
            return true;
        }

        /// <summary>
        /// Reports a manual entry only for the three WorkerManualSignIn flows; every other current
        /// flow gives false.
        /// </summary>
        private bool IsManualInOut()
        {
            TypeOfFlow typeOfFlow = AppSettingsRepository.GetInstance().CurrentFlowProcess;
            switch (typeOfFlow)
            {
                case TypeOfFlow.WorkerManualSignIn:
                case TypeOfFlow.WorkerManualSignInPPE:
                case TypeOfFlow.WorkerManualSignInDataProtection:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Stores one failed sign-in or sign-out attempt and returns whether InsertData succeeded.
        /// It reads static singletons instead of instance fields, so it can run without a
        /// SignInOutUtil.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> SaveDataForFailedSignInOut()
        {
            DatabaseManager database = DatabaseManager.GetInstance();
            // log_date keeps seven fractional-second digits, unlike the time log timestamps, and
            // is_manual_entry is always true. image_data wraps the fingerprint score in a small
            // JSON object; for example, a score of 42 gives {"FingerprintQualityScore":42}.
            TimeLogFailEventsTable timeLogFailEvent = new TimeLogFailEventsTable
            {
                user_id = ReportFailedSignInOutRepository.GetInstance.UserID,
                supplier_id = ReportFailedSignInOutRepository.GetInstance.SupplierID,
                user_type_id = ReportFailedSignInOutRepository.GetInstance.UserTypeId,
                trade_id = ReportFailedSignInOutRepository.GetInstance.TradeId,
                visit_type_id = ReportFailedSignInOutRepository.GetInstance.VisitTypeId,
                location_id = AppSettingsRepository.GetInstance().LocationDetails.location_id,
                log_date = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff"),
                device_id = LocalPropertiesStorage.GetDeviceId(),
                is_manual_entry = true,
                zone_id = AppSettingsRepository.GetInstance().LocationDetails.zone_id,
                is_login = ReportFailedSignInOutRepository.GetInstance.IsLogin,
                failed_ident_retry_count = ReportFailedSignInOutRepository.GetInstance.FailedIdentRetryCount,
                logged_by_user_id = ReportFailedSignInOutRepository.GetInstance.LoggedByUserId,
                failed_token_type_id = ReportFailedSignInOutRepository.GetInstance.FailedTokenTypeId,
                image = ReportFailedSignInOutRepository.GetInstance.CapturePhoto,
                image_data = "{\"FingerprintQualityScore\":" + ReportFailedSignInOutRepository.GetInstance.FPQualityScore.ToString() + "}",
                note = ReportFailedSignInOutRepository.GetInstance.Note,
                face_recognition_match_percent = ReportFailedSignInOutRepository.GetInstance.FaceRecognitionMatchPercent,
                face_recognition_fail_reason = ReportFailedSignInOutRepository.GetInstance.FaceRecognitionFailReason
            };

            // Coordinates are stored as integers in millionths of a degree: a latitude of 51.5074
            // becomes 51507400, and the int cast drops further digits toward zero. When location
            // is off, both GPS fields are left unset.
            IGeoLocationService geoLocationService = DependencyService.Get<IGeoLocationService>();
            bool isgeoLocation = geoLocationService.IsLocationOn();
            if (isgeoLocation)
            {
                timeLogFailEvent.gps_longitude = (int)(geoLocationService.GetLongitude() * 1000000);
                timeLogFailEvent.gps_latitude = (int)(geoLocationService.GetLatitude() * 1000000);
            }
            return await database.InsertData<TimeLogFailEventsTable>(timeLogFailEvent);
        }
    }
}
