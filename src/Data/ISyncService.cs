/*
 * Sync contract: a running check, a background start that reports through a callback, and a revert
 * of local changes.
 */
using Syrovex.Events;
using Syrovex.Models;

namespace Syrovex.Data
{
    public interface ISyncService
    {
        bool IsSyncRunning();
        void StartBackgroundSync(SyncParams syncParams, string startFrom, ISyncStatusCallback syncStatusCallback);
        void RevertLocalChanges();
    }
}
