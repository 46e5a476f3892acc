/*
 * Runs the carbon-footprint step of signing in or out. The user picks a journey type and a fuel
 * type and enters a mileage or a postcode, plus a car registration where it applies. On Next, the
 * choices are checked, then stored as a per-user template row: a fresh insert, or an update that
 * carries only the changed columns. The page then moves on according to app settings.
 * OnNavigatedTo loads the picker lists and prefills them from the stored row, while two Rx
 * subscriptions keep mileage and postcode entry mutually exclusive. IsEnabledNext blocks double
 * submission and is set back to true on every failure path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Models;
using Syrovex.Utils;
using Syrovex.Views;
using Prism.Navigation;
using Prism.Services;
using System.Reactive.Linq;

namespace Syrovex.ViewModels
{
    public class CarbonCapturePageViewModel : CommonViewModel
    {
        /// <summary>
        /// Row already stored for the current user, loaded in OnNavigatedTo. Null makes the save
        /// methods insert a new row; otherwise they build an update from the differences against
        /// it.
        /// </summary>
        private BreeamTemplateModel breeamTemplateOld;
        /// <summary>
        /// Position in FuelTypesList of the entry named "Not Applicable", found when the list is
        /// loaded. It stays -1 if no entry has that name. It is used for journeys that do not use
        /// fuel.
        /// </summary>
        private int _fuelTypeNotApplicableIndex = -1;

        #region " Properties"
        private string _postcode;
        private string _carRegistration;
        private string _mileage;
        private bool _isEnabledFuelType = true;
        private bool _isEnabledCarReg = true;
        private bool _isEnabledNext = true;
        private bool _isMileageEnabled = true;
        private bool _isPostcodeEnabled = true;
        private bool _isPassengerType = false;

        public string Postcode
        {
            get => _postcode;
            set => SetProperty(ref _postcode, value);
        }

        public string CarRegistration
        {
            get => _carRegistration;
            set => SetProperty(ref _carRegistration, value);
        }

        public string Mileage
        {
            get => _mileage;
            set => SetProperty(ref _mileage, value);
        }

        /// <summary>
        /// Numeric view of Mileage, where 0 means "no mileage": null, empty or unparsable text
        /// gives 0. For example, "120" gives 120 and "12a" gives 0.
        /// </summary>
        public int MileageInt
        {
            get
            {
                if (string.IsNullOrEmpty(_mileage))
                {
                    return 0;
                }
                else
                {
                    return int.TryParse(_mileage, out var miles) ? miles : 0;
                }
            }
        }

        public Boolean IsEnabledFuelType
        {
            get => _isEnabledFuelType;
            set => SetProperty(ref _isEnabledFuelType, value);
        }

        public Boolean IsEnabledCarReg
        {
            get => _isEnabledCarReg;
            set => SetProperty(ref _isEnabledCarReg, value);
        }

        public Boolean IsEnabledNext
        {
            get => _isEnabledNext;
            set => SetProperty(ref _isEnabledNext, value);
        }

        public Boolean IsMileageEnabled
        {
            get => _isMileageEnabled;
            set => SetProperty(ref _isMileageEnabled, value);
        }

        public Boolean IsPostcodeEnabled
        {
            get => _isPostcodeEnabled;
            set => SetProperty(ref _isPostcodeEnabled, value);
        }

        public Boolean IsPassengerType
        {
            get => _isPassengerType;
            set => SetProperty(ref _isPassengerType, value);
        }

        public ObservableCollection<JourneyTypeModel> _journeyTypeList;
        /// <summary>
        /// -1 means nothing is selected in the picker.
        /// </summary>
        private int _journeyTypePickerSelectedIndex = -1;
        private int _fuelTypePickerSelectedIndex = -1;

        public ObservableCollection<JourneyTypeModel> JourneyTypeList
        {
            get => _journeyTypeList;
            set => SetProperty(ref _journeyTypeList, value);
        }

        public ObservableCollection<FuelTypesModel> _fuelTypesList;

        public ObservableCollection<FuelTypesModel> FuelTypesList
        {
            get => _fuelTypesList;
            set => SetProperty(ref _fuelTypesList, value);
        }

        /// <summary>
        /// A -1 sent while a selection exists is ignored. With the current value 2, an incoming -1
        /// leaves 2 in place; with the current value -1, an incoming -1 is stored. A real selection
        /// first adjusts the fuel, car registration and passenger state, then stores the index.
        /// </summary>
        public int JourneyTypePickerSelectedIndex
        {
            get => _journeyTypePickerSelectedIndex;
            set
            {
                if (value != -1 || !(_journeyTypePickerSelectedIndex > -1))
                {
                    if (value == -1)
                    {
                        SetProperty(ref _journeyTypePickerSelectedIndex, value);
                        return;
                    }
                    // For a journey that uses no fuel, the fuel picker is forced to the Not
                    // Applicable entry and both the fuel and registration inputs are locked.
                    if (JourneyTypeList[value].use_fuel_type)
                    {
                        IsEnabledFuelType = true;
                        IsEnabledCarReg = true;
                    }
                    else
                    {
                        FuelTypePickerSelectedIndex = _fuelTypeNotApplicableIndex;
                        IsEnabledFuelType = false;
                        IsEnabledCarReg = false;
                    }

                    // A passenger value of 1 marks a passenger journey. ValidateDataEntry then
                    // skips the mileage/postcode check and saves through
                    // SaveToDatabaseForPassenger.
                    IsPassengerType = JourneyTypeList[value].passenger == 1;
                    SetProperty(ref _journeyTypePickerSelectedIndex, value);
                }
            }
        }

        /// <summary>
        /// Uses the same rule as the journey picker: a -1 arriving after a selection exists does
        /// not clear it.
        /// </summary>
        public int FuelTypePickerSelectedIndex
        {
            get => _fuelTypePickerSelectedIndex;
            set
            {
                if (value != -1 || !(_fuelTypePickerSelectedIndex > -1))
                {
                    SetProperty(ref _fuelTypePickerSelectedIndex, value);
                }
            }
        }
        #endregion

        /// <summary>
        /// The subtitle is chosen once, from the repository's IsSignInItem flag. Both Rx pipelines
        /// are attached here, so they stay active for the whole life of the view model.
        /// </summary>
        public CarbonCapturePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService) 
        {
            Initialize(navigationService, pageDialogService);
            SubTitle = SignInSignOutRepository.GetInstance().IsSignInItem ? "Sign In - Carbon Footprint" : "Sign Out - Carbon Footprint" ;
            RxMileageEntryEvent();
            RxPostcodeEntryEvent();
        }

        /// <summary>
        /// IsEnabledNext is cleared before validation starts, so further taps do nothing while a
        /// save is in progress. Failure paths set it back to true. On success it stays false until
        /// OnNavigatedTo runs again.
        /// </summary>
        public override void NextClicked()
        {
            if (ShouldContinue())
            {
                if (IsEnabledNext)
                {
                    IsEnabledNext = false;
                    ValidateDataEntry();
                }
            }
        }

        /// <summary>
        /// Checks run in order: a transport type must be chosen; a fuel type other than Not
        /// Applicable is required when that journey uses fuel; then the save path is picked. Each
        /// alert re-enables Next and stops there.
        /// </summary>
        private async void ValidateDataEntry()
        {
            if (JourneyTypePickerSelectedIndex > -1)
            {
                if (JourneyTypeList[JourneyTypePickerSelectedIndex].use_fuel_type)
                {
                    if (FuelTypePickerSelectedIndex != -1 && FuelTypePickerSelectedIndex != _fuelTypeNotApplicableIndex)
                    {
                        // Good to Go!
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync("Alert", "Please select type of fuel", "Ok");
                        IsEnabledNext = true;
                        return;
                    }
                }
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "Please select type of transport", "Ok");
                IsEnabledNext = true;
                return;
            }

            if (IsPassengerType)
            {
                SaveToDatabaseForPassenger();
            }
            else
            {
                // Non-passenger journeys need either a positive mileage or a postcode. For
                // example, mileage "0" with an empty postcode is rejected, while mileage "0" with
                // postcode "AB1" is saved.
                if (MileageInt > 0 || !string.IsNullOrEmpty(Postcode))
                {
                    SaveToDatabase();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("Alert", "Mileage and postcode both can not be empty", "Ok");
                    IsEnabledNext = true;
                    return;
                }
            }
        }

        #region " Event Listeners"

        /// <summary>
        /// Watches this object's own PropertyChanged for Postcode. The 10 ms throttle passes only
        /// the last change in a burst, and Switch drops any earlier inner result. The work is then
        /// marshalled to the main thread, because it writes bound properties.
        /// </summary>
        private void RxPostcodeEntryEvent()
        {
            Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(x => x.EventArgs.PropertyName == "Postcode")
                .Throttle(TimeSpan.FromMilliseconds(10))
                .Select(_ => Observable.FromAsync(async arg => Postcode.Length))
                .Switch()
                .Subscribe
                (
                    strLength => Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        // The uppercased value is written back through the Postcode setter, so the
                        // bound entry shows capitals.
                        Postcode = Postcode.ToUpper();
                        // The length captured when the change was processed decides the result:
                        // any postcode text locks the mileage entry, and clearing it unlocks the
                        // entry again.
                        IsMileageEnabled = strLength > 0 ? false : true;
                    })
                );
        }

        /// <summary>
        /// Mirrors the postcode pipeline. It reads MileageInt on the main thread rather than the
        /// emitted text, so "0" or non-numeric input leaves the postcode entry enabled, while a
        /// value such as "35" locks it.
        /// </summary>
        private void RxMileageEntryEvent()
        {
            Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(x => x.EventArgs.PropertyName == "Mileage")
                .Throttle(TimeSpan.FromMilliseconds(10))
                .Select(_ => Observable.FromAsync(async arg => Mileage))
                .Switch()
                .Subscribe
                (
                    mileage => Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        IsPostcodeEnabled = MileageInt > 0 ? false : true;
                    })
                );
        }
        #endregion

        #region "Save to Local Database"

        /// <summary>
        /// Passenger journeys store no fuel, distance or vehicle details. A new row gets the Not
        /// Applicable fuel id, null mileage and postcode, and an empty registration. The location
        /// comes from the repository override when one is set, otherwise from the app's location
        /// details.
        /// </summary>
        private async void SaveToDatabaseForPassenger()
        {
            if (breeamTemplateOld == null)
            {
                BreeamTemplateModel breeamTemplateModel = new BreeamTemplateModel
                {
                    journey_type_id = JourneyTypeList[JourneyTypePickerSelectedIndex].id,
                    fuel_type_id = FuelTypesList[_fuelTypeNotApplicableIndex].id,
                    user_id = SignInSignOutRepository.GetInstance().UserID ,
                    location_id = SignInSignOutRepository.GetInstance().LocationOverride ?? AppSettingsRepository.GetInstance().LocationDetails.location_id,
                    mileage = null,
                    postcode = null,
                    car_reg = ""
                };

                bool hasUpdated = await _database.InsertData(breeamTemplateModel);
                ActionOnUpdate(hasUpdated, breeamTemplateModel);
            }
            else
            {
                bool isUpdateAvailable = false;
                string query = "";
                BreeamTemplateModel breeamTemplateModelUpdate = new BreeamTemplateModel();
                // Starts from the stored row's values, so fields that do not change reach the next
                // page unchanged.
                breeamTemplateModelUpdate.copyBreeamTemplateModel(breeamTemplateOld);

                // For passengers, only a change of journey type causes a database write. That
                // write also resets fuel, mileage, postcode and registration in one assignment
                // list.
                if (JourneyTypeList[JourneyTypePickerSelectedIndex].id != breeamTemplateModelUpdate.journey_type_id)
                {
                    isUpdateAvailable = true;
                    breeamTemplateModelUpdate.journey_type_id = JourneyTypeList[JourneyTypePickerSelectedIndex].id;
                    breeamTemplateModelUpdate.fuel_type_id = FuelTypesList[_fuelTypeNotApplicableIndex].id;
                    breeamTemplateModelUpdate.mileage = 0;
                    breeamTemplateModelUpdate.postcode = null;
                    breeamTemplateModelUpdate.car_reg = null;
                    // The query is a comma-separated list of column assignments, applied by
                    // UpdateBreeamTemplateModel to the row keyed by user_id.
                    query += " journey_type_id = " + JourneyTypeList[JourneyTypePickerSelectedIndex].id + ", fuel_type_id = " + FuelTypesList[_fuelTypeNotApplicableIndex].id + ", mileage = NULL, postcode = '',  car_reg = ''";
                }
                else
                {
                    if (breeamTemplateOld.mileage == 0)
                    {
                        query += " mileage = NULL ";
                    }
                }
                // With no journey change, nothing is written and the copied model goes straight to
                // navigation.
                if (isUpdateAvailable)
                {
                    bool hasUpdated = await _database.UpdateBreeamTemplateModel(breeamTemplateModelUpdate.user_id, query);
                    ActionOnUpdate(hasUpdated, breeamTemplateModelUpdate);
                    isUpdateAvailable = false;
                }
                else
                {
                    GoToNextPage(breeamTemplateModelUpdate);
                }
            }
        }

        /// <summary>
        /// Trims the postcode and registration in place before comparing or storing them. An insert
        /// saves a mileage of 0 as null, and saves an empty registration when the fuel input is
        /// locked.
        /// </summary>
        private async void SaveToDatabase()
        {
            if (!string.IsNullOrEmpty(Postcode))
            {
                Postcode = Postcode.Trim();
            }

            if (!string.IsNullOrEmpty(CarRegistration))
            {
                CarRegistration = CarRegistration.Trim();
            }

            if (breeamTemplateOld == null)
            {
                BreeamTemplateModel breeamTemplateModel = new BreeamTemplateModel
                {
                    journey_type_id = JourneyTypeList[JourneyTypePickerSelectedIndex].id,
                    fuel_type_id = FuelTypesList[FuelTypePickerSelectedIndex].id,
                    mileage = MileageInt == 0 ? (int?)null : MileageInt,
                    postcode = Postcode,
                    car_reg = IsEnabledFuelType ? CarRegistration : "",
                    user_id = SignInSignOutRepository.GetInstance().UserID,
                    location_id = SignInSignOutRepository.GetInstance().LocationOverride ?? AppSettingsRepository.GetInstance().LocationDetails.location_id
                };

                bool hasUpdated = await _database.InsertData(breeamTemplateModel);
                ActionOnUpdate(hasUpdated, breeamTemplateModel);
            }
            else
            {
                // The update appends one assignment per changed field. Each block adds ", " only
                // when something comes before it. For example, with the fuel id changed to 3 and
                // mileage changed from 80 to 120, the query is " fuel_type_id = 3,  mileage =
                // 120".
                bool isUpdateAvailable = false;
                string query = "";
                BreeamTemplateModel breeamTemplateModelUpdate = new BreeamTemplateModel();
                breeamTemplateModelUpdate.copyBreeamTemplateModel(breeamTemplateOld);
               
                if(JourneyTypeList[JourneyTypePickerSelectedIndex].id != breeamTemplateModelUpdate.journey_type_id)
                {
                    isUpdateAvailable = true;
                    breeamTemplateModelUpdate.journey_type_id = JourneyTypeList[JourneyTypePickerSelectedIndex].id;
                    query += " journey_type_id = " + JourneyTypeList[JourneyTypePickerSelectedIndex].id;
                }
                   
                if(FuelTypesList[FuelTypePickerSelectedIndex].id != breeamTemplateModelUpdate.fuel_type_id)
                {
                    breeamTemplateModelUpdate.fuel_type_id = FuelTypesList[FuelTypePickerSelectedIndex].id;
                    if(isUpdateAvailable) query += ", ";
                    // When the fuel picker is locked, the query writes the Not Applicable id
                    // instead of the picker's id.
                    int fuelTypeId = IsEnabledFuelType ? FuelTypesList[FuelTypePickerSelectedIndex].id : FuelTypesList[_fuelTypeNotApplicableIndex].id;
                    query += " fuel_type_id = " + fuelTypeId;
                    isUpdateAvailable = true;
                }

                // MileageInt is compared against a nullable stored mileage. A stored null differs
                // from every int, 0 included, so null against 0 writes "mileage = NULL".
                if (MileageInt != breeamTemplateModelUpdate.mileage)
                {
                    breeamTemplateModelUpdate.mileage = MileageInt;
                    if (isUpdateAvailable) query += ", ";
                    query += " mileage = " + (MileageInt == 0 ? "NULL" : MileageInt + "");
                    isUpdateAvailable = true;
                }
                else
                {
                    // A stored mileage of 0 that matches the current 0 is rewritten as NULL, so 0
                    // does not stay stored as a distance.
                    if (breeamTemplateOld.mileage == 0)
                    {
                        if (isUpdateAvailable) query += ", ";
                        query += " mileage = NULL ";
                        isUpdateAvailable = true;
                    }
                }

                // A null postcode is skipped, but an empty one is compared and written. Single
                // quotes are doubled to keep the SQL literal intact, so O'X is written as 'O''X'.
                if (Postcode != null && !(Postcode).Equals(breeamTemplateModelUpdate.postcode))
                {
                    breeamTemplateModelUpdate.postcode = Postcode;
                    if (isUpdateAvailable) query += ", ";
                    query += " postcode = '" + Postcode.Replace("'", "''") + "'";
                    isUpdateAvailable = true;
                }

                #region " Car Registration"
                if (IsEnabledFuelType)
                {
                    // A registration is written only on the sign-in page, only when it is
                    // non-empty and only when it differs from the stored one. Sign-out never
                    // changes it here.
                    if (_isSigninPage && !string.IsNullOrEmpty(CarRegistration) && !(CarRegistration).Equals(breeamTemplateModelUpdate.car_reg))
                    {
                        breeamTemplateModelUpdate.car_reg = CarRegistration;
                        if (isUpdateAvailable) query += ", ";
                        query += " car_reg = '" + CarRegistration.Replace("'", "''") + "'";
                        isUpdateAvailable = true;
                    }
                }
                else
                {
                    // With the fuel input locked, any typed registration is cleared in the stored
                    // row.
                    if (!string.IsNullOrEmpty(CarRegistration))
                    {
                        breeamTemplateModelUpdate.car_reg = "";
                        if (isUpdateAvailable) query += ", ";
                        query += " car_reg = ''";
                        isUpdateAvailable = true;
                    }
                }
                #endregion

                // When no field changed, there is no database call and the page moves on with the
                // copied model.
                if (isUpdateAvailable)
                {
                    bool hasUpdated = await _database.UpdateBreeamTemplateModel(breeamTemplateModelUpdate.user_id, query);
                    ActionOnUpdate(hasUpdated, breeamTemplateModelUpdate);
                    isUpdateAvailable = false;
                }
                else
                {
                    GoToNextPage(breeamTemplateModelUpdate);
                }
            }
        }

        /// <summary>
        /// Shared end of both save paths. Success moves on to the next page; failure shows an alert
        /// and re-enables Next so the user can retry.
        /// </summary>
        private async void ActionOnUpdate(bool isSuccess, BreeamTemplateModel breeamTemplateModel)
        {
            if (isSuccess)
            {
                GoToNextPage(breeamTemplateModel);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "Unable to update in database. Please try after sometime.", "Ok");
                IsEnabledNext = true;
            }
        }

        /// <summary>
        /// Stores the model on the sign-in/out repository for later pages, then chooses the
        /// destination for the current phase. WBS type capture for this phase goes first. Next
        /// comes labour tracking, when WBS capture is set for this phase and at least one location
        /// zone exists. Otherwise the user goes to face recognition or the camera page. The "Page"
        /// parameter passed along carries "Sign in" or "Sign out", the same key that PageSetUp
        /// reads.
        /// </summary>
        private async void GoToNextPage(BreeamTemplateModel breeamTemplateModel)
        {
            SignInSignOutRepository.GetInstance().breeamTemplateModel = breeamTemplateModel;

            if (_isSigninPage)
            {
                if (AppSettingsRepository.GetInstance().CaptureWBSType == (int)Core.CaptureWBSType.AtSignIn)
                {
                    await _navigationService.NavigateAsync("WorkBreakStructurePage?Page=Sign in");
                }
                else
                {
                    var zonesList = await DatabaseManager.GetInstance().GetAllLocationZones();
                    if (AppSettingsRepository.GetInstance().CaptureWBS == (int)Core.CaptureWBS.AtSignIn && zonesList.Any())
                    {
                        await _navigationService.NavigateAsync("LabourTrackingPage?Page=Sign in");
                    }
                    else
                    {
                        if (AppSettingsRepository.GetInstance().IsFacialRecognition)
                        {
                            await _navigationService.NavigateAsync(nameof(FaceRecognitionSignInOutPage));
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("SignInOutCameraPage?Page=Sign in");
                        }
                    }
                }
            }
            else
            {
                if (AppSettingsRepository.GetInstance().CaptureWBSType == (int)Core.CaptureWBSType.AtSignOut)
                {
                    await _navigationService.NavigateAsync("WorkBreakStructurePage?Page=Sign out");
                }
                else
                {
                    var zonesList = await DatabaseManager.GetInstance().GetAllLocationZones();
                    if (AppSettingsRepository.GetInstance().CaptureWBS == (int)Core.CaptureWBS.AtSignOut && zonesList.Any())
                    {
                        await _navigationService.NavigateAsync("LabourTrackingPage?Page=Sign out");
                    }
                    else
                    {
                        if (AppSettingsRepository.GetInstance().IsFacialRecognition)
                        {
                            await _navigationService.NavigateAsync(nameof(FaceRecognitionSignInOutPage));
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("SignInOutCameraPage?Page=Sign out");
                        }
                    }
                }
            }
        }

        #endregion

        #region "Other Codes"
        /// <summary>
        /// PageSetUp runs first, so _isSigninPage is set before anything depends on it. Next is
        /// re-enabled for repeat visits. Each list is fetched only when it is absent or empty, and
        /// the Not Applicable position is recomputed only when fuel types are fetched.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            PageSetUp(parameters);

            IsEnabledNext = true;

            if (JourneyTypeList == null || JourneyTypeList.Count <= 0)
            {
                JourneyTypeList = await _database.GetJourneyTypes();
            }

            if (FuelTypesList == null || FuelTypesList.Count <= 0)
            {
                FuelTypesList = await _database.GetFuelTypes();
                for (int i = 0; i < FuelTypesList.Count; i++)
                {
                    if ("Not Applicable".Equals(FuelTypesList[i].name))
                    {
                        _fuelTypeNotApplicableIndex = i;
                        break;
                    }
                }
            }
                

            // Loading the stored row also decides whether the next save inserts or updates.
            breeamTemplateOld = await _database.GetBreeamTemplateModel(SignInSignOutRepository.GetInstance().UserID);
            if (breeamTemplateOld != null)
            {
                // The index goes through the property setter, so the fuel/registration lock and
                // the passenger flag follow the stored journey. For a non-fuel journey, the setter
                // picks Not Applicable first, and the fuel loop below then applies the stored fuel
                // id.
                for (int i = 0; i < JourneyTypeList.Count; i++)
                {
                    if (JourneyTypeList[i].id == breeamTemplateOld.journey_type_id)
                    {
                        JourneyTypePickerSelectedIndex = i;
                        break;
                    }
                }
                for (int i = 0; i < FuelTypesList.Count; i++)
                {
                    if (FuelTypesList[i].id == breeamTemplateOld.fuel_type_id)
                    {
                        FuelTypePickerSelectedIndex = i;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(breeamTemplateOld.postcode))
                {
                    breeamTemplateOld.postcode = breeamTemplateOld.postcode.Trim();
                    Postcode = breeamTemplateOld.postcode;
                }
                // A postcode takes precedence, so mileage shows "0" when one exists. Otherwise the
                // stored mileage is shown: 45 becomes "45", and a null mileage gives an empty
                // string.
                Mileage = ((Postcode != null && Postcode.Length > 0) ? 0 : breeamTemplateOld.mileage) + "";

                if (!string.IsNullOrEmpty(breeamTemplateOld.car_reg))
                {
                    breeamTemplateOld.car_reg = breeamTemplateOld.car_reg.Trim();
                    CarRegistration = breeamTemplateOld.car_reg;
                }
            }
            // Clears the loading indicator after the lists and prefill are in place.
            StartLoading(false);
        }

        /// <summary>
        /// Sets the page mode from the "Page" parameter. "Sign in" enables registration entry; any
        /// other non-null value is treated as sign-out and locks it. A missing value, or any
        /// exception while reading it, leaves the current mode unchanged.
        /// </summary>
        private void PageSetUp(INavigationParameters parameters)
        {
            try
            {
                string pageType = parameters["Page"]?.ToString();
                if (pageType != null)
                {
                    if ("Sign in".Equals(pageType))
                    {
                        _isSigninPage = true;
                        Title = "Welcome";
                        IsEnabledCarReg = true;
                    }
                    else
                    {
                        _isSigninPage = false;
                        Title = "Good Bye";
                        IsEnabledCarReg = false;
                    }
                }
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
