/*
 * Sign-in/out result callback: success, or failure with an error enum and message.
 */
using Syrovex.Utils;

namespace Syrovex.Events
{
    public interface ISignInOutCallback
    {
        void OnSuccess();
        void OnFailure(SignInOutErrorEnum errorEnum, string msg);
    }
}
