// Stands in for the Android head's USB fingerprint sensor: template sync, enrolment capture and identification.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Events;
using Syrovex.Messages;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;
using Xamarin.Forms;
using static Syrovex.Database.QueryConstants.FingerPrintQueries;

namespace Syrovex.Host.Services
{
    /// <summary>
    /// Holds, per sensor id (tblFPSensor_Users.ID), the templates FingerprintDBSync loads from the synced database.
    /// A finger presented while a page has the sensor started is compared with them and the result (0 match, -8 no
    /// match, -11 sensor empty; sensor id and score) sent the way that page listens. Presented while no page has it
    /// started, it is the capture of the enrolment finger waiting for one, reported as a SensorMessage.
    /// </summary>
    public class FingerprintSensor : IFingerprintSyncService, IFingerprintCaptureService, IFingerprintIdentifyService
    {
        private const int FingerprintTokenType = (int)DonTokenTypeName.Fingerprint, MatchScore = 90, MaxTemplates = 500;
        private const string Evacuation = "Evacuation";

        private readonly Dictionary<int, List<byte[]>> _templates = new Dictionary<int, List<byte[]>>();
        private bool _loaded;
        // The message name of the page that started the sensor, Evacuation, or null while stopped.
        private string _mode;

        private readonly int[] _positions = { -1, -1 };
        private readonly byte[][] _captures = new byte[2][];
        private readonly FingerprintQuality[] _qualities = new FingerprintQuality[2];
        private int _revisionNo;

        public FingerprintSensor()
        {
            MessagingCenter.Subscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE", m => Control(m.fingerPrintStatus, "FINGERPRINT_MESSAGE"));
            MessagingCenter.Subscribe<FPVerifyMessage>(this, "FINGERPRINT_VERIFY_MESSAGE", m => Control(m.fingerPrintStatus, "FINGERPRINT_VERIFY_MESSAGE"));
        }

        private void Control(FingerPrintStatus status, string messageName)
        {
            if (status == FingerPrintStatus.onINIT) _mode = messageName;
            else if ((status == FingerPrintStatus.onDeINIT || status == FingerPrintStatus.onDeINITSensorOnly) && _mode == messageName) _mode = null;
        }

        /// <summary>
        /// Puts a finger with this template on the sensor; quality is the grade the sensor gives the capture.
        /// False when the sensor neither identifies nor waits for an enrolment capture.
        /// </summary>
        public bool PresentFinger(byte[] template, FingerprintQuality quality = FingerprintQuality.Green)
        {
            string mode = _mode;
            if (mode == null)
            {
                int i = _positions[0] > -1 && _captures[0] == null ? 0 : _positions[1] > -1 && _captures[1] == null ? 1 : -1;
                if (i < 0) return false;
                _captures[i] = template;
                _qualities[i] = quality;
                MessagingCenter.Send(new FingerPrintCaptureMessage { fingerPrintStatus = FingerPrintStatus.SensorMessage }, "FINGERPRINT_MESSAGE");
                return true;
            }
            var (result, sensorId, score) = Identify(template);
            string id = sensorId > 0 ? sensorId.ToString() : null;
            if (mode == "FINGERPRINT_VERIFY_MESSAGE")
            {
                MessagingCenter.Send(new FPVerifyMessage { fingerPrintStatus = FingerPrintStatus.IdentifyUserId, result = result, sensorId = id, FPMatchScore = score }, mode);
            }
            else
            {
                MessagingCenter.Send(new FingerPrintCaptureMessage { fingerPrintStatus = FingerPrintStatus.IdentifyUserId, result = result, sensorId = id, FPMatchScore = score }, "FINGERPRINT_MESSAGE");
            }
            return true;
        }

        private (int result, int sensorId, int score) Identify(byte[] template)
        {
            if (!_loaded) Load(DatabaseManager.GetInstance().GetSQLiteConnection);
            int best = 0, bestId = 0;
            lock (_templates)
            {
                if (_templates.Count == 0) return (-11, 0, 0);
                foreach (var entry in _templates)
                    foreach (byte[] stored in entry.Value)
                    {
                        int score = Score(template, stored);
                        if (score > best) { best = score; bestId = entry.Key; }
                    }
            }
            return best >= MatchScore ? (0, bestId, best) : (-8, 0, best);
        }

        /// <summary>Percentage of bytes two templates have in common, position by position.</summary>
        private static int Score(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length == 0 || b.Length == 0) return 0;
            int same = 0;
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++) if (a[i] == b[i]) same++;
            return same * 100 / Math.Max(a.Length, b.Length);
        }

        #region IFingerprintIdentifyService
        public void InitSensor() => _mode = Evacuation;

        public void DeInitSensor()
        {
            if (_mode == Evacuation) _mode = null;
        }
        #endregion

        #region IFingerprintSyncService
        public void Init() => LocalPropertiesStorage.SaveIsSensorPresent(true);

        /// <summary>Also hands the app the sensor's user counts, which the device info page shows.</summary>
        public string GetSensorDetails()
        {
            AppSettingsRepository.GetInstance().FPMaxUsers = MaxTemplates.ToString();
            AppSettingsRepository.GetInstance().FPCurrentUsers = GetFingerPrintCountInDB().ToString();
            return $"Host fingerprint sensor: {GetFingerPrintCountInDB()} of {MaxTemplates} templates";
        }

        public int GetMaxTemplateOnDevice() => MaxTemplates;

        public int GetFingerPrintCountInDB()
        {
            lock (_templates) return _templates.Count;
        }

        /// <summary>
        /// Brings the sensor in line with the database: drops operatives whose fingerprints are no longer valid (or,
        /// with LocationOnlyFingerprints, who are not inducted), updates changed revisions, adds new operatives, then
        /// loads the templates of every operative on the sensor.
        /// </summary>
        public void FingerprintDBSync(ISyncStatusCallback mSyncStatusCallback)
        {
            mSyncStatusCallback?.SyncProgressCallback("Syncing fingerprint sensor", 0, false);
            SQLiteConnection db = DatabaseManager.GetInstance().GetSQLiteConnection;
            AppSettingsRepository settings = AppSettingsRepository.GetInstance();
            string now = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff");
            int locationId = settings.LocationOnlyFingerprints ? settings.LocationDetails?.location_id ?? 0 : -1;

            string removeQuery = GetUsersWhoseTemplatesToDelFromSensorQuery(locationId);
            foreach (SensorUser row in locationId < 0 ? db.Query<SensorUser>(removeQuery, now, now, now) : db.Query<SensorUser>(removeQuery))
                db.Execute(QDeleteUserInSensorMappingTable, row.ID);
            foreach (SensorUser row in db.Query<SensorUser>(QGetUsersWithUpdatedFP, now, now, now))
                db.Execute(QUpdateUserInSensorMappingTable, Revision(db, row.user_id), db.ExecuteScalar<int>(QSensorIDFromUserID, row.user_id));
            foreach (SensorUser row in db.Query<SensorUser>(settings.LocationOnlyFingerprints ? QGetUsersTemplatesToAdd : QGetUsersTemplatesToAddLocZero, now, now, now))
                db.Insert(new TableFPSensorUsers { user_guid = db.ExecuteScalar<byte[]>(QuserUserGuid, row.user_id), revision_no = Revision(db, row.user_id) });

            Load(db);
            mSyncStatusCallback?.SyncProgressCallback($"Fingerprint sensor holds {GetFingerPrintCountInDB()} operatives", 100, false);
        }

        /// <summary>Empties the sensor and fills it again from the database.</summary>
        public void DoFPCompleteSync(ISyncStatusCallback mSyncStatusCallback)
        {
            DatabaseManager.GetInstance().GetSQLiteConnection.DeleteAll<TableFPSensorUsers>();
            FingerprintDBSync(mSyncStatusCallback);
        }

        private void Load(SQLiteConnection db)
        {
            lock (_templates)
            {
                _templates.Clear();
                foreach (TableFPSensorUsers user in db.Table<TableFPSensorUsers>().ToList())
                    _templates[user.ID] = Templates(db, db.ExecuteScalar<int>(QGetUserIdFromGuid, user.ID)).Select(t => t.token_data).ToList();
                _loaded = true;
            }
        }

        private static List<TableUserTokens> Templates(SQLiteConnection db, int userId) => db.Query<TableUserTokens>(QGetFingerprintTemplates, userId);

        private static int Revision(SQLiteConnection db, int userId) => Templates(db, userId).Select(t => t.revision_no).DefaultIfEmpty().Max();

        private class SensorUser
        {
            public int ID { get; set; }
            public int user_id { get; set; }
        }
        #endregion

        #region IFingerprintCaptureService
        // The captured templates themselves tell whether a finger was captured.
        public void SetIsCapturedFP(bool hasCaptured) { }

        public void SetFingerPosition1(int fingerPosition) => _positions[0] = fingerPosition;
        public void SetFingerPosition2(int fingerPosition) => _positions[1] = fingerPosition;

        // Read back as the token number of the finger: index 0-9 is token 21-30.
        public int GetFingerPosition1() => _positions[0] < 0 ? -1 : _positions[0] + 21;
        public int GetFingerPosition2() => _positions[1] < 0 ? -1 : _positions[1] + 21;

        public void ResetFingerPosition1() => ResetFinger(0);
        public void ResetFingerPosition2() => ResetFinger(1);

        private void ResetFinger(int i)
        {
            _positions[i] = -1;
            _captures[i] = null;
        }

        public void ResetFingerprintRepository()
        {
            ResetFinger(0);
            ResetFinger(1);
            _revisionNo = 0;
        }

        public void SetFingerprintTemplateRevisionNumber(int revisionNo) => _revisionNo = revisionNo;

        /// <summary>Takes the operative being enrolled or edited off the sensor, so the new capture is not taken for theirs.</summary>
        public void ResetFPSensorUser()
        {
            SQLiteConnection db = DatabaseManager.GetInstance().GetSQLiteConnection;
            int sensorId = db.ExecuteScalar<int>(QSensorIDFromUserID, UserEnrolmentRepository.GetInstance().UserID);
            db.Execute(QDeleteUserInSensorMappingTable, sensorId);
            lock (_templates) _templates.Remove(sensorId);
        }

        public FingerprintEnrolStatus FingerprintQualityTestForFinger1() => TestCapture(0);

        /// <summary>Both captures: the same finger twice, an error, else the lower grade of the two.</summary>
        public FingerprintEnrolStatus FingerprintQualityTest()
        {
            if (_captures[0] != null && _captures[1] != null && Score(_captures[0], _captures[1]) >= MatchScore) return FingerprintEnrolStatus.SameFinger;
            FingerprintEnrolStatus first = TestCapture(0), second = TestCapture(1);
            if (first > FingerprintEnrolStatus.CaptureQualityGreen) return first;
            if (second > FingerprintEnrolStatus.CaptureQualityGreen) return second;
            return first < second ? first : second;
        }

        private FingerprintEnrolStatus TestCapture(int i)
        {
            if (_captures[i] == null || _qualities[i] == FingerprintQuality.Nil) return FingerprintEnrolStatus.CaptureErrorMessage;
            if (Identify(_captures[i]).sensorId > 0) return FingerprintEnrolStatus.UserAlreadyExists;
            return FingerprintEnrolStatus.CaptureQualityRed + (int)_qualities[i];
        }

        /// <summary>Writes the two captures as the operative's fingerprint tokens (in place of active ones), then to the sensor.</summary>
        public async Task<FingerprintEnrolStatus> SaveFingerprintInDB(int userId)
        {
            if (_captures[0] == null || _captures[1] == null) return FingerprintEnrolStatus.UnexpectedError;
            DatabaseManager database = DatabaseManager.GetInstance();
            List<TableUserTokens> tokens = await database.GetTblUserTokens(userId, FingerprintTokenType);
            if (tokens == null) return FingerprintEnrolStatus.ErrorForFPDatabase;
            try
            {
                for (int i = 0; i < 2; i++)
                {
                    bool saved = i < tokens.Count
                        ? await database.UpdateUserFingerprintTemplate(tokens[i].user_token_id, _positions[i] + 21, _revisionNo + 1, _captures[i])
                        : await database.GetSQLiteAsyncConnection.ExecuteAsync(
                            "INSERT INTO tblUserTokens (user_id, is_active, revision_no, token_type_id, token_number, token_data, enrolled_device_id, valid_from) VALUES (?, 1, ?, ?, ?, ?, ?, ?)",
                            userId, _revisionNo + 1, FingerprintTokenType, _positions[i] + 21, _captures[i], AppSettingsRepository.GetInstance().DeviceID,
                            AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff")) > 0;
                    if (!saved) return FingerprintEnrolStatus.ErrorForFPDatabase;
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                return FingerprintEnrolStatus.ErrorForFPDatabase;
            }
            return await UpdateFingerprintInSensorDB(userId);
        }

        /// <summary>Puts the two captures on the sensor under the operative's sensor id (a new one when they have none).</summary>
        public Task<FingerprintEnrolStatus> UpdateFingerprintInSensorDB(int userId)
        {
            try
            {
                SQLiteConnection db = DatabaseManager.GetInstance().GetSQLiteConnection;
                var user = new TableFPSensorUsers
                {
                    ID = db.ExecuteScalar<int>(QSensorIDFromUserID, userId),
                    user_guid = db.ExecuteScalar<byte[]>(QuserUserGuid, userId),
                    revision_no = _revisionNo + 1
                };
                if (user.ID > 0) db.Execute(QUpdateUserInSensorMappingTable, user.revision_no, user.ID);
                else db.Insert(user);
                lock (_templates) _templates[user.ID] = _captures.ToList();
                return Task.FromResult(FingerprintEnrolStatus.SuccessfullySaved);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                return Task.FromResult(FingerprintEnrolStatus.ErrorForFPSensor);
            }
        }
        #endregion
    }
}
