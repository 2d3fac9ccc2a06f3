/*
 * JSON body for the registration post, serialising license, name and email under lowercase keys.
 */
using Newtonsoft.Json;

namespace NorroRa.Models
{
    public class LicenseRegisterPostRequest
    {
        [JsonProperty("license")]
        public string License { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
