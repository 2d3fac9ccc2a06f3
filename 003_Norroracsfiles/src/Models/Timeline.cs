/*
 * Holds a named timeline: ordered main elements, recurring elements, a repeat-on-complete flag and
 * a default nag interval. The two-argument constructor uses no repeat and an interval of 300, the
 * same as the property default.
 */
using System.Collections.Generic;

namespace NorroRa.Models
{
    public class Timeline
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public List<TimelineElement> MainElements { get; set; } = new List<TimelineElement>();
        public List<RecurringElement> RecurringElements { get; set; } = new List<RecurringElement>();
        public int DefaultNagInterval { get; set; } = 300;
        public bool RepeatTimelineOnComplete { get; set; }

        public Timeline(string id, string name, bool repeatOnComplete, int defaultNagInterval)
        {
            ID = id;
            Name = name;
            RepeatTimelineOnComplete = repeatOnComplete;
            DefaultNagInterval = defaultNagInterval;
        }

        public Timeline(string id, string name) :
            this(id, name, false, 300) { }

        /// <summary>
        /// A null list is ignored; otherwise the elements are appended after any already present,
        /// keeping their given order.
        /// </summary>
        public void AddTimelineElements(List<TimelineElement> elements)
        {
            if (elements != null)
                MainElements.AddRange(elements);
        }

        public void AddRecurringElements(List<RecurringElement> elements)
        {
            if (elements != null)
                RecurringElements.AddRange(elements);
        }
    }
}
