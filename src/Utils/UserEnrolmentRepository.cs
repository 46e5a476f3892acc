/*
 * Holds the state of one user enrolment or edit flow in a single shared, lazily created instance
 * that pages read and write through GetInstance. SetData copies a user's details from an
 * OperativeDetailModel, and SetDataEmpty blanks just those details. Reset blanks everything,
 * including flow state such as photos, card models and step counters. Clear discards the shared
 * instance itself, so the next GetInstance builds a new one whose fields hold the language
 * defaults rather than the values Reset assigns.
 */
using Syrovex.Models;
using SQLite;

namespace Syrovex.Utils
{
    public class UserEnrolmentRepository
    {
        private static UserEnrolmentRepository _userEnrolmentRepository;

        /// <summary>
        /// The instance is created on the first call and then returned on every call until Clear
        /// drops it.
        /// </summary>
        public static UserEnrolmentRepository GetInstance()
        {
            if (_userEnrolmentRepository == null)
                _userEnrolmentRepository = new UserEnrolmentRepository();

            return _userEnrolmentRepository;
        }

        private UserEnrolmentRepository() //this is a singleton class, creating constructor as private to make sure that
                                          //instance is not being created
        {

        }


        public int UserID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Mobile { get; set; }

        public string Email { get; set; }

        public string MobileCountryId { get; set; }

        public byte[] ProfilePhoto { get; set; }

        public int SupplierID { get; set; }

        public string SupplierName { get; set; }

        public int TradeID { get; set; }

        public string TradeName { get; set; }

        public int UserTypeID { get; set; }

        public string UserTypeName { get; set; }

        public int TokenCount { get; set; }

        public bool IsUpdateDataProtection { get; set; }

        public bool IsCameraPageForEnrol { get; set; }

        public byte[] CapturePhoto { get; set; }

        public bool IsEnrolUsingSensorNotManual { get; set; }

        public bool IsFingerAvailableInDBNotInSensor { get; set; }

        public CSCSCardModel cardModel { get; set; }

        public MifareClassicCardModel MifareCardModel { get; set; }

        /// <summary>
        /// CurrentStep and TotalSteps are zeroed by Reset but left untouched by SetData and
        /// SetDataEmpty.
        /// </summary>
        public int CurrentStep { get; set; }

        public int TotalSteps { get; set; }

        public bool IsAdminAccessToViewMoreUserDetails { get; set; }

        public bool IsEditModeActive { get; set; }

        public string UserGuid { get; set; }

        public string CardNumber { get; set; }

        public int TokenTypeId { get; set; }

        public byte[] FaceTemplatePhoto { get; set; }
        public bool IsSendMobileVerification { get; set; }
        public bool IsSendEmailVerification { get; set; }
        public int? email_verification_status_id { get; set; }
        public int? mobile_verification_status_id { get; set; }
        public string email_verified_date { get; set; }
        public string mobile_verified_date { get; set; }
        public string temp_user_guid { get; set; }

        /// <summary>
        /// Uses -1 as the empty value for the integer IDs and TokenTypeId, "0" for MobileCountryId
        /// and empty strings for text. A reset instance therefore differs from a newly created one,
        /// whose IDs are 0 and whose strings are null.
        /// </summary>
        public void Reset()
        {
            UserID = -1;
            FirstName = "";
            LastName = "";
            Mobile = "";
            Email = "";
            MobileCountryId = "0";
            
            ProfilePhoto = null;
            SupplierID = -1;
            SupplierName = "";
            TradeID = -1;
            TradeName = "";
            UserTypeID = -1;
            UserTypeName = "";
            TokenCount = 0;
            CurrentStep = 0;
            TotalSteps = 0;
            CapturePhoto = null;

            IsUpdateDataProtection = false;

            IsCameraPageForEnrol = false;
            // This field is not simply cleared; the default enrolment mode follows whether local
            // storage records a sensor as present at the time of the reset.
            IsEnrolUsingSensorNotManual = LocalPropertiesStorage.GetIsSensorPresent();
            IsFingerAvailableInDBNotInSensor = false;

            IsAdminAccessToViewMoreUserDetails = false;
            IsEditModeActive = false;

            cardModel = null;
            MifareCardModel = null;

            UserGuid = "";
            CardNumber = "";
            TokenTypeId = -1;

            FaceTemplatePhoto = null;
            IsSendMobileVerification = false;
            IsSendEmailVerification = false;
            email_verification_status_id = null;
            mobile_verification_status_id = null;
            email_verified_date = string.Empty;
            mobile_verified_date = string.Empty;
            temp_user_guid = string.Empty;
        }

        /// <summary>
        /// Copies only the person's details and verification state; flow fields, card models,
        /// UserTypeName, TokenTypeId and the two send-verification flags keep their current values.
        /// A null model throws NullReferenceException on the first assignment.
        /// </summary>
        public void SetData(OperativeDetailModel model)
        {
            UserID = model.user_id;
            FirstName = model.first_name;
            LastName = model.last_name;
            Mobile = model.mobile;
            Email = model.email;
            MobileCountryId = model.mobile_country_id;
            SupplierID = model.supplier_id;
            SupplierName = model.supplier_name;
            TradeID = model.trade_id;
            TradeName = model.trade_name;
            UserTypeID = model.user_type_id;
            TokenCount = model.TokenCount;
            ProfilePhoto = model.photo;
            UserGuid = model.user_guid;
            CardNumber = model.CardNumber;
            email_verification_status_id = model.email_verification_status_id;
            mobile_verification_status_id = model.mobile_verification_status_id;
            email_verified_date = model.email_verified_date;
            mobile_verified_date = model.mobile_verified_date;
            temp_user_guid = model.temp_user_guid;
        }

        /// <summary>
        /// Blanks the same fields SetData fills, plus the two send-verification flags, using the
        /// same -1 and "0" conventions as Reset. Flow state such as captured photos, steps, card
        /// models and UserTypeName is kept.
        /// </summary>
        public void SetDataEmpty()
        {
            UserID = -1;
            FirstName = "";
            LastName = "";
            Mobile = "";
            Email ="";
            MobileCountryId = "0";
            SupplierID = -1;
            SupplierName = "";
            TradeID = -1;
            TradeName = "";
            UserTypeID = -1;
            TokenCount = 0;
            ProfilePhoto = null;
            UserGuid = "";
            CardNumber = "";
            IsSendMobileVerification = false;
            IsSendEmailVerification = false;
            email_verification_status_id = null;
            mobile_verification_status_id = null;
            email_verified_date = string.Empty;
            mobile_verified_date = string.Empty;
            temp_user_guid = string.Empty;
        }

        /// <summary>
        /// Only the static field is set to null, so callers still holding the old instance keep
        /// using it with its data, while later GetInstance calls get a new one.
        /// </summary>
        public void Clear()
        {
            if (_userEnrolmentRepository != null)
            {
                _userEnrolmentRepository = null;
            }
        }
    }
}
