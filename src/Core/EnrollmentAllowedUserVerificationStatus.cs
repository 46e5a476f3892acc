/*
 * Three verification states, numbered 0 to 2, from unverified to verified.
 */
namespace Syrovex.Core
{
    public enum EnrollmentAllowedUserVerificationStatus
    {
        Unverified = 0,

        Pending = 1,

        Verified = 2
    }
}
