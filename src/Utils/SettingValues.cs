namespace Syrovex.Utils
{
    // Values of the device config settings, as the synced config stores them.

    /// <summary>
    /// The "singleusermode" setting: 0 for a shared kiosk, 1 or 2 for a device tied to its users.
    /// </summary>
    public enum DonSingleUserMode
    {
        Unknown = 0,
        YesParamTrue = 1,
        YesParamFalse = 2
    }

    public enum SingleUserMode
    {
        mandatory = 1,
        optional = 2
    }

    public enum SingleUserModeConstants
    {
        ON = 1,
        EnhancedSingleUserMode = 2
    }

    /// <summary>
    /// Phone apps in these modes sync after each sign in/out.
    /// </summary>
    public enum AppType
    {
        Worker = 1,
        Both = 2
    }

    /// <summary>
    /// The "manualsignin" setting: how a manual sign in finds the operative, by a token, by user
    /// id or by name alone.
    /// </summary>
    public enum DonManualSignIn
    {
        Unknown = 0,
        AppForPIV = 3,
        BomgarForPIV = 4,
        BomgarForUserId = 5
    }

    public enum ManualSigninConstants
    {
        CARD_NUMBER = 1,
        FINGERPRINT = 2
    }

    public enum SignInMode
    {
        eager = 6,
        eagerpin = 7
    }

    /// <summary>
    /// The "operativedetails" setting: which name is shown under an operative.
    /// </summary>
    public enum OperativeConstants
    {
        None = 0,
        Supplier = 1,
        Trade = 2,
        Department = 3
    }

    /// <summary>
    /// The "cscs" setting: 5 asks a CSCS card as second factor after a fingerprint.
    /// </summary>
    public enum CSCSSignInSettings
    {
        FingerOrCSCS = 5
    }

    /// <summary>
    /// The "orientation" setting; any other value locks the screen to that rotation.
    /// </summary>
    public static class Orientation
    {
        public const int Automatic = 0;
    }
}
