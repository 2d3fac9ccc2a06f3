using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when recurring element's options have changed in a timeline
    // requires all params to be passed in
    public class RecurringElementChangedEvent
    {
        public RecurringElement recurringElement;
        public Timeline timeline;
        public Profile profile;

        /// <summary>
        /// None of the three is checked here. The all-required rule rests on the sender.
        /// </summary>
        public RecurringElementChangedEvent(RecurringElement recurringElement, Timeline timeline, Profile profile)
        {
            this.recurringElement = recurringElement;
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
