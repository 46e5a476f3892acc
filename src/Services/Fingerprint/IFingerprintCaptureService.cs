/*
 * Fingerprint enrolment steps: record the two finger positions and the captured state, run quality
 * tests, then save or update templates for a user ID. The tests and both save methods report a
 * FingerprintEnrolStatus, and the reset methods clear the positions, the sensor user and the
 * repository.
 */
using System.Threading.Tasks;
using Syrovex.Messages;

namespace Syrovex.Services.Fingerprint
{
    public interface IFingerprintCaptureService
    {
        void SetIsCapturedFP(bool hasCaptured);
        void SetFingerPosition1(int fingerPosition);
        void SetFingerPosition2(int fingerPosition);
        int GetFingerPosition1();
        int GetFingerPosition2();
        void ResetFingerPosition1();
        void ResetFingerPosition2();
        void ResetFPSensorUser();
        void ResetFingerprintRepository();
        FingerprintEnrolStatus FingerprintQualityTestForFinger1();
        FingerprintEnrolStatus FingerprintQualityTest();
        Task<FingerprintEnrolStatus> SaveFingerprintInDB(int userId);
        void SetFingerprintTemplateRevisionNumber(int revisionNo);
        Task<FingerprintEnrolStatus> UpdateFingerprintInSensorDB(int userId);
    }
}
