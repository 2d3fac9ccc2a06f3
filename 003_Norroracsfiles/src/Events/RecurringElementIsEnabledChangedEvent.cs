/*
 * Message object carrying a recurring element whose enabled state changed; no timeline or profile
 * is attached.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class RecurringElementIsEnabledChangedEvent
    {
        public RecurringElement recurringElement;

        public RecurringElementIsEnabledChangedEvent(RecurringElement recurringElement)
        {
            this.recurringElement = recurringElement;
        }
    }
}
