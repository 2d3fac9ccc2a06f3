/*
 * Records one finished run of a task on a timeline: the task and timeline IDs and names as they
 * were at the time, the time spent, and UTC start and end times. The constructor takes raw numbers
 * and turns them into TimeSpan and DateTime values.
 */
using System;

namespace NorroRa.Models.History
{
    public class TaskHistoryEntry
    {
        public const string DEFAULTTASKID = "unassigned";
        public const string DEFAULTTASKNAME = "unassigned";
        public const string DEFAULTTIMELINEID = "unassigned";
        public const string DEFAULTTIMELINENAME = "unassigned";
        public string ID { get; set; }
        /// <summary>
        /// The part of this type of task
        /// </summary>
        public string TaskID { get; set; }
        /// <summary>
        /// The name of this part of task when it started
        /// </summary>
        public string TaskName { get; set; }
        public string TimelineID { get; set; }
        public string TimelineName { get; set; }
        public TimeSpan TimeElapsed { get; set; }
        public DateTime StartedTimestampUtc { get; set; }
        public DateTime EndedTimestampUtc { get; set; }




        public TaskHistoryEntry(string id, string taskID, string taskName, string timelineID, string timelineName, int timeElapsed, long startedTimestampUtc, long endedTimestampUtc)
        {
            ID = id;
            TaskID = taskID;
            TaskName = taskName;
            TimelineID = timelineID;
            TimelineName = timelineName;
            // timeElapsed is read as whole seconds, so 90 becomes a TimeSpan of 1 minute 30
            // seconds.
            TimeElapsed = TimeSpan.FromSeconds(timeElapsed);
            // Both timestamps arrive as long values and are turned back into DateTime through the
            // shared Timestamp utility.
            StartedTimestampUtc = NorroRa.Utilities.Timestamp.GetDateTimeFromUnixTimestamp(startedTimestampUtc);
            EndedTimestampUtc = NorroRa.Utilities.Timestamp.GetDateTimeFromUnixTimestamp(endedTimestampUtc);
        }
    }
}
