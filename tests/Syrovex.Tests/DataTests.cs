/*
 * Each test starts its own synced app session and checks the app from inside: one writes a visit
 * through each of the database manager's time-log insert methods and reads it back through the
 * app's queries and direct SQLite lookups, the other checks the on-site page's gradient grid in
 * both layouts and the search page's custom search bar. Wait blocks on each async database call in
 * turn, so every step sees the previous one's row. Descendants walks the logical tree to find
 * custom views inside a page.
 */
using System.Collections.Generic;
using System.Linq;
using Syrovex.CustomViews;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Host;
using Syrovex.Utils;
using Syrovex.ViewModels;
using Syrovex.ViewModels.UserEnrollment;
using Syrovex.Views.OnSite;
using Xamarin.Forms;
using Xunit;

namespace Syrovex.Tests
{
    public class DataTests
    {
        // A visit written with each time-log class through DatabaseManager reads back through the app's own queries.
        [Fact]
        public void TimeLogRowsReadBackThroughTheAppsQueries()
        {
            using var session = AppSession.Synced();
            var db = DatabaseManager.GetInstance();
            // The same string is both the stored login_date and the key the row is looked up by,
            // and it is compared again after the signed-in query, so it is taken once.
            string now = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss");
            byte[] photo = { 0x89, 0x50, 0x4e, 0x47, 7, 7, 7 };
            // Ben signs in at Level 3 Deck (zone 2) on WBS 2.
            Assert.True(Wait(db.InsertTimeLog(new TimeLogsModel { location_id = 1, supplier_id = 2, user_id = 2, user_type_id = 1, trade_id = 3, visit_type_id = 1, login_device_id = 1, login_date = now, location_wbs_id = 2 })));
            // The lookup uses the same date string and 2, the user_id just inserted; the generated
            // time_id it returns keys every insert that follows.
            var log = Wait(db.GetTimeLogsData(now, 2));
            Assert.Equal(2, log.location_wbs_id);
            // The coordinates go in as doubles and come back in the assertion below as whole
            // numbers scaled by a million, e.g. 51.507351 is stored as 51507351; the last argument
            // is stored as login_zone_id.
            Assert.True(Wait(db.InsertTimeLogGeoLocation(51.507351, -0.127758, log.time_id, 2)));
            Assert.True(Wait(db.AddOrUpdateTimeLogGeoLocationWBSTypeId(log.time_id, 1)));
            Assert.True(Wait(db.InsertData(new TimeLogsImagesModel { time_id = log.time_id, login_image = photo })));
            Assert.True(Wait(db.InsertData(new TimeLogsFacialRecognitionModel { time_id = log.time_id, login_match = 97, login_is_gps_bypassed = true })));
            Assert.True(Wait(db.InsertData(new TimeLogFailEventsTable { user_id = 3, location_id = 1, log_date = now, device_id = 1, is_login = true, note = "finger not read", image = photo, gps_latitude = 51507351 })));

            // The assertion relies on an empty search text and -1 not narrowing the result, so the
            // single open visit is the only row.
            var onSite = Assert.Single(Wait(db.GetSignedInUsers("", -1)));
            Assert.Equal(("Ben", "Level 3 Deck", now), (onSite.first_name, onSite.zone_name, onSite.login_date));
            Assert.Equal(photo, onSite.login_image);
            var geo = db.GetSQLiteConnection.Find<TimeLogsGeoLocationModel>(log.time_id);
            Assert.Equal((51507351L, -127758L, 2, 1), (geo.login_gps_latitude, geo.login_gps_longitude, geo.login_zone_id, geo.wbs_type_id));
            Assert.Equal(photo, Wait(db.GetTimeLogsImage(log.time_id)).login_image);
            var face = Wait(db.GetTblTimeLogsFacialRecognition(log.time_id));
            // login_is_offline was never set on the inserted model, so it reads back false.
            Assert.Equal((97, true, false), (face.login_match, face.login_is_gps_bypassed, face.login_is_offline));
            var fail = Assert.Single(db.GetSQLiteConnection.Query<TimeLogFailEventsTable>("SELECT * FROM tblTimeLogFailEvents"));
            Assert.Equal((3, "finger not read", true, 51507351), (fail.user_id, fail.note, fail.is_login, fail.gps_latitude));
            Assert.Equal(photo, fail.image);
        }

        // The on-site views draw their GradientColorGridLayout in the view model's colours (also after a rotation), and
        // a name typed into SearchOperativePage's CustomSearchBar finds the operative.
        [Fact]
        public void ViewsWithCustomViewsLoad()
        {
            using var session = AppSession.Synced();
            HeadlessPlatform.Run(() =>
            {
                var tabs = (TabbedPage)((NavigationPage)Application.Current.MainPage).RootPage;
                var onSite = tabs.Children.OfType<OnSitePage>().Single();
                var vm = (OnSitePageViewModel)onSite.BindingContext;
                // Without this check, colours left at Default on both the view model and the grid
                // would pass the comparison below.
                Assert.NotEqual(Color.Default, vm.GradientStartColor);
                void Check(View view)
                {
                    var grid = Descendants(view).OfType<GradientColorGridLayout>().First();
                    Assert.Equal((vm.GradientStartColor, vm.GradientEndColor), (grid.StartColor, grid.EndColor));
                    Assert.IsType<LinearGradientBrush>(grid.Background);
                }
                Check(onSite.Content);
                // Swapping in the portrait view stands in for a rotation; the new grid must take
                // the same colours from the view model.
                onSite.Content = new OnSitePortraitView();
                Check(onSite.Content);
            });

            HeadlessPlatform.Run(() => ((Prism.Unity.PrismApplication)Application.Current).NavigationService.NavigateAsync("SearchOperativePage"));
            session.WaitForScreen("SearchOperativePage");
            var search = session.ViewModel<SearchOperativePageViewModel>();
            // Setting Text on the bar must reach SearchText through its binding at once, since the
            // next line checks it without waiting.
            HeadlessPlatform.Run(() => Descendants(HeadlessPlatform.CurrentPage).OfType<CustomSearchBar>().Single().Text = "Alice");
            Assert.Equal("Alice", search.SearchText);
            // The result list fills asynchronously after the search text changes, so this waits
            // instead of asserting directly.
            Assert.True(HeadlessPlatform.WaitFor(() => search.OperativeSearchList?.Any(o => o.last_name == "Walker") == true));
        }

        /// <summary>
        /// GetAwaiter().GetResult() rethrows a failed task's exception itself rather than wrapped
        /// in an AggregateException.
        /// </summary>
        static T Wait<T>(System.Threading.Tasks.Task<T> task) => task.GetAwaiter().GetResult();

        /// <summary>
        /// Yields the element itself first, then its logical children depth-first.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }
}
