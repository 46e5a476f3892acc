/*
 * Drives the admin menu through a headless app session. Each test starts from AppSession.Synced()
 * and opens the admin options from the Settings tab with the PIN. It then walks the pages by
 * setting view-model properties and executing commands, waiting for each screen by name. Finally
 * it checks the device database, the server database or the server's upload folder. The private
 * helpers at the end chain the steps the tests share. Their order matters, because each one waits
 * for the page it acts on before acting.
 */
using System;
using System.IO;
using System.Linq;
using Syrovex.Database;
using Syrovex.Host;
using Syrovex.Host.Services;
using Syrovex.Utils;
using Syrovex.ViewModels;
using Syrovex.Views.Home;
using Syrovex.Views.Setting;
using Syrovex.Views.Sync;
using Xamarin.Forms;
using Xunit;
using static Syrovex.Tests.Drive;

namespace Syrovex.Tests
{
    /// <summary>The admin menu's jobs, reached from the Settings tab with the admin PIN.</summary>
    public class AdminTests
    {
        // With facial recognition switched on at the server, a new operative goes through every step; the rows are
        // stored and the SMS and email verifications reach the server.
        [Fact]
        public void EnrolNewOperative()
        {
            using var session = AppSession.Synced();
            // The setting is appended on the server side only, so the sync that follows is what
            // carries it to the device.
            session.ServerScalar("UPDATE tblDevices SET config_settings = config_settings || 'biometricfacialrecognition=1;' WHERE device_id = 1");
            var sync = Tab<SyncPage, SyncPageViewModel>(session);
            HeadlessPlatform.Run(() => sync.OnSyncButtonClicked.Execute());
            // Both conditions are awaited so that the admin flow starts after the sync has
            // finished, and not merely once the setting has arrived while the sync is still
            // running.
            Until(() => AppSettingsRepository.GetInstance().IsFacialRecognition && !LocalPropertiesStorage.GetIsSyncRunning(), "settings synced");

            Admin(session, "Enrol new operative", "SearchOperativePage");
            Set("SearchText", "zed");
            // The search text is set first, and then the loading message is awaited until it
            // contains it, so Next acts on the finished search rather than on an earlier list.
            Until(() => ((string)Get("LoadingMessage"))?.Contains("zed") == true, "search");
            Exec("NextCommand");
            session.WaitForScreen("AddNewOperativePage");
            // Only the first name is awaited, as one the search prefilled from "zed". The last
            // name, mobile and email are then set by the test.
            Until(() => (string)Get("FirstName") == "Zed", "first name");
            Set("LastName", "Quinn");
            Set("Mobile", "07700900555");
            Set("EmailAddress", "zed.quinn@example.com");
            // Both verification commands run before Next. The server-side counts at the end of the
            // test expect one mobile and one email verification for these details.
            Exec("MobileVerificationClickedCommand");
            Exec("EmailVerificationClickedCommand");
            Exec("NextCommand");
            session.WaitForScreen("DataProtectionStatementPage");
            Set("IsAccepted", true);
            Exec("NextCommand");
            Pick(session, "ContractorSearchPage", "ContractorSearchList", "Apex Scaffolding");
            Pick(session, "OperativeTypePage", "OperativeAndTradeTypeList", "Operative");
            Pick(session, "TradeTypePage", "OperativeAndTradeTypeList", "Electrician");
            session.WaitForScreen("FingerprintCaptureGuidePage");
            Exec("NextCommand");
            // Fingers presents two fingers, "1" and "2". Each gets its own template data.
            Fingers(session, "1", "2");

            session.WaitForScreen("FaceTemplatePage");
            // The camera's photo is set before the capture command, so the capture returns Face.
            HostPlatformInitializer.Camera.Photo = Face;
            Exec("CapturePhotoCommand");
            Until(() => (bool)Get("IsNextButtonEnable"), "face accepted");
            Exec("NextCommand");
            // Here sign is true, so the signature pad gets a stroke before Finish; the edit test
            // passes false.
            PhotoAndSignature(session, Face, true);
            session.WaitForScreen("SettingsPage");
            Assert.Contains(HeadlessPlatform.Alerts, a => a.Contains("Congratulations Zed Quinn you have successfully been registered"));

            var db = DatabaseManager.GetInstance().GetSQLiteConnection;
            // Every enrolment detail is matched in one query. If no row matches, sqlite-net's
            // ExecuteScalar gives 0, which the next assertion rejects.
            int user = db.ExecuteScalar<int>("SELECT user_id FROM tblUsers WHERE first_name = 'Zed' AND last_name = 'Quinn' AND supplier_id = 2 AND user_type_id = 1 AND trade_id = 2 AND mobile = '07700900555' AND photo IS NOT NULL");
            Assert.NotEqual(0, user);
            // The query sorts by token type, so the expected string lists the types in ascending
            // order. It expects exactly four token rows, with type 20 appearing twice.
            Assert.Equal("2,20,20,54", string.Join(",", db.QueryScalars<int>("SELECT token_type_id FROM tblUserTokens WHERE user_id = ? ORDER BY token_type_id", user)));
            // The server stores the mobile address with a "GB " prefix before the number as typed.
            Assert.Equal(1L, session.ServerScalar("SELECT count(*) FROM srv_verifications WHERE kind = 'mobile' AND address = 'GB 07700900555' AND first_name = 'Zed'"));
            Assert.Equal(1L, session.ServerScalar("SELECT count(*) FROM srv_verifications WHERE kind = 'email' AND address = 'zed.quinn@example.com'"));
        }

        // The online induction gate reads the operative tapped: Dan, whose induction here was rejected, is not enrolled.
        [Fact]
        public void RejectedInductionStopsEnrolment()
        {
            using var session = AppSession.Synced();
            // The row is written to the device database only, with no sync, so the rejection this
            // test expects comes from data held locally.
            DatabaseManager.GetInstance().GetSQLiteConnection.Execute("INSERT INTO tblUserLocations (user_id, location_id, oli_inducted) VALUES (4, 1, 3)");
            Admin(session, "Enrol new operative", "SearchOperativePage");
            Set("SearchText", "Dan");
            // The tap command is executed directly, with Dan's list item as its argument, rather
            // than through Tap.
            Exec("UserListItemTappedCommand", Item("OperativeSearchList", "Dan"));
            Assert.Contains(HeadlessPlatform.Alerts, a => a.Contains("Online induction rejected for this project"));
            // The screen is still the search page, so the rejection ended the flow before any
            // enrolment page opened.
            Assert.Equal("SearchOperativePage", HeadlessPlatform.Screen);
        }

        // A mobile number the verification service refuses is reported with its error and no SMS is sent.
        [Fact]
        public void InvalidMobileNumberRefused()
        {
            using var session = AppSession.Synced();
            EditAlice(session);
            Pick(session, "OptionsToEditPage", "OperativeEditOptionsList", "Mobile Number & Email", false);
            session.WaitForScreen("AddNewOperativePage");
            // Waiting for Alice's stored number and the enabled verify button keeps the later load
            // of her details from overwriting the number the test sets next.
            Until(() => (string)Get("Mobile") == "07700900101" && (bool)Get("IsVerifyMobileNumberEnabled"), "operative's details");
            // The number contains letters, which the verification service refuses.
            Set("Mobile", "0770090abc");
            Exec("MobileVerificationClickedCommand");
            Exec("NextCommand");
            session.WaitForScreen("OptionsToEditPage");
            Assert.Contains(HeadlessPlatform.Alerts, a => a.StartsWith("Alert | Invalid mobile number |"));
            // Zero across the whole table shows that no verification of any kind reached the
            // server.
            Assert.Equal(0L, session.ServerScalar("SELECT count(*) FROM srv_verifications"));
        }

        // An operative's trade and photo are changed.
        [Fact]
        public void EditTradeAndPhoto()
        {
            using var session = AppSession.Synced();
            EditAlice(session);
            Pick(session, "OptionsToEditPage", "OperativeEditOptionsList", "Trade", false);
            Pick(session, "TradeTypePage", "OperativeAndTradeTypeList", "Scaffolder");
            Pick(session, "OptionsToEditPage", "OperativeEditOptionsList", "Photo", false);
            // Three bytes are appended to Face, so the stored photo can be told apart from any
            // earlier Face photo. That makes the byte-for-byte equality below proof that the new
            // photo was saved.
            byte[] photo = Face.Concat(new byte[] { 1, 2, 3 }).ToArray();
            PhotoAndSignature(session, photo, false);
            session.WaitForScreen("OptionsToEditPage");

            var db = DatabaseManager.GetInstance().GetSQLiteConnection;
            Assert.Equal(3, db.ExecuteScalar<int>("SELECT trade_id FROM tblUsers WHERE user_id = 1"));
            Assert.Equal(photo, db.ExecuteScalar<byte[]>("SELECT photo FROM tblUsers WHERE user_id = 1"));
        }

        // The server moves the device to the chosen project and zone, and the resync sets the device up there.
        [Fact]
        public void ChangeProject()
        {
            using var session = AppSession.Synced();
            Admin(session, "Change to different project", "ChangeProjectPage");
            Until(() => (bool)Get("IsDataReady"), "projects");
            Tap("ExpendableList", "Millbrook Depot", "LocationSelectedCommand");
            Tap("ExpendableList", "Yard", "ZoneSelectedCommand");
            Exec("UpdateCommand");
            // A longer limit of 90 is passed here, because the resync has to finish before the
            // Settings page returns.
            session.WaitForScreen("SettingsPage", 90);

            Assert.Equal(2L, session.ServerScalar("SELECT location_id FROM tblDevices WHERE device_id = 1"));
            Assert.Equal(3L, session.ServerScalar("SELECT zone_id FROM tblDevices WHERE device_id = 1"));
            var home = Tab<HomePage, HomePageViewModel>(session);
            // The home tab is read only after the wait, and then polled until both names show the
            // new project and zone.
            Until(() => home.ProjectName == "Millbrook Depot" && home.ZoneName == "Yard", "new project on home");
        }

        // Changing the server wipes the device database, saves the server type and starts again at FirstSyncPage.
        [Fact]
        public void ChangeServerResets()
        {
            using var session = AppSession.Synced();
            // A mark in the database file in use, gone once the file is deleted.
            DatabaseManager.GetInstance().GetSQLiteConnection.Execute("PRAGMA user_version = 7");
            Admin(session, null, null);
            // Five layout taps are executed before the Change database option is tapped.
            for (int i = 0; i < 5; i++) Exec("OnLayoutTapped");
            Tap("GroupedAdminOptionsModel", "Change database");
            session.WaitForScreen("ChangeServerPage");
            Exec("ItemTappedCommand", "dev");
            Exec("DoneButtonCommand");
            // The wait of 90 is for FirstSyncPage, and the later wait of 120 is for HomePage. The
            // user_version check comes after the second wait, so it reads the new database.
            session.WaitForScreen("FirstSyncPage", 90);

            // Application.Current.Properties is read inside HeadlessPlatform.Run, the same way the
            // test reads the current page.
            Assert.Equal("dev", HeadlessPlatform.Run(() => Application.Current.Properties["ServerType"]));
            session.WaitForScreen("HomePage", 120);
            Assert.Equal(0, DatabaseManager.GetInstance().GetSQLiteConnection.ExecuteScalar<int>("PRAGMA user_version"));
        }

        // The log files and the database are zipped and stored in the server's upload folder.
        [Fact]
        public void UploadLogsAndDatabase()
        {
            using var session = AppSession.Synced();
            Admin(session, "Upload device log files", null);
            Until(() => !(bool)Get("IsOneProcessRunning"), "log upload");
            // Status is read only after IsOneProcessRunning turns false, so it holds the upload's
            // final message.
            Assert.Equal("Log file uploaded successfully", Get("Status"));
            // CloseCommand runs before the second option is tapped, and the database upload's own
            // status is then awaited.
            Exec("CloseCommand");
            Tap("GroupedAdminOptionsModel", "Upload device database");
            Until(() => !(bool)Get("IsOneProcessRunning"), "database upload");
            Assert.Equal("DB file uploaded successfully", Get("Status"));

            var zips = Directory.GetFiles(Path.Combine(session.Folder, "server", "files", "dwp2", "Device_Data", "Live", "1"), "*.zip");
            // Both uploads land in the same folder for device 1. A count of two means each upload
            // stored its own zip.
            Assert.Equal(2, zips.Length);
            // Each zip must be non-empty, which rules out a file that was created but never
            // written.
            Assert.All(zips, z => Assert.True(new FileInfo(z).Length > 0));
        }

        // The rebuild loads the sensor with the operatives of the database that have two fingerprints, including
        // one the sensor lacked.
        [Fact]
        public void RebuildFingerprintSensor()
        {
            using var session = AppSession.Synced();
            var db = DatabaseManager.GetInstance().GetSQLiteConnection;
            foreach (string finger in new[] { "21", "22" })
                db.Execute("INSERT INTO tblUserTokens (user_id, is_active, revision_no, token_type_id, token_number, token_data, valid_from, enrolled_device_id, retry_count) VALUES (2, 1, 1, 20, ?, ?, '2024-01-01 00:00:00.0000000', 1, 0)",
                    finger, System.Text.Encoding.ASCII.GetBytes("SRXFP1:ben:" + finger));
            // The count is still 1 after the insert, so the new rows have not reached the sensor
            // by themselves. The later count of 2 shows the rebuild added them.
            Assert.Equal(1, HostPlatformInitializer.Fingerprint.GetFingerPrintCountInDB());

            Admin(session, "Rebuild fingerprint sensor templates", null);
            Until(() => !(bool)Get("IsOneProcessRunning"), "rebuild");
            Assert.Equal("Fingerprint sensor templates rebuilt successfully", Get("Status"));
            Assert.Equal(2, HostPlatformInitializer.Fingerprint.GetFingerPrintCountInDB());
        }

        /// <summary>Opens the admin options with the admin PIN and taps the option (if any), then waits for its page (if any).</summary>
        static void Admin(AppSession session, string option, string page)
        {
            Tab<SettingsPage, SettingsPageViewModel>(session);
            Pin("4321");
            session.WaitForScreen("AdminOptionsPage");
            // A null option leaves the test on AdminOptionsPage. ChangeServerResets relies on this
            // to do its own taps.
            if (option != null) Tap("GroupedAdminOptionsModel", option);
            // A null page skips the wait, for options that report through Status on the admin page
            // instead of opening a page.
            if (page != null) session.WaitForScreen(page);
        }

        /// <summary>Opens Alice Walker's edit options.</summary>
        static void EditAlice(AppSession session)
        {
            Admin(session, "Edit operative details", "SelectOperativeToEditPage");
            Set("SearchText", "Alice");
            // The search is narrowed to "Alice" before her item is tapped by name.
            Tap("OperativeSearchList", "Alice", "UserListItemTappedCommand");
        }

        /// <summary>On this page, taps the named item and (with next) taps Next.</summary>
        static void Pick(AppSession session, string page, string list, string name, bool next = true)
        {
            session.WaitForScreen(page);
            Tap(list, name);
            // Callers pass false for the edit options list, where the tap alone leads to the next
            // page.
            if (next) Exec("NextCommand");
        }

        /// <summary>Captures the two fingers through FingerprintCapturePage, then taps Next.</summary>
        static void Fingers(AppSession session, params string[] fingers)
        {
            foreach (string finger in fingers)
            {
                session.WaitForScreen("FingerSelectionPage");
                // The finger is chosen and Next taken before the capture page appears. The
                // template is presented only once that page is showing.
                Exec("FingerClickedCommand", finger);
                Exec("NextCommand");
                session.WaitForScreen("FingerprintCapturePage");
                // A fresh Guid in each template keeps every presented finger's data distinct,
                // including across runs. The assertion requires the sensor to accept each one.
                Assert.True(HostPlatformInitializer.Fingerprint.PresentFinger(System.Text.Encoding.ASCII.GetBytes("SRXFP1:new:" + finger + ":" + Guid.NewGuid().ToString("N"))));
            }
            // After the last finger the flow returns to FingerSelectionPage, where Next leaves the
            // fingerprint steps.
            session.WaitForScreen("FingerSelectionPage");
            Exec("NextCommand");
        }

        /// <summary>Takes the photo on PhotoCapturePage, signs the pad when asked, and taps Finish.</summary>
        static void PhotoAndSignature(AppSession session, byte[] photo, bool sign)
        {
            session.WaitForScreen("PhotoCapturePage");
            // The photo is set before the capture command, so the capture returns the bytes the
            // caller passed.
            HostPlatformInitializer.Camera.Photo = photo;
            Exec("CapturePhotoCommand");
            // The CommonProfile view is found inside the current page's content. The same view is
            // later passed to FinishCommand.
            var profile = HeadlessPlatform.Run(() => ((ContentView)((ContentPage)HeadlessPlatform.CurrentPage).Content).FindByName<ContentView>("CommonProfile"));
            if (sign)
                HeadlessPlatform.Run(() => profile.FindByName<SignaturePad.Forms.SignaturePadView>("SignaturePadEnrolView")
                    .AddStroke(new[] { new Point(1, 1), new Point(30, 12), new Point(60, 3) }));
            Exec("FinishCommand", profile);
        }
    }
}
