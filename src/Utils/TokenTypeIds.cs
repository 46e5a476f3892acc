namespace Syrovex.Utils
{
    // token_type_id values of tblUserTokens: 2 signature, 20 fingerprint (token numbers 21-30 name
    // the finger), 41 manual sign in, 43 device (token number = device id), 50 CSCS card, 52 CSCS
    // card for dual authentication, 53 Mifare card, 54 face template.

    public enum DonTokenTypeName
    {
        Fingerprint = 20,
        Device = 43,
        Card = 50,
        DualAuthCardNumber = 52
    }

    /// <summary>
    /// The token counted as an operative's enrolment: fingerprints with a sensor, the manual
    /// token without one.
    /// </summary>
    public enum TokensDetail
    {
        FingerPrintSingleAuth = 20,
        FingerPrintDualAuth = 41
    }

    public enum GeneralToken
    {
        FaceTemplateExists = 54
    }

    public enum OperativeToken
    {
        CSCSToken = 52
    }

    public static class TokenTypes
    {
        public const int FacialRecognitionToken = 54;
    }
}
