using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Syrovex.Data;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Host;
using Syrovex.Host.Services;
using Syrovex.Models;
using Syrovex.Utils;
using Syrovex.ViewModels;
using Xunit;
using ZSSTestApp.Data;

namespace Syrovex.Tests
{
    /// <summary>The rules the sign-in, enrolment, settings and row cache rest on, through their callers in the app.</summary>
    public class RulesTests
    {
        // After identification: forced H&S (hs), then PPE until the operative's items are chosen (pe), then the
        // project's travel step; with project choice on, another project's unaccepted statement comes first.
        [Fact]
        public void SignInStepsFollowNoticesAndSettings()
        {
            using var session = AppSession.Synced();
            // Alice (PIN 1111) accepted the statement, was inducted and confirmed PPE here, but chose no PPE items.
            Assert.Equal("HealthAndSafetyPage", AfterIdentification(session, "1111"));
            Setting("hs", "0");
            Assert.Equal("PPEPage", AfterIdentification(session, "1111"));
            var db = DatabaseManager.GetInstance();
            foreach (var ppe in db.GetLocationPPEList(1, 1).GetAwaiter().GetResult())
                Assert.True(db.InsertData(new UserPPEModel { user_id = 1, location_id = 1, ppe_id = ppe.ppe_id }).GetAwaiter().GetResult());
            Setting("pe", "0");
            Assert.Equal("CarbonCapturePage", AfterIdentification(session, "1111"));

            Setting("multiprojectsignin", "1");
            Assert.Equal("ProjectSignInOutPage", AfterIdentification(session, "1111", goHome: false));
            var projects = session.ViewModel<ProjectSignInOutPageViewModel>();
            Assert.True(HeadlessPlatform.WaitFor(() => projects.Locations.Count == 2));
            HeadlessPlatform.Run(() =>
            {
                projects.SelectCommand.Execute(projects.Locations.Single(l => l.Name == "Millbrook Depot"));
                projects.NextCommand.Execute();
            });
            session.WaitForScreen("DataProtectionStatementPage");
        }

        // Enrolment from an unknown card is refused while enrolment is off on the device, and goes to the admin PIN when on.
        [Fact]
        public void EnrolmentFromUnknownCardFollowsTheSetting()
        {
            using var session = AppSession.Synced();
            Setting("userenrolment", "0");
            PresentUnknownCard();
            Assert.True(HeadlessPlatform.WaitFor(() => HeadlessPlatform.Alerts.Any(a => a.Contains("Enrolment is not enabled on this device."))));
            Assert.Equal("HomePage", HeadlessPlatform.Screen);
            Assert.Null(UserEnrolmentRepository.GetInstance().cardModel);

            Setting("userenrolment", "1");
            PresentUnknownCard();
            session.WaitForScreen("PinNumberInputPage");
            Assert.Equal("Admin access using pin number", session.ViewModel<PinNumberInputPageViewModel>().SubTitle);
            Assert.Equal("99887766", UserEnrolmentRepository.GetInstance().cardModel.CardRegNo);
            Assert.Equal(TypeOfFlow.Enrol, AppSettingsRepository.GetInstance().CurrentFlowProcess);
        }

        // A settings change goes through the config string and back: every other key is kept, and the settings reload.
        [Fact]
        public void ConfigStringRoundTripKeepsOtherSettings()
        {
            using var session = AppSession.Synced();
            var db = DatabaseManager.GetInstance();
            var expected = CommonUtil.ConfigStringToDictionary(db.GetDeviceModel().GetAwaiter().GetResult().config_settings);
            Assert.Equal("1", expected["hs"]);
            Assert.True(db.UpdateConfigSettingInDeviceTable(new Dictionary<string, string> { { "hs", "0" }, { "orientation", "2" } }, true).GetAwaiter().GetResult());
            expected["hs"] = "0";
            expected["orientation"] = "2";
            Assert.Equal(expected, CommonUtil.ConfigStringToDictionary(db.GetDeviceModel().GetAwaiter().GetResult().config_settings));
            Assert.False(AppSettingsRepository.GetInstance().ShouldConfirmHealthAndSafety);
            Assert.Equal(2, AppSettingsRepository.GetInstance().Orientation);
            Assert.True(AppSettingsRepository.GetInstance().ShouldConfirmPPE);
        }

        // DynamicList keeps the 50 rows read last: a row read again stays, the least recently read one is loaded anew.
        [Fact]
        public void DynamicListEvictsTheLeastRecentlyReadRow()
        {
            string path = Path.Combine(Path.GetTempPath(), "syrovex-lru-" + Guid.NewGuid().ToString("N") + ".db");
            using (var create = new SqliteConnection("Data Source=" + path))
            {
                create.Open();
                var cmd = create.CreateCommand();
                cmd.CommandText = "CREATE TABLE t (id INTEGER PRIMARY KEY, name TEXT, z_rv INTEGER);" +
                                  "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 51) INSERT INTO t SELECT i, 'row ' || i, 0 FROM n;";
                cmd.ExecuteNonQuery();
            }
            using var db = new SQLiteInterface(path);
            var list = new DynamicList(db, "t", db.ReadRowIDs("t"));
            var rows = Enumerable.Range(0, 50).Select(i => list[i]).ToList();
            Assert.Same(rows[0], list[0]);
            Assert.NotSame(rows[0], list[50]);
            Assert.Same(rows[0], list[0]);
            Assert.NotSame(rows[1], list[1]);
        }

        // The row browser reads one table after another, saves edited and new rows of any declared type, and closes.
        [Fact]
        public void RowBrowserReadsAndSavesRowsOfEachTable()
        {
            string path = Path.Combine(Path.GetTempPath(), "syrovex-rows-" + Guid.NewGuid().ToString("N") + ".db");
            using (var create = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                create.Open();
                var cmd = create.CreateCommand();
                cmd.CommandText = "CREATE TABLE t (id INTEGER PRIMARY KEY, name TEXT, z_rv INTEGER); INSERT INTO t VALUES (1, 'row 1', 0);" +
                                  "CREATE TABLE u (id INTEGER PRIMARY KEY, code varchar(20), note text(40)); INSERT INTO u VALUES (1, 'A', 'first');";
                cmd.ExecuteNonQuery();
            }
            var db = new SQLiteInterface(path);
            Assert.Equal("row 1", db.LoadSingleRow("t", 1).Column1);
            UIModel row = db.LoadSingleRow("u", 1);
            Assert.Equal(("A", "first", 3), (row.Column1, row.Column2, row.NumberOfColumns));
            row.Column1 = "B";
            db.SaveUIModel(row);
            UIModel added = db.GetUIModel("u");
            added.Column1 = "C";
            added.Column2 = "second";
            db.SaveUIModel(added);
            db.Dispose();
            // Closed means the file is no longer open in this process (a connection with statements left open stays).
            Assert.DoesNotContain(path, Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget));
            using var check = new SqliteConnection("Data Source=" + path);
            check.Open();
            var read = check.CreateCommand();
            read.CommandText = "SELECT group_concat(code || ' ' || note, ', ') FROM (SELECT * FROM u ORDER BY id)";
            Assert.Equal("B first, C second", read.ExecuteScalar());
        }

        /// <summary>Changes one device setting the way the app does (config string in tblDevices, settings reloaded).</summary>
        static void Setting(string key, string value) =>
            Assert.True(DatabaseManager.GetInstance().UpdateConfigSettingInDeviceTable(new Dictionary<string, string> { { key, value } }, true).GetAwaiter().GetResult());

        /// <summary>PIN sign in from home, Next on IdentificationPage; returns the page shown next, then back home.</summary>
        static string AfterIdentification(AppSession session, string pin, bool goHome = true)
        {
            var home = session.ViewModel<HomePageViewModel>();
            HeadlessPlatform.Run(() => home.PinImageTappedCommand.Execute());
            session.WaitForScreen("PinNumberInputPage");
            var pad = session.ViewModel<PinNumberInputPageViewModel>();
            HeadlessPlatform.Run(() =>
            {
                foreach (char digit in pin) pad.NumberButtonCommand.Execute(digit.ToString());
                pad.NextButtonCommand.Execute(null);
            });
            session.WaitForScreen("IdentificationPage");
            HeadlessPlatform.Run(() => session.ViewModel<IdentificationPageViewModel>().NextButtonCommand.Execute(null));
            Assert.True(HeadlessPlatform.WaitFor(() => HeadlessPlatform.Screen != "IdentificationPage"));
            HeadlessPlatform.WaitIdle();
            string shown = HeadlessPlatform.Screen;
            if (goHome)
            {
                HeadlessPlatform.Run(() => ((Prism.Unity.PrismApplication)Xamarin.Forms.Application.Current).NavigationService.GoBackToRootAsync());
                session.WaitForScreen("HomePage");
            }
            return shown;
        }

        static void PresentUnknownCard() =>
            Assert.True(HeadlessPlatform.Run(() => HostPlatformInitializer.Nfc.PresentCscsCard(new CSCSCardModel { CardRegNo = "99887766", HolderFullName = "New Starter" })));
    }
}
