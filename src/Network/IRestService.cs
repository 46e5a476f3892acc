/*
 * Server API calls for locations, sync status and auth, remote commands, device registration, user
 * logins and email or mobile verification. Every member is async and returns a Task, so callers
 * must await it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Syrovex.Messages;
using Syrovex.Models;

namespace Syrovex.Network
{
    public interface IRestService
    {
        Task<List<LocationApiResultModel>> GetLocationsListApiAsync();
        Task<bool> UpdateLocationApiAsync(UpdateLocationZoneToServerModel locationZoneToServerModel);
        Task<bool> UpdateSyncStatusApi(UpdateSyncStatusModel updateSyncStatusModel);
        /// <summary>
        /// force_sync is a string that defaults to "1"; a caller that omits it gets "1".
        /// </summary>
        Task<SyncParamsResponse> GetSyncAuthApi(string force_sync = "1");
        Task<bool> UpdateRemoteCmd();
        Task<bool> RegisterDeviceApi(RegistrationDetailsModel detailsModel);
        /// <summary>
        /// Pre-registration takes a registration code and a serial number and returns the same
        /// SyncParamsResponse type as GetSyncAuthApi.
        /// </summary>
        Task<SyncParamsResponse> PreRegisterDeviceApi(string registrationCode, string serialNo);
        Task<bool> SendDSPToEmail(string email);
        Task<UserStatsModel> GetUserLastLogins();
        Task<EmailMobileVerificationResponseModel> VerificationForMobile(MobileVerificationRequestModel mobileVerificationRequestModel);
        Task<EmailMobileVerificationResponseModel> VerificationForEmail(EmailVerificationRequestModel emailVerificationRequestModel);
    }
}
