using System;
using System.Linq;
using Stylet;
using NorroRa.Models;

namespace NorroRa.Pages
{
    /// <summary>
    /// The dialog that is shown when the user creates a timeline or renames an existing one.
    /// The caller reads Name back when the dialog closes with a true result.
    /// </summary>
    public class TimelineCreationDialogViewModel : Screen
    {
        private ProfileManager profileManager;

        /// <summary>
        /// The timeline being renamed, null when creating a timeline
        /// </summary>
        private Timeline timeline;

        public string Title
        {
            get { return timeline != null ? "Rename Timeline" : "Create Timeline"; }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                SetAndNotify(ref _name, value);
                // Both derived properties depend on Name, so they must be re-notified with it.
                NotifyOfPropertyChange(() => CanConfirmCreateTimeline);
                NotifyOfPropertyChange(() => ShowInvalidTimelineNameMessage);
            }
        }

        /// <summary>
        /// True when a name is entered that cannot be confirmed (taken or too long)
        /// </summary>
        public bool ShowInvalidTimelineNameMessage
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Name))
                    return false;

                // Keeping the current name is not shown as an error; it only disables
                // confirmation. This check is case-sensitive, so renaming "Work" to "work" passes.
                if (Name.Trim() == timeline?.Name)
                    return false;

                return !CanConfirmCreateTimeline;
            }
        }

        public bool CanConfirmCreateTimeline
        {
            get
            {
                // The trimmed name must be under 200 characters: 199 is accepted, 200 is rejected.
                if (String.IsNullOrWhiteSpace(Name) || Name.Trim().Length >= 200)
                    return false;

                // Renaming to the same name changes nothing
                if (Name.Trim() == timeline?.Name)
                    return false;

                return !IsDuplicateTimelineName();
            }
        }

        public TimelineCreationDialogViewModel(ProfileManager profileManager)
        {
            this.profileManager = profileManager;
        }

        /// <summary>
        /// Opens the dialog for renaming the given timeline, prefilled with its name
        /// </summary>
        public void EditTimeline(Timeline timeline)
        {
            this.timeline = timeline;
            Name = timeline.Name;
        }

        public void ConfirmCreateTimeline()
        {
            if (!CanConfirmCreateTimeline)
                return;

            // Stores the trimmed name so the caller reads it without surrounding spaces.
            Name = Name.Trim();
            RequestClose(true);
        }

        public void Cancel()
        {
            RequestClose(false);
        }

        private bool IsDuplicateTimelineName()
        {
            string name = Name.Trim();
            // Case-insensitive, and skips the timeline being renamed. For example, a new "work"
            // clashes with an existing "Work". Requires an active profile.
            return profileManager.ActiveProfile.TimelineManager.Timelines.Any(t => t != timeline && String.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
