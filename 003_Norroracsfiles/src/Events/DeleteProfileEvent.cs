using NorroRa.Models;

namespace NorroRa.Events
{
    // raised when a profile should be deleted
    // profile required
    public class DeleteProfileEvent
    {
        /// <summary>
        /// Stored as given, so a null profile is not rejected here.
        /// </summary>
        public Profile profile;

        public DeleteProfileEvent(Profile profile)
        {
            this.profile = profile;
        }

    }
}
