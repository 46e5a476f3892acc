/*
 * Collects a free-text problem description for a failed sign-in/out report and passes it on to a
 * user verification page. The constructor sets up base services, disables Next and starts an Rx
 * pipeline that enables Next once Note holds text. Each arrival on the page refills the header
 * from the repository and location settings. On Next the note is written to the repository, then
 * the target page is chosen by whether a sensor is present.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;

namespace Syrovex.ViewModels
{
	public class ReportFailedSignInOutPageViewModel : CommonViewModel
	{
        private ReportFailedSignInOutRepository _repository;

        #region Object Binding Properties
        private string _note = "";
		public string Note
		{ 
			get { return _note; } 
			set { SetProperty(ref _note, value); }
		}
        #endregion

        #region Constructor
		public ReportFailedSignInOutPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
		{
			Initialize(navigationService, pageDialogService);
            SubTitle = "Report a Problem - Problem Description";

            _repository = ReportFailedSignInOutRepository.GetInstance;

            // Next starts disabled because Note starts empty, and only the throttled check in
            // RxEditEvent turns it on.
            IsNextButtonEnable = false;
            RxEditEvent();
		}
        #endregion

        #region Action Settings Clicked
		private void SetUpPageWithSettings()
		{
			UserName        = _repository.FirstName + " " + _repository.SecondName;
			UserId          = _repository.UserID;
			CompanyName     = _repository.CompanyName;
			CaptureImage    = _repository.ProfilePhoto;

			// With a zone the label reads location then zone, e.g. "Site A - Gate 2"; a null or
			// empty zone shows the location name alone.
			if(string.IsNullOrEmpty(AppSettingsRepository.GetInstance().LocationDetails.zone_name))
			{
				LocationName = AppSettingsRepository.GetInstance().LocationDetails.location_name;
			}
			else
			{
                LocationName = AppSettingsRepository.GetInstance().LocationDetails.location_name + " - " + AppSettingsRepository.GetInstance().LocationDetails.zone_name;
			}
		}
        #endregion

        #region Action Next Clicked
        async public override void NextClicked()
		{
            base.NextClicked();

            // The note is stored on the repository before navigating away from this view model.
            ReportFailedSignInOutRepository.GetInstance.Note = Note;

            if(LocalPropertiesStorage.GetIsSensorPresent() == true)
			{
				await _navigationService.NavigateAsync("FPUserVerifyPage?Page=FailedReportVerify");
			}
			else
			{
				await _navigationService.NavigateAsync("ManualUserSearchPage?Page=FailedReportVerify");
			}
		}
        #endregion

        #region Rx
        private void RxEditEvent()
        {
            // Only Note changes pass, and Throttle waits for 700 ms without another change, so a
            // quickly typed word triggers one check. Throttle emits off the UI thread, so the
            // UI-bound flag is set inside BeginInvokeOnMainThread.
            Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(x => x.EventArgs.PropertyName == "Note")
                .Throttle(TimeSpan.FromMilliseconds(700))
                .Subscribe(x => Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (!string.IsNullOrEmpty(Note) && Note.Length > 0)
                        IsNextButtonEnable = true;
                    else
                        IsNextButtonEnable = false;
                }));
        }
        #endregion

        #region Navigation
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {}

        public override void OnNavigatedTo(INavigationParameters parameters)
        { 
			// Header fields are reloaded on every arrival, not in the constructor.
			SetUpPageWithSettings();
            StartLoading(false);
        }
		#endregion
	}
}
