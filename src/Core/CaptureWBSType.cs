/*
 * Has the same three values as CaptureWBS: disabled, sign-in, or sign-out.
 */
namespace Syrovex.Core
{
    public enum CaptureWBSType
    {
        Disabled = 0,

        AtSignIn = 1,

        AtSignOut = 2
    }
}
