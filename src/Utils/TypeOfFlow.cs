/*
 * Which app flow is running, from the sign-in methods to enrolment, evacuation and settings;
 * FingerprintSignInOut is 0, the default.
 */
namespace Syrovex.Utils
{
    public enum TypeOfFlow
    {
        FingerprintSignInOut,
        CSCSSignInOut,
        ManualPinSignInOut,
        ManualSignIn,
        ManualSignOut,
        Enrol,
        Evacuation,
        Settings,
        VerifyCSCS,
        OnSite,
        FaceRecognitionSignInOut,
        MifareClassicSignInOut,
        WorkerManualSignIn,
        WorkerManualSignInPPE,
        WorkerManualSignInDataProtection
    }
}
