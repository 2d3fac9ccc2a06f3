/*
 * Message object carrying a profile's previous and new names.
 */
namespace NorroRa.Events
{
    public class ProfileRenamedEvent
    {
        public string newName;
        public string previousName;
        /// <summary>
        /// Argument order is previous name first, then new name, the reverse of the fields.
        /// </summary>
        public ProfileRenamedEvent(string previousName, string newName)
        {
            this.newName = newName;
            this.previousName = previousName;
        }
    }
}
