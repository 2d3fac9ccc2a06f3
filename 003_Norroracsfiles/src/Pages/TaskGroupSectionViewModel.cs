/*
 * Holds the profile manager, a TreeDropHandler for drag-and-drop and an observable collection of
 * TaskGroup objects that starts empty.
 */
using Stylet;
using System.Collections.ObjectModel;
using NorroRa.DragDrop;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Pages
{
    public class TaskGroupSectionViewModel : Screen
    {
        private ProfileManager profileManager;

        public TreeDropHandler DropHandler { get; set; } = new TreeDropHandler();

        public ObservableCollection<TaskGroup> TaskGroups = new ObservableCollection<TaskGroup>();

        public TaskGroupSectionViewModel(ProfileManager profileManager)
        {
            this.profileManager = profileManager;
        }

    }
}
