/*
 * Message object carrying a list of Profile objects; the list reference is stored, not copied.
 */
using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Events
{
    public class ProfileSelectionInitializedEvent
    {
        public List<Profile> profiles;

        public ProfileSelectionInitializedEvent(List<Profile> profiles)
        {
            this.profiles = profiles;
        }
    }
}
