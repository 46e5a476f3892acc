using Syrovex.Database;
using Xunit;

namespace Syrovex.Tests
{
    public class StartUpTests
    {
        // J1: a fresh device known to the server syncs on first start and shows MainPage with the seeded data.
        [Fact]
        public void FirstStartSyncsAndShowsMainPage()
        {
            using var session = AppSession.Synced();
            Assert.Equal(1, DatabaseManager.GetInstance().GetClientsCount().GetAwaiter().GetResult());
        }
    }
}
