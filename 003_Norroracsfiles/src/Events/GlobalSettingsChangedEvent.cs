/*
 * Signal-only message with no fields; its type alone is the notification.
 */
namespace NorroRa.Events
{
    public class GlobalSettingsChangedEvent
    {
        public GlobalSettingsChangedEvent()
        {
        }
    }
}
