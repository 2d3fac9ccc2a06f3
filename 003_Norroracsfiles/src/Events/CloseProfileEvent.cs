using NorroRa.Models;

namespace NorroRa.Events
{
    // raised when a profile should be closed
    // profile required
    public class CloseProfileEvent
    {
        /// <summary>
        /// The constructor does not null-check this, so the sender must supply it.
        /// </summary>
        public Profile profile;

        public CloseProfileEvent(Profile profile)
        {
            this.profile = profile;
        }

    }
}
