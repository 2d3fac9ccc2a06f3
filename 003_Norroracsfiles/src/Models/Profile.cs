/*
 * Bundles a profile's name with fresh info, settings, task manager and timeline manager objects,
 * all created in the constructor.
 */
namespace NorroRa.Models
{
    public class Profile
    {
        public string Name { get; set; }
        public ProfileInfo Info { get; set; }
        public ProfileSettings Settings { get; set; }

        public TaskManager TaskManager { get; set; }

        public TimelineManager TimelineManager { get; set; }

        public Profile(string profileName)
        {
            Name = profileName;
            Info = new ProfileInfo();
            Settings = new ProfileSettings();

            TaskManager = new TaskManager();
            // Created last and given this profile itself, after its other properties are set.
            TimelineManager = new TimelineManager(this);
        }
    }
}
