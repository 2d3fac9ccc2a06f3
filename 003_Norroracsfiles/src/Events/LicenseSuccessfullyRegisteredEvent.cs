/*
 * Signal-only message with no fields; its type alone is the notification.
 */
namespace NorroRa.Events
{
    public class LicenseSuccessfullyRegisteredEvent
    {
        public LicenseSuccessfullyRegisteredEvent()
        {
        }
    }
}
