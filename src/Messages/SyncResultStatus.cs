/*
 * End states of a sync run, passed to ISyncStatusCallback.SyncErrorCallback; StopOnError is 0.
 */
namespace Syrovex.Messages
{
    public enum SyncResultStatus
    {
        StopOnError,
        CompletedOnSuccess,
        InProcess,
        StopOnAuthenticationError,
        StopOnCancel,
        StopOnAlreadyRunning,
        StopOnSqlError
    }
}
