/*
 * Chooses the next page of the sign-in flow from app settings, the shared SignInSignOutRepository
 * and database queries, then navigates the view model there. IdentificationPageSigninNextPage
 * checks project choice, data protection, health and safety, and PPE in that order, then falls
 * through to GoToCameraSignInPage. That method picks among carbon capture, work breakdown, labour
 * tracking, face recognition and the camera page. Each check returns on its first match, so the
 * order of the ifs sets page priority. The static Constants.IsFaceTemplateHomePage flag turns both
 * methods into a single back navigation.
 */
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Syrovex.Core;
using Syrovex.Database;
using Syrovex.Services;
using Syrovex.ViewModels.Base;

namespace Syrovex.Utils
{
    public static class NavigationServiceExtensions
    {
        private const int USE_BREEM = 1;
        /// <summary>
        /// Determine next page(camera) for sign in based on setting
        /// </summary>
        public static async Task<INavigationResult> GoToCameraSignInPage(this BaseViewModel baseViewModel,
            IAppSettingsService appSettingsService,
            DatabaseManager databaseManager)
        {
            if (Constants.IsFaceTemplateHomePage)
            {
                // The flag is cleared before navigating back, so the next call follows the
                // setting-based route instead of going back again.
                Constants.IsFaceTemplateHomePage = false;
                return await baseViewModel.NavigateBack();
            }

            // The suffix follows the shared repository's IsSignInItem; for example, a sign-out
            // item ends at "SignInOutCameraPage?Page=Sign out".
            var direction = SignInSignOutRepository.GetInstance().IsSignInItem ? "?Page=Sign in" : "?Page=Sign out";
            if (appSettingsService.LocationDetails.use_BREEAM.Equals(USE_BREEM))
            {
                return await baseViewModel.NavigateToPage("CarbonCapturePage" + direction);
            }

            if (appSettingsService.CaptureWBSType.Equals((int)CaptureWBSType.AtSignIn))
            {
                // This branch always passes "Sign in", whatever direction was computed above.
                return await baseViewModel.NavigateToPage("WorkBreakStructurePage?Page=Sign in");
            }

            // Zones are read only when no earlier branch navigated. Labour tracking also needs at
            // least one zone, so an empty zone list with the setting on falls through to the face
            // or camera page.
            var zonesList = await databaseManager.GetAllLocationZones();
            if (appSettingsService.CaptureWBS.Equals((int)CaptureWBS.AtSignIn) && zonesList.Any())
            {
                return await baseViewModel.NavigateToPage("LabourTrackingPage?Page=Sign in");
            }

            if (appSettingsService.IsFacialRecognition)
            {
                return await baseViewModel.NavigateToPage("FaceRecognitionSignInOutPage");
            }

            return await baseViewModel.NavigateToPage("SignInOutCameraPage" + direction);
        }

        /// <summary>
        /// As per new flow for zone and work station logic
        /// </summary>
        public static async Task<INavigationResult> IdentificationPageSigninNextPage(this BaseViewModel baseViewModel,
            IAppSettingsService appSettingsService,
            DatabaseManager databaseManager,
                                            SignInSignOutRepository signInSignOutRepository)
        {

            if (Constants.IsFaceTemplateHomePage)
            {
                return await baseViewModel.GoToCameraSignInPage(appSettingsService, databaseManager);
            }

            var isMultiProjectSignInEnabled = appSettingsService.MultiProjectSignIn.Equals((int)MultiProjectSignIn.Enabled);
            // The location count is queried only when multi-project sign-in is enabled. The
            // project page is shown while LocationOverride is null, which Reset restores.
            var hasManyLocations = isMultiProjectSignInEnabled ? await databaseManager.HasManyLocations() : false;
            if (hasManyLocations && signInSignOutRepository.LocationOverride == null)
            {
                return await baseViewModel.NavigateToPage("ProjectSignInOutPage?Page=Sign in");
            }

            if (await CommonUtil.IsDataProtectionPageVisible(databaseManager))
            {
                return await baseViewModel.NavigateToPage("DataProtectionStatementPage");
            }

            // Each of these pages is shown when either the database check says so or the shared
            // settings ask for confirmation.
            if (await CommonUtil.IsHSPageVisible(databaseManager)
             || AppSettingsRepository.GetInstance().ShouldConfirmHealthAndSafety)
            {
                return await baseViewModel.NavigateToPage("HealthAndSafetyPage");
            }

            if (await CommonUtil.IsPPEPageVisible(databaseManager)
                || AppSettingsRepository.GetInstance().ShouldConfirmPPE)
            {
                return await baseViewModel.NavigateToPage("PPEPage");
            }

            return await baseViewModel.GoToCameraSignInPage(appSettingsService, databaseManager);
        }

    }


}
