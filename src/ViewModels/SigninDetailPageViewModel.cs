/*
 * Shows a read-only summary of the current sign-in. The constructor wires Cancel and calls
 * RefreshUIData. RefreshUIData first copies user and sign-in details from the
 * SignInSignOutRepository instance, then awaits database lookups one after another for induction
 * dates, visit, user and trade types, and car registration. AppSettingsRepository flags decide
 * which of those sections load. Display strings default to "nil" and keep it whenever a lookup
 * returns null, while expired qualifications are loaded by a separate method that runs alongside
 * the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;

namespace Syrovex.ViewModels
{
    public class SigninDetailPageViewModel : LegacyBaseViewModel
    {
        #region Properties
        /// <summary>
        /// Stays "nil" when no user location record exists for the current location, as do HSDate
        /// and PPEDate.
        /// </summary>
        private string _dataStatementAcceptedDate = "nil";
        public string DataStatementAcceptedDate
        {
            get { return _dataStatementAcceptedDate; }
            set { SetProperty(ref _dataStatementAcceptedDate, value); }
        }

        private string _hSDate = "nil";
        public string HSDate
        {
            get { return _hSDate; }
            set { SetProperty(ref _hSDate, value); }
        }

        private string _PPEDate = "nil";
        public string PPEDate
        {
            get { return _PPEDate; }
            set { SetProperty(ref _PPEDate, value); }
        }

        private string _VisitType = "nil";
        public string VisitType
        {
            get { return _VisitType; }
            set { SetProperty(ref _VisitType, value); }
        }

        private string _UserType = "nil";
        public string UserType
        {
            get { return _UserType; }
            set { SetProperty(ref _UserType, value); }
        }

        private string _TradeName = "nil";
        public string TradeName
        {
            get { return _TradeName; }
            set { SetProperty(ref _TradeName, value); }
        }

        private string _carRegistration = "nil";
        public string CarRegistration
        {
            get { return _carRegistration; }
            set { SetProperty(ref _carRegistration, value); }
        }

        /// <summary>
        /// These plain properties raise no change notification; RefreshUIData assigns them before
        /// its first await, which runs synchronously inside the constructor, so they already hold
        /// their values when the constructor returns.
        /// </summary>
        public string UserName  { get; set; }
        public string SigninDate{ get; set; }
        public string Zone      { get; set; }
        public int SigninDeviceId { get; set; }
        public string Mobile { get; set; }
        public string SupplierName {get; set;}

        /// <summary>
        /// Starts true and is only overwritten at the end of RefreshUIData, after all its database
        /// awaits.
        /// </summary>
        private bool _isContractorVisible = true;
        public bool IsContractorVisible
        {
            get { return _isContractorVisible; }
            set { SetProperty(ref _isContractorVisible, value); }
        }

        /// <summary>
        /// Only set true when a non-empty car registration is found in RefreshUIData.
        /// </summary>
        private bool _isCarRegVisible = false;
        public bool IsCarRegVisible
        {
            get { return _isCarRegVisible; }
            set { SetProperty(ref _isCarRegVisible, value); }
        }

        public byte[]   ProfilePhoto {get; set;}
        public byte[]   SigninPhoto  {get; set;}

        public ObservableCollection<DeviceInfoModel> _infoList;
        public ObservableCollection<DeviceInfoModel> InfoList
        {
            get { return _infoList; }
            set { SetProperty(ref _infoList, value); }
        }

        private ObservableCollection<UserQualificationsModel> _expiredQualificationsList;
        public ObservableCollection<UserQualificationsModel> ExpiredQualificationsList
        {
            get { return _expiredQualificationsList; }
            set { SetProperty(ref _expiredQualificationsList, value); }
        }

        /// <summary>
        /// Turned on by GetExpiredQualificationList only when the filtered list is non-empty.
        /// </summary>
        private bool _isExpiredQualificationsVisible = false;
        public bool IsExpiredQualificationsVisible
        {
            get { return _isExpiredQualificationsVisible; }
            set { SetProperty(ref _isExpiredQualificationsVisible, value); }
        }
        #endregion

        #region Constructor
        public SigninDetailPageViewModel(INavigationService navigationService)
        {
            NavTitle = "Sign-in Detail";

            _navigationService  = navigationService;

            _database = DatabaseManager.GetInstance();

            CancelCommand   = new DelegateCommand(CancelClicked);

            RefreshUIData();
        }

        /// <summary>
        /// Cancel returns to the navigation root, not the previous page.
        /// </summary>
        public override void CancelClicked()
        {
            _navigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Declared async void, so the constructor cannot wait for it; everything after the first
        /// await arrives later and reaches the view through SetProperty notifications.
        /// </summary>
        async private void RefreshUIData()
        {
            UserName        = SignInSignOutRepository.GetInstance().FirstName + " " + SignInSignOutRepository.GetInstance().SecondName;
            ProfilePhoto    = SignInSignOutRepository.GetInstance().ProfilePhoto;
            SigninPhoto     = SignInSignOutRepository.GetInstance().SignInOutPhoto;
            // LoginDate is rendered as day/month/year, an @, then 24-hour hours and minutes.
            SigninDate      = AppDateTime.GetFormatedDateTimeString(SignInSignOutRepository.GetInstance().LoginDate, "dd/MM/yyyy @ HH:mm");
            Zone            = SignInSignOutRepository.GetInstance().ZoneName;
            SupplierName    = SignInSignOutRepository.GetInstance().SupplierName;
            SigninDeviceId  = SignInSignOutRepository.GetInstance().LoginDeviceId;
            Mobile          = SignInSignOutRepository.GetInstance().Mobile;

            //Inducted Date
            UserLocationModel locationModel = await _database.GetUserLocation(AppSettingsRepository.GetInstance().LocationDetails.location_id, SignInSignOutRepository.GetInstance().UserID);
            // A null record leaves all three dates at "nil"; the lookup is keyed by the configured
            // location id and the signed-in user id.
            if (locationModel != null)
            {
                DataStatementAcceptedDate = AppDateTime.GetFormatedDateTimeString(locationModel.ds_ack_date, "dd/MM/yyyy @ HH:mm");
                HSDate          = AppDateTime.GetFormatedDateTimeString(locationModel.inducted_date, "dd/MM/yyyy @ HH:mm");
                PPEDate         = AppDateTime.GetFormatedDateTimeString(locationModel.jobsafety_ack_date, "dd/MM/yyyy @ HH:mm");
            }

            //Visit Type
            VisitTypesTable visitModel = await _database.GetVisitType(SignInSignOutRepository.GetInstance().UserID);
            // Each of these lookups is independent: a null result leaves its own field at "nil"
            // and does not stop the later ones.
            if (visitModel != null)
            {
                VisitType       = visitModel.visit_name;
            }

            //User Type
            UserTypesModel userTypesModel = await _database.GetUserType(SignInSignOutRepository.GetInstance().UserID);
            if (userTypesModel != null)
            {
                UserType        = userTypesModel.user_type_name;
            }

            //Trade Type
            TradeTypesModel tradeTypesModel = await _database.GetTradeType(SignInSignOutRepository.GetInstance().UserID);
            if (tradeTypesModel != null)
            {
                TradeName       = tradeTypesModel.trade_name;
            }

            //Expired Qualifications
            if (AppSettingsRepository.GetInstance().CheckQualifications > 0)
            {
                // Not awaited, so the qualification query runs alongside the lookups below and may
                // finish after them.
                GetExpiredQualificationList();
            }

            //Breeam Car Reg
            if (AppSettingsRepository.GetInstance().ShowVehicleReg)
            {
                // Car registration needs ShowVehicleReg, use_BREEAM equal to 1, a template record
                // and a non-empty car_reg; failing any of these keeps IsCarRegVisible false and
                // CarRegistration "nil".
                if (AppSettingsRepository.GetInstance().LocationDetails.use_BREEAM == 1)
                {
                    BreeamTemplateModel breeamTemplateModel = await _database.GetBreeamTemplateModel(SignInSignOutRepository.GetInstance().UserID);
                    if (breeamTemplateModel != null)
                    {
                        if (!string.IsNullOrEmpty(breeamTemplateModel.car_reg))
                        {
                            CarRegistration = breeamTemplateModel.car_reg;
                            IsCarRegVisible = true;
                        }
                    }
                }
            }

            // Only a value of exactly 1 shows the contractor section; 0 or 2 hides it.
            IsContractorVisible = AppSettingsRepository.GetInstance().OperativeDetails == 1;
        }

        async private void GetExpiredQualificationList()
        {
            // Both qualification settings flags go to the query, and the result is filtered
            // further below.
            List<UserQualificationsModel> expiredQualificationList = await _database.GetUserQualifications(SignInSignOutRepository.GetInstance().UserID, AppSettingsRepository.GetInstance().CheckQualificationsNonArchived, AppSettingsRepository.GetInstance().CheckQualificationsIncludingArchived, false);
            // A null or empty result leaves ExpiredQualificationsList unassigned and the section
            // hidden.
            if (expiredQualificationList != null)
            {
                if (expiredQualificationList.Count > 0)
                {
                    // When archived records are excluded, entries whose is_archived is true are
                    // dropped: 3 returned with 1 archived gives 2 rows.
                    if (!AppSettingsRepository.GetInstance().CheckQualificationsIncludingArchived)
                    {
                        ExpiredQualificationsList = new ObservableCollection<UserQualificationsModel>(
                        expiredQualificationList.Where(x => x.is_archived != true).ToList()
                    );
                    }
                    else
                    {
                        ExpiredQualificationsList = new ObservableCollection<UserQualificationsModel>(
                        expiredQualificationList
                    );
                    }

                    // The list is assigned even when filtering empties it, e.g. when every entry
                    // was archived, but the section only becomes visible if at least one entry
                    // remains.
                    if (ExpiredQualificationsList.Any())
                    {
                        IsExpiredQualificationsVisible = true;
                    }
                }
            }
        }
        #endregion
    }
}
