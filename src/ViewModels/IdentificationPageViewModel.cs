/*
 * Fills the identification screen from the sign in/out repository when Prism initializes the page,
 * then hands the Next tap to IdentificationPageSigninNextPage together with the settings service,
 * database and that same repository. The values are read once, so a later change in the repository
 * does not reach this screen.
 */
using System.Threading.Tasks;
using Prism.Navigation;
using Prism.Services;
using Syrovex.Database;
using Syrovex.Services;
using Syrovex.Utils;
using Syrovex.ViewModels.Base;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Shows the operative identified by fingerprint, card or PIN; Next confirms it is them and
    /// goes on to the sign-in steps.
    /// </summary>
    public class IdentificationPageViewModel : BaseNavigationViewModel, IInitialize
    {
        private readonly DatabaseManager _database;
        private readonly SignInSignOutRepository _signInSignOutRepository;

        public IdentificationPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IAppSettingsService appSettingsService,
            DatabaseManager databaseManager,
            SignInSignOutRepository signInSignOutRepository)
            : base(navigationService, null, pageDialogService, null, appSettingsService)
        {
            _database = databaseManager;
            _signInSignOutRepository = signInSignOutRepository;
        }

        public void Initialize(INavigationParameters parameters)
        {
            // One flag picks both texts: true gives "Sign In - Identification" and "Welcome",
            // false gives "Sign Out - Identification" and "Good Bye".
            var isSignIn = _signInSignOutRepository.IsSignInItem;
            SubTitle = $"Sign {(isSignIn ? "In" : "Out")} - Identification";
            HeaderText = isSignIn ? "Welcome" : "Good Bye";
            UserId = _signInSignOutRepository.UserID;
            // The names are joined with one space, so an empty second name leaves a trailing
            // space.
            UserName = _signInSignOutRepository.FirstName + " " + _signInSignOutRepository.SecondName;
            CompanyName = _signInSignOutRepository.CompanyName;
            CaptureImage = _signInSignOutRepository.ProfilePhoto;
        }

        protected override Task NextButtonClicked()
        {
            // The step's task is returned rather than awaited here, so its completion and any
            // fault reach the caller of NextButtonClicked.
            return this.IdentificationPageSigninNextPage(AppSettingsService, _database, _signInSignOutRepository);
        }
    }
}
