/*
 * Shared sign-in helpers that work through the caller's Prism navigation and dialog services; the
 * induction check takes a nullable state.
 */
using System.Threading.Tasks;
using Prism.Navigation;
using Prism.Services;

namespace Syrovex.Services
{
    public interface ICommonService
    {
        void GoToNextSignInPage(INavigationService navigationService);
        Task<bool> FailedOnlineInductionCheck(IPageDialogService pageDialogService, int? state);
    }
}
