/*
 * Trial POST response: Message comes from JSON, while PostResponseSucceeded never does.
 */
using Newtonsoft.Json;

namespace NorroRa.Models.Trial
{
    public class TrialContinuedPostResponse
    {
        [JsonIgnore]
        public bool PostResponseSucceeded { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; } = "";
    }
}
