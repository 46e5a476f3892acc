/*
 * Creates a SQLite interface on the app's database path when constructed.
 */
using Syrovex.Data;

namespace Syrovex.Zumero
{
    public class Fetch
    {
        private SQLiteInterface _interface;
        public Fetch()
        {
            _interface = new SQLiteInterface(App.DatabasePath);
        }
    }
}
