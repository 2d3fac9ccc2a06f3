using System;

namespace NorroRa.Models;

public class LicenseInformation
{
    public string License { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string LatestValidation { get; set; }
    public string Message { get; set; }
    public string UserMessage { get; set; }
    public bool ShowUserMessage { get; set; }

    public LicenseInformation()
    {

    }
    public LicenseInformation(string license, string name, string email, string latestValidation, string message, string userMessage, bool showUserMessage)
    {
        License = license;
        Name = name;
        Email = email;
        LatestValidation = latestValidation;
        Message = message;
        UserMessage = userMessage;
        ShowUserMessage = showUserMessage;
    }
    /// <summary>
    /// Name, Email and License must be non-null here, since each Length is read without a check.
    /// </summary>
    public bool IsInfoValid()
    {
        if(Name.Length < 3 || Name.Length > 500)
        {
            return false;
        }
        if(Email.Length < 4 || Email.Length > 330)
        {
            return false;
        }
        if(License.Length < 5  || License.Length > 50)
        {
            return false;
        }
        if(!System.Text.RegularExpressions.Regex.IsMatch(Email, ("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
        {
            return false;
        }
        return true;
    }
}
