/*
 * Selects when capture happens: disabled, at sign-in, or at sign-out.
 */
namespace Syrovex.Core
{
    public enum CaptureWBS
    {
        Disabled = 0,
        
        AtSignIn = 1, 
        
        AtSignOut = 2
    }
}
