/*
 * Async local data queries: WBS types, locations, induction state, a user's cards and card
 * holders, and card deactivation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Syrovex.Database.Tables;
using Syrovex.Models;

namespace Syrovex.Services
{
    public interface IDataService
    {
        Task<List<WBSType>> GetWBSTypes();
        Task<List<Location>> GetLocations();
        /// <summary>
        /// The result is int?, so callers can tell "no state" (null) apart from a state of 0.
        /// </summary>
        Task<int?> GetOnlineInductionState(int userId, int locationId);
        Task<List<OperativeDetailModel>> GetUsersValidCardsAsync(int userId);
        Task<OperativeDetailModel> GetRegisteredCardNumberHolders(string cardNumber, bool isEnroll);
        Task<bool> DeactivateUserCards(int userId);
    }
}
