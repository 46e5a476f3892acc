/*
 * Two sign-in or sign-out error kinds; NOT_FOUND is 0, the default.
 */
namespace Syrovex.Utils
{
    public enum SignInOutErrorEnum
    {
        NOT_FOUND,
        FAIL_TO_ADD
    }
}
