/*
 * Prepares the health and safety step of a sign-in or sign-out flow. On initialization it loads
 * the notice text for the current location and client, turns escaped angle brackets back into
 * markup, and on iOS wraps it in a full HTML document. The Next button stays disabled until the
 * user accepts. Pressing Next flags the shared repository and continues to the PPE page or the
 * camera sign-in page.
 */
using System.Text;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Utils;
using Prism.Navigation;
using Syrovex.ViewModels.Base;
using Syrovex.Services;
using Prism.Services;

namespace Syrovex.ViewModels
{
    public class HealthAndSafetyPageViewModel : BaseNavigationViewModel, IInitializeAsync
    {
        #region --- Private Readonly Fields ---

        private readonly DatabaseManager _database;
        private readonly SignInSignOutRepository _signInSignOutRepository;

        #endregion

        #region --- Private Fields ---

        private bool _isAccepted;
        private string _hsDescription;

        #endregion

        #region --- Public Properties ---

        public bool IsAccepted
        {
            get => _isAccepted;
            // SetProperty returns true only when the value actually changes, so the Next button
            // follows acceptance on each toggle.
            set { if(SetProperty(ref _isAccepted, value)) IsNextButtonEnabled = value; }
        }

        public string Description
        {
            get => _hsDescription;
            set => SetProperty(ref _hsDescription, value);
        }

        public string AgreeMessage => $"I acknowledge that I have read the above health and safety notice";
        
        #endregion

        #region --- Constructor ---

        public HealthAndSafetyPageViewModel(Prism.Navigation.INavigationService navigationService, 
            IPageDialogService pageDialogService,
            IAppSettingsService appSettingsService,
            DatabaseManager databaseManager,
            SignInSignOutRepository signInSignOutRepository) : base(navigationService, null, 
            pageDialogService, null, appSettingsService)
        {
            _database = databaseManager;
            _signInSignOutRepository = signInSignOutRepository;
        }
        #endregion
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Disabled here so Next cannot be used before the notice is acknowledged.
            IsNextButtonEnabled = false;
            SubTitle = $"Sign {(_signInSignOutRepository.IsSignInItem ? "In" : "Out")} - Health and Safety";
            // A non-null override from the repository takes precedence; each id falls back to the
            // stored location details separately.
            Description = await _database.GetHealthAndSafetyText(
                _signInSignOutRepository.LocationOverride ?? AppSettingsService.LocationDetails.location_id,
                _signInSignOutRepository.ClientIdOverride ?? AppSettingsService.LocationDetails.client_id);
            // Only the two angle-bracket entities are decoded; any other escaped entity stays as
            // text.
            Description = Description.Replace("&lt;", "<").Replace("&gt;", ">");

            // On iOS the fragment becomes a full document with a fixed viewport scale and a Roboto
            // 16 body font; other platforms receive the bare fragment.
            if (IsIOS)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(
                    @"<head><link href=""https://fonts.googleapis.com/css2?family=Roboto:ital,wght@0,100;0,300;0,400;0,500;0,700;0,900;1,400;1,900&display=swap"" rel=""stylesheet"">")
                    .Append(@"<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1' /></head>")
                    .Append(@"<Body style=""font-family:Roboto; font-size:16"">")
                    .Append(Description)
                    .Append(@"</Body>");

                Description = builder.ToString();
            }

            
        }

        protected override async Task NextButtonClicked()
        {
            // Set before navigating so the pages that follow can see that the notice was accepted.
            _signInSignOutRepository.IsUpdateHealthAndSafety = true;
            // Either the database check or the confirm-PPE setting is enough to route through the
            // PPE page.
            if (await CommonUtil.IsPPEPageVisible(_database) || AppSettingsService.ShouldConfirmPPE)
            {
                await NavigateToPage(nameof(Views.PPEPage));
            }
            else
            {
                await this.GoToCameraSignInPage(AppSettingsService, _database);
            }
        }
    }
}
