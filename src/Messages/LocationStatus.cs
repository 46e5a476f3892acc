/*
 * Location access states; Authorized is the first member, 0, and the default.
 */
namespace Syrovex.Messages
{
    public enum LocationStatus
    {
        Authorized,
        Restricted,
        AuthorizedWhenInUse,
        Denied,
        NotDetermined,
        Unknown,
        Unavailable  
    }
}
