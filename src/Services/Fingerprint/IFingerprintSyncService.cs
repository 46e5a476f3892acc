/*
 * Fingerprint database sync plus sensor queries; both sync methods report through an
 * ISyncStatusCallback that the caller passes on each call.
 */
using Syrovex.Events;

namespace Syrovex.Services.Fingerprint
{
    public interface IFingerprintSyncService
    {
        void FingerprintDBSync(ISyncStatusCallback mSyncStatusCallback);
        void DoFPCompleteSync(ISyncStatusCallback mSyncStatusCallback);
        void Init();
        string GetSensorDetails();
        int GetMaxTemplateOnDevice();
        int GetFingerPrintCountInDB();
    }
}
