/*
 * Message object asking for a profile rename, carrying the old and new names as strings.
 */
namespace NorroRa.Events
{
    public class ProfileRequestRenameEvent
    {
        public string newName;
        public string previousName;
        /// <summary>
        /// Previous name comes first here, the reverse of the field order.
        /// </summary>
        public ProfileRequestRenameEvent(string previousName, string newName)
        {
            this.newName = newName;
            this.previousName = previousName;
        }
    }
}
