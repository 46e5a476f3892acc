/*
 * Outcomes and UI signals of fingerprint enrolment: sensor setup and teardown, the three capture
 * samples, quality colours, and the error cases. IFingerprintCaptureService returns these values
 * from its quality tests and from its save and update methods.
 */
namespace Syrovex.Messages
{
    public enum FingerprintEnrolStatus
    {
        OnINIT,
        OnDeINIT,
        onDeINITSensorOnly,
        EnableRescan,
        FirstCaptureCompleted,
        SecondCaptureCompleted,
        CaptureSecondFinger,
        CanGoNextPage,
        ClickRescan,
        CaptureQualityRed,
        CaptureQualityYellow,
        CaptureQualityGreen,
        UserAlreadyExists,
        InvalidUserId,
        SameFinger,
        CaptureErrorMessage,
        FirstSampleScanned,
        SecondSampleScanned,
        ThirdSampleScanned,
        SuccessfullySaved,
        ErrorForFPDatabase,
        ErrorForFPSensor,
        UnexpectedError
    }
}
