/*
 * Reads this device's facial recognition settings from the database and answers whether the match
 * threshold or the GPS check may be bypassed.
 */
using Syrovex.Database;
using Syrovex.Models;
using Syrovex.Utils;
using System;
using System.Threading.Tasks;

namespace Syrovex.Services
{
    public class FaceRecognitionSignInOutService : IFaceRecognitionSignInOutService
    {
        public async Task<FacialRecognitionSettingsModel> GetProjectSettings()
        {
            var databaseManager = DatabaseManager.GetInstance();
            var deviceId = LocalPropertiesStorage.GetDeviceId();
            var result = await databaseManager.GetFacialRecognitionSettings(deviceId);

            return result;
        }

        /// <summary>
        /// True if either the project setting or the user flag held by the SignInSignOutRepository
        /// singleton is set; each call queries the settings again.
        /// </summary>
        public async Task<bool> IsBypassThreshold()
        {
            bool isProjectBypassThreshold = (await GetProjectSettings()).is_bypass_facial_recognition_threshold;
            bool isUserBypassThreshold = SignInSignOutRepository.GetInstance().IsBypassFacialRecognitionThreshold;

            if (isProjectBypassThreshold == true) return true;
            if (isUserBypassThreshold == true) return true;

            return false;
        }

        /// <summary>
        /// Depends only on the project setting, with no per-user override.
        /// </summary>
        public async Task<bool> IsBypassGps()
        {
            bool isBypassGps = (await GetProjectSettings()).is_bypass_gps_facial_recognition;

            if (isBypassGps == true) return true;

            return false;
        }
    }
}
