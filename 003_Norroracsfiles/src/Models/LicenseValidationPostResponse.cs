using Newtonsoft.Json;

namespace NorroRa.Models;

/// <summary>
/// Filled from the server's JSON reply. The wire keys are fixed by JsonProperty rather than by the
/// property names.
/// </summary>
public class LicenseValidationPostResponse
{
    //This does not exist in the API, it is used to assure that the method using it continues after the process is complete
    [JsonIgnore]
    public bool PostResponseSucceeded { get; set; }
    [JsonProperty("licenseStatus")]
    public string LicenseStatus { get; set; }
    [JsonProperty("message")]
    public string Message { get; set; }
    [JsonProperty("userMessage")]
    public string UserMessage { get; set; }
}
