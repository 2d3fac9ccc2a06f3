/*
 * Message object carrying an initialized TimelineSectionViewModel from NorroRa.Pages as its only
 * field.
 */
using NorroRa.Pages;

namespace NorroRa.Events
{
    public class TimelineSectionInitializedEvent
    {
        public TimelineSectionViewModel timelineSection;

        public TimelineSectionInitializedEvent(TimelineSectionViewModel timelineSection)
        {
            this.timelineSection = timelineSection;
        }
    }
}
