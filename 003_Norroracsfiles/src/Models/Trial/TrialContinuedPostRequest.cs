/*
 * Carries a single ID, serialized under the JSON property name tid.
 */
using Newtonsoft.Json;

namespace NorroRa.Models.Trial
{
    public class TrialContinuedPostRequest
    {
        [JsonProperty("tid")]
        public string TID { get; set; }
    }
}
