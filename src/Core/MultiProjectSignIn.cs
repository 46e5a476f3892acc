/*
 * Two-state switch: 0 is disabled and 1 is enabled.
 */
namespace Syrovex.Core
{
    public enum MultiProjectSignIn
    {
        Disabled = 0,

        Enabled = 1
    }
}
