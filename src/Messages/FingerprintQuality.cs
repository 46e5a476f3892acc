/*
 * Capture quality grades, with Nil meaning no grade; Red is 0, the default.
 */
namespace Syrovex.Messages
{
    public enum FingerprintQuality
    {
        Red,
        Yellow,
        Green,
        Nil
    }
}
