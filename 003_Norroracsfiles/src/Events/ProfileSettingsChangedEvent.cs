using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when the profile settings were changed
    // the event expects to be passed either a list of changed ProfileSetting objects or a single ProfileSetting
    public class ProfileSettingsChangedEvent
    {
        public Profile profile;
        public ProfileSetting[] changedSettings;

        /// <summary>
        /// The array is kept by reference, not copied.
        /// </summary>
        public ProfileSettingsChangedEvent(Profile profile, ProfileSetting[] changedSettings)
        {
            this.profile = profile;
            this.changedSettings = changedSettings;
        }

        /// <summary>
        /// Wraps one setting in a one-element array, so receivers always read changedSettings the
        /// same way.
        /// </summary>
        public ProfileSettingsChangedEvent(Profile profile, ProfileSetting changedSetting)
        {
            this.profile = profile;
            this.changedSettings = new ProfileSetting[] { changedSetting };
        }
    }
}
