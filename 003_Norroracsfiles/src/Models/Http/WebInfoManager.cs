/*
 * Fetches a JSON info document over HTTPS, maps its keys onto a fresh WebInfo, and exposes the
 * result along with retrieval and parse statuses. GetWebInfoManagerAsync is the entry point: the
 * first call creates a manager and stores its InitializeAsync task in the static Initialization
 * field, and later calls await that same task instead of fetching again. InitializeAsync wraps
 * RetrieveLatestWebInfo and swallows any exception, so awaiting it never throws, and callers must
 * read RetrievalStatus and ParseStatus to learn what happened. RetrieveLatestWebInfo can also be
 * called again to refresh.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace NorroRa.Models.Http
{
    public class WebInfoManager
    {
        /// <summary>
        /// Set once by the first GetWebInfoManagerAsync call and shared by all later ones.
        /// </summary>
        public static System.Threading.Tasks.Task Initialization;
        public enum Status
        {
            Unattempted,
            Fail,
            Success
        }

        public Status RetrievalStatus { get; private set; }
        public Status ParseStatus { get; private set; }
        /// <summary>
        /// Starts with defaults and is replaced only once a response body has been read.
        /// </summary>
        public WebInfo LatestWebInfo { get; private set; } = new WebInfo();

        private string InfoEndpoint = "https://product.example/info/info.json";

        /// <summary>
        /// Private so that instances come only from GetWebInfoManagerAsync.
        /// </summary>
        private WebInfoManager()
        {

        }

        public static WebInfoManager InitializedInstance { get; private set; }

        /// <summary>
        /// Gets async, guaranteed to be initalized after awaiting it.
        /// </summary>
        public static async Task<WebInfoManager> GetWebInfoManagerAsync()
        {
            // A later caller waits on the first caller's task rather than starting a second
            // request.
            if (Initialization != null)
            {
                await Initialization;

                return InitializedInstance;
            }

            var manager = new WebInfoManager();

            Initialization = manager.InitializeAsync();

            await Initialization.ConfigureAwait(false);

            InitializedInstance = manager;

            return manager;
        }

        private async System.Threading.Tasks.Task InitializeAsync()
        {
            try
            {
                await this.RetrieveLatestWebInfo();
            }
            catch (Exception)
            {

            }
        }

        

        public async System.Threading.Tasks.Task RetrieveLatestWebInfo()
        {
            WebInfo webInfo = new WebInfo();

            // Both statuses go back to Unattempted first. If an exception escapes below, such as
            // one from a malformed version string, they stay that way and LatestWebInfo keeps its
            // old value.
            RetrievalStatus = Status.Unattempted;
            ParseStatus = Status.Unattempted;

            string responseText = "";
            bool retrievalSuccess = false;

            //
            //  Ensure https
            //
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            //
            //  Send GET request
            //
            using (
                HttpClient client = new HttpClient())
            {
                // The request runs after the TLS 1.2 setting above, which applies process-wide
                // through the static ServicePointManager. Any exception thrown while sending or
                // reading counts as a retrieval failure.
                try
                {
                    HttpResponseMessage response =
                        await client.GetAsync(InfoEndpoint).ConfigureAwait(continueOnCapturedContext: false);

                    // Any response whose body can be read counts as retrieved, whatever its HTTP
                    // status code, and parsing then decides success.
                    using (HttpContent content = response.Content)
                    {
                        responseText = await content.ReadAsStringAsync();
                        retrievalSuccess = true;
                    }
                }
                catch (Exception)
                {
                    retrievalSuccess = false;
                }
            }

            // We were unable to retrieve the file
            if(!retrievalSuccess)
            {
                // On retrieval failure both statuses fail and LatestWebInfo is left untouched.
                RetrievalStatus = Status.Fail;
                ParseStatus = Status.Fail;
                return;
            }


            //
            //  Parse text
            //
            bool parseSuccess = true;

            JObject joResponse;

            // Each of the seven keys is looked up on its own. A missing key marks the parse as
            // failed but does not stop the remaining keys from being copied, so a partial document
            // still fills in what it can.
            if(JObjectExtensions.TryParseJSON(responseText, out joResponse))
            {
                
                // try get the response value
                if (joResponse.TryGetValue("trial", out JToken trialVal))
                {
                    webInfo.TrialEndpoint = trialVal.Value<string>();
                }
                else
                {
                    parseSuccess = false;
                }

                if (joResponse.TryGetValue("register", out JToken registerVal))
                {
                    webInfo.RegisterEndpoint = registerVal.Value<string>();
                }
                else
                {
                    parseSuccess = false;
                }

                if (joResponse.TryGetValue("validate", out JToken validateVal))
                {
                    webInfo.ValidateEndpoint = validateVal.Value<string>();
                }
                else
                {
                    parseSuccess = false;
                }

                if (joResponse.TryGetValue("latestversion", out JToken latestVersionVal))
                {
                    // System.Version throws on a malformed string; that exception leaves this
                    // method, and InitializeAsync discards it.
                    webInfo.LatestVersion = new Version(latestVersionVal.Value<string>());
                }
                else
                {
                    parseSuccess = false;
                }

                if (joResponse.TryGetValue("latestversionlink", out JToken latestVersionLinkVal))
                {
                    webInfo.LatestVersionLink = latestVersionLinkVal.Value<string>();
                }
                else
                {
                    parseSuccess = false;
                }

                if (joResponse.TryGetValue("motd", out JToken motdVal))
                {
                    webInfo.MessageOfTheDay = motdVal.Value<string>();
                }
                else
                {
                    parseSuccess = false;
                }

                if (joResponse.TryGetValue("motdtrial", out JToken motdTrialVal))
                {
                    webInfo.MessageOfTheDayForTrialUsers = motdTrialVal.Value<string>();
                }
                else
                {
                    parseSuccess = false;
                }
            }
            else
            {
                parseSuccess = false;
            }


            //
            //  Set output status
            //
            if (parseSuccess)
            {
                // Both statuses report the parse outcome, so a document that was fetched but is
                // incomplete also reads as a retrieval failure.
                ParseStatus = Status.Success;
                RetrievalStatus = Status.Success;
            }
            else
            {
                ParseStatus = Status.Fail;
                RetrievalStatus = Status.Fail;
            }

            // The new WebInfo replaces the old one even when parsing failed, with defaults
            // standing in for any missing keys.
            LatestWebInfo = webInfo;

        }
    }
}
