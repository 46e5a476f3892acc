/*
 * Server environments to target; Live is 0 and so is the enum default.
 */
namespace Syrovex.Network
{
    public enum ServerType
    {
        Live,
        Staging,
        Dev
    }
}
