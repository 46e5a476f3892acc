/*
 * Operative record for display and sign-in lists: mostly plain fields, plus computed text that
 * reads AppSettingsRepository on each access. OperativeName and CompanyName pick which label to
 * show, and Pin chooses between user_id and token_number by sign-in mode. over_time_message
 * formats the time beyond the maximum working hours, and UserGuid turns raw bytes into a Guid.
 * Only IsSelected raises change notifications, so computed properties refresh in bindings only
 * when something else triggers a refresh.
 */
using System;
using System.Text;
using Syrovex.Utils;
using Prism.Mvvm;

namespace Syrovex.Models
{
    public class OperativeDetailModel : BindableBase
    {
        public int user_id { get; set; }
        public byte[] user_guid_raw { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string user_guid { get; set; }
        public string supplier_name { get; set; }
        public string client_name { get; set; }
        public int client_id { get; set; }
        public string mobile { get; set; }
        public string email { get; set; }
        public string mobile_country_id { get; set; }
        public int? email_verification_status_id { get; set; }
        public int? mobile_verification_status_id { get; set; }
        public string email_verified_date { get; set; }
        public string mobile_verified_date { get; set; }
        public string temp_user_guid { get; set; }
        public string token_number { get; set; }
        public int user_type_id { get; set; }
        public string user_type_name { get; set; }
        public bool is_active { get; set; }
        public int retry_count { get; set; }
        public byte[] photo { get; set; }
        public int supplier_id { get; set; }
        public string login_date { get; set; }
        public int visit_type_id { get; set; }
        public int token_type_id { get; set; }
        public int trade_id { get; set; }
        public int zone_id { get; set; }
        public string zone_name { get; set; }
        public int login_device_id { get; set; }
        public byte[] login_image { get; set; }
        public bool is_bypass_facial_recognition_threshold { get; set; }
        public string trade_name { get; set; }
        public int TokenCount { get; set; }
        public string valid_from { get; set; }
        public string valid_to { get; set; }

        public int isTokenActive { get; set; }
        public bool isNotExpiredAndActive { get; set; }

        //This is for card details
        public string CardNumber { get; set; }
        public bool IsDualAuth { get; set; }

        public bool IsSignInItem { get; set; }

        private bool _isSelected;

        public bool IsNotValid { get; set; }

        public string FullName { get; set; }

        //This is to set the supplier type (Supplier/Trade/Dept)
        public string OperativeName
        {
            get
            {
                // A setting of None, or any value outside the four cases, yields an empty label.
                switch (AppSettingsRepository.GetInstance().OperativeDetails)
                {
                    case (int)OperativeConstants.None:
                        return "";

                    case (int)OperativeConstants.Supplier:
                        return supplier_name;

                    case (int)OperativeConstants.Trade:
                        return trade_name;

                    case (int)OperativeConstants.Department:
                        return user_type_name;

                    default:
                        return "";
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set => SetProperty(ref _isSelected, value);
        }

        //this for PIN which changes based on sing mode and pin type
        public string Pin
        {
            get
            {
                // Example: single-user mode ON with CARD_NUMBER or FINGERPRINT returns user_id as
                // text, while ON with any other manual sign-in method falls through to
                // token_number.
                if (AppSettingsRepository.GetInstance().IsSingleUserMode == (int)SingleUserModeConstants.ON)
                {
                    if (AppSettingsRepository.GetInstance().ManualSignin == (int)ManualSigninConstants.CARD_NUMBER)
                    {
                        return user_id.ToString();
                    }
                    else if (AppSettingsRepository.GetInstance().ManualSignin == (int)ManualSigninConstants.FINGERPRINT)
                    {
                        return user_id.ToString();
                    }
                }
                else if (AppSettingsRepository.GetInstance().IsSingleUserMode == (int)SingleUserModeConstants.EnhancedSingleUserMode)
                {
                    // In enhanced single-user mode, only ManualSignin values below 6 use user_id,
                    // and the rest fall through to token_number.
                    if (AppSettingsRepository.GetInstance().ManualSignin < 6)
                    {
                        return user_id.ToString();
                    }
                }
                //For Others PIN should be Portal ID
                return token_number;
            }
        }
        public bool is_over_time { get; set; }

        public string over_time_message
        {
            get
            {
                if (is_over_time)
                {
                    // The minutes come from AppDateTime for login_date after it is reformatted as
                    // dd/MM/yy @ HH:mm:ss.
                    int minutes = AppDateTime.GetDateTimeMinutesDifferenceFromCurrent(
                        AppDateTime.GetFormatedDateTimeString(login_date, "dd/MM/yy @ HH:mm:ss"));

                    // Example: 630 minutes with a maximum of 8 hours gives 630 - 480 = 150 minutes
                    // over.
                    int timeSpan = minutes - (AppSettingsRepository.GetInstance().MaximumWorkingHours * 60);

                    var timeOnly = TimeSpan.FromMinutes(timeSpan);
                    // 150 minutes gives "02:30": (int)TotalHours carries the whole hours and
                    // Minutes the remainder.
                    string timeText = string.Format("{0:00}:{1:00}", (int)timeOnly.TotalHours, timeOnly.Minutes);

                    StringBuilder sb = new StringBuilder();
                    sb.Append($"Max working hours exceeded by {timeText}");
                    // 2.5 hours gives " hours ", while exactly 60 minutes has TotalHours 1 and
                    // gives " hour "; the full text for 150 minutes is "Max working hours exceeded
                    // by 02:30 hours ".
                    sb.Append(timeOnly.TotalHours > 1 ? " hours " : " hour ");
                    return sb.ToString();
                }
                // When not over time, this yields null rather than an empty string.
                return null;
            }
        }

        public bool IsDirOperative { get; set; }

        public string CompanyName
        {
            get
            {
                // DIR operatives show client_name with " (DIR)" appended; all others fall back to
                // OperativeName.
                if (IsDirOperative)
                {
                    return $"{client_name} (DIR)";
                }
                else
                {
                    return OperativeName;
                }
            }
        }

        public Guid UserGuid
        {
            get
            {
                // No raw bytes gives Guid.Empty; otherwise the array must be exactly 16 bytes, or
                // the Guid constructor throws.
                if (user_guid_raw == null)
                    return Guid.Empty;
                return new Guid(user_guid_raw);
            }
        }

        public int ExpiredQualificationsCount { get; set; }

        public string ExpiredQualificationsCountText
        {
            get
            {
                // Example: 3 gives "3  qualifications expired ", where the label's leading space
                // doubles the gap; 0 or 1 use the singular.
                string qualificationText = ExpiredQualificationsCount > 1 ? " qualifications" : " qualification";
                return String.Format("{0} {1} expired ", ExpiredQualificationsCount, qualificationText);
            }
        }

        public bool IsExpiredQualificationsCountVisible
        {
            get
            {
                // Shown only when at least one qualification has expired and the
                // CheckQualifications setting is above zero.
                return ExpiredQualificationsCount > 0 && AppSettingsRepository.GetInstance().CheckQualifications > 0;
            }
        }
    }
}
