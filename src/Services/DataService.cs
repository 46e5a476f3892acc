/*
 * Injectable facade over the DatabaseManager singleton. Each method awaits the matching database
 * call and returns its result unchanged, covering WBS types, locations, online induction state and
 * a user's card records.
 */
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syrovex.Services
{
    public class DataService : IDataService
    {
        private DatabaseManager _databaseManager;

        public DataService()
        {
            // The instance is fetched once here and reused by every method, so all calls go
            // through the same manager that other code gets from GetInstance.
            _databaseManager = DatabaseManager.GetInstance();
        }
        public async Task<List<WBSType>> GetWBSTypes()
        {
            return await _databaseManager.GetWBSTypes();
        }
        public async Task<List<Location>> GetLocations()
        {
            return await _databaseManager.GetLocations();
        }

        /// <summary>
        /// The result is int? as the database layer gives it, so callers must handle a null state.
        /// </summary>
        public async Task<int?> GetOnlineInductionState(int userId, int locationId)
        {
            return await _databaseManager.GetOnlineInductionState(userId, locationId);
        }

        public async Task<List<OperativeDetailModel>> GetUsersValidCardsAsync(int userId)
        {
            return await _databaseManager.GetUsersValidCardsAsync(userId);
        }
        
        public async Task<OperativeDetailModel> GetRegisteredCardNumberHolders(string cardNumber, bool isEnroll)
        {
            return await _databaseManager.GetRegisteredCardNumberHolders(cardNumber, isEnroll);
        }

        public async Task<bool> DeactivateUserCards(int userId)
        {
            return await _databaseManager.DeactivateUserCards(userId);
        }
    }
}
