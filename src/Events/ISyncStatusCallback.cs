/*
 * Callback contract for sync progress, completion and errors, with errors carried as a
 * SyncResultStatus value.
 */
using Syrovex.Messages;

namespace Syrovex.Events
{
    public interface ISyncStatusCallback
    {
        void SyncProgressCallback(string progressString, float progress, bool isProgress);
        void SyncCompletedCallback();
        void SyncErrorCallback(SyncResultStatus syncResultState);
    }
}
