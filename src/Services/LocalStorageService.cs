/*
 * Persists two per-user default lists, WBS and location, as JSON under fixed keys in
 * LocalPropertiesStorage. The getters turn a missing or null stored value into a new empty list,
 * so callers never receive null. The setters save the given list as it is, replacing the previous
 * value.
 */
using System.Collections.Generic;
using Syrovex.Models;
using Syrovex.Utils;

namespace Syrovex.Services
{
    public class LocalStorageService : ILocalStorageService
    {
        /// <summary>
        /// Each key holds one JSON list, so saving under one key leaves the other unchanged.
        /// </summary>
        private const string USER_WBS_DEFAULTS = "UserWBSDefaults";
        private const string USER_LOCATION_DEFAULTS = "UserLocationDefaults";

        public List<UserWBSDefaultModel> GetUserWBSDefaults()
        {
            var wbsDefaults = LocalPropertiesStorage.GetJsonObject<List<UserWBSDefaultModel>>(USER_WBS_DEFAULTS);
            if (wbsDefaults == null)
                return new List<UserWBSDefaultModel>();

            return wbsDefaults;
        }

        public void SetUserWBSDefaults(List<UserWBSDefaultModel> list)
        {
            LocalPropertiesStorage.SaveJsonObject(USER_WBS_DEFAULTS, list);
        }

        public List<UserLocationDefaultModel> GetUserLocationDefaults()
        {
            var locationDefaults = LocalPropertiesStorage.GetJsonObject<List<UserLocationDefaultModel>>(USER_LOCATION_DEFAULTS);
            if (locationDefaults == null)
                return new List<UserLocationDefaultModel>();

            return locationDefaults;
        }

        public void SetUserLocationDefaults(List<UserLocationDefaultModel> list)
        {
            LocalPropertiesStorage.SaveJsonObject(USER_LOCATION_DEFAULTS, list);
        }
    }
}
