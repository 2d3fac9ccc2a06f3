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
        private IWindowManager windowManager;
        private ProfileManager profileManager;

        /// <summary>
        /// The timeline being renamed, null when creating a timeline
        /// </summary>
        private Timeline timeline;

        private bool _isEditingExistingTimeline;
        public bool IsEditingExistingTimeline
        {
            get { return _isEditingExistingTimeline; }
            private set
            {
                SetAndNotify(ref _isEditingExistingTimeline, value);
                NotifyOfPropertyChange(() => Title);
            }
        }

        public string Title
        {
            get { return IsEditingExistingTimeline ? "Rename Timeline" : "Create Timeline"; }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                SetAndNotify(ref _name, value);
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

                if (IsEditingExistingTimeline && Name.Trim() == timeline?.Name)
                    return false;

                return !CanConfirmCreateTimeline;
            }
        }

        public bool CanConfirmCreateTimeline
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Name) || Name.Trim().Length >= 200)
                    return false;

                // Renaming to the same name changes nothing
                if (IsEditingExistingTimeline && Name.Trim() == timeline?.Name)
                    return false;

                return !IsDuplicateTimelineName();
            }
        }

        public TimelineCreationDialogViewModel(IWindowManager windowManager, ProfileManager profileManager)
        {
            this.windowManager = windowManager;
            this.profileManager = profileManager;
        }

        /// <summary>
        /// Opens the dialog for renaming the given timeline, prefilled with its name
        /// </summary>
        public void EditTimeline(Timeline timeline)
        {
            if (timeline == null)
                return;

            this.timeline = timeline;
            IsEditingExistingTimeline = true;
            Name = timeline.Name;
        }

        public void ConfirmCreateTimeline()
        {
            if (!CanConfirmCreateTimeline)
                return;

            Name = Name.Trim();
            RequestClose(true);
        }

        public void Cancel()
        {
            RequestClose(false);
        }

        private bool IsDuplicateTimelineName()
        {
            var timelines = profileManager?.ActiveProfile?.TimelineManager?.Timelines;
            if (timelines == null)
                return false;

            string name = Name.Trim();
            return timelines.Any(t => t != timeline && String.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
