/*
 * Owns a profile's timelines and rebuilds them from flat, separately loaded lists.
 * InitializeTimelines first resolves each task holder's Task from the profile's TaskManager and
 * places the holder in its container by ParentContainerID. It then adds the timelines and gives
 * each one its own main and recurring elements, ordered by following their linked-list IDs. Last,
 * it picks the selected timeline by the ID stored in the profile settings. The profile's tasks
 * must therefore be loaded before this call, and the call adds to Timelines rather than replacing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorroRa.Models
{
    public class TimelineManager
    {
        /// <summary>
        /// Supplies the TaskManager used to resolve holders and the settings that name the selected
        /// timeline.
        /// </summary>
        public Profile Profile { get; private set; }
        public List<Timeline> Timelines { get; set; } = new List<Timeline>();
        public Timeline SelectedTimeline { get; set; }

        public TimelineManager(Profile profile)
        {
            Profile = profile;
        }

        /// <summary>
        /// Null and an already-present instance are both ignored, so this method adds each timeline
        /// object at most once.
        /// </summary>
        public void AddTimeline(Timeline timeline)
        {
            if (timeline == null)
                return;

            if(!Timelines.Contains(timeline))
            {
                Timelines.Add(timeline);
            }
        }

        public void RemoveTimeline(Timeline timeline)
        {
            if (timeline == null)
                return;

            if(Timelines.Contains(timeline))
            {
                Timelines.Remove(timeline);
            }
        }

        public void InitializeTimelines(List<Timeline> timelines, List<TimelineElement> mainElements, List<RecurringElement> recurringElements, List<TaskHolder> taskHolders)
        {
            // All four lists are required; empty lists are fine and simply produce no links.
            if (timelines == null || mainElements == null || recurringElements == null || taskHolders == null)
                throw new ArgumentNullException("Attempting to initialize timelines with null data");

            // Store temp containers so we can link them once more
            List<ITaskHolderContainer> allTaskHolderContainers = new List<ITaskHolderContainer>();

            // Main and recurring elements are pooled so that a holder's ParentContainerID can
            // match either kind.
            allTaskHolderContainers.AddRange(mainElements);
            allTaskHolderContainers.AddRange(recurringElements);

            //
            //  Reassign task references
            //
            foreach(var taskHolder in taskHolders)
            {
                // Link the taskholder with it's task reference
                if(!String.IsNullOrEmpty(taskHolder.TaskID))
                {
                    // A TaskID with no matching task leaves the holder's Task unset rather than
                    // failing.
                    Task task = this.Profile.TaskManager.Tasks.FirstOrDefault(x => x.ID == taskHolder.TaskID);

                    if(task != null)
                        taskHolder.SetTask(task);
                }

                // Link the taskholder with it's existing container
                if(!String.IsNullOrEmpty(taskHolder.ParentContainerID))
                {
                    // The first container whose ID matches wins; a holder whose container is
                    // absent is left unattached.
                    var container = allTaskHolderContainers.FirstOrDefault(c => c.ID == taskHolder.ParentContainerID);

                    if (container != null)
                        container.AddTaskHolder(taskHolder);
                }

            }

            //
            //  Reassign parent timeline element references
            //
            foreach(var element in mainElements)
            {
                int tcnt = element.TaskHolders.Count;

                if(!String.IsNullOrEmpty(element.TimelineID))
                {
                    
                    Timeline timeline = timelines.FirstOrDefault(x => x.ID == element.TimelineID);

                }
            }


            //
            //  Reassign parent recurring element references
            //
            foreach (var element in recurringElements)
            {
                int tcnt = element.TaskHolders.Count;

                if (!String.IsNullOrEmpty(element.TimelineID))
                {

                    Timeline timeline = timelines.FirstOrDefault(x => x.ID == element.TimelineID);

                }
            }


            // Unlike AddTimeline, AddRange does not check for duplicates.
            Timelines.AddRange(timelines);

            foreach(var timeline in timelines)
            {
                timeline.AddTimelineElements(InitializeMainTimelineElementsForTimeline(timeline, mainElements));
                timeline.AddRecurringElements(InitializeRecurringElementsForTimeline(timeline, recurringElements));
            }


            

            // If no timeline's ID equals the stored ID, SelectedTimeline becomes null.
            var selectedTimeline = Timelines.FirstOrDefault(x => x.ID == Profile.Settings.SelectedTimelineID);


            SetSelectedTimeline(selectedTimeline);
        }

        /// <summary>
        /// Rebuilds one timeline's main elements from a doubly linked list stored as IDs. It starts
        /// at the first element with no PreviousElementID and follows NextElementID until an ID is
        /// null or matches nothing. Example: A(next B), B(next C), C(next null) gives [A, B, C],
        /// and if C is missing it gives [A, B]. Elements not reached from that head are dropped,
        /// and if several have no previous ID only the first in input order is used. A
        /// NextElementID chain that loops back never ends the walk.
        /// </summary>
        private List<TimelineElement> InitializeMainTimelineElementsForTimeline(Timeline timeline, List<TimelineElement> elements)
        {
            List<TimelineElement> timelineElements = new List<TimelineElement>();
            List<TimelineElement> sortedTimelineElements = new List<TimelineElement>();

            foreach(TimelineElement element in elements.ToList())
            {
                if(element.TimelineID == timeline.ID)
                {
                    timelineElements.Add(element);
                }
            }

            //
            //  Move through elements, ordering them
            //
            TimelineElement firstTimelineElement = 
                timelineElements.FirstOrDefault(x => x.PreviousElementID == null);

            if (firstTimelineElement != null)
            {
                sortedTimelineElements.Add(firstTimelineElement);
                TimelineElement nextElement = firstTimelineElement;

                while (nextElement != null && nextElement.NextElementID != null)
                {
                    nextElement = timelineElements.FirstOrDefault(x => x.ID == nextElement.NextElementID);

                    if (nextElement != null)
                        sortedTimelineElements.Add(nextElement);
                }
            }

            return sortedTimelineElements;
        }

        /// <summary>
        /// Orders recurring elements the same way as the main elements above, with the same choice
        /// of head, the same stopping rules and the same dropping of unreached elements.
        /// </summary>
        private List<RecurringElement> InitializeRecurringElementsForTimeline(Timeline timeline, List<RecurringElement> elements)
        {
            List<RecurringElement> timelineElements = new List<RecurringElement>();
            List<RecurringElement> sortedTimelineElements = new List<RecurringElement>();

            foreach (RecurringElement element in elements.ToList())
            {
                if (element.TimelineID == timeline.ID)
                {
                    timelineElements.Add(element);
                }
            }

            //
            //  Move through elements, ordering them
            //
            RecurringElement firstTimelineElement =
                timelineElements.FirstOrDefault(x => x.PreviousElementID == null);

            if (firstTimelineElement != null)
            {
                sortedTimelineElements.Add(firstTimelineElement);
                RecurringElement nextElement = firstTimelineElement;

                while (nextElement != null && nextElement.NextElementID != null)
                {
                    nextElement = timelineElements.FirstOrDefault(x => x.ID == nextElement.NextElementID);

                    if (nextElement != null)
                        sortedTimelineElements.Add(nextElement);
                }
            }

            return sortedTimelineElements;
        }


        private void SetSelectedTimeline(Timeline timeline)
        {
            this.SelectedTimeline = timeline;
        }

    }
}
