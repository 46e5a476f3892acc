/*
 * Sends the app's server calls over one shared static HttpClient. Each public method first checks
 * DeviceInfoHelper's connectivity flag, then serializes a request model to JSON and sends it with
 * POST or PUT. Failures are mostly logged and turned into false, null or an empty list. The
 * constructor sets up the shared client once, with a timeout, a buffer limit and a Basic
 * authorization header, and later instances reuse that setup. Most calls send the encrypted device
 * id, and several unwrap an ApiResultModel envelope whose result field holds AESCrypt-encrypted
 * JSON. The two verification calls use a separate base URL and add a subscription-key header to
 * the shared client.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Syrovex.Helper;
using Syrovex.Models;
using Syrovex.Utils;
using Newtonsoft.Json;


namespace Syrovex.Network
{
    public class RestService : IRestService
    {
        /// <summary>
        /// Relative endpoint paths appended straight after GetServerUrl(); its built-in template
        /// ends in a slash, so no separator is added here.
        /// </summary>
        private const string GET_LOCATIONS = "api/getLocationsByUniqueId_V2";
        private const string UPDATE_LOCATIONS = "api/UpdateDeviceInfoByUniqueId";
        private const string UPDATE_SYNC = "UpdateDeviceSyncLog";
        private const string GET_SYNC_PARAM = "GetSyncAuth";
        private const string RESET_REMOTE_CMD = "ResetDeviceRemoteCmd";
        private const string REGISTER_DEVICE = "RegisterDevice_v2";
        private const string GET_USER_STATS = "api/UsersLastLogins";
        private const string SEND_DSP_TO_MAIL = "api/sendDPSCopyToMail";
        
        /// <summary>
        /// These paths start with a slash and are appended to AppSettingsRepository's
        /// VerificationAPI value, not to the main server URL.
        /// </summary>
        private const string Mobile_Verification_URL = "/api/user/verifymobile";
        private const string Email_Verification_URL = "/api/user/verifyemail";



        /// <summary>
        /// Static, so every RestService instance shares this client, and any default header set on
        /// it goes out with every later request from any instance.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public RestService()
        {
            try
            {
                // HttpClient's default timeout is 100 seconds, so only the first construction
                // enters this block; after that the timeout is 180 and later instances skip it.
                // HttpClient throws if these properties are changed once a request has been sent,
                // which this skip avoids.
                if (client.Timeout < TimeSpan.FromSeconds(180))
                {
                    // A buffered response body over 256000 bytes makes the call throw, and each
                    // method's catch turns that into its default return.
                    client.MaxResponseContentBufferSize = 256000;
                    client.Timeout = TimeSpan.FromSeconds(180);
                }

                // Credentials are read from DeviceInfoHelper only by the first construction that
                // finds no header; later instances keep that header.
                if (client.DefaultRequestHeaders.Authorization == null)
                {
                    // The credentials are joined as "user:password", UTF-8 encoded and base64
                    // encoded; for example user "a" and password "b" give "a:b", then "YTpi", sent
                    // as "Basic YTpi".
                    String restCredentials = string.Format("{0}:{1}",
                        DeviceInfoHelper.GetInstance.UserName,
                        DeviceInfoHelper.GetInstance.Password);
                    byte[] byteRestCredentails = System.Text.Encoding.UTF8.GetBytes(restCredentials);
                    String base64RestCredentials = System.Convert.ToBase64String(byteRestCredentails);

                    client.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64RestCredentials);
                    // This adds an Accept-Encoding header with an empty value. It sits inside the
                    // null check, so the header is added only once and is not repeated on the
                    // shared client.
                    client.DefaultRequestHeaders.Add("Accept-Encoding", "");

                }
            }
            catch (Exception e)
            {
                // Construction never throws; if something fails partway, the client keeps whatever
                // was set before the failure.
                Logging.LogException(e);
            }
        }

   
        /// <summary>
        /// Method calls API to fetch the locations for user
        /// </summary>
        /// <returns></returns>
        public async Task<List<LocationApiResultModel>> GetLocationsListApiAsync()
        {
            // This call is outside the try, so an exception here reaches the caller instead of
            // being logged.
            string uniqueId = await DeviceInfoHelper.GetInstance.GetEncryptedUniqueDeviceId();
            // Starts empty, so being offline or getting a non-2xx reply returns an empty list
            // rather than null.
            var locationApiResultModels = new List<LocationApiResultModel>();

            GetProjectsModel model = new GetProjectsModel()
                
                { device_unique_id = uniqueId, is_encrypted = true };
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    string restUrlFormat = WebServerSettings.GetServerUrl() + GET_LOCATIONS;
                    var uri = new Uri(string.Format(restUrlFormat));
                    var jsonString = JsonConvert.SerializeObject(model);
                    var httpContent = new StringContent(jsonString,
                        Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(uri, httpContent).ConfigureAwait(false);


                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        locationApiResultModels = JsonConvert.DeserializeObject<List<LocationApiResultModel>>(content);
                    }
                    else
                    {
                        // A non-2xx status is written to the local log along with the response's
                        // text form, and the list stays empty.
                        string error = "RestService->GetLocationsListApiAsync->" + response.StatusCode + " - " + response?.ToString();
                        LocalPropertiesStorage.WriteInLocalLog(error);
                    }

                    // Ordinal comparison sorts by character code, so upper case comes before lower
                    // case; for example "Zone B" sorts ahead of "annex".
                    locationApiResultModels.Sort((p1, p2) => string.Compare(p1.location_name, p2.location_name, StringComparison.Ordinal));
                }
               
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return locationApiResultModels;
        }

        /// <summary>
        /// Method calls API to update selected location for user
        /// </summary>
        /// <param name="locationZoneToServerModel"></param>
        /// <returns></returns>
        public async Task<bool> UpdateLocationApiAsync(UpdateLocationZoneToServerModel locationZoneToServerModel)
        {
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    string restUrlFormat = WebServerSettings.GetServerUrl() + UPDATE_LOCATIONS;
                    
                    var uri = new Uri(string.Format(restUrlFormat));
                    var jsonString = JsonConvert.SerializeObject(locationZoneToServerModel);
                    var httpContent = new StringContent(jsonString,
                        Encoding.UTF8, "application/json");
                    // The reply body is never read; only the status code decides the result.
                    HttpResponseMessage response = await client.PutAsync(uri, httpContent).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            // Reached when offline, on a non-2xx status, or after a logged exception.
            return false;
        }

        /// <summary>
        /// Method calls API to update syn log for user
        /// </summary>
        /// <param name="updateSyncStatusModel"></param>
        /// <returns></returns>
        public async Task<bool> UpdateSyncStatusApi(UpdateSyncStatusModel updateSyncStatusModel)
        {
            bool isUpdated = false;
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {

                    // These assignments overwrite fields on the caller's own model object, so the
                    // caller sees the device id, signal, battery and location values after the
                    // call returns.
                    updateSyncStatusModel.Unique_device_id = await DeviceInfoHelper.GetInstance.GetEncryptedUniqueDeviceId();
                    // Signal and battery values come from App's static properties here, while
                    // GetSyncAuthApi and UpdateRemoteCmd read them from DeviceInfoHelper.
                    updateSyncStatusModel.Cell = App.CellPhoneSignalStrength;
                    updateSyncStatusModel.Battery_percent = App.BatteryChargedLevel;
                    updateSyncStatusModel.Wifi = App.WifiSignalStrength.ToString() ?? "";
                    updateSyncStatusModel.Latitude = AppSettingsRepository.GetInstance().CurrLatitude;
                    updateSyncStatusModel.Longitude = AppSettingsRepository.GetInstance().CurrLongitude;
                    updateSyncStatusModel.IsEncrypted = true;
                    string restUrlFormat = WebServerSettings.GetServerUrl() + UPDATE_SYNC;
                    var uri = new Uri(restUrlFormat);
                    var jsonString = JsonConvert.SerializeObject(updateSyncStatusModel);
                    var httpContent = new StringContent(jsonString,
                        Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PutAsync(uri, httpContent).ConfigureAwait(false);

                    Logging.LogEvent("Sync Update Rest API Reponse: " + response.StatusCode);
                    if (response.IsSuccessStatusCode)
                    {
                       
                        isUpdated = true;
                    }

                    // The outcome is written to the local log on both success and failure.
                    LocalPropertiesStorage.WriteInLocalLog("Sync Update Rest API " + isUpdated);
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return isUpdated;
        }

        /// <summary>
        /// Method calls API to fetch params for syn for user
        /// </summary>
        /// <param name="force_sync"></param>
        /// <returns></returns>
        public async Task<SyncParamsResponse> GetSyncAuthApi(string force_sync)
        {
            SyncParamsResponse paramsResponse = null;
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {

                    // The sync-status model is reused as the request body; force_sync is passed
                    // through exactly as the caller gave it.
                    var model = new UpdateSyncStatusModel();
                    model.Unique_device_id = await DeviceInfoHelper.GetInstance.GetEncryptedUniqueDeviceId();
                    model.device_id = AppSettingsRepository.GetInstance().DeviceID;
                    model.force_sync = force_sync;
                    model.IsEncrypted = true;
                    model.Cell = DeviceInfoHelper.GetInstance.CellPhoneSignal;
                    model.Wifi = DeviceInfoHelper.GetInstance.WifiSignal.ToString();
                    model.Battery_percent = DeviceInfoHelper.GetInstance.BatteryLevel;
                    model.Latitude = AppSettingsRepository.GetInstance().CurrLatitude;
                    model.Longitude = AppSettingsRepository.GetInstance().CurrLongitude;
                    

                    string restUrlFormat = WebServerSettings.GetServerUrl() + GET_SYNC_PARAM;
                    // The request URL and, below, the full request JSON go to the event log.
                    Logging.LogEvent(restUrlFormat);
                    var uri = new Uri(restUrlFormat);

                    var jsonString = JsonConvert.SerializeObject(model);
                    Logging.LogEvent(jsonString);
                    var httpContent = new StringContent(jsonString,
                        Encoding.UTF8, "application/json");


                    // The using block disposes the response once the body has been read.
                    using (HttpResponseMessage response = await client.PostAsync(uri, httpContent).ConfigureAwait(false))
                    {
                        Logging.LogEvent(response.StatusCode.ToString());
                        if (response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();

                            var responseData = JsonConvert.DeserializeObject<ApiResultModel>(content);

                            // Both the success flag and a non-empty result are required; otherwise
                            // the method returns null.
                            if (responseData.success && !string.IsNullOrEmpty(responseData.result))
                            {
                                // The result is decrypted first and then parsed as JSON. A decrypt
                                // or parse failure is caught below, and the method returns null.
                                string jsonParam = AESCrypt.Decrypt(responseData.result);
                                Logging.LogEvent("GetSyncAuth -> Recieved Sync Credentials");
                                paramsResponse = JsonConvert.DeserializeObject<SyncParamsResponse>(jsonParam);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return paramsResponse;
        }
        /// <summary>
        /// Method calls API to reset remote_cmd for user
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateRemoteCmd()
        {
            bool hasUpdated = false;
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    // The body carries the same fields as GetSyncAuthApi except device_id and
                    // force_sync.
                    var model = new UpdateSyncStatusModel();
                    model.Unique_device_id = await DeviceInfoHelper.GetInstance.GetEncryptedUniqueDeviceId();
                    model.IsEncrypted = true;
                    model.Cell = DeviceInfoHelper.GetInstance.CellPhoneSignal;
                    model.Wifi = DeviceInfoHelper.GetInstance.WifiSignal.ToString();
                    model.Battery_percent = DeviceInfoHelper.GetInstance.BatteryLevel;
                    model.Latitude = AppSettingsRepository.GetInstance().CurrLatitude;
                    model.Longitude = AppSettingsRepository.GetInstance().CurrLongitude;
                    
                    string restUrlFormat = WebServerSettings.GetServerUrl() + RESET_REMOTE_CMD;
                    var uri = new Uri(restUrlFormat);

                    var jsonString = JsonConvert.SerializeObject(model);
                    var httpContent = new StringContent(jsonString,
                        Encoding.UTF8, "application/json");


                    HttpResponseMessage response = await client.PostAsync(uri, httpContent).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();

                        var responseData = JsonConvert.DeserializeObject<ApiResultModel>(content);

                        // A non-empty result is required for true, but its content is not used.
                        if (responseData.success && !string.IsNullOrEmpty(responseData.result))
                        {
                            hasUpdated = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return hasUpdated;
        }

        /// <summary>
        /// Method calls API to Register the device
        /// </summary>
        /// <param name="detailsModel"></param>
        /// <returns></returns>
        public async Task<bool> RegisterDeviceApi(RegistrationDetailsModel detailsModel)
        {
            bool registered = false;
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                
                    // The request body is built from the user-entered registration details plus
                    // the encrypted device id.
                    var model = new RegisterDeviceModel();

                    model.Unique_device_id = await DeviceInfoHelper.GetInstance.GetEncryptedUniqueDeviceId();
                    model.IsEncrypted = true;

                    model.Full_name = detailsModel.Name;
                    model.Company_name = detailsModel.Company;
                    model.Mobile_number = detailsModel.Mobile;
                    model.Serial_id = detailsModel.SerialNumber;
                    model.Device_id = DeviceInfoHelper.GetInstance.DeviceModel;
                    model.Device_model_info = DeviceInfoHelper.GetInstance.Reg_device_id;

                    // The encrypted device id is written to the local log before the request is
                    // sent.
                    LocalPropertiesStorage.WriteInLocalLog("RegisterDeviceApi->Unique_device_id " + model.Unique_device_id);

                    string restUrlFormat = WebServerSettings.GetServerUrl() + REGISTER_DEVICE;

                    var uri = new Uri(restUrlFormat);

                    var jsonString = JsonConvert.SerializeObject(model);
                    var httpContent = new StringContent(jsonString,
                        Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(uri, httpContent).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        var responseData = JsonConvert.DeserializeObject<ApiResultModel>(content);
                        // Only the success flag is checked here; unlike GetSyncAuthApi, an empty
                        // result still counts as registered.
                        if (responseData.success)
                        {
                            registered = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return registered;
        }

        /// <summary>
        /// Posts to the same registration endpoint as RegisterDeviceApi, but sends a
        /// pre-registration code instead of user details. On success it returns decrypted sync
        /// parameters like GetSyncAuthApi, otherwise null.
        /// </summary>
        public async Task<SyncParamsResponse> PreRegisterDeviceApi(string registrationCode,string serialNo)
        {
            SyncParamsResponse paramsResponse = null;
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {

                    var model = new RegisterDeviceModel();

                    model.Unique_device_id = await DeviceInfoHelper.GetInstance.GetEncryptedUniqueDeviceId();
                    model.IsEncrypted = true;
                    // The code is AESCrypt-encrypted before sending, and name, company and mobile
                    // are sent as empty strings rather than omitted.
                    model.Pre_registration_code = AESCrypt.Encrypt(registrationCode);
                    model.Full_name = "";
                    model.Company_name = "";
                    model.Mobile_number = "";
                    model.Serial_id = serialNo;
                    model.Device_id = DeviceInfoHelper.GetInstance.DeviceModel;
                    model.Device_model_info = DeviceInfoHelper.GetInstance.Reg_device_id;

                    LocalPropertiesStorage.WriteInLocalLog("PreRegisterDeviceApi->Unique_device_id " + model.Unique_device_id);

                    string restUrlFormat = WebServerSettings.GetServerUrl() + REGISTER_DEVICE;

                    var uri = new Uri(restUrlFormat);

                    var jsonString = JsonConvert.SerializeObject(model);
                    var httpContent = new StringContent(jsonString,
                        Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(uri, httpContent).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        var responseData = JsonConvert.DeserializeObject<ApiResultModel>(content);

                        // The envelope is unwrapped the same way as in GetSyncAuthApi: a success
                        // flag and a non-empty result are needed, then the result is decrypted and
                        // parsed.
                        if (responseData.success && !string.IsNullOrEmpty(responseData.result))
                        {
                            string jsonParam = AESCrypt.Decrypt(responseData.result);
                            paramsResponse = JsonConvert.DeserializeObject<SyncParamsResponse>(jsonParam);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return paramsResponse;
        }

        /// <summary>
        /// Method calls API to send dsp to mail
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public async Task<bool> SendDSPToEmail(string email)
        {
            bool result = false;
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    // The projects request model is reused with its email field filled, and the
                    // encrypted device id identifies the device.
                    var model = new GetProjectsModel()
                    {
                        device_unique_id = await DeviceInfoHelper.GetInstance.GetEncryptedUniqueDeviceId(),
                        email = email,
                        is_encrypted = true
                    };

                    string restUrlFormat = WebServerSettings.GetServerUrl() + SEND_DSP_TO_MAIL;

                    var uri = new Uri(restUrlFormat);

                    var jsonString = JsonConvert.SerializeObject(model);
                    var httpContent = new StringContent(jsonString,
                        Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(uri, httpContent).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        var responseData = JsonConvert.DeserializeObject<ApiResultModel>(content);
                        if (responseData.success)
                        {
                            result = true;
                        }
                    }
                }
                else
                {
                    // When offline, the method writes this to the local log and returns false.
                    LocalPropertiesStorage.WriteInLocalLog("SendDSPToEmail-> Not connected to internet");
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return result;
        }
        /// <summary>
        /// Returns the server's UserStatsModel on a 2xx reply. It returns null when offline, on any
        /// other status, or after a logged exception.
        /// </summary>
        public async Task<UserStatsModel> GetUserLastLogins()
        {
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    var requestDto = new UsersLastLoginsRequestDto
                    {
                        unique_device_id = await DeviceInfoHelper.GetInstance.GetEncryptedUniqueDeviceId()
                    };
                    var jsonString = JsonConvert.SerializeObject(requestDto);
                    var httpContent = new StringContent(jsonString, Encoding.UTF8, "application/json");
                    string url = WebServerSettings.GetServerUrl() + GET_USER_STATS;
                    var response = await client.PostAsync(new Uri(url), httpContent).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        var userStatModel = JsonConvert.DeserializeObject<UserStatsModel>(content);
                        return userStatModel;
                    }
                }
                else
                {
                    LocalPropertiesStorage.WriteInLocalLog("GetUserLastLogins-> Not connected to internet");
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Posts the caller's model to the verification service and returns the parsed reply, or
        /// null when offline, on other statuses, or after an exception.
        /// </summary>
        public async Task<EmailMobileVerificationResponseModel> VerificationForMobile(MobileVerificationRequestModel mobileVerificationRequestModel)
        {
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    
                    var jsonString = JsonConvert.SerializeObject(mobileVerificationRequestModel);
                                   
                    // Remove comes before Add, because Add on a name that already exists would
                    // append a second value. The header stays on the shared client, so later
                    // requests from every method carry it.
                    client.DefaultRequestHeaders.Remove("Ocp-Apim-Subscription-Key");
                    client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", AppSettingsRepository.GetInstance().VerificationKey);

                    var httpContent = new StringContent(jsonString, Encoding.UTF8, "application/json");
                    // The base URL comes from settings, not from WebServerSettings, so these calls
                    // can target a different host.
                    string url = AppSettingsRepository.GetInstance().VerificationAPI + Mobile_Verification_URL;

                    // Without ConfigureAwait(false), the code after this await resumes on the
                    // caller's captured context.
                    var response = await client.PostAsync(new Uri(url), httpContent);
                    // A 400 reply is parsed too, so the caller receives the service's response
                    // model for a rejected request as well as for success.
                    if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<EmailMobileVerificationResponseModel>(content);
                    }
                  
                }
                else
                {
                    LocalPropertiesStorage.WriteInLocalLog("VerificationForMobileAndEmail-> Not connected to internet");
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Works the same way as VerificationForMobile but posts to the email path. Its offline log
        /// message uses the same text.
        /// </summary>
        public async Task<EmailMobileVerificationResponseModel> VerificationForEmail(EmailVerificationRequestModel emailVerificationRequestModel)
        {
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {

                    var jsonString = JsonConvert.SerializeObject(emailVerificationRequestModel);

                    client.DefaultRequestHeaders.Remove("Ocp-Apim-Subscription-Key");
                    client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", AppSettingsRepository.GetInstance().VerificationKey);

                    var httpContent = new StringContent(jsonString, Encoding.UTF8, "application/json");
                    string url = AppSettingsRepository.GetInstance().VerificationAPI + Email_Verification_URL;

                    var response = await client.PostAsync(new Uri(url), httpContent);
                    if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<EmailMobileVerificationResponseModel>(content);
                    }

                }
                else
                {
                    LocalPropertiesStorage.WriteInLocalLog("VerificationForMobileAndEmail-> Not connected to internet");
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }
    }
}
