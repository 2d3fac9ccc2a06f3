using NorroRa.Models;

namespace NorroRa.Events
{
    // raised when a profile has already been loaded into the program, but it needs to be initialized
    // profile required
    public class LoadProfileEvent
    {
        public Profile profile;

        /// <summary>
        /// The profile is stored without checks, so a null passes through.
        /// </summary>
        public LoadProfileEvent(Profile profile)
        {
            this.profile = profile;
        }
    }
}
