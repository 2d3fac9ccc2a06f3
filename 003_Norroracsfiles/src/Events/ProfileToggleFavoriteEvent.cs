/*
 * Message object naming the profile whose favorite state should be toggled.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class ProfileToggleFavoriteEvent
    {
        public Profile profile;

        public ProfileToggleFavoriteEvent(Profile profile)
        {
            this.profile = profile;
        }
    }
}
