/*
 * Presents the protective equipment required at the chosen location and uses it to gate the move
 * to camera sign-in. InitializeAsync loads the list using the sign-in repository's location and
 * client overrides when they are set, and the app's location details otherwise. Taps toggle each
 * item's selection. The agreement check box enables Next only once every mandatory item is
 * selected. On leaving the page, the selected items are handed to the shared sign-in repository as
 * per-user records for that location.
 */
using Syrovex.Models;
using Syrovex.Utils;
using MvvmHelpers;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using Syrovex.ViewModels.Base;
using Syrovex.Services;
using Syrovex.Database;
using System.Threading.Tasks;
using Syrovex.Database.Tables;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    public class PPEPageViewModel : BaseNavigationViewModel, IInitializeAsync
    {
        private readonly DatabaseManager _database;
        private readonly SignInSignOutRepository _signInSignOutRepository;

        private bool _isAccepted;
        private ObservableCollection<PPEModel> _ppeList;
        private ICommand _itemTappedCommand;
        private ICommand _checkedChangedCommand;

        public string AgreeMessage => "I confirm I have all the safety equipment present to carry out my job safely";

        public bool IsAccepted
        {
            get => _isAccepted;
            set
            {
                // Ticking or unticking the agreement drives Next directly; SetProperty returns
                // false for an unchanged value, so repeating the same value leaves the button
                // alone.
                if (SetProperty(ref _isAccepted, value))
                {
                    IsNextButtonEnabled = value;
                }
            }
        }

        public ObservableCollection<PPEModel> PPEList
        {
            get => _ppeList;
            set => SetProperty(ref _ppeList, value);
        }

        public ICommand ItemTappedCommand => _itemTappedCommand ?? (_itemTappedCommand = new DelegateCommand<PPEModel>(PPEListItemTapped));

        public ICommand CheckedChangedCommand =>
            _checkedChangedCommand ?? (_checkedChangedCommand = new DelegateCommand<CheckBox>(async (checkBox) => await OnCheckedChangedCommand(checkBox)));

        public PPEPageViewModel(INavigationService navigationService, 
            IPageDialogService pageDialogService, 
            IAppSettingsService appSettingsService, 
            DatabaseManager databaseManager,
            SignInSignOutRepository signInSignOutRepository):
            base(navigationService, null, pageDialogService, null, appSettingsService)
        {
            _database = databaseManager;
            _signInSignOutRepository = signInSignOutRepository;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Next starts disabled on each initialise so a previous visit's state never carries
            // over, and the subtitle follows the repository's sign-in or sign-out direction.
            IsNextButtonEnabled = false;
            SubTitle = $"Sign {(_signInSignOutRepository.IsSignInItem ? "In" : "Out")} - PPE";
            PPEList = await _database.GetLocationPPEList(
                _signInSignOutRepository.LocationOverride ?? AppSettingsService.LocationDetails.location_id,
                _signInSignOutRepository.ClientIdOverride ?? AppSettingsService.LocationDetails.client_id);

        }

        private async Task OnCheckedChangedCommand(CheckBox checkBox)
        {
            if(checkBox == null) { return; }
            // Unticking always disables Next, even when every mandatory item is selected.
            if (checkBox.IsChecked == false)
            {
                IsNextButtonEnabled = false;
                return;
            }

            if (HasMandatoryPPE())
                IsNextButtonEnabled = true;
            else
            {
                // The box is reset so the agreement cannot stand while a mandatory item is
                // missing, and the same alert as NextButtonClicked is shown.
                checkBox.IsChecked = false;
                await PageDialogService.DisplayAlertAsync("Alert", "Sorry you also need mandatory PPE.", "OK");
            }
        }

        private void PPEListItemTapped(PPEModel pPEModel)
        {
            if (pPEModel == null)
            {
                return;
            }

            // Tapping only flips the item's flag and never touches Next, which is why
            // NextButtonClicked checks the mandatory items again.
            pPEModel.isPPESelected = !pPEModel.isPPESelected;
        }

        protected override async Task NextButtonClicked()
        {
            // Rechecked here because items can be untapped after the box was ticked; the
            // job-safety flag is set on the repository before moving to camera sign-in.
            if (HasMandatoryPPE())
            {
                _signInSignOutRepository.IsUpdateJobSafety = true;
                await this.GoToCameraSignInPage(AppSettingsService, _database);
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("Alert", "Sorry you also need mandatory PPE.", "OK");
            }
        }

        private bool HasMandatoryPPE()
        {
            // True when no item is both mandatory and unselected, so an empty list passes; for
            // example, one mandatory item left unselected makes Any true and the result false.
            return !PPEList.Any(x => x.ppeMandatory && !x.isPPESelected);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Where and Select are deferred, so selections are read whenever the repository's list
            // is enumerated; location_id follows the same override-or-settings rule as the load.
            _signInSignOutRepository.SelectedPPEList = PPEList.Where(x => x.isPPESelected).Select(x => new UserPPEModel
            {
                location_id = _signInSignOutRepository.LocationOverride ?? AppSettingsService.LocationDetails.location_id,
                user_id = _signInSignOutRepository.UserID,
                ppe_id = x.ppe_id,
            });
        }
    }
}
