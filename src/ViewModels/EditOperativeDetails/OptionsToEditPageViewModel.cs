/*
 * Builds the list of operative details that can be edited for the currently enrolled operative,
 * and sends a tapped entry to the page that edits it. The constructor sets the subtitle, wires the
 * tap command and then fills the list once, so later changes to sensor or settings state do not
 * show up while this view model lives. Fixed entries come first, then entries that depend on
 * device or settings checks. The tap handler switches on each entry's id, so every id put in the
 * list needs a matching case there.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Syrovex.Core;
using Syrovex.Models;

namespace Syrovex.ViewModels.EditOperativeDetails
{
    class OptionsToEditPageViewModel:CommonViewModel
    {
        private ObservableCollection<NameIdModel> _operativeEditOptionsList;
        public ObservableCollection<NameIdModel> OperativeEditOptionsList
        {
            set => SetProperty(ref _operativeEditOptionsList, value);
            get => _operativeEditOptionsList;
        }

        public DelegateCommand<NameIdModel> ItemTappedCommand { get; set; }

        public OptionsToEditPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            Initialize(navigationService, pageDialogService);
            // The subtitle is the fixed prefix followed by the enrolled operative's first and last
            // names, separated by a space.
            SubTitle = "Edit Operative Details - " + Utils.UserEnrolmentRepository.GetInstance().FirstName + " " + Utils.UserEnrolmentRepository.GetInstance().LastName;
            ItemTappedCommand = new DelegateCommand<NameIdModel>(OperativeEditOptionsListItemTapped);
            // Built last so the command and subtitle are already set when the list is bound.
            CreateOperativeEditOptionsList();
        }

        private void CreateOperativeEditOptionsList()
        {
            //This list items are in sorted order. If any new item needs to be added, make sure to put it at proper index
            OperativeEditOptionsList = new ObservableCollection<NameIdModel>()
            {
                new NameIdModel(){id=(int)OperativeEditOptions.MobileNumber,name="Mobile Number & Email"},
                new NameIdModel(){id=(int)OperativeEditOptions.Contractor,name="Contractor"},
                new NameIdModel(){id=(int)OperativeEditOptions.Trade,name="Trade"},
                new NameIdModel(){id=(int)OperativeEditOptions.OperativeType,name="Operative Type"},
            };
             
             
            // Fingerprint is offered only when a sensor is reported present and the operative's
            // TokenCount is above zero; both conditions must hold.
            if (Utils.LocalPropertiesStorage.GetIsSensorPresent() && Utils.UserEnrolmentRepository.GetInstance().TokenCount > 0)
            {
                OperativeEditOptionsList.Add(new NameIdModel() { id = (int)OperativeEditOptions.Fingerprint, name = "Fingerprint" });
            }
            // Photo is always added, after the optional Fingerprint entry.
            OperativeEditOptionsList.Add(new NameIdModel() { id = (int)OperativeEditOptions.Photo, name = "Photo" });
            // CSCS Card needs both a tablet and Android; a phone on Android or a tablet on another
            // platform skips it.
            if (IsTablet && IsAndroid)
            {
                OperativeEditOptionsList.Add(new NameIdModel() { id = (int)OperativeEditOptions.CSCSCard, name = "CSCS Card" });
            }

            // Mifare Card depends only on the app settings flag. For example, on a phone with no
            // sensor and this flag off, the list ends up with six entries: the four fixed ones,
            // then Photo and Face Template.
            if (Utils.AppSettingsRepository.GetInstance().IsMifareNfcScanAvaliable)
            {
                OperativeEditOptionsList.Add(new NameIdModel() { id = (int)OperativeEditOptions.Mifare, name = "Mifare Card" });
            }
            
            // Face Template is always added and always ends the list.
            OperativeEditOptionsList.Add(new NameIdModel() { id = (int)OperativeEditOptions.FaceTemplate, name = "Face Template" });
        }

        private void OperativeEditOptionsListItemTapped(NameIdModel itemModel)
        {
            // An id that matches no case does nothing, so the tap is silently ignored.
            switch (itemModel.id)
            {
                case (int)OperativeEditOptions.MobileNumber:
                    _navigationService.NavigateAsync("AddNewOperativePage");
                    break;
                case (int)OperativeEditOptions.Contractor:
                    _navigationService.NavigateAsync("ContractorSearchPage");
                    break;
                case (int)OperativeEditOptions.Trade:
                    _navigationService.NavigateAsync("TradeTypePage");
                    break;
                case (int)OperativeEditOptions.OperativeType:
                    _navigationService.NavigateAsync("OperativeTypePage");
                    break;
                case (int)OperativeEditOptions.Fingerprint:
                    // The finger selection page gets a Page query parameter of EditOperative.
                    _navigationService.NavigateAsync("FingerSelectionPage?Page=EditOperative");
                    break;
                case (int)OperativeEditOptions.Photo:
                    _navigationService.NavigateAsync("PhotoCapturePage");
                    break;
                case (int)OperativeEditOptions.CSCSCard:
                    _navigationService.NavigateAsync("OperativeCSCSCardPage");
                    break;
                case (int)OperativeEditOptions.Mifare:
                    _navigationService.NavigateAsync("MifareScanPage");
                    break;
                case (int)OperativeEditOptions.FaceTemplate:
                    _navigationService.NavigateAsync("FaceTemplatePage");
                    break;
            }
        }


    }
}
