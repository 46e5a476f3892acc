using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Syrovex.Database;
using Syrovex.Host;
using Syrovex.Host.Services;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.ViewModels;
using Syrovex.Views.Home;
using Syrovex.Views.Sync;
using Xamarin.Forms;
using Xunit;
using static Syrovex.Tests.Drive;

namespace Syrovex.Tests
{
    /// <summary>Signing in and out from the Home tab, with the seed's settings unless a test changes them.</summary>
    public class SignInOutTests
    {
        static readonly byte[] OtherFace = Convert.FromHexString("89504e470d0a1a0a0000000d49484452000000010000000108000000003a7e9b550000000a4944415478da63f80f00000101000518d84e0000000049454e44ae426082");

        // With face recognition on and the device assigned to Alice (type 43 token '1', the device id).
        static readonly string[] FaceDevice =
        {
            "UPDATE tblDevices SET config_settings = config_settings || 'biometricfacialrecognition=1;singleusermode=1;' WHERE device_id = 1",
            "INSERT INTO tblUserTokens (user_id, is_active, revision_no, token_type_id, token_number, valid_from, enrolled_device_id, retry_count) VALUES (1, 1, 1, 43, '1', '2024-01-01 00:00:00.0000000', 1, 0)",
        };

        // Dan (no PIN) signs in by name through the seed's steps, then signs out the same way.
        [Fact]
        public void ManualSignInThenSignOut()
        {
            using var session = Start();
            Steps(PickByName("SignInCommand", "Dan", "Dan Evans"));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 4 AND login_date IS NOT NULL AND logoff_date IS NULL"));

            // Home counts him on site once it shows again, which lets Sign Out list him. Signing out, carbon capture
            // goes on by the sign-out rule (WBS only with capturewbstype 2).
            OnSite(1);
            Assert.Equal(new[] { "IdentificationPage", "HealthAndSafetyPage", "PPEPage", "CarbonCapturePage", "SignInOutCameraPage", "HomePage" },
                Steps(PickByName("SignOutCommand", null, "Dan Evans")));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 4"));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 4 AND logoff_date IS NOT NULL AND logoff_device_id = 1"));
        }

        // Alice has a PIN, so picking her name asks for it; a wrong PIN is refused, hers goes on.
        [Fact]
        public void NameWithPinAsksForIt()
        {
            using var session = Start();
            int from = PickByName("SignInCommand", "Alice", "Alice Walker");
            session.WaitForScreen("PinNumberInputPage");
            Pin("9999");
            Assert.Contains(HeadlessPlatform.Alerts, a => a.StartsWith("Alert | Please enter correct passcode."));
            Assert.Equal("PinNumberInputPage", HeadlessPlatform.Screen);
            Pin("1111");
            Assert.Equal(new[] { "PinNumberInputPage", "IdentificationPage" }, Steps(from).Take(2));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 1 AND logoff_date IS NULL"));
        }

        // Ben's PIN on the Home PIN tile signs him in.
        [Fact]
        public void PinSignIn()
        {
            using var session = Start();
            Assert.Equal(new[] { "PinNumberInputPage", "IdentificationPage" }, PinFromHome(session, "2222").Take(2));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 2 AND logoff_date IS NULL"));
        }

        // With no step between identification and the camera, signing out closes the visit instead of opening another.
        [Fact]
        public void SignOutStraightToCamera()
        {
            using var session = Start();
            Sync(session, "UPDATE tblDevices SET config_settings = config_settings || 'capturewbstype=0;capturewbs=0;' WHERE device_id = 1", "UPDATE tblLocations SET use_BREEAM = 0");
            PinFromHome(session, "2222");
            OnSite(1);
            Assert.Equal("SignInOutCameraPage", PinFromHome(session, "2222").SkipLast(1).Last());
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 2 AND time_id > 1"));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 2 AND logoff_date IS NOT NULL AND time_id > 1"));
        }

        // Alice's thumb on the sensor signs her in.
        [Fact]
        public void FingerprintSignIn()
        {
            using var session = Start();
            int from = Mark();
            Finger(session, "SRXFP1:alice:right-thumb:7f3a9c21e4b8");
            Assert.Equal(new[] { "FingerprintSignInOutPage", "IdentificationPage" }, Steps(from).Take(2));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 1 AND logoff_date IS NULL"));
        }

        // A finger the sensor does not know goes to UnidentifiedFingerprintPage.
        [Fact]
        public void UnknownFingerIsUnidentified()
        {
            using var session = Start();
            Finger(session, "SRXFP1:nobody:x:000000");
            session.WaitForScreen("UnidentifiedFingerprintPage");
            Assert.Equal(0, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE time_id > 1"));
        }

        // With face recognition on, Alice's face signs her in; her expired qualification is shown on the way.
        [Fact]
        public void FaceSignInShowsExpiredQualification()
        {
            using var session = Start();
            Sync(session, FaceDevice.Append(
                "INSERT INTO tblUserQualifications VALUES (4, 1, 2, 'FAW-10001', NULL, '2024-02-29', 0, NULL)").ToArray());
            int from = Mark();
            Exec("FacialRecognitionTappedCommand");
            Assert.Equal(new[] { "FaceRecognitionSignInOutPage", "QualificationPopupView" }, Steps(from).Take(2));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 1 AND logoff_date IS NULL"));
            Assert.Equal(Face, Device<byte[]>("SELECT login_image FROM tblTimeLogsImages WHERE time_id = (SELECT max(time_id) FROM tblTimeLogs)"));
        }

        // A face that does not match Alice's template is refused: no time log, a failed event instead.
        [Fact]
        public void FaceNotMatchingRefused()
        {
            using var session = Start();
            Sync(session, FaceDevice);
            HostPlatformInitializer.Camera.Photo = OtherFace;
            int from = Mark();
            Exec("FacialRecognitionTappedCommand");
            Steps(from);
            Assert.Contains(HeadlessPlatform.Alerts, a => a.Contains("Face Recognition has failed"));
            Assert.Equal(0, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 1 AND time_id > 1"));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogFailEvents WHERE user_id = 1 AND failed_token_type_id = 54"));
        }

        // Alice's Mifare card, then her face, signs her in.
        [Fact]
        public void MifareSignIn()
        {
            using var session = Start();
            Sync(session, FaceDevice.Append(
                "INSERT INTO tblUserTokens (user_id, is_active, revision_no, token_type_id, token_number, enrolled_device_id, retry_count) VALUES (1, 1, 1, 53, '00999111', 1, 0)").ToArray());
            int from = Mark();
            Assert.True(HostPlatformInitializer.Nfc.PresentMifareCard("00999111"));
            Assert.Equal("FaceRecognitionSignInOutPage", Steps(from)[0]);
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 1 AND logoff_date IS NULL"));
        }

        // Ben's CSCS card (single use) signs him in.
        [Fact]
        public void CscsCardSignIn()
        {
            using var session = Start();
            int from = Mark();
            Assert.True(HostPlatformInitializer.Nfc.PresentCscsCard(Card("12345678", "Ben Carter")));
            Assert.Equal("IdentificationPage", Steps(from)[0]);
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 2 AND logoff_date IS NULL"));
        }

        // Alice's dual-use card asks for her finger, which signs her in.
        [Fact]
        public void CscsDualCardThenFinger()
        {
            using var session = Start();
            Sync(session, "INSERT INTO tblUserTokens (user_id, is_active, revision_no, token_type_id, token_number, valid_from, valid_to, enrolled_device_id, retry_count) VALUES (1, 1, 1, 52, '87654321', '2024-01-01 00:00:00.0000000', '2028-06-30 00:00:00.0000000', 1, 0)");
            int from = Mark();
            Assert.True(HostPlatformInitializer.Nfc.PresentCscsCard(Card("87654321", "Alice Walker")));
            session.WaitForScreen("FingerprintSignInOutPage");
            Assert.True(HostPlatformInitializer.Fingerprint.PresentFinger(Encoding.ASCII.GetBytes("SRXFP1:alice:right-index:0b6d52fa9e13")));
            Assert.Equal(new[] { "FingerprintSignInOutPage", "IdentificationPage" }, Steps(from).Take(2));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs WHERE user_id = 1 AND logoff_date IS NULL"));
        }

        // A card presented on CscsVerifyPage shows its holder, number and type.
        [Fact]
        public void VerifyCscsCard()
        {
            using var session = Start();
            Exec("CscsNFCVerfiyCommand");
            session.WaitForScreen("CscsVerifyPage");
            Assert.True(HostPlatformInitializer.Nfc.PresentCscsCard(Card("12345678", "Ben Carter")));
            Until(() => (bool)Get("IsCSCSScanSuccessful"), "card details");
            Assert.Equal("Ben Carter", Get("CSCSUserName"));
            Assert.Contains("12345678", (string)Get("CSCSCardNumber"));
            Assert.Contains("Skilled Worker", (string)Get("CSCSCardType"));
        }

        // With project choice and labour tracking on, Dan goes through every step in the code's order, and
        // his choices (Millbrook Depot, every PPE item he ticks, the journey, the Yard zone) land in the time log's rows,
        // and his data protection consent is kept for Millbrook Depot alone.
        [Fact]
        public void StepsInOrderAndChoicesSaved()
        {
            using var session = Start();
            Sync(session, "UPDATE tblDevices SET config_settings = config_settings || 'multiprojectsignin=1;capturewbstype=0;capturewbs=1;' WHERE device_id = 1",
                "INSERT INTO tblUserLocations (user_id, location_id, is_ds_accepted) VALUES (4, 1, 0)");
            Assert.Equal(new[] { "IdentificationPage", "ProjectSignInOutPage", "DataProtectionStatementPage", "HealthAndSafetyPage",
                "PPEPage", "CarbonCapturePage", "LabourTrackingPage", "SignInOutCameraPage", "HomePage" }, Steps(PickByName("SignInCommand", "Dan", "Dan Evans")));

            int time = Device<int>("SELECT time_id FROM tblTimeLogs WHERE user_id = 4 AND location_id = 2 AND logoff_date IS NULL");
            Assert.Equal(3, Device<int>("SELECT login_zone_id FROM tblTimeLogsGeoLocation WHERE time_id = ?", time));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblBREEAM WHERE time_id_in = ? AND journey_type_id = 1 AND fuel_type_id = 2 AND mileage_in = 12 AND car_reg = 'AB12CDE'", time));
            Assert.Equal(Face, Device<byte[]>("SELECT login_image FROM tblTimeLogsImages WHERE time_id = ?", time));
            Assert.Equal("1,2,3,4,5", Device<string>("SELECT group_concat(ppe_id) FROM (SELECT ppe_id FROM tblUserPPE WHERE user_id = 4 AND location_id = 2 ORDER BY ppe_id)"));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblUserLocations WHERE user_id = 4 AND location_id = 2 AND is_ds_accepted = 1 AND is_inducted = 1 AND is_jobsafety = 1"));
            Assert.Equal(0, Device<int>("SELECT is_ds_accepted FROM tblUserLocations WHERE user_id = 4 AND location_id = 1"));
        }

        // With the seed's WBS step, the structure type picked is kept with the time log.
        [Fact]
        public void WorkBreakStructureSaved()
        {
            using var session = Start();
            Assert.Contains("WorkBreakStructurePage", PinFromHome(session, "2222"));
            Assert.Equal(2, Device<int>("SELECT wbs_type_id FROM tblTimeLogsGeoLocation JOIN tblTimeLogs USING (time_id) WHERE user_id = 2"));
        }

        // Each visit starts afresh: after Dan's visit at Millbrook Depot with a journey and a structure type, and with
        // BREEAM and WBS then switched off, Ben is offered the project page and his time log holds his own choice alone.
        [Fact]
        public void NextVisitStartsAfresh()
        {
            using var session = Start();
            Sync(session, "UPDATE tblDevices SET config_settings = config_settings || 'multiprojectsignin=1;' WHERE device_id = 1");
            Assert.Contains("WorkBreakStructurePage", Steps(PickByName("SignInCommand", "Dan", "Dan Evans")));
            Sync(session, "UPDATE tblDevices SET config_settings = config_settings || 'capturewbstype=0;capturewbs=0;' WHERE device_id = 1", "UPDATE tblLocations SET use_BREEAM = 0");
            Assert.Contains("ProjectSignInOutPage", PinFromHome(session, "2222", "Harbour Quay Tower"));
            Assert.Equal(1, Device<int>("SELECT count(*) FROM tblTimeLogs t WHERE user_id = 2 AND location_id = 1 AND location_wbs_id IS NULL" +
                " AND NOT EXISTS (SELECT 1 FROM tblBREEAM WHERE time_id_in = t.time_id)" +
                " AND NOT EXISTS (SELECT 1 FROM tblTimeLogsGeoLocation WHERE time_id = t.time_id AND wbs_type_id IS NOT NULL)"));
        }

        /// <summary>A synced session on the Home tab, with Alice's face in front of the camera.</summary>
        static AppSession Start()
        {
            var session = AppSession.Synced();
            HostPlatformInitializer.Camera.Photo = Face;
            return session;
        }

        /// <summary>Changes the server's data, syncs from the Sync tab until the app reports it done, and goes back to Home.</summary>
        static void Sync(AppSession session, params string[] sql)
        {
            foreach (string s in sql) session.ServerScalar(s);
            Tab<SyncPage>(session);
            var sync = (SyncPageViewModel)Vm();
            bool done = false;
            object listener = new object();
            MessagingCenter.Subscribe<SyncStatusMessage>(listener, "BackgroundSync", m => done |= m.syncStatus == SyncResultStatus.CompletedOnSuccess);
            HeadlessPlatform.Run(() => sync.OnSyncButtonClicked.Execute());
            Until(() => done, "sync");
            MessagingCenter.Unsubscribe<SyncStatusMessage>(listener, "BackgroundSync");
            Tab<HomePage>(session);
        }

        /// <summary>Taps the Home button, searches (when given) and taps the operative's name; returns the mark of the next page.</summary>
        static int PickByName(string homeCommand, string search, string name)
        {
            Exec(homeCommand);
            Until(() => HeadlessPlatform.Screen == "SignInOutPage", "SignInOutPage");
            if (search != null) Set("SearchText", search);
            OperativeDetailModel item = null;
            Until(() => (item = ((IEnumerable)Get("SignInOutItemList")).Cast<OperativeDetailModel>().FirstOrDefault(o => o.FullName == name)) != null, name);
            int from = Mark();
            Exec("UserListItemTappedCommand", item);
            return from;
        }

        /// <summary>Signs in or out with the PIN from the Home PIN tile (choosing the project given); returns the pages shown.</summary>
        static List<string> PinFromHome(AppSession session, string pin, string project = "Millbrook Depot")
        {
            int from = Mark();
            Exec("PinImageTappedCommand");
            session.WaitForScreen("PinNumberInputPage");
            Pin(pin);
            return Steps(from, project);
        }

        static void OnSite(int count) => Until(() => (string)Get("OperativeCountText") == count + " Operative on Site", "Home refreshed");

        static void Finger(AppSession session, string template)
        {
            Exec("FingerprintSignOutCommand");
            session.WaitForScreen("FingerprintSignInOutPage");
            Assert.True(HostPlatformInitializer.Fingerprint.PresentFinger(Encoding.ASCII.GetBytes(template)));
        }

        static CSCSCardModel Card(string number, string holder) => new CSCSCardModel
        {
            CardRegNo = number, HolderFullName = holder, CardType = "Skilled Worker", CardColor = "Blue", ExpiryDate = "2028-06-30",
            FrontImage = Face, BackImage = Face, HolderPicture = Face
        };

        /// <summary>How many pages were shown so far: Steps lists those shown after it.</summary>
        static int Mark() => HeadlessPlatform.Screens.Count;

        /// <summary>
        /// Goes through the sign-in/out steps as they come until Home shows again, making the same choices each time
        /// (the project as given); returns the pages shown since the mark.
        /// </summary>
        static List<string> Steps(int from, string project = "Millbrook Depot")
        {
            int seen = from;
            while (true)
            {
                Until(() => HeadlessPlatform.Screens.Count > seen, "next step");
                HeadlessPlatform.WaitIdle();
                seen = HeadlessPlatform.Screens.Count;
                switch (HeadlessPlatform.Screen)
                {
                    case "HomePage":
                        return HeadlessPlatform.Screens.Skip(from).ToList();
                    case "IdentificationPage":
                        Exec("NextButtonCommand");
                        break;
                    case "ProjectSignInOutPage":
                        Exec("SelectCommand", Item("Locations", project));
                        Exec("NextCommand");
                        break;
                    case "DataProtectionStatementPage":
                        Set("IsAccepted", true);
                        Exec("NextCommand");
                        break;
                    case "HealthAndSafetyPage":
                        Set("IsAccepted", true);
                        Exec("NextButtonCommand");
                        break;
                    case "PPEPage":
                        Item("PPEList", "Hi-vis vest");
                        foreach (object ppe in (IEnumerable)Get("PPEList")) Exec("ItemTappedCommand", ppe);
                        Set("IsAccepted", true);
                        Exec("NextButtonCommand");
                        break;
                    case "CarbonCapturePage":
                        Item("FuelTypesList", "Diesel");
                        Set("JourneyTypePickerSelectedIndex", 0);
                        Set("FuelTypePickerSelectedIndex", 1);
                        Set("Mileage", "12");
                        Set("CarRegistration", "AB12CDE");
                        Exec("NextCommand");
                        break;
                    case "WorkBreakStructurePage":
                        Exec("SelectCommand", Item("WBSList", "Plant"));
                        Exec("NextCommand");
                        break;
                    case "LabourTrackingPage":
                        Set("SelectedZone", Item("ZonesList", "Yard"));
                        Exec("NextCommand");
                        break;
                    case "SignInOutCameraPage":
                        Exec("CompleteCommand");
                        break;
                }
            }
        }

        static T Device<T>(string sql, params object[] args) => DatabaseManager.GetInstance().GetSQLiteConnection.ExecuteScalar<T>(sql, args);
    }
}
