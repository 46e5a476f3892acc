/*
 * Foreground or background state; BACKGROUND is 0 and so is the enum default.
 */
namespace Syrovex.Messages
{
    public enum AppLifeCycleState
    {
        BACKGROUND,
        FORGROUND
    }
}
