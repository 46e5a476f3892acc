/*
 * Loads the signed-in user's expired and soon-to-expire qualifications for a popup and shapes them
 * for display. InitializeAsync, which Prism calls during navigation, first decides whether the OK
 * button shows and then runs the expired query. Once that query finishes, the due-to-expire query
 * runs. Both queries read the user ID and the archive settings from shared singletons. Each list
 * is filtered by those settings, every kept name gets a bullet prefix, and a height is summed per
 * row so the view can size its list; a flag turns off and the height drops to zero when a list
 * ends up empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using Syrovex.Database;
using Syrovex.Models;
using Syrovex.Utils;
using Syrovex.ViewModels.Base;
using Xamarin.Forms;


namespace Syrovex.ViewModels.Qualification
{
    public class QualificationPopupViewModel : BaseViewModel, IInitializeAsync
    {
        private readonly DatabaseManager _database;

        private bool _isQualificationExpired;
        public bool IsQualificationExpired
        {
            get => _isQualificationExpired;
            set => SetProperty(ref _isQualificationExpired,value);
        }

        private List<UserQualificationsModel> _qualificationList;
        public List<UserQualificationsModel> QualificationList
        {
            get => _qualificationList;
            set => SetProperty(ref _qualificationList,value);
        }

        private double _qualificationHeightRequest;
        public double QualificationHeightRequest
        {
            get => _qualificationHeightRequest;
            set => SetProperty(ref _qualificationHeightRequest,value);
        }

        /// <summary>
        /// Starts true, so the button shows unless InitializeAsync hides it for the face
        /// recognition route.
        /// </summary>
        private bool _isOkButtonVisible = true;
        public bool IsOkButtonVisible
        {
            get => _isOkButtonVisible;
            set => SetProperty(ref _isOkButtonVisible, value);
        }

        private List<UserQualificationsModel> _qualificationDueToExpireList;

        public List<UserQualificationsModel> QualificationDueToExpireList
        {
            get => _qualificationDueToExpireList;
            set => SetProperty(ref _qualificationDueToExpireList,value);
        }

        private double _qualificationDueToExpireHeightRequest;

        public double QualificationDueToExpireHeightRequest
        {
            get => _qualificationDueToExpireHeightRequest;
            set => SetProperty(ref _qualificationDueToExpireHeightRequest,value);
        }

        private bool _isQualificationDueToExpired;

        public bool IsQualificationDueToExpired
        {
            get => _isQualificationDueToExpired;
            set => SetProperty(ref _isQualificationDueToExpired,value);
        }

        public DelegateCommand OkCommand { get; set; }

        public QualificationPopupViewModel(INavigationService navigationService, DatabaseManager databaseManager) : base(navigationService)
        {
            OkCommand = new DelegateCommand(OkClicked);
            _database = databaseManager;
        }

        /// <summary>
        /// Reads the NavigatedFromPage parameter. Only the value FaceRecognitionSignInOutPage
        /// changes anything, by hiding the OK button; any other or missing value leaves it visible.
        /// The returned task covers both queries.
        /// </summary>
        public Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("NavigatedFromPage",out string navigatedPage))
            {
                switch (navigatedPage)
                {
                    case "FaceRecognitionSignInOutPage":
                        IsOkButtonVisible = false;
                        break;
                    default:
                        break;
                }
            }

            return GetExpiredOrDueToExpireQualifications();
        }

        /// <summary>
        /// Fills the expired section, then awaits the due-to-expire load. An exception from either
        /// query is caught here and only written to the local log. A failure in the expired query
        /// therefore also skips the due-to-expire query and leaves the existing property values in
        /// place.
        /// </summary>
        private async Task GetExpiredOrDueToExpireQualifications()
        {

            try
            {

                List<UserQualificationsModel> qualificationList = await _database.GetUserQualifications(SignInSignOutRepository.GetInstance().UserID, AppSettingsRepository.GetInstance().CheckQualificationsNonArchived, AppSettingsRepository.GetInstance().CheckQualificationsIncludingArchived);

                // A null result counts the same as an empty one, because the null-conditional
                // Count makes the comparison false.
                if (qualificationList?.Count > 0)
                {
                    // Set before filtering, and reset below if the archive filter removes every
                    // row.
                    IsQualificationExpired = true;

                    // Archived rows are kept only when CheckQualificationsIncludingArchived is
                    // true and CheckQualificationsNonArchived is non-zero. Either of the other
                    // settings drops every row whose is_archived is true.
                    if (!AppSettingsRepository.GetInstance().CheckQualificationsIncludingArchived)
                    {
                        //Excludes archived as per Syrovex settings
                        QualificationList = qualificationList.Where(x => x.is_archived!=true).ToList();
                    }
                    else if (AppSettingsRepository.GetInstance().CheckQualificationsNonArchived == 0)
                    {
                        //Excludes archived as per MSC settings
                        QualificationList = qualificationList.Where(x => x.is_archived != true).ToList();
                    }
                    else
                    {
                        //Includes archived record
                        QualificationList = new List<UserQualificationsModel>(qualificationList);
                    }

                    // Each row adds 30 on a tablet and 45 on other devices, so three rows give 90
                    // or 135. The bullet is written into the model's own qualification_name.
                    foreach (UserQualificationsModel item in QualificationList)
                    {
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            QualificationHeightRequest = QualificationHeightRequest + 30;

                        }
                        else
                        {
                            QualificationHeightRequest = QualificationHeightRequest + 45;
                        }

                        item.qualification_name = "• " + item.qualification_name;
                    }

                    // Reached when every row was archived and filtered out, so the loop added
                    // nothing.
                    if (QualificationList.Count <= 0)
                    {
                        IsQualificationExpired  = false;
                        QualificationHeightRequest = 0;
                    }
                }
                else
                {
                    // No rows came back at all, so the section is hidden and its height collapsed.
                    QualificationHeightRequest = 0;
                    IsQualificationExpired = false;
                }

                // Awaited inside the try, so its exceptions are logged by the same handler.
                await GetDueToExpiredQualifications();
            }
            catch(Exception ex)
            {
                LocalPropertiesStorage.WriteInLocalLog($"Qualification expiry alerts popup exception {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors the expired load for the due-to-expire section, using the same query with an
        /// added true argument. It has no handler of its own and relies on the caller's catch.
        /// </summary>
        private async Task GetDueToExpiredQualifications()
        {
            List<UserQualificationsModel> qualificationDueToExpireList = await _database.GetUserQualifications(SignInSignOutRepository.GetInstance().UserID, AppSettingsRepository.GetInstance().CheckQualificationsNonArchived, AppSettingsRepository.GetInstance().CheckQualificationsIncludingArchived,true);

            if (qualificationDueToExpireList?.Count > 0)
            {
                IsQualificationDueToExpired = true;

                // Same archive rule as the expired list: archived rows stay only when
                // including-archived is on and CheckQualificationsNonArchived is non-zero.
                if (!AppSettingsRepository.GetInstance().CheckQualificationsIncludingArchived)
                {
                    //Excludes archived as per Syrovex settings
                    QualificationDueToExpireList = qualificationDueToExpireList.Where(x => x.is_archived!=true).ToList();
                }
                else if (AppSettingsRepository.GetInstance().CheckQualificationsNonArchived == 0)
                {
                    //Excludes archived as per MSC settings
                    QualificationDueToExpireList = qualificationDueToExpireList.Where(x => x.is_archived!=true).ToList();
                }
                else
                {
                    QualificationDueToExpireList = new List<UserQualificationsModel>(qualificationDueToExpireList);
                }

                // Here the empty check comes before the loop, so an all-archived result skips the
                // loop and goes straight to hiding the section.
                if (QualificationDueToExpireList?.Count > 0)
                {
                    foreach (UserQualificationsModel item in QualificationDueToExpireList)
                    {
                        if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            QualificationDueToExpireHeightRequest = QualificationDueToExpireHeightRequest + 30;

                        }
                        else
                        {
                            QualificationDueToExpireHeightRequest = QualificationDueToExpireHeightRequest + 45;
                        }

                        item.qualification_name = "• " + item.qualification_name;
                    }
                }
                else
                {
                    IsQualificationDueToExpired = false;
                    QualificationDueToExpireHeightRequest = 0;
                }
            }
            else
            {
                IsQualificationDueToExpired = false;
                QualificationDueToExpireHeightRequest = 0;
            }
        }

        /// <summary>
        /// Closes the popup by navigating back.
        /// </summary>
        private void OkClicked()
        {
            NavigationService.GoBackAsync();
        }
    }
}
