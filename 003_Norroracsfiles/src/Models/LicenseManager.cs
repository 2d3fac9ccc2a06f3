using LL.Common.Utilities;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SELDAZO.Validation;
using NorroRa.Models.Http;

namespace NorroRa.Models
{
    /// <summary>
    /// Loads the stored license, fetches the server endpoints, and decides IsLicenseValid. A key
    /// that is valid locally is kept valid when the server cannot be reached.
    /// </summary>
    public class LicenseManager
    {
        public bool RetrievedEndpoints;
        public LicenseInformation LicenseInfo {  get; private set; }
        WebInfoManager webInfoManager;
        public bool IsLicenseValid { get; private set; }
        public bool RegistrationPostedSuccessfully { get; private set; }
        public bool ValidationPostedSuccessfully { get; private set; }
        public bool AttemptedOnlineValidation {  get; private set; }
        private string ValidationEndpoint { get; set; }
        private string RegistrationEndpoint { get; set; }
        private LicenseManager()
        {
        }
        public static LicenseManager InitializedInstance { get; private set; }//'Global' object, found to be convenient
        public static System.Threading.Tasks.Task Initialization;
        /// <summary>
        /// Only the first call starts InitializeAsync. Later calls await that same task and return
        /// InitializedInstance.
        /// </summary>
        public static async Task<LicenseManager> GetLicenseManagerAsync()
        {
            if (Initialization != null)
            {
                await Initialization;
                return InitializedInstance;
            }

            LicenseManager licenseManager = new LicenseManager();
            Initialization = licenseManager.InitializeAsync();
            await Initialization.ConfigureAwait(false);
            InitializedInstance = licenseManager;
            return licenseManager;
        }
        /// <summary>
        /// Any failure while loading the file, getting web info or reading endpoints is swallowed.
        /// LicenseInfo, webInfoManager or the endpoints may then stay null.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeAsync()
        {
            try
            {
                LicenseInfo = LicenseInformationRepository.GetLicenseInformationFromFile();
                webInfoManager = await WebInfoManager.GetWebInfoManagerAsync();
                RetrieveEndpoints();
            }
            catch (Exception e) 
            { 

            }
        }
        private void RetrieveEndpoints()
        {
            // Throws when LatestWebInfo is null; the catch in InitializeAsync absorbs it.
            RegistrationEndpoint = webInfoManager.LatestWebInfo.RegisterEndpoint;
            ValidationEndpoint = webInfoManager.LatestWebInfo.ValidateEndpoint;
        }
        /// <summary>
        /// Gets the license information stored on the user's machine. Validates it online to see if the program should remain licensed or not
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task ValidateLicenseInformationOnlineFromLocalFileAsync()
        {
            // Order: start invalid, require a locally valid key, then trust a recent stamp or ask
            // the server, and finally fall back to the local result when the server could not be
            // reached.
            IsLicenseValid = false;
            if (LicenseInfo == null)
            {
                //If existing license info not found, don't do anything
                IsLicenseValid = false;
                return;
            }

            //If there is no license information saved locally, return invalid
            bool isLicenseValidLocally = IsLicenseInformationValidLocally();//This will be invalid if it has never been registered, or has been registered, but has not been validated online yet
            if (!isLicenseValidLocally)
            {
                IsLicenseValid = false;
                return;
            }

            //If it has been validated recently, it doesn't need revalidation
            //If it is valid locally, it has not been recently validated online, but there is a valid license key, so setting the program to be valid for now
            //We can validate online and when checksum passes, it will go back to being recent
            if (IsLatestValidationRecent())
            {
                IsLicenseValid = true;
            }
            else//If license stored on machine is fairly old, attempt to validate it online
            { 
                await ValidateLicenseOnlineAsync().ConfigureAwait(false);
            }

            // A server answer other than "valid" leaves this false. Only a failed post or a failed
            // web-info retrieval brings back the local result.
            if (!IsLicenseValid)
            {
                //If relevant settings say that no user alert is required, and the last message retrieval attempt failed
                //or if license validation post failed, re-set the license to valid, only if it is valid locally
                if (webInfoManager.RetrievalStatus == WebInfoManager.Status.Fail || !ValidationPostedSuccessfully)
                {
                    if (isLicenseValidLocally)
                    {
                        //If updating information on server is impossible (either because there is no access to the internet or the website is down),
                        //and message retrieval did not fail (meaning there was no message), assume it is still valid locally.
                        //Just keeps the app functionally minded. No other messages to post anyway since it failed to retrieve
                        IsLicenseValid = true;
                    }
                }
            }
        }
        /// <summary>
        /// Current Unix seconds in base 26, followed by a five-character checksum of that text.
        /// IsLatestValidationValid splits it again at the last five characters.
        /// </summary>
        private string GetLatestValidationTimestamp()
        {
            var timestampString = Base26Converter.ToBase26(Timestamp.GetCurrentUnixTimestampSeconds());
            var checksum = CheckSum.GetCheckSum5(timestampString, "validation");
            return timestampString + checksum;
        }
        private bool IsLatestValidationValid()
        {
            var dateTimeString = LicenseInfo?.LatestValidation;
            // Five characters or fewer cannot hold both a time and the checksum.
            if (string.IsNullOrEmpty(dateTimeString) || dateTimeString.Length <= 5)
            {
                return false;
            }
            var dateString = dateTimeString.Substring(0, dateTimeString.Length - 5);
            var checksumString = dateTimeString.Substring(dateTimeString.Length - 5);
            var dateStringChecksum = CheckSum.GetCheckSum5(dateString, "validation");
            return dateStringChecksum == checksumString;
        }
        private bool IsLatestValidationRecent()
        {
            if (!IsLatestValidationValid())
            {
                return false;
            }
            var dateTimeString = LicenseInfo.LatestValidation;
            var storedDateTimeString = dateTimeString.Substring(0, dateTimeString.Length - 5);
            // The stamp must have passed IsLatestValidationValid above, so the prefix was written
            // by GetLatestValidationTimestamp.
            var latestValidationDateTime = Timestamp.GetDateTimeFromUnixTimestamp(Base26Converter.ToLong(storedDateTimeString));
            var difference = DateTime.UtcNow - latestValidationDateTime;
            // Recent means within the last 24 hours. A stamp in the future gives a negative
            // difference and counts as not recent.
            if (difference.TotalDays > 0 && difference.TotalDays < 1)
            {
                return true;
            }
            return false;
        }
        public bool IsLicenseInformationValidLocally()
        {
            if (LicenseInfo == null)
            {
                return false;
            }

            //If the license does not pass checksum
            if ((LicenseKeyValidator.ValidateLicenseKey("norrora", LicenseInfo.License) != LicenseKeyValidator.KeyValidationResult.Valid))
            {
                return false;
            }

            return true;
        }
        private async System.Threading.Tasks.Task ValidateLicenseOnlineAsync()
        {
            AttemptedOnlineValidation = true;
            var validationResponse = await PostLicenseValidationRequestAsync().ConfigureAwait(false);
            // A null response, or one without a LicenseStatus, counts as a failed post, and
            // nothing is saved.
            if (validationResponse == null || !validationResponse.PostResponseSucceeded)
            {
                ValidationPostedSuccessfully = false;
                return;
            }
            ValidationPostedSuccessfully = true;
            LicenseInfo.Message = validationResponse.Message;
            // Any other status keeps the old stamp and leaves IsLicenseValid as the caller set it.
            if (validationResponse.LicenseStatus == "valid")
            {
                IsLicenseValid = true;
                LicenseInfo.LatestValidation = GetLatestValidationTimestamp();
            }

            //If the remote message is different than the local message
            if (validationResponse.UserMessage != null && validationResponse.UserMessage != LicenseInfo.UserMessage)
            {
                //Update local user message variable
                LicenseInfo.UserMessage = validationResponse.UserMessage;
                //Inform user that when the license validation results finish, it should inform the user. Doesn't mean the relevant time for the message to be relevant has ocurred though.
                LicenseInfo.ShowUserMessage = true;
            }
            // Saves only on a valid result or a pending user message.
            if (IsLicenseValid || (LicenseInfo.ShowUserMessage && !String.IsNullOrEmpty(LicenseInfo.UserMessage)))
            {
                LicenseInformationRepository.SaveLicenseInformation(LicenseInfo);
            }
        }
        private async Task<LicenseValidationPostResponse> PostLicenseValidationRequestAsync()
        {
            var requestData = new LicenseValidationPostRequest()
            {
                License = LicenseInfo.License,
                Name = LicenseInfo.Name,
                Email = LicenseInfo.Email,
            };
            // Starts as a failed response, so a thrown exception returns it with
            // PostResponseSucceeded false. A body that deserializes to null returns null, which
            // the caller treats as failure.
            LicenseValidationPostResponse response = new LicenseValidationPostResponse();
            response.PostResponseSucceeded = false;
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                string requestUrl = ValidationEndpoint;
                var request = new HttpRequestMessage(HttpMethod.Post, requestUrl);
                request.Content = new StringContent(JsonConvert.SerializeObject(requestData), Encoding.UTF8, MediaTypeHeaderValue.Parse("application/json").ToString());
                try
                {
                    var res = await httpClient.SendAsync(request);
                    var responseString = await res.Content.ReadAsStringAsync();
                    if (responseString != null)
                    {
                        response = JsonConvert.DeserializeObject<LicenseValidationPostResponse>(responseString);
                        if (response != null)
                        {
                            // Success means the server sent a LicenseStatus. The HTTP status code
                            // is not checked.
                            response.PostResponseSucceeded = response.LicenseStatus != null;
                            if (!response.PostResponseSucceeded)
                            {
                                LicenseInfo.Message = "Failed to post validation";
                            }
                        }
                    }
                }
                //if there is no internet connection, or anything weird, handle gracefully and continue on with using the program as usual
                catch (Exception e) { }
            }
            return response;
        }
        /// <summary>
        /// LicenseInfo keeps the key as typed. Only the copy that is posted goes through
        /// FormatLicenseKeyForValidation.
        /// </summary>
        public async System.Threading.Tasks.Task RegisterLicenseOnlineAsync(string license, string name, string email)
        {
            if (LicenseInfo == null)
            {
                LicenseInfo = new LicenseInformation();
            }
            LicenseInfo.License = license;
            LicenseInfo.Name = name;
            LicenseInfo.Email = email;
            license = LicenseKeyValidator.FormatLicenseKeyForValidation(license);
            var registerResponse = await PostLicenseRegisterRequestAsync(license, name, email).ConfigureAwait(false);
            if (registerResponse == null)
            {
                return;
            }
            RegistrationPostedSuccessfully = registerResponse.PostResponseSucceeded;
            LicenseInfo.Message = registerResponse.Message;
            if (registerResponse.LicenseStatus == "valid")
            {
                IsLicenseValid = true;
                LicenseInfo.LatestValidation = GetLatestValidationTimestamp();
            }
            else
            {
                IsLicenseValid = false;
                // An empty stamp fails IsLatestValidationValid, so the next check has to go
                // online.
                LicenseInfo.LatestValidation = "";
            }

            //If the remote message is different than the local message
            if (registerResponse.UserMessage != null && registerResponse.UserMessage != LicenseInfo.UserMessage)
            {
                //Update local user message variable
                LicenseInfo.UserMessage = registerResponse.UserMessage;
                //Inform user that when the license validation results finish, it should inform the user. Doesn't mean the relevant time for the message to be relevant has ocurred though.
                LicenseInfo.ShowUserMessage = true;
            }

            // When the post failed, the locally stored key alone decides validity. The result is
            // saved either way.
            if (!RegistrationPostedSuccessfully)
            {
                if (IsLicenseInformationValidLocally())
                {
                    //If the license state is valid, and nothing good happened online (meaning, likely, access to online validation endpoint failed, or api just fails or something)
                    IsLicenseValid = true;
                }
            }

            LicenseInformationRepository.SaveLicenseInformation(LicenseInfo);
        }
        private async Task<LicenseRegisterPostResponse> PostLicenseRegisterRequestAsync(string license, string name, string email)
        {
            var requestData = new LicenseRegisterPostRequest()
            {
                License = license,
                Name = name,
                Email = email,
            };
            LicenseRegisterPostResponse response = new LicenseRegisterPostResponse();
            response.PostResponseSucceeded = false;
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                string requestUrl = RegistrationEndpoint;
                var request = new HttpRequestMessage(HttpMethod.Post, requestUrl);
                request.Content = new StringContent(JsonConvert.SerializeObject(requestData), Encoding.UTF8, MediaTypeHeaderValue.Parse("application/json").ToString());
                try
                {
                    var res = await httpClient.SendAsync(request);
                    var responseString = await res.Content.ReadAsStringAsync();
                    if (responseString != null)
                    {
                        var registerResponse = JsonConvert.DeserializeObject<LicenseRegisterPostResponse>(responseString);
                        if (registerResponse != null)
                        {
                            response = registerResponse;
                            // Unlike validation, any body that parses to a non-null object counts
                            // as success, even without a LicenseStatus.
                            response.PostResponseSucceeded = true;
                        }
                    }
                }
                //if there is no internet connection, or anything weird, handle gracefully and continue on with using the program as usual
                catch (Exception e) {}
            }
            return response;
        }
    }
}
