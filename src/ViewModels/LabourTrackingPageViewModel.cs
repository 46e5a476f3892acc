/*
 * Loads every location zone each time the page is shown and lets the worker pick one. Next is
 * enabled only while a zone is selected. On Next the zone id is stored on the sign in/out
 * repository, as login zone when signing in and as logout zone otherwise. The flow then goes on to
 * face recognition or the camera page.
 */
using System.Collections.Generic;
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Lets the worker pick the zone they work in. The choice is kept for the time log's
    /// geo-location row as the sign-in or sign-out zone.
    /// </summary>
    public class LabourTrackingPageViewModel : CommonViewModel
    {
        private IEnumerable<LocationDetailsModel> _zonesList;
        private LocationDetailsModel _selectedZone;

        public IEnumerable<LocationDetailsModel> ZonesList
        {
            get => _zonesList;
            set => SetProperty(ref _zonesList, value);
        }

        public LocationDetailsModel SelectedZone
        {
            get => _selectedZone;
            set
            {
                SetProperty(ref _selectedZone, value);
                // Clearing the selection (null) disables Next again.
                IsNextButtonEnable = value != null;
            }
        }

        public LabourTrackingPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            Initialize(navigationService, pageDialogService);
            // The subtitle is fixed at construction from the repository's sign-in flag.
            SubTitle = SignInSignOutRepository.GetInstance().IsSignInItem ? "Sign In - Labour Tracking" : "Sign Out - Labour Tracking";
            // This overrides the base default of true, because no zone is chosen yet.
            IsNextButtonEnable = false;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The list is reloaded and replaced on every arrival at the page.
            ZonesList = await _database.GetAllLocationZones();
        }

        public override async void NextClicked()
        {
            // ShouldContinue drops a second tap within a second, and the null check stops a tap
            // from going on with no zone.
            if (ShouldContinue() && SelectedZone != null)
            {
                var repository = SignInSignOutRepository.GetInstance();
                if (repository.IsSignInItem)
                    repository.LoginZoneId = SelectedZone.zone_id;
                else
                    repository.LogoutZoneId = SelectedZone.zone_id;

                // Same next step as the work break structure page.
                string nextPage = AppSettingsRepository.GetInstance().IsFacialRecognition ? "FaceRecognitionSignInOutPage" :
                                  repository.IsSignInItem ? "SignInOutCameraPage?Page=Sign in" : "SignInOutCameraPage?Page=Sign out";
                // With facial recognition on this goes to FaceRecognitionSignInOutPage. Otherwise
                // it goes to the camera page, with "Page=Sign in" or "Page=Sign out" following the
                // flag.
                await _navigationService.NavigateAsync(nextPage);
            }
        }
    }
}
