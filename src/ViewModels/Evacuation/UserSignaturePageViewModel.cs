/*
 * Collects a signature to confirm an evacuation and stores it in the shared evacuation repository
 * with the signing user's id and name. It then saves the evacuation and its users to the database
 * and returns to the root page. The constructor reads the evacuation type name for the titles and
 * fills the display fields from the sign-in and app settings repositories. The stroke and clear
 * commands switch IsFinish and the sign-here hint. FinishCommand requires IsFinish, reads the pad
 * as PNG bytes and starts the save, while _isFinishing blocks repeat taps until a save fails.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using Xamarin.Forms;

namespace Syrovex.ViewModels.Evacuation
{
    public class UserSignaturePageViewModel : CommonViewModel
    {
        private Syrovex.Utils.EvacuationRepository _evacuationRepository;
        private Syrovex.Services.IDynamicAlertService _dynamicAlert;
        /// <summary>
        /// Set when a finish begins and cleared only when the database save returns a negative id,
        /// so after a successful save further taps stay blocked.
        /// </summary>
        private bool _isFinishing;

        /// <summary>
        /// Reset to null at the start of each finish, so a failed pad read cannot reuse bytes from
        /// an earlier attempt.
        /// </summary>
        public byte[] _signatureImage { get; set; }

        private string _supplierName;
        public string SupplierName
        {
            set => SetProperty(ref _supplierName, value);
            get => _supplierName;
        }

        private string _companyText;
        public string CompanyText
        {
            set => SetProperty(ref _companyText, value);
            get => _companyText;
        }

        private string _locationName;
        public string LocationName
        {
            set => SetProperty(ref _locationName, value);
            get => _locationName;
        }

        /// <summary>
        /// True after a stroke completes and false after a clear; Finish refuses to continue while
        /// it is false.
        /// </summary>
        private bool _isFinish;
        public bool IsFinish
        {
            set => SetProperty(ref _isFinish, value);
            get => _isFinish;
        }

        private bool _IsSignHereTextVisible = true;
        public bool IsSignHereTextVisible
        {
            set => SetProperty(ref _IsSignHereTextVisible, value);
            get => _IsSignHereTextVisible;
        }

        public DelegateCommand StrokeCompletedCommand { get; set; }
        public DelegateCommand<ContentView> ClearCommand { get; set; }
        public DelegateCommand<ContentView> FinishCommand { get; set; }

        public UserSignaturePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, Services.IDynamicAlertService dynamicAlertService)
        {
            Initialize(navigationService, pageDialogService);
            NavTitle = Utils.EvacuationRepository.GetInstance().EvacuationTypeName;
            SubTitle = "Capture Signature";
            HeaderText = "Please sign to confirm " + Utils.EvacuationRepository.GetInstance().EvacuationTypeName;
            _evacuationRepository = Utils.EvacuationRepository.GetInstance();
            StrokeCompletedCommand = new DelegateCommand(StrokeCompleted);
            ClearCommand = new DelegateCommand<ContentView>(ClearClicked);
            FinishCommand = new DelegateCommand<ContentView>(FinishClicked);
            _dynamicAlert = dynamicAlertService;
            SetUpPage();
        }

        private void SetUpPage()
        {
            UserName = Utils.SignInSignOutRepository.GetInstance().FirstName + " " + Utils.SignInSignOutRepository.GetInstance().SecondName;
            UserId = Utils.SignInSignOutRepository.GetInstance().UserID;
            SupplierName = Utils.SignInSignOutRepository.GetInstance().SupplierName;
            CaptureImage = Utils.SignInSignOutRepository.GetInstance().ProfilePhoto;
            // Shown as location name, a dash, then zone name.
            LocationName = Utils.AppSettingsRepository.GetInstance().LocationDetails.location_name + " - " + Utils.AppSettingsRepository.GetInstance().LocationDetails.zone_name;
            string companyText, companyValue;
            // The company value overwrites the SupplierName set a few lines above from the sign-in
            // repository, so the company value is what stays bound.
            Utils.CommonUtil.GetCompanyNameAndValue(out companyText, out companyValue);
            CompanyText = companyText;
            SupplierName = companyValue;
            IsFinish = false;
            StartLoading(false);
        }

        private void StrokeCompleted()
        {
            IsSignHereTextVisible = false;
            IsFinish = true;
        }

        private void ClearClicked(ContentView contentView)
        {
            IsSignHereTextVisible = true;
            IsFinish = false;
            if (contentView != null)
            {
                // The pad is found by name inside the passed view. If the view or the named pad is
                // missing, nothing is cleared, yet the flags above are still reset.
                var signaturePad = contentView.FindByName<SignaturePad.Forms.SignaturePadView>("SignaturePadEvacuationView");
                if (signaturePad != null)
                {
                    signaturePad.Clear();
                }
            }
        }

        private async void FinishClicked(ContentView contentView)
        {
            // A finish already in progress makes further taps return without any message.
            if (_isFinishing)
            {
                return;
            }
            // The alert path does not set _isFinishing, so the user can sign and tap Finish again.
            if (!IsFinish)
            {
                await _dynamicAlert.ShowIconDialog("Signature Required", "Please provide a signature before continuing", Core.IconType.OrangeExclamation, false, 5, "OK", "");
                return;
            }

            _isFinishing = true;
            _signatureImage = null;
            if (contentView != null)
            {
                var signaturePad = contentView.FindByName<SignaturePad.Forms.SignaturePadView>("SignaturePadEvacuationView");
                if (signaturePad != null)
                {
                    // The stream is disposed once its bytes have been copied out.
                    using (var stream = await signaturePad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true, true))
                    {
                        _signatureImage = await Utils.CommonUtil.ImageStreamToByte(stream);
                    }
                }
            }
            // When no bytes were read, the repository keeps whatever signature it already held,
            // while the user id and name below are still overwritten.
            if (_signatureImage != null)
            {
                _evacuationRepository.EvacAuthUserSignature = _signatureImage;
            }
            _evacuationRepository.EvacAuthUserId = UserId;
            _evacuationRepository.EvacAuthUserName = UserName;

            // The save is async void and is not awaited, so this method returns before it
            // finishes; _isFinishing keeps Finish blocked in the meantime.
            SaveEvacuationDataToDatabase();
        }

        public override void CancelYesClicked()
        {
            // Clears the same admin flag that a successful save clears, so leaving by cancel also
            // resets it.
            Syrovex.Utils.AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
            base.CancelYesClicked();
        }


        private async void SaveEvacuationDataToDatabase()
        {
            // Only a negative id counts as failure; zero is treated as a valid evacuation id.
            int evacuationId = await _database.SaveEvacuationInfoAndGetEvacuationId();
            if (evacuationId >= 0)
            {
                // Each queued user id is inserted one after another against the new evacuation id,
                // each insert awaited before the next.
                foreach (var userId in _evacuationRepository.EvacUserIdsToInsert)
                {
                    await _database.InsertEvacuationUser(evacuationId, userId);
                }
                Syrovex.Utils.AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
                await _navigationService.GoBackToRootAsync();
            }
            else
            {
                // Reset so a retry runs the whole finish again, including reading the pad image.
                _isFinishing = false;
                await _pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again.", "OK");
            }
        }
    }
}
