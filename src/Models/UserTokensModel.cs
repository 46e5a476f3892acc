/*
 * Plain data holder for a user's token: ids, retry count and its date, active flag, token number,
 * validity window as strings, revision number, raw token bytes and the user's names.
 */
namespace Syrovex.Models
{
    public class UserTokensModel
    {
        public int user_id { get; set; }

        public int user_token_id { get; set; }

        public int retry_count { get; set; }

        public string retry_count_date { get; set; }

        public bool is_active { get; set; }

        public string token_number { get; set; }

        public string valid_from { get; set; }

        public string valid_to { get; set; }

        public int revision_no { get; set; }

        public byte[] token_data { get; set; }

        public string first_name { get; set; }

        public string last_name { get; set; }
    }
}
