/*
 * Message object carrying only the timeline element to start from; no timeline or profile is
 * attached.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class RequestStartTimelineFromTimelineElementEvent
    {
        public TimelineElement timelineElement;

        public RequestStartTimelineFromTimelineElementEvent(TimelineElement timelineElement)
        {
            this.timelineElement = timelineElement;
        }
    }
}
