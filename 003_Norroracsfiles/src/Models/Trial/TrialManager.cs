using LL.Common.Utilities;

using Microsoft.Win32;

using Newtonsoft.Json;

using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

using NorroRa.Models.Http;

namespace NorroRa.Models.Trial
{
    /// <summary>
    /// Tracks trial state read from the current user's registry value TID. A valid value is a
    /// Base26-encoded timestamp followed by a 5-character checksum.
    /// </summary>
    public class TrialManager
    {
        // instance variables
        public TrialInfo TrialInfo;
        /// <summary>
        /// Refreshed from WebInfoManager on each POST. It is empty until the first one.
        /// </summary>
        private string TrialEndpoint { get; set; } = "";

        // holds the initialization task
        public static System.Threading.Tasks.Task Initialization;
        #region Singleton Initialization

        // instance of this class that is returned from the factory method
        private static TrialManager _initializedInstance;

        /// <summary>
        /// Private constructor because we need our intialization to be done async
        /// </summary>
        private TrialManager()
        {
        }

        /// <summary>
        /// Get the TrialManager object
        /// </summary>
        /// <returns></returns>
        public static async Task<TrialManager> GetTrialManager()
        {
            // see if we've already started an initialization
            if (Initialization != null)
            {
                // wait for it to finish
                await Initialization;

                // return the return value of the initialization method (which is set in the await above)
                return _initializedInstance;
            }

            // create our TrialManager object
            TrialManager trialManager = new TrialManager();

            // put our initialization task in Initialization (this will be accessed by any requests while we're initializing)
            Initialization = trialManager.InitializeAsync();

            // wait for the initialization task to complete
            await Initialization.ConfigureAwait(false);

            // set the instance object for later requests
            _initializedInstance = trialManager;

            // return our initialized instance
            return _initializedInstance;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task InitializeAsync()
        {
            // initialize vars
            TrialInfo = new TrialInfo();

            // Runs synchronously because InitializeAsync contains no await, so Initialization is
            // already complete when it is returned.
            CheckIsTrialActive();
        }
        #endregion

        /// <summary>
        /// Reads the registry fresh on each call. Active needs a valid checksum and at least one
        /// whole day left.
        /// </summary>
        public void CheckIsTrialActive()
        {
            // get timestamp from registry, if it exists
            GetTimestampFromRegistry();

            // For example, 13.5 days elapsed gives 14 - 13 = 1, so the trial is active; exactly
            // 14.0 days gives 0, so it is inactive.
            TrialInfo.IsTrialActive = ValidateTrialTimestamp(TrialInfo.Timestamp) && GetDaysRemainingInTrial(TrialInfo) > 0;
        }

        /// <summary>
        /// Returns 0 for null info, a failed validation, or more than 14 days elapsed. Otherwise it
        /// returns 14 minus the whole days elapsed.
        /// </summary>
        public int GetDaysRemainingInTrial(TrialInfo info)
        {
            if (info == null)
            {
                return 0;
            }

            if (!ValidateTrialTimestamp(this.TrialInfo.Timestamp))
            {
                return 0;
            }

            // convert the trial timestamp to DateTime
            DateTime timestampDate = Timestamp.GetDateTimeFromUnixTimestamp(Base26Converter.ToLong(info.Timestamp.Substring(0, info.Timestamp.Length - 5)));

            // get the current Timestamp
            string currentTimestamp = Timestamp.GetCurrentUnixTimestampSeconds();
            DateTime currentTimestampDate = Timestamp.GetDateTimeFromUnixTimestamp(currentTimestamp);

            // get the days remaining
            TimeSpan timeSinceTimestamp = currentTimestampDate - timestampDate;

            // Compared as fractional TotalDays, so anything past exactly 14 days ends the trial.
            if (timeSinceTimestamp.TotalDays > 14)
            {
                return 0;
            }

            // calculate days remaining
            int daysRemaining = 14 - timeSinceTimestamp.Days;

            // a timestamp far in the future gives an implausibly large number of days remaining
            // this if block resolves that by setting days remaining to 0
            if (daysRemaining > 60)
            {
                // For example, a timestamp 50 days ahead gives 14 - (-50) = 64, which becomes 0.
                daysRemaining = 0;
            }

            return daysRemaining;
        }

        /// <summary>
        /// Returns false for null, empty, or 5 characters or fewer, since nothing would remain for
        /// the timestamp part.
        /// </summary>
        public bool ValidateTrialTimestamp(string input)
        {
            // validate input
            if (String.IsNullOrEmpty(input) || input.Length <= 5)
            {
                return false;
            }

            // split string into parts
            string timestampString = input.Substring(0, input.Length - 5);
            // The last five characters are the checksum; the rest is the encoded timestamp.
            string checksumString = input.Substring(input.Length - 5);

            // calculate checksum
            string calculatedChecksum = CheckSum.GetCheckSum5(timestampString, "trial");

            // validate that the checksum parts match
            if (calculatedChecksum != checksumString)
            {
                // A checksum mismatch rejects the input before any date parsing.
                return false;
            }

            // convert the timestamp portion into a DateTime
            DateTime timestampDate = Timestamp.GetDateTimeFromUnixTimestamp(Base26Converter.ToLong(timestampString));

            // get the current Timestamp
            string currentTimestamp = Timestamp.GetCurrentUnixTimestampSeconds();
            DateTime currentTimestampDate = Timestamp.GetDateTimeFromUnixTimestamp(currentTimestamp);

            // check to see if it's within 14 days of now
            TimeSpan timeSinceTimestamp = currentTimestampDate - timestampDate;

            // A future timestamp gives a negative span and passes here. GetDaysRemainingInTrial
            // bounds that case.
            if (timeSinceTimestamp.TotalDays > 14)
            {
                return false;
            }

            return true;
        }

        private void GetTimestampFromRegistry()
        {
            // Cleared first, so a missing key or value leaves it empty rather than stale.
            TrialInfo.Timestamp = "";

            // get the registry key
            RegistryKey myNorroRaKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\norrora\norrora");

            // check if the key actually exists
            if (myNorroRaKey != null)
            {
                // get the value of the trial ID
                object regTIDvalue = myNorroRaKey.GetValue("TID");

                // check if the value actually exists
                if (regTIDvalue != null)
                {
                    // Taken via ToString, so a non-string registry value becomes its text form.
                    TrialInfo.Timestamp = regTIDvalue.ToString();
                }
            }
            // if the key doesn't exist, do nothing
        }

        /// <summary>
        /// Only values passing ValidateTrialTimestamp are written, so an expired or malformed
        /// timestamp is never stored. Open uses SOFTWARE and create uses Software, but registry key
        /// names are case-insensitive, so both reach the same key.
        /// </summary>
        public void SetTimestampInRegistry(string timestamp)
        {
            // get the registry key
            RegistryKey myNorroRaKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\norrora\norrora", RegistryKeyPermissionCheck.ReadWriteSubTree);

            // make sure key actually exists
            if (myNorroRaKey == null)
            {
                // create a new key
                myNorroRaKey = Registry.CurrentUser.CreateSubKey(@"Software\norrora\norrora", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            // make sure we have a norrora key to work with and the timestamp is valid
            if (myNorroRaKey != null && ValidateTrialTimestamp(timestamp))
            {
                // attempt to set the value in the registry
                try
                {
                    // Any exception is swallowed, so the caller is never told of a failed write.
                    myNorroRaKey.SetValue("TID", timestamp);
                }
                catch (Exception e)
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Every exception is caught here, so none escapes
        /// to the caller.
        /// </summary>
        public async void OnTrialContinued()
        {
            try
            {
                // The response is discarded; only sending the request matters here.
                var response = await PostTrialContinuedAsync();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Sends a POST request containing a trial value to web server
        /// </summary>
        /// <returns>Object containing the post response</returns>
        private async Task<TrialContinuedPostResponse> PostTrialContinuedAsync()
        {
            // get the WebInfoManager
            var webInfoManager = await WebInfoManager.GetWebInfoManagerAsync();

            // set the endpoint url
            TrialEndpoint = webInfoManager.LatestWebInfo.TrialEndpoint;

            // set the request parameters in a TrialContinuedPostRequest object
            TrialContinuedPostRequest payload = new TrialContinuedPostRequest
            {
                TID = TrialInfo.Timestamp
            };

            // create a var to return that contains a default TrialContinuedPostResponse object
            TrialContinuedPostResponse postResponseObject = new TrialContinuedPostResponse();

            // Starts as failed. Only a reply that parses flips this to true.
            postResponseObject.PostResponseSucceeded = false;

            // create an httpclient to post
            using (var client = new HttpClient())
            {
                // set headers - will receive JSON
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // set the target endpoint
                var targetEndpoint = TrialEndpoint;

                // create an httprequestmessage using the endpoint and the method
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, targetEndpoint);

                // serialize the info object to a json object
                request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

                // attempt to send the request and get the response
                try
                {
                    // SendAsync does not throw on error status codes, so the reply body is parsed
                    // whatever the status.
                    var response = await client.SendAsync(request);

                    // read the response
                    var apiResponse = await response.Content.ReadAsStringAsync();

                    // deserialize the response to a valid object
                    if (apiResponse != null)
                    {
                        // deserialize object
                        var deserializedResponse = JsonConvert.DeserializeObject<TrialContinuedPostResponse>(apiResponse);

                        // if its not null, set postResponseObject
                        if (deserializedResponse != null)
                        {
                            // The parsed object replaces the default, so the flag must be set
                            // after the swap.
                            postResponseObject = deserializedResponse;
                            postResponseObject.PostResponseSucceeded = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // do nothing
                }
            }

            // Network or parse failures return the default object with PostResponseSucceeded
            // false.
            return postResponseObject;
        }
    }
}
