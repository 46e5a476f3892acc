/*
 * Thin injectable wrapper that forwards sign-in page navigation and the online induction check to
 * the static CommonUtil helpers, passing the Prism services through unchanged.
 */
using System.Threading.Tasks;
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;

namespace Syrovex.Services
{
    public class CommonService : ICommonService
    {
        public void GoToNextSignInPage(INavigationService navigationService)
        {
            CommonUtil.SigninNextPage(navigationService);
        }

        public Task<bool> FailedOnlineInductionCheck(IPageDialogService pageDialogService, int? state)
        {
            return CommonUtil.FailedOnlineInductionCheck(pageDialogService, state);
        }
    }
}
