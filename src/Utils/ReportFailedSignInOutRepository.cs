/*
 * Holds details of a failed sign-in or sign-out attempt in one lazily created shared instance.
 * SetData fills the operative and zone fields and sets IsReportingFailed. The capture photo, retry
 * count, token type, note and biometric scores are filled separately. Reset returns everything to
 * sentinel values.
 */
using Syrovex.Models;

namespace Syrovex.Utils
{
    public class ReportFailedSignInOutRepository
    {
        private static ReportFailedSignInOutRepository _reportFailedSignInOutRepository;

        /// <summary>
        /// Creates the instance on first access and returns the same one afterwards. The
        /// constructor is private, so this property is the way in.
        /// </summary>
        public static ReportFailedSignInOutRepository GetInstance
        {
            get
            {
                if (_reportFailedSignInOutRepository == null)
                {
                    _reportFailedSignInOutRepository = new ReportFailedSignInOutRepository();
                }
                return _reportFailedSignInOutRepository;
            }
        }

        public  bool IsReportingFailed { get; set; } = false;

        ReportFailedSignInOutRepository()
        {
        }

        public string FirstName { get; set; }

        public string SecondName { get; set; }

        public string UserGuid { get; set; }


        public string SupplierName { get; set; }

        public string CompanyName { get; set; }

        public string ZoneName { get; set; }

        public int UserID { get; set; }

        public int ClientID { get; set; }

        public int SupplierID { get; set; }

        public int ZoneId { get; set; }
        public int UserTypeId { get; set; }
        public int TradeId { get; set; }

        public int VisitTypeId { get; set; }
        public bool IsLogin { get; set; }

        public byte[] ProfilePhoto { get; set; }

        public byte[] CapturePhoto { get; set; }

        public int LoggedByUserId { get; set; }


        public int FailedIdentRetryCount { get; set; }
        public int FailedTokenTypeId { get; set; }
        public string Note { get; set; }

        public int FPQualityScore { get; set; }
        public int FaceRecognitionMatchPercent { get; set; }
        public string FaceRecognitionFailReason { get; set; }
        /// <summary>
        /// Integer fields use -1 as their unset value rather than 0, strings become empty except
        /// Note, which becomes null, and IsLogin becomes true.
        /// </summary>
        public void Reset()
        {
            IsReportingFailed = false;
            FirstName = "";
            SecondName = "";
            UserGuid = "";
            ZoneName = "";
            SupplierName = "";
            ZoneId = -1;
            UserID = -1;
            ClientID = -1;
            SupplierID = -1;
            CompanyName = "";
            ProfilePhoto = null;
            CapturePhoto = null;
            UserTypeId = -1;
            TradeId = -1;
            VisitTypeId = -1;
            IsLogin = true;
            LoggedByUserId = -1;
            FailedIdentRetryCount = -1;
            FailedTokenTypeId = -1;
            Note = null;
            FPQualityScore = -1;
            FaceRecognitionMatchPercent = -1;
            FaceRecognitionFailReason = "";
        }


        /// <summary>
        /// Zone name and id come from the current location settings, not from the model. The
        /// capture photo, logging user, retry count, token type, note and score fields keep
        /// whatever they held before.
        /// </summary>
        public void SetData(OperativeDetailModel model)
        {
            SupplierID = model.supplier_id;
            UserID = model.user_id;
            ClientID = model.client_id;
            FirstName = model.first_name;
            SecondName = model.last_name;
            UserGuid = model.user_guid;
            SupplierName = model.supplier_name;
            ProfilePhoto = model.photo;
            ZoneName = AppSettingsRepository.GetInstance().LocationDetails.zone_name;
            ZoneId = AppSettingsRepository.GetInstance().LocationDetails.zone_id;
            CompanyName =model.CompanyName;
            IsReportingFailed = true;
            UserTypeId = model.user_type_id;
            TradeId = model.trade_id;
            VisitTypeId = model.visit_type_id;
            IsLogin = model.IsSignInItem;
        }
        /// <summary>
        /// Clear instance for sure only once destroy
        /// </summary>
        public void Clear()
        {
            // Nulling the static field leaves this object unchanged. The next GetInstance builds a
            // new object whose integers are 0, not -1.
            if (_reportFailedSignInOutRepository != null)
                _reportFailedSignInOutRepository = null;
        }
    }
}
