/*
 * Keeps the current operative's sign-in or sign-out details in one lazily created shared instance
 * that pages read and write as the flow advances. SetData copies an operative model in, Reset
 * returns fields to defaults, and Clear drops the static reference so that the next GetInstance
 * builds a new object. The two photo setters shrink large images according to
 * AppSettingsRepository settings, so every assignment, including those in SetData and Reset,
 * passes through that check.
 */
using System;
using System.Collections.Generic;
using Syrovex.Database.Tables;
using Syrovex.Models;

namespace Syrovex.Utils
{
    public class SignInSignOutRepository
    {
        private static SignInSignOutRepository _signInSignOutRepository;

        private byte[] _signInOutPhoto;
        private byte[] _profilePhoto;

        public static SignInSignOutRepository GetInstance()
        {
            // A log entry is written on every call, including calls that return the existing
            // instance.
            Logging.LogEvent();
            if (_signInSignOutRepository == null)
            {
                _signInSignOutRepository = new SignInSignOutRepository();
            }
            return _signInSignOutRepository;
        }

        SignInSignOutRepository()
        {
        }

        public string FirstName { get; set; }

        public string SecondName { get; set; }

        public string UserGuidHex { get; set; }

        public Guid UserGuid { get; set; }

        public string ZoneName { get; set; }
        public int ZoneId { get; set; }


        public string SupplierName { get; set; }

        public string TokenNumber { get; set; }

        public int TokenTypeId { get; set; }

        public int RetryCount { get; set; }


        public int UserTypeId { get; set; }
        public int VisitTypeId { get; set; }
        public int UserID { get; set; }

        public string CardNumber { get; set; }
        public int ClientID { get; set; }

        public byte[] SignInOutPhoto
        { 
            get => _signInOutPhoto;
            set
            {
                var repository = AppSettingsRepository.GetInstance();
                // Resizing happens only when ResizeTimelogImage is on, the value is non-null and
                // its length exceeds ReszieImageMaxThreshold. For example, with a threshold of
                // 500000, a 600000-byte photo is resized to the square timelog size and quality,
                // while a 400000-byte photo or null is stored as given.
                _signInOutPhoto = repository.ResizeTimelogImage
                                  && (value != null)
                                  && (value.Length > repository.ReszieImageMaxThreshold)
                    ? CommonUtil.ResizeImage(value,
                        repository.ResizeTimelogImageWidthHeight,
                        repository.ResizeTimelogImageWidthHeight, 
                        repository.ResizeTimelogImageQuality)
                    : value;
            }
        }

        public byte[] ProfilePhoto
        {
            get => _profilePhoto;
            set
            {
                var repository = AppSettingsRepository.GetInstance();
                // The profile photo uses the same switch and threshold as the timelog photo, but
                // its own size and quality settings.
                _profilePhoto = repository.ResizeTimelogImage
                                && (value != null)
                                && (value.Length > repository.ReszieImageMaxThreshold)
                    ? CommonUtil.ResizeImage(value,
                        repository.ResizeProfileImageWidthHeight,
                        repository.ResizeProfileImageWidthHeight,
                        repository.ResizeProfileImageQuality)
                    : value;
            }
        }

        public int SupplierID { get; set; }


        public int TradeID { get; set; }


        public bool IsPinActive { get; set; }

        public bool Failed { get; set; }
        public bool IsBypassFacialRecognitionThreshold { get; set; }

        public string LoginDate { get; set; }
        public int LoginDeviceId { get; set; }


        public string Mobile { get; set; }

        public string OperativeName { get; set; }

        public string TradeName { get; set; }

        public string CompanyName { get; set; }

        public bool IsUpdateHealthAndSafety { get; set; }
        public bool IsUpdateDataProtection { get; set; }
        public bool IsUpdateJobSafety { get; set; }
        public bool IsUpdateVisitType { get; set; }

        public IEnumerable<UserPPEModel> SelectedPPEList { get; set; }

        public BreeamTemplateModel breeamTemplateModel { get; set; }

        public int CamHeight { get; set; }
        /// <summary>
        /// Camera capture circle size changes as per new layout design changes for sign out
        /// </summary>
        public int CamHeightAndroid { get; set; }

        public int LoginZoneId { get; set; }

        public int LogoutZoneId { get; set; }

        public int WBSId { get; set; }

        public int? TimeLogsLocationWBSId { get; set; }

        /// <summary>
        /// Set by SetData and read by the navigation extension to pick the Page query; Reset leaves
        /// it unchanged.
        /// </summary>
        public bool IsSignInItem { get; set; }

        public bool IsDualAuth { get; set; }
        public byte[] Signature { get; set; }

        public int FPMatchQuality { get; set; }

        /// <summary>
        /// Null means no project has been chosen. The navigation extension shows the project page
        /// while this is null and several locations exist.
        /// </summary>
        public int? LocationOverride { get; set; }

        public int? ClientIdOverride { get; set; }

        /// <summary>
        /// Most integers become -1 and strings become empty, while zone ids and WBSId become 0 and
        /// nullable or reference values become null. UserGuid, LoginDeviceId, IsUpdateVisitType,
        /// CamHeight, CamHeightAndroid and IsSignInItem keep their previous values.
        /// </summary>
        public void Reset()
        {
            Logging.LogEvent();
            FirstName = "";
            SecondName = "";
            UserGuidHex = "";
            ZoneName = "";
            SupplierName = "";
            TokenNumber = "";
            TokenTypeId = -1;
            VisitTypeId = -1;
            RetryCount = -1;
            ZoneId = -1;
            UserID = -1;
            CardNumber = "";
            ClientID = -1;
            // Assigning null goes through the setter, which reads AppSettingsRepository but skips
            // resizing because the value is null.
            SignInOutPhoto = null;
            SupplierID = -1;
            TradeID = -1;
            UserTypeId = -1;
            IsPinActive = false;
            Failed = false;
            IsBypassFacialRecognitionThreshold = false;
            LoginDate = "";
            OperativeName = "";
            CompanyName = "";
            LoginZoneId = 0;
            LogoutZoneId = 0;
            WBSId = 0;
            TradeName = "";
            IsUpdateJobSafety = false;
            IsUpdateHealthAndSafety = false;
            IsUpdateDataProtection = false;
            SelectedPPEList = null;
            breeamTemplateModel = null;
            Signature = null;
            TimeLogsLocationWBSId = null;
            LocationOverride = null;
            ClientIdOverride = null;
            ProfilePhoto = null;
            Mobile = "";
            CardNumber = "";
            IsDualAuth = false;
            FPMatchQuality = -1;
        }

        /// <summary>
        /// Zone name and id come from the current location settings, not from the model. The
        /// overrides, WBS and zone ids, PPE list, signature and update flags are left untouched, so
        /// values chosen earlier in the flow survive a later SetData.
        /// </summary>
        public void SetData(OperativeDetailModel model)
        {
            Logging.LogEvent();
            SupplierID = model.supplier_id;
            UserID = model.user_id;
            ClientID = model.client_id;
            IsPinActive = model.is_active;
            FirstName = model.first_name;
            SecondName = model.last_name;
            UserGuidHex = model.user_guid;
            UserGuid = model.UserGuid;
            SupplierName = model.supplier_name;
            TokenNumber = model.token_number;
            TokenTypeId = model.token_type_id;
            RetryCount = model.retry_count;
            UserTypeId = model.user_type_id;
            VisitTypeId = model.visit_type_id;
            TradeID = model.trade_id;
            // Both photos go through their setters, so a model photo above the threshold is stored
            // in resized form.
            ProfilePhoto = model.photo;
            SignInOutPhoto = model.login_image;
            LoginDate = model.login_date;
            LoginDeviceId = model.login_device_id;
            Mobile = model.mobile;
            TradeName = model.trade_name;
            ZoneName = AppSettingsRepository.GetInstance().LocationDetails.zone_name;
            ZoneId = AppSettingsRepository.GetInstance().LocationDetails.zone_id;
            // A sign-in item gives CamHeight 370 and CamHeightAndroid 70; a sign-out item gives
            // 315 and 0.
            CamHeight = model.IsSignInItem ? 370 : 315;
            CamHeightAndroid = model.IsSignInItem ? 70 : 0;
            OperativeName = model.OperativeName;
            CompanyName = model.CompanyName;
            IsSignInItem = model.IsSignInItem;
            IsSignInItem = model.IsSignInItem;
            IsDualAuth = model.IsDualAuth;
            CardNumber = model.CardNumber;
            IsBypassFacialRecognitionThreshold = model.is_bypass_facial_recognition_threshold;
        }
        /// <summary>
        /// Clear instance for sure only once destroy
        /// </summary>
        public void Clear()
        {
            // Nulling the static field leaves the current object's values in place. The next
            // GetInstance creates an instance whose integers are 0 and strings null, rather than
            // the -1 and empty values Reset sets.
            if (_signInSignOutRepository != null)
                _signInSignOutRepository = null;
        }
    }
}
