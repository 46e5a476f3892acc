/*
 * Result of an attempt to start a sync; Started is 0, the default.
 */
namespace Syrovex.Messages
{
    public enum SyncStartState
    {
        Started,
        NoInternet,
        AlreadyRunning,
        InvalidCredential,
        ExecutingCmd,
        BatteryLow
    }
}
