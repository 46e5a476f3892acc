/*
 * Loads the evacuation types from the database and splits them into an "Evacuation" section and a
 * "Toolbox" section. When a type is tapped, its details are stored in the shared
 * EvacuationRepository singleton. The app then navigates to the signed-in user list or the
 * all-user list, depending on that type's is_use_signin_users flag.
 */
using Syrovex.Database.Tables;
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;

namespace Syrovex.ViewModels.Evacuation
{
    public class EvacuationTypePageViewModel : CommonViewModel
    {
        private EvacuationRepository _evacuationRepository;

        private ObservableCollection<GroupedEvacTypesModel> _evacuationTypeList;

        public ObservableCollection<GroupedEvacTypesModel> EvacuationTypeList
        {
            get => _evacuationTypeList;
            set => SetProperty(ref _evacuationTypeList, value);
        }

        public DelegateCommand<EvacuationTypesTable> ItemTappedCommand { get; set; }

        public EvacuationTypePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            Initialize(navigationService, pageDialogService);
            SubTitle = "Type Selection";
            _evacuationRepository = EvacuationRepository.GetInstance();
            ItemTappedCommand = new DelegateCommand<EvacuationTypesTable>(EvacuationTypeListItemTapped);
            CancelCommand = new DelegateCommand(CancelYesClicked);
        }

        /// <summary>
        /// The repository fields must be set before navigating, because the next page's view model
        /// reads them; for example, EvacuationAllUserListPageViewModel takes its title from
        /// EvacuationTypeName in its constructor.
        /// </summary>
        private void EvacuationTypeListItemTapped(EvacuationTypesTable evacuationTypeModel)
        {
            _evacuationRepository.EvacuationTypeId = evacuationTypeModel.evac_type_id;
            _evacuationRepository.EvacuationTypeName = evacuationTypeModel.evac_type_name;
            _evacuationRepository.IsToolBox = evacuationTypeModel.is_toolbox;
            _evacuationRepository.IsUseSignInUser = evacuationTypeModel.is_use_signin_users;
            if (_evacuationRepository.IsUseSignInUser)
                _navigationService.NavigateAsync("EvacuationUserListPage");
            else
                _navigationService.NavigateAsync("EvacuationAllUserListPage");
        }

        /// <summary>
        /// Revokes any admin access granted earlier, so telephone details need the PIN again. A
        /// null or empty type list, or any exception, shows an error message. Loading is stopped
        /// after the try block in every case.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                StartLoading(true);
                if (AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
                {
                    AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
                }

                GroupedEvacTypesModel evacuationGroup = new GroupedEvacTypesModel();
                GroupedEvacTypesModel toolBoxGroup = new GroupedEvacTypesModel();

                ObservableCollection<EvacuationTypesTable> evacTypeList = await _database.GetEvacuationTypeList();
                if (evacTypeList != null && evacTypeList.Count > 0)
                {
                    foreach (EvacuationTypesTable evacType in evacTypeList)
                    {
                        if (!evacType.is_toolbox)
                            evacuationGroup.Add(evacType);
                        else
                            toolBoxGroup.Add(evacType);
                    }

                    toolBoxGroup.Heading = "Toolbox";
                    evacuationGroup.Heading = "Evacuation";

                    // A new collection is assigned so the view is notified. Empty groups are left
                    // out; for example, with no toolbox types only the Evacuation heading appears.
                    EvacuationTypeList = new ObservableCollection<GroupedEvacTypesModel>();
                    if (evacuationGroup.Count > 0)
                        EvacuationTypeList.Add(evacuationGroup);
                    if (toolBoxGroup.Count > 0)
                        EvacuationTypeList.Add(toolBoxGroup);
                }
                else
                {
                    ErrorMessage("Something went wrong. Please try again.");
                }
            }
            catch (Exception)
            {
                ErrorMessage("Something went wrong. Please try again.");
            }
            StartLoading(false);
        }
    }
}
