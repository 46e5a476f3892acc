namespace Syrovex.Enums
{
    /// <summary>
    /// token_type_id values, as in Syrovex.Utils.DonTokenTypeName.
    /// </summary>
    public enum TokenTypeId
    {
        FacialRecognitionWallet = 54
    }

    public enum TokenType
    {
        BasicSignInSignOut = 43,
        FacialRecognitionSignInSignOut = 54
    }

    /// <summary>
    /// The "checkqualifications" setting: 0 off, 1 warn, 2 warn and ask an admin PIN to go on.
    /// </summary>
    public enum CheckQualifications
    {
        WithPin = 2
    }
}
