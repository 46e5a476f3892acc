/*
 * Gives the database file path and deletes the database.
 */
namespace Syrovex.Services
{
    public interface ISQLDatabaseService
    {
        string GetDatabasePath();
        void DeleteDatabase();
    }
}
