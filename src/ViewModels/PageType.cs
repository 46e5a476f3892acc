/*
 * Assembly-internal page kinds: sign in, sign out and failed report; SignIn is 0.
 */
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;


namespace Syrovex.ViewModels
{
    internal enum PageType
    {
        SignIn,
        SignOut,
        FailedReport
    }
}
