using System;
using System.Collections.Generic;
using System.Linq;
using Syrovex.CustomCells;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Host;
using Syrovex.Host.Services;
using Syrovex.Utils;
using Syrovex.ViewModels;
using Syrovex.Views.OnSite;
using Syrovex.Views.Sync;
using Xamarin.Forms;
using Xunit;
using static Syrovex.Tests.Drive;

namespace Syrovex.Tests
{
    /// <summary>The on-site list, the evacuation roll call and the failed sign-in report.</summary>
    public class OnSiteTests
    {
        const string AliceThumb = "SRXFP1:alice:right-thumb:7f3a9c21e4b8";

        // The list shows the three signed in, narrowed by search and by zone; the admin PIN unlocks the detailed
        // rows, and a row opens the operative's sign-in details.
        [Fact]
        public void OnSiteListFiltersAndShowsDetails()
        {
            using var session = SignedInAliceBenChloe();
            var vm = Tab<OnSitePage, OnSitePageViewModel>(session);
            Until(() => Names(vm) == "Alice,Ben,Chloe", "three on site");
            Set("SearchText", "ben");
            Until(() => Names(vm) == "Ben", "search");
            Set("SearchText", "");
            Until(() => Names(vm) == "Alice,Ben,Chloe", "search cleared");
            Set("ZoneSelecetdIndex", HeadlessPlatform.Run(() => vm.ZonesList.ToList().FindIndex(z => z.zone_name == "Level 3 Deck")));
            Until(() => Names(vm) == "Ben", "zone");
            Set("ZoneSelecetdIndex", 0);
            Until(() => Names(vm) == "Alice,Ben,Chloe", "all zones");

            Click("Operative Details");
            session.WaitForScreen("PinNumberInputPage");
            Pin("4321");
            session.WaitForScreen("OnSitePage");
            // Back at the root, the tab refreshes itself into the detailed rows.
            Until(() => vm.ViewButtonText == "Hide Details" && Row("Ben").cell is MoreDataViewCell, "detailed list");
            TapRow("Ben");
            session.WaitForScreen("SigninDetailPage");
            var detail = session.ViewModel<SigninDetailPageViewModel>();
            Until(() => detail.TradeName == "Scaffolder" && detail.VisitType == "Work", "details");
            Assert.Equal(("Ben Carter", "Apex Scaffolding", "Operative"), (detail.UserName, detail.SupplierName, detail.UserType));
        }

        // Two of the three signed in are accounted for, one by tap and one by finger; a manager found by name
        // confirms; Finish with an empty pad is refused, then the signed roll call is stored with its operatives.
        [Fact]
        public void EvacuationRollCallSigned()
        {
            using var session = SignedInAliceBenChloe();
            Tab<OnSitePage, OnSitePageViewModel>(session);
            Click("Log Evac/Toolbox");
            session.WaitForScreen("EvacuationTypePage");
            TapRow("Fire evacuation");
            session.WaitForScreen("EvacuationUserListPage");
            TapRow("Ben");
            Finger(AliceThumb);
            Until(() => (string)Get("AccountedUsers") == "(2 of 3)", "two accounted for");
            Click("Next");
            session.WaitForScreen("FPUserVerifyPage");
            Click("Manual selection");
            session.WaitForScreen("ManualUserSearchPage");
            Set("SearchedText", "Alice");
            TapRow("Alice");
            session.WaitForScreen("UserSignaturePage");

            var db = DatabaseManager.GetInstance().GetSQLiteConnection;
            Click("Finish");
            Assert.StartsWith("Signature Required | Please provide a signature before continuing", HeadlessPlatform.Alerts.Last());
            Assert.Equal("UserSignaturePage", HeadlessPlatform.Screen);
            Assert.Equal(0, db.ExecuteScalar<int>("SELECT count(*) FROM tblEvacuation"));

            HeadlessPlatform.Run(() => HeadlessPlatform.CurrentPage.FindByName<SignaturePad.Forms.SignaturePadView>("SignaturePadEvacuationView")
                .AddStroke(new[] { new Point(10, 10), new Point(60, 40), new Point(120, 15) }));
            // A double tap on Finish stores the roll call once.
            Click("Finish", 2);
            session.WaitForScreen("OnSitePage");
            Assert.Equal(1, db.ExecuteScalar<int>("SELECT count(*) FROM tblEvacuation WHERE evac_type_id = 1 AND user_id = 1 AND length(evac_signature) > 0"));
            Assert.Equal("1,2", string.Join(",", db.QueryScalars<int>("SELECT user_id FROM tblEvacuationUsers ORDER BY user_id")));
        }

        // A finger the sensor does not know leads to the report: Ben is picked by the admin, photographed and
        // described, Alice's finger confirms, and the report is stored with note, photo and reporter.
        [Fact]
        public void FailedFingerprintReportSaved()
        {
            using var session = AppSession.Synced();
            Exec("FingerprintSignOutCommand");
            session.WaitForScreen("FingerprintSignInOutPage");
            Finger("SRXFP1:nobody:left-thumb:000000000000");
            session.WaitForScreen("UnidentifiedFingerprintPage");
            Click("Report");
            session.WaitForScreen("PinNumberInputPage");
            Pin("4321");
            session.WaitForScreen("ManualUserSearchPage");
            Set("SearchedText", "Ben");
            HostPlatformInitializer.Camera.Photo = Face;
            TapRow("Ben");
            session.WaitForScreen("SignInOutCameraPage");
            Until(() => (bool)Get("IsFinish"), "photo taken");
            Exec("CompleteCommand");
            session.WaitForScreen("ReportFailedSignInOutPage");
            Assert.False((bool)Get("IsNextButtonEnable"));
            Set("Note", "Finger not read after three tries");
            Until(() => (bool)Get("IsNextButtonEnable"), "note entered");
            Click("Next");
            session.WaitForScreen("FPUserVerifyPage");
            Finger(AliceThumb);
            session.WaitForScreen("HomePage");

            Assert.Contains(HeadlessPlatform.Alerts, a => a.StartsWith("Alert | Report saved successfully!"));
            var fail = Assert.Single(DatabaseManager.GetInstance().GetSQLiteConnection.Query<TimeLogFailEventsTable>("SELECT * FROM tblTimeLogFailEvents"));
            Assert.Equal((2, 1, "Finger not read after three tries"), (fail.user_id, fail.logged_by_user_id, fail.note));
            Assert.Equal(Face, fail.image);
        }

        /// <summary>A synced session after the server has opened visits for Alice (zone 1), Ben (zone 2) and Chloe (zone 1)
        /// and Sync Now has brought them to the device.</summary>
        static AppSession SignedInAliceBenChloe()
        {
            var session = AppSession.Synced();
            foreach (var (user, supplier, zone) in new[] { (1, 1, 1), (2, 2, 2), (3, 3, 1) })
                session.ServerScalar("INSERT INTO tblTimeLogs (time_id, location_id, supplier_id, user_id, user_type_id, trade_id, visit_type_id, login_device_id, login_date, is_login_manual_entry, is_failed_identification) VALUES (100 + @p0, 1, @p1, @p0, 1, 1, 1, 1, @p3, 1, 0);" +
                    "INSERT INTO tblTimeLogsGeoLocation (time_id, login_zone_id) VALUES (100 + @p0, @p2)", user, supplier, zone, DateTime.Now.AddMinutes(-10 * user).ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
            Tab<SyncPage>(session);
            Exec("OnSyncButtonClicked");
            Until(() => DatabaseManager.GetInstance().GetSQLiteConnection.ExecuteScalar<int>("SELECT count(*) FROM tblTimeLogsGeoLocation WHERE time_id > 100") == 3
                        && !LocalPropertiesStorage.GetIsSyncRunning(), "visits synced");
            return session;
        }

        static string Names(OnSitePageViewModel vm) =>
            HeadlessPlatform.Run(() => string.Join(",", vm.SigninSignoutItemModelList.Select(o => o.first_name).OrderBy(n => n)));

        static void Finger(string template)
        {
            HeadlessPlatform.Run(() => HostPlatformInitializer.Fingerprint.PresentFinger(System.Text.Encoding.ASCII.GetBytes(template)));
            HeadlessPlatform.WaitIdle();
        }

        static IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

        /// <summary>Taps the visible button showing this text.</summary>
        static void Click(string text, int times = 1)
        {
            HeadlessPlatform.Run(() =>
            {
                var button = (IButtonController)Descendants(HeadlessPlatform.CurrentPage).OfType<Button>()
                    .First(b => b.Text == text && b.IsVisible && b.IsEnabled);
                for (int i = 0; i < times; i++) button.SendClicked();
            });
            HeadlessPlatform.WaitIdle();
        }

        /// <summary>The row of the page's list whose item shows this text: its group and index, and its cell.</summary>
        static (ListView list, int group, int index, Cell cell) Row(string text) => HeadlessPlatform.Run(() =>
        {
            bool Shows(object item) => item.GetType().GetProperties()
                .Any(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0 && (string)p.GetValue(item) == text);
            foreach (var list in Descendants(HeadlessPlatform.CurrentPage).OfType<ListView>())
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                var groups = list.IsGroupingEnabled ? Enumerable.Range(0, rows.Count).Select(g => rows.GetGroup(g)).ToList() : new List<ITemplatedItemsList<Cell>> { rows };
                for (int g = 0; g < groups.Count; g++)
                    for (int i = 0; i < groups[g].Count; i++)
                        if (Shows(groups[g][i].BindingContext)) return (list, list.IsGroupingEnabled ? g : -1, i, groups[g][i]);
            }
            return (null, -1, -1, null);
        });

        /// <summary>Waits for the row showing this text, and taps it.</summary>
        static void TapRow(string text)
        {
            var row = Row(text);
            Until(() => (row = Row(text)).list != null, "row " + text);
            HeadlessPlatform.Run(() =>
            {
                if (row.group < 0) row.list.NotifyRowTapped(row.index, row.cell);
                else row.list.NotifyRowTapped(row.group, row.index, row.cell);
            });
            HeadlessPlatform.WaitIdle();
        }
    }
}
