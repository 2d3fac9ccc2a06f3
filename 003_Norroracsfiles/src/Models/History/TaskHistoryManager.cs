/*
 * Decides whether a completed task-holder run is worth keeping. If it is, it turns the run into a
 * TaskHistoryEntry and stores it in the repository under the profile's name. AddStateToHistory
 * applies three filters in order before building the entry, and it reads the threshold from the
 * global settings on every call.
 */
using System.Threading.Tasks;

using NorroRa.DataAccess;
using NorroRa.Utilities;
using Stylet;

namespace NorroRa.Models.History
{
    public class TaskHistoryManager
    {
        private IWindowManager _windowManager;
        private ProfileManager _profileManager;
        private TaskHistoryEntryRepository _taskHistoryEntryRepository;
        private GlobalSettingsManager _globalSettingsManager;

        public TaskHistoryManager(IWindowManager windowManager, ProfileManager profileManager, TaskHistoryEntryRepository taskHistoryEntryRepository, GlobalSettingsManager globalSettingsManager)
        {
            _windowManager = windowManager;
            _profileManager = profileManager;
            _taskHistoryEntryRepository = taskHistoryEntryRepository;
            _globalSettingsManager = globalSettingsManager;
        }

        /// <summary>
        /// Adds a completed taskholder to the repository if it meets all of the default criteria for logging it
        /// </summary>
        /// <param name="state"></param>
        internal void AddStateToHistory(TaskHolderPlayerCompletedState state)
        {
            // The switch checked is the holder's own LogTaskHistory, not the one on the underlying
            // Task.
            if (!state.TaskHolder.LogTaskHistory)
            {
                return;
            }

            if (state.Skipped)
                return;

            GlobalSettings settings = _globalSettingsManager.Settings;

            // Only runs strictly below the minimum are dropped: with a minimum of 60, a run of 59
            // is skipped and one of 60 is logged.
            if (state.TimeElapsed < settings.MinimumTimeToLogHistory)
            {
                return;
            }

            // The state's GUID becomes the entry ID, and TaskHolder.Task must be set, since its ID
            // and Name are read here.
            TaskHistoryEntry entry = new TaskHistoryEntry(
                state.ID,
                state.TaskHolder.Task.ID,
                state.TaskHolder.Task.Name,
                state.Timeline.ID,
                state.Timeline.Name,
                state.TimeElapsed,
                Timestamp.GetUnixTimestampSecondsFromDateTime(state.Started),
                Timestamp.GetUnixTimestampSecondsFromDateTime(state.Ended));

            _taskHistoryEntryRepository.AddHistoryEntry(entry, state.Profile.Name);
        }
    }
}
