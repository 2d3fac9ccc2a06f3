/*
 * Keeps every loaded profile's tasks, categories, timelines, main elements, recurring elements and
 * task holders in memory, and mirrors each change into the profile's repositories. Most changes
 * arrive as event-aggregator messages: each Handle method forwards to a public method that checks
 * its arguments, uses ActiveProfile when no profile is given, edits the in-memory model and writes
 * the affected rows, many of them through TaskSystem.StartTask. Several operations are chains of
 * events that this class both publishes and handles; for example, a create request builds an
 * element and publishes NewTimelineElementCreatedEvent, whose handler inserts and saves it.
 * Elements are kept in list order and also linked through PreviousElementID and NextElementID, so
 * every insert, move and delete rewrites and saves its neighbours' IDs. InitializeAllProfiles must
 * run first; it loads all profiles and creates a default one when none exist.
 */
using LL.Common;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorroRa.DataAccess;
using NorroRa.DataAccess.ProfileMaintenance;
using NorroRa.Events;
using NorroRa.Threading;

namespace NorroRa.Models
{
    /// <summary>
    /// Implements IHandle for each event it reacts to, so once the constructor subscribes this
    /// instance, the aggregator routes each matching message to the Handle method for its type.
    /// Because the class also publishes several of these same event types, one user action can pass
    /// through more than one of its own methods before the model and database are both up to date.
    /// </summary>
    public class ProfileManager
        : IHandle<DeleteTaskEvent>, IHandle<NewTaskCreatedEvent>, IHandle<NewTaskCategoryCreatedEvent>, IHandle<CategoryMoveEvent>,
        IHandle<TaskMoveEvent>, IHandle<ProfileSettingsChangedEvent>, IHandle<DeleteProfileEvent>, IHandle<ProfileRequestRenameEvent>,
        IHandle<TaskChangedEvent>, IHandle<CategoryChangedEvent>, IHandle<DeleteCategoryEvent>, IHandle<NewTimelineCreatedEvent>, IHandle<DeleteTimelineEvent>,
        IHandle<TimelineOptionsChangedEvent>, IHandle<TimelineNameChangedEvent>, IHandle<RequestSelectedTimelineChangeEvent>,
        IHandle<RequestCreateTimelineElementEvent>, IHandle<NewTimelineElementCreatedEvent>, IHandle<DeleteTimelineElementEvent>,
        IHandle<TimelineElementChangedEvent>, IHandle<RequestDeleteTaskHolderEvent>, IHandle<DeleteTaskHolderEvent>,
        IHandle<NewTaskHoldersCreatedEvent>, IHandle<MoveTimelineElementEvent>, IHandle<RequestCreateTimelineElementFromTaskHoldersEvent>,
        IHandle<MoveTaskHoldersEvent>, IHandle<TaskHoldersChangedEvent>, IHandle<RequestCreateRecurringElementEvent>,
        IHandle<RequestCreateRecurringElementFromTaskHoldersEvent>, IHandle<NewRecurringElementCreatedEvent>, IHandle<MoveRecurringElementEvent>,
        IHandle<RecurringElementChangedEvent>, IHandle<DeleteRecurringElementEvent>
    {

        /// <summary>
        /// Used both to receive the events listed on the class and to publish follow-up events,
        /// several of which come back to this same instance, such as NewTimelineCreatedEvent,
        /// RequestDeleteTaskHolderEvent and ProfileSettingsChangedEvent.
        /// </summary>
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Holds the global settings object whose OpenProfileOnStart and ProfileToOpenOnStart are
        /// changed in place when a default profile is created or a profile is renamed.
        /// </summary>
        private GlobalSettingsManager globalSettingsManager;
        private ProfileAutoBackupManager profileAutoBackupManager;
        /// <summary>
        /// Called once at the start of InitializeAllProfiles, before any repository reads a
        /// profile.
        /// </summary>
        private ProfileFileUpdater profileFileUpdater;
        /// <summary>
        /// Lists, adds, renames and deletes whole profiles; the other repositories below take the
        /// profile's Name as their last argument, so a profile's Name must match the name under
        /// which its rows are stored.
        /// </summary>
        private ProfileRepository profileRepository;
        private ProfileInfoRepository profileInfoRepository;
        private ProfileSettingsRepository profileSettingsRepository;
        private TimelineRepository timelineRepository;
        private TaskRepository taskRepository;
        private TaskCategoryRepository taskCategoryRepository;
        private TimelineElementRepository timelineElementRepository;
        private RecurringElementRepository recurringElementRepository;
        private TaskHolderRepository taskHolderRepository;

        /// <summary>
        /// Used by every profile-scoped method whose profile argument is null; most of them throw
        /// NullReferenceException when this is also null, while DeleteTask just returns.
        /// </summary>
        public Profile ActiveProfile { get; set; }
        /// <summary>
        /// In-memory list of loaded profiles, replaced by InitializeAllProfiles and appended to by
        /// CreateProfile, which first checks it for a name clash without regard to case.
        /// </summary>
        public List<Profile> Profiles { get; set; } = new List<Profile>();

        /// <summary>
        /// Receives all collaborators by injection; nothing is loaded here, so
        /// InitializeProfileManager must be called before Profiles holds anything.
        /// </summary>
        public ProfileManager(IEventAggregator eventAggregator,
            GlobalSettingsManager globalSettingsManager, 
            ProfileAutoBackupManager profileAutoBackupManager, 
            ProfileFileUpdater profileFileUpdater, 
            ProfileRepository profileRepository, 
            ProfileInfoRepository profileInfoRepository, 
            ProfileSettingsRepository profileSettingsRepository, 
            TaskRepository taskRepository, 
            TaskCategoryRepository taskCategoryRepository, 
            TimelineRepository timelineRepository, 
            TimelineElementRepository timelineElementRepository,
            RecurringElementRepository recurringElementRepository,
            TaskHolderRepository taskHolderRepository)
        {
            this.eventAggregator = eventAggregator;
            // Registers this instance for every IHandle<T> it implements; this happens before the
            // repositories below are stored, so no event should be published to it until the
            // constructor has returned.
            this.eventAggregator.Subscribe(this);
            this.globalSettingsManager = globalSettingsManager;
            this.profileAutoBackupManager = profileAutoBackupManager;
            this.profileFileUpdater = profileFileUpdater;
            this.profileRepository = profileRepository;
            this.profileInfoRepository = profileInfoRepository;
            this.profileSettingsRepository = profileSettingsRepository;
            this.taskRepository = taskRepository;
            this.taskCategoryRepository = taskCategoryRepository;
            this.timelineRepository = timelineRepository;
            this.timelineElementRepository = timelineElementRepository;
            this.recurringElementRepository = recurringElementRepository;
            this.taskHolderRepository = taskHolderRepository;
        }

        /// <summary>
        /// Start-up entry point; it only delegates to InitializeAllProfiles.
        /// </summary>
        public void InitializeProfileManager()
        {
            InitializeAllProfiles();
        }

        /// <summary>
        /// Runs the file updater, loads every stored profile, fills each through InitializeProfile
        /// and, when the store returned no profiles, creates one default profile. Calling it again
        /// assigns a newly loaded list to Profiles.
        /// </summary>
        public void InitializeAllProfiles()
        {
            // Update profile files.
            profileFileUpdater.UpdateAllProfiles();

            // Initialize profiles.
            Profiles = profileRepository.GetAllProfiles();
            // Each profile is filled from its repositories by name; an exception from any
            // repository stops the loop, leaving the profiles after it unfilled.
            foreach(var profile in Profiles)
            {
                InitializeProfile(profile);
            }

            // If we have no profiles, let's create one so that the software has something to work with.
            if(Profiles.Count == 0)
            {
                // Only reached when the store returned no profiles; the new profile is also made
                // the one opened on start.
                CreateDefaultProfileAndSetAutoOpen();
            }
        }

        /// <summary>
        /// Creates a profile named "Unnamed Profile" and marks it in the global settings to open on
        /// start. If CreateProfile returns null, because a profile with that name already exists
        /// (ignoring case) or the repository refused to add it, the settings are left untouched.
        /// </summary>
        private void CreateDefaultProfileAndSetAutoOpen()
        {
            Profile profile = CreateProfile("Unnamed Profile");

            if (profile == null)
                return;

            // Edits the shared settings object in place; the new values are not written here, only
            // announced by the event below.
            GlobalSettings globalSettings = globalSettingsManager.Settings;
            globalSettings.OpenProfileOnStart = true;
            globalSettings.ProfileToOpenOnStart = profile.Name;

            // Announces the changed global settings so subscribers can act on the new values.
            eventAggregator.Publish(new GlobalSettingsChangedEvent());
        }

        /// <summary>
        /// Fills a loaded profile from its repositories in a fixed order: info and settings, then
        /// tasks and categories into the TaskManager, then timelines with their elements, recurring
        /// elements and task holders, and last the category tree. InitializeProfileCategories reads
        /// TaskManager.Tasks and TaskManager.TaskCategories, so it must stay after both are loaded.
        /// </summary>
        public void InitializeProfile(Profile profile)
        {
            // Get profile info.
            profile.Info = profileInfoRepository.GetProfileInfo(profile.Name);

            // Get profile settings.
            profile.Settings = profileSettingsRepository.GetProfileSettings(profile.Name);

            // Initialize profile's tasks and categories.
            profile.TaskManager.InitializeTasks(taskRepository.GetAllTasks(profile.Name));
            // Both tasks and categories must be loaded before InitializeProfileCategories below
            // builds the tree from them.
            profile.TaskManager.InitializeCategories(taskCategoryRepository.GetAllTaskCategories(profile.Name));

            // Initialize profile's timelines and elements.
            profile.TimelineManager.InitializeTimelines(
                timelineRepository.GetAllTimelines(profile.Name),
                timelineElementRepository.GetAllTimelineElements(profile.Name),
                recurringElementRepository.GetAllRecurringElements(profile.Name),
                taskHolderRepository.GetAllTaskHolders(profile.Name));

            // Initialize categories in profile.
            InitializeProfileCategories(profile);
        }

        /// <summary>
        /// Only stores the reference; the profile is not checked against Profiles and no event is
        /// published.
        /// </summary>
        public void SetActiveProfile(Profile profile)
        {
            ActiveProfile = profile;
        }

        /// <summary>
        /// Returns the new profile, or null when a loaded profile has the same name (both sides go
        /// through ToLower, so "Work" and "work" clash) or when the repository's AddProfile returns
        /// false. On success it writes info and settings, builds the category tree, requests a
        /// default timeline and only then appends the profile to Profiles.
        /// </summary>
        public Profile CreateProfile(string profileName)
        {
            // Duplicate check against the in-memory list only; a null profileName throws
            // NullReferenceException here, before anything is written.
            if(Profiles.FirstOrDefault(x => x.Name.ToLower() == profileName.ToLower()) != null)
            {
                return null;
            }

            // The new object exists only locally until AddProfile succeeds; on failure nothing is
            // added to Profiles.
            Profile profile = new Profile(profileName);

            if(profileRepository.AddProfile(profile))
            {
                // Set the Version of the norrora profile equal the version of the norrora file.
                profile.Info = new ProfileInfo(ProfileInfo.NorroraProfileVersion, ProfileInfo.NorroraLowestCompatibleProfileVersion);

                // Save Profile Info/Settings
                profileInfoRepository.UpdateProfileInfo(profile);
                // Settings are written from whatever the new Profile object holds; info was set
                // just above, so both rows exist before categories are read back.
                profileSettingsRepository.UpdateProfileSettings(profile);

                // Initialize default task category.
                profile.TaskManager.InitializeCategories(taskCategoryRepository.GetAllTaskCategories(profile.Name));
                // The category tree is built from what the repository returns for the new profile,
                // the same way InitializeProfile does for a loaded one.
                InitializeProfileCategories(profile);

                // Create a new default timeline.
                CreateUntitledTimeline(profile);

                // All done, add our profile to our list of profiles.
                Profiles.Add(profile);

                // And let's send it back baby!
                return profile;
            }

            // AddProfile reported failure; the caller gets null, just as for a duplicate name.
            return null;
        }

        /// <summary>
        /// The profile leaves Profiles before the repository call, so it is gone from the list even
        /// if the repository call throws.
        /// </summary>
        public void DeleteProfile(Profile profile)
        {
            // We don't care about deleting files, our file manager takes care of that automatically.
            // We just need to clean up tables..

            Profiles.Remove(profile);
            profileRepository.DeleteProfile(profile);
        }

        /// <summary>
        /// Writes the profile's settings through TaskSystem.StartTask instead of calling the
        /// repository directly; reached from the ProfileSettingsChangedEvent handler, for example
        /// after ChangeSelectedTimeline.
        /// </summary>
        public void UpdateProfileSettings(Profile profile)
        {
            // The lambda captures the profile object itself, not a copy of its settings, so the
            // write uses the settings as they are when the lambda runs.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                profileSettingsRepository.UpdateProfileSettings(profile);
            }));
        }

        /// <summary>
        /// Turns the flat category and task lists of a profile's TaskManager into a tree: each
        /// category with a known parent is added to that parent, each task with a known category is
        /// added to it, and orphans are repaired. Categories whose ParentID names a missing
        /// category get ParentID null and are saved; tasks whose CategoryID names a missing
        /// category get CategoryID null, are saved and join the root category, which is the one
        /// with a null ID.
        /// </summary>
        private void InitializeProfileCategories(Profile profile)
        {
            // Create temporary category and task list.
            List<TaskCategory> categories = profile.TaskManager.TaskCategories.ToList();
            List<Task> tasks = profile.TaskManager.Tasks.ToList();

            // Copy list of categories to silence mysterious issue with Linq statements below.
            var categoriesList = categories.ToList();

            // Build our category tree (all categories with parents not null (BUT parent must be in our collection of categories) should be added to their parents)
            foreach(TaskCategory category in categoriesList)
            {
                // Example: P has ParentID null, A has ParentID equal to P's ID, and B has ParentID
                // "x" with no such category. P is top-level and removed, A is added to P and
                // removed, and B finds no parent and stays, so the block below clears its ParentID
                // and saves it.
                if(category.ParentID != null)
                {
                    // The parent is searched in the full copy, not in the shrinking leftover list,
                    // so a parent that has already been attached elsewhere is still found.
                    TaskCategory parent = categoriesList.FirstOrDefault(x => x.ID == category.ParentID);

                    if(parent != null)
                    {
                        parent.AddCategory(category);
                        // Removing from categories while looping over categoriesList works because
                        // they are separate lists.
                        categories.Remove(category);
                    }
                }
                else
                {
                    // A category with no ParentID needs no parent and cannot be an orphan.
                    categories.Remove(category);
                }
            }

            // Deal with any leftovers (these are the tasks that have a parent specified, but do not/no longer exist)
            if (categories.Count > 0)
            {
                // Set their parent IDs to null and save them at root level.
                foreach (TaskCategory category in categories)
                {
                    // The orphan keeps its place in TaskManager.TaskCategories but is not added to
                    // any parent here; clearing ParentID makes it top-level.
                    category.ParentID = null;
                }

                // Only orphans are written, in one call, so a consistent tree causes no write.
                taskCategoryRepository.UpdateCategories(categories, profile.Name);
            }

            // Build our task tree (all tasks with category ID not null (BUT category ID must be in our list of categories) should be added to their category)
            foreach (Task task in tasks.ToList())
            {
                // Tasks with a null CategoryID are not removed from tasks here, so they reach the
                // leftover block below and are added to the root category without being saved.
                if(task.CategoryID != null)
                {
                    // The category is looked up in the TaskManager's own collection, which still
                    // holds every category, including orphans just made top-level.
                    TaskCategory category = profile.TaskManager.TaskCategories.FirstOrDefault(x => x.ID == task.CategoryID);

                    if(category != null)
                    {
                        category.AddTask(task);
                        tasks.Remove(task);
                    }
                }
            }

            // Deal with any leftove tasks. (These are the tasks that had a category specified, but the category was NOT in our list)
            if(tasks.Count > 0)
            {
                // Find the root category that should be in the editor
                TaskCategory rootCategory = profile.TaskManager.TaskCategories.First(x => x.ID == null);

                // rootCategory above is the category with a null ID; First throws
                // InvalidOperationException when there is none, so any leftover task requires such
                // a category.
                List<Task> tasksToUpdate = new List<Task>();

                // Set their category to null and save then to the root category
                foreach (Task task in tasks)
                {
                    // Only tasks that had an unknown CategoryID are written back; tasks that
                    // already had none are attached to the root in memory only. Example: T1
                    // (CategoryID null) and T2 (CategoryID "gone") both land in root, but only T2
                    // is saved.
                    if (task.CategoryID != null)
                    {
                        task.CategoryID = null;
                        tasksToUpdate.Add(task);
                    }

                    rootCategory.AddTask(task);
                }

                if(tasksToUpdate.Count > 0)
                {
                    // One batch write covers all repaired tasks.
                    taskRepository.UpdateTasks(tasksToUpdate, profile.Name);
                }
            } 
        }

        /// <summary>
        /// Builds a category with a new GUID in "N" form (32 hex digits, no hyphens), saves it and
        /// adds it to the TaskManager, returning the new object to the caller.
        /// </summary>
        public TaskCategory CreateTaskCategory(string parentID, string name, Profile profile = null)
        {
            if(profile == null)
            {
                if(ActiveProfile == null)
                {
                    // Uses ActiveProfile, as the other profile-scoped methods do; with neither
                    // available it throws before anything is created.
                    throw new NullReferenceException("Cannot create task category because there is no active profile! Task category: " + name);
                }
                profile = ActiveProfile;
            }

            TaskCategory category = new TaskCategory(Guid.NewGuid().ToString("N"), parentID, name);

            // The repository call runs inline, before the in-memory add, so a failing write leaves
            // the TaskManager unchanged.
            taskCategoryRepository.AddCategory(category, profile.Name);

            profile.TaskManager.AddCategory(category);

            return category;
        }


        /// <summary>
        /// Same steps as CreateTaskCategory, but for a category the caller already built, as
        /// delivered by NewTaskCategoryCreatedEvent; the write again runs inline and precedes the
        /// in-memory add.
        /// </summary>
        public void AddTaskCategory(TaskCategory category, Profile profile = null)
        {
            if(category == null)
            {
                throw new NullReferenceException("Tried to add null category Function: (AddTaskCategory)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add task category because there is no active profile! Task category: " + category.Name);
                }
                profile = ActiveProfile;
            }

            taskCategoryRepository.AddCategory(category, profile.Name);

            profile.TaskManager.AddCategory(category);
        }

        /// <summary>
        /// Detaches the category from previousParent and attaches it to newParent, or, when
        /// newParent is null, clears its ParentID to make it top-level, then saves it inline.
        /// Either parent may be null; a null previousParent just skips the removal.
        /// </summary>
        public void MoveTaskCategory(TaskCategory category, TaskCategory previousParent, TaskCategory newParent, Profile profile = null)
        {
            if(category == null)
            {
                throw new NullReferenceException("Trying to move null category (MoveTaskCategory)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add task category because there is no active profile! Task category: " + category.Name);
                }
                profile = ActiveProfile;
            }

            if (previousParent != null)
            {
                previousParent?.RemoveCategory(category);
            }

            if (newParent != null)
            {
                newParent?.AddCategory(category);
            }
            else
            {
                // No new parent means top-level; only ParentID is changed and the category is not
                // added to any other collection.
                category.ParentID = null;
            }

            // Only the moved category's row is saved; the rows of the old and new parents are not
            // written.
            taskCategoryRepository.UpdateCategory(category, profile.Name);
        }

        /// <summary>
        /// Makes no in-memory change; the category passed in is saved as it is through
        /// TaskSystem.StartTask.
        /// </summary>
        public void UpdateCategory(TaskCategory category, Profile profile = null)
        {
            if(category == null)
            {
                throw new NullReferenceException("Trying to update null category (UpdateCategory)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot update category because there is no active profile! TaskCategory: " + category.Name);
                }
                profile = ActiveProfile;
            }

            TaskSystem.StartTask(new Action(() => // Task
            {
                taskCategoryRepository.UpdateCategory(category, profile.Name);
            }));
        }

        /// <summary>
        /// Deletes a category with all its descendant categories and their tasks: rows go first,
        /// then the in-memory entries, and finally each deleted task is taken out of every timeline
        /// of the profile through RemoveTaskFromTimelines, which can also delete elements it leaves
        /// empty.
        /// </summary>
        public void DeleteCategory(TaskCategory category, Profile profile = null)
        {
            if(category == null)
            {
                throw new NullReferenceException("Trying to delete null category (DeleteCategory)");
            }
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot delete category because there is no active profile! TaskCategory: " + category.Name);
                }
                profile = ActiveProfile;
            }

            // Get all tasks and categories (include our category and all descendant categories and their tasks) needing to be deleted.
            List<TaskCategory> categories = TaskCategory.GetDescendantCategories(category);
            // The category itself joins its descendants so the same loops delete it; the task list
            // comes from GetDescendantTasks of the top category.
            categories.Add(category);

            List<Task> tasks = TaskCategory.GetDescendantTasks(category);

            // Send through to our repository for db deletion.
            taskRepository.DeleteTasks(tasks, profile.Name);
            // Tasks are deleted before categories, both inline, before any in-memory change.
            taskCategoryRepository.DeleteCategories(categories, profile.Name);

            // Go through and remove categories and tasks from our profiles task manager.
            foreach(TaskCategory c in categories)
            {
                // ToList copies each collection first because RemoveTask and RemoveCategory can
                // change the collections being looped over, and a List cannot be changed while it
                // is enumerated.
                foreach(Task t in c.Tasks.ToList())
                {
                    profile.TaskManager.RemoveTask(t);
                }

                // Each child category is removed through its parent's loop; the top category is no
                // one's child in this list, so it is removed separately below.
                foreach(TaskCategory tc in c.ChildCategories.ToList())
                {
                    profile.TaskManager.RemoveCategory(tc);
                }
            }

            // Those should all automatically have been removed, but just incase..lets remove our main category from our task manager too.
            profile.TaskManager.RemoveCategory(category);

            // Finally, loop through all of our deleted tasks in this profile and make sure they are not in any timelines either.
            foreach(Task t in tasks)
            {
                // Runs once per deleted task, so each call walks every timeline of the profile
                // again and starts its own batch write.
                RemoveTaskFromTimelines(t, profile);
            }
        }

        /// <summary>
        /// Adds a task: the row is written through TaskSystem.StartTask while the in-memory add
        /// happens right away on the calling thread.
        /// </summary>
        public void AddTask(Task task, Profile profile = null)
        {
            if(task == null)
            {
                throw new NullReferenceException("Tried to add null task Function: (AddTask)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot create task because there is no active profile! Task: " + task.Name);
                }
                profile = ActiveProfile;
            }

            TaskSystem.StartTask(new Action(() => {  // Task
                taskRepository.AddTask(task, profile.Name);
            }));

            profile.TaskManager.AddTask(task);
        }

        /// <summary>
        /// Unlike the other methods, a null task or a missing profile returns without throwing.
        /// Otherwise the row is deleted inline, the task leaves the TaskManager, and
        /// RemoveTaskFromTimelines strips it from every timeline.
        /// </summary>
        public void DeleteTask(Task task, Profile profile = null)
        {
            if(task == null) { return; }
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    return;
                }
                profile = ActiveProfile;
            }

            taskRepository.DeleteTask(task, profile.Name);
            profile.TaskManager.RemoveTask(task);

            RemoveTaskFromTimelines(task, profile);
        }

        /// <summary>
        /// Removes every task holder that refers to the task from all main and recurring elements
        /// of all timelines of the profile. A container left with one holder is switched to
        /// single-task settings, and one left with none is removed from its timeline with its
        /// neighbours relinked. All changes are collected in five lists and written in one
        /// TaskSystem.StartTask batch at the end.
        /// </summary>
        private void RemoveTaskFromTimelines(Task task, Profile profile)
        {
            // These lists gather rows across all timelines, so the database is written once, after
            // the in-memory model has been changed.
            List<TimelineElement> timelineElementsToUpdate = new List<TimelineElement>();
            List<TimelineElement> timelineElementsToDelete = new List<TimelineElement>();
            List<RecurringElement> recurringElementsToUpdate = new List<RecurringElement>();
            List<RecurringElement> recurringElementsToDelete = new List<RecurringElement>();
            List<TaskHolder> taskHoldersToDelete = new List<TaskHolder>();

            foreach (Timeline timeline in profile.TimelineManager.Timelines)
            {
                // keep track of whether or not we found the deleted task in a main or recurring element so we don't send out false notifications.
                bool taskWasFoundInOneOrMoreElements = false;

                // Do looping through elements in this timeline in a separate array since we may modify timelines during the loop and we cannot modify the list while we loop over it..so we have to copy it first.
                List<ITaskHolderContainer> containers = new List<ITaskHolderContainer>();
                // containers is a copy of both element lists, because elements emptied below are
                // removed from timeline.MainElements or RecurringElements during this loop.
                containers.AddRange(timeline.MainElements);
                containers.AddRange(timeline.RecurringElements);

                foreach (ITaskHolderContainer container in containers)
                {
                    // Same situation with task holders, copy entire task list to our temp list..then we will check if count is 1 if we remove one and update the element appropriately.
                    foreach (TaskHolder taskHolder in container.TaskHolders.ToList())
                    {
                        // Matching uses Task.ID, so a holder whose Task is a different instance
                        // with the same ID is removed too.
                        if (taskHolder.Task.ID == task.ID)
                        {
                            taskWasFoundInOneOrMoreElements = true;

                            // remove task holder from container.
                            container.TaskHolders.Remove(taskHolder);
                            // The holder is gathered for deletion even when its container is also
                            // deleted further down.
                            taskHoldersToDelete.Add(taskHolder);

                            // Check if container has only 1 taskholder left, if so, must update container's selection option, number of random selections, etc. Fitting the newly modified parameters of our container.
                            if (container.TaskHolders.Count == 1)
                            {
                                // Example: a container with two holders for the same task loses
                                // both in turn; after the first its count is 1 and it gets
                                // single-task settings, after the second its count is 0 and it is
                                // deleted as well.
                                TimelineElement te = (container as TimelineElement);
                                if (te != null)
                                {
                                    // Single-task settings are one random selection, random mode
                                    // and no repeats, the same values DeleteTaskHolder applies.
                                    te.NumberOfRandomSelections = 1;
                                    te.SelectionBehavior = TimelineElement.SelectionOption.SelectRandomly;
                                    te.AllowSameTaskToBeSelectedMultipleTimes = false;
                                    timelineElementsToUpdate.Add(te);
                                }
                                else
                                {
                                    RecurringElement re = (container as RecurringElement);
                                    if (re != null)
                                    {
                                        re.NumberOfRandomSelections = 1;
                                        re.SelectionBehavior = RecurringElement.SelectionOption.SelectRandomly;
                                        re.AllowSameTaskToBeSelectedMultipleTimes = false;
                                        recurringElementsToUpdate.Add(re);
                                    }
                                }
                            }

                            // Check if container has no task holders, meaning we should delete the container too.
                            if (container.TaskHolders.Count == 0)
                            {
                                // An emptied container is deleted; elements live both in an
                                // ordered list and in a chain of previous and next IDs, so the
                                // neighbours on each side must be relinked.
                                TimelineElement te = (container as TimelineElement);
                                if (te != null)
                                {
                                    timelineElementsToDelete.Add(te);

                                    // The index is read before Remove because it is where the
                                    // neighbours are found afterwards.
                                    int index = timeline.MainElements.IndexOf(te);
                                    timeline.MainElements.Remove(te); // remove deleted element from timeline.

                                    // Nothing to relink when the element was not in the list or
                                    // the list is now empty.
                                    if (index > -1 && timeline.MainElements.Count > 0)
                                    {
                                        // Update prev/next relationships in previous/next elements in timeline.

                                        TimelineElement previousElement = null;
                                        TimelineElement nextElement = null;

                                        // After removal, the element that followed the deleted one
                                        // sits at index and the one before it at index - 1.
                                        // Example: deleting B from [A,B,C] gives [A,C], so A.Next
                                        // becomes C and C.Prev becomes A; deleting A gives no
                                        // previous and B's Prev cleared; deleting C gives B's Next
                                        // cleared.
                                        if ((index - 1) >= 0 && (index - 1) < timeline.MainElements.Count)
                                        {
                                            previousElement = timeline.MainElements[index - 1];
                                        }

                                        if (index < timeline.MainElements.Count)
                                        {
                                            nextElement = timeline.MainElements[index];
                                        }

                                        // The previous element now points past the deleted one, or
                                        // to nothing if it has become last.
                                        if (previousElement != null)
                                        {
                                            if (nextElement != null)
                                            {
                                                previousElement.NextElementID = nextElement.ID;
                                            }
                                            else
                                            {
                                                previousElement.NextElementID = null;
                                            }
                                            timelineElementsToUpdate.Add(previousElement);
                                        }

                                        // The next element now points back past the deleted one,
                                        // or to nothing if it has become first.
                                        if (nextElement != null)
                                        {
                                            if (previousElement != null)
                                            {
                                                nextElement.PreviousElementID = previousElement.ID;
                                            }
                                            else
                                            {
                                                nextElement.PreviousElementID = null;
                                            }
                                            timelineElementsToUpdate.Add(nextElement);
                                        }
                                    }
                                }

                                // Same removal and relinking over the recurring element list when
                                // the emptied container is a RecurringElement.
                                RecurringElement re = (container as RecurringElement);
                                if (re != null)
                                {
                                    recurringElementsToDelete.Add(re);

                                    int index = timeline.RecurringElements.IndexOf(re);
                                    timeline.RecurringElements.Remove(re); // remove deleted element from timeline.

                                    if (index > -1 && timeline.RecurringElements.Count > 0)
                                    {
                                        // Update prev/next relationships in previous/next elements in timeline.

                                        RecurringElement previousElement = null;
                                        RecurringElement nextElement = null;

                                        // Indices work exactly as for main elements above, but
                                        // over RecurringElements.
                                        if ((index - 1) >= 0 && (index - 1) < timeline.RecurringElements.Count)
                                        {
                                            previousElement = timeline.RecurringElements[index - 1];
                                        }

                                        if (index < timeline.RecurringElements.Count)
                                        {
                                            nextElement = timeline.RecurringElements[index];
                                        }

                                        if (previousElement != null)
                                        {
                                            if (nextElement != null)
                                            {
                                                previousElement.NextElementID = nextElement.ID;
                                            }
                                            else
                                            {
                                                previousElement.NextElementID = null;
                                            }
                                            recurringElementsToUpdate.Add(previousElement);
                                        }

                                        if (nextElement != null)
                                        {
                                            if (previousElement != null)
                                            {
                                                nextElement.PreviousElementID = previousElement.ID;
                                            }
                                            else
                                            {
                                                nextElement.PreviousElementID = null;
                                            }
                                            recurringElementsToUpdate.Add(nextElement);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // if we found the task in this timeline..publish event!
                if (taskWasFoundInOneOrMoreElements)
                {
                    // One event per timeline in which the task was found, published when that
                    // timeline has been processed and before the database batch is started.
                    eventAggregator.Publish(new DeletedTaskFoundInTimelineEvent(task, timeline, profile));
                }
            }

            // All row changes go in one batch in this order: main element updates and deletes,
            // recurring element updates and deletes, then the removed task holders. The lists are
            // empty, not null, when nothing matched.
            TaskSystem.StartTask(new Action(() => // Task
            {
                timelineElementRepository.UpdateTimelineElements(timelineElementsToUpdate, profile.Name);
                timelineElementRepository.DeleteTimelineElements(timelineElementsToDelete, profile.Name);
                recurringElementRepository.UpdateRecurringElements(recurringElementsToUpdate, profile.Name);
                recurringElementRepository.DeleteRecurringElements(recurringElementsToDelete, profile.Name);
                taskHolderRepository.DeleteTaskHolders(taskHoldersToDelete, profile.Name);
            }));
        }

        /// <summary>
        /// Moves a task between categories in memory and saves it inline. previousParent may be
        /// null; newParent may not, and the removal from previousParent happens before a null
        /// newParent makes the method throw.
        /// </summary>
        public void MoveTask(Task task, TaskCategory previousParent, TaskCategory newParent, Profile profile = null)
        {
            if(task == null)
            {
                throw new NullReferenceException("Trying to move null task (MoveTask)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add task because there is no active profile! Task category: " + task.Name);
                }
                profile = ActiveProfile;
            }

            // We allow previousParent to be null BUT we do NOT want to allow newParent to be null.
            // This is because our root category has null for it's ID, and we would like to use that as a standard means to say that it is the root category.
            // We use category.ParentID == null to determine whether it is root category or not.
            // So, we can allow previousParent to be null (since most categories (and tasks) are not root categories and they will have the previousParent as null. (In that case we just want to not delete from the previous parent because there isn't one)

            // Check to ensure that our previousparent was not null before deleting.
            if (previousParent != null)
            {
                previousParent?.RemoveTask(task);
            }

            // Check for null in our new parent..if it is, we want to throw an exception because we do not ever want the parentID to be null when we are moving it not into root, only out of it..
            if(newParent != null)
            {
                newParent.AddTask(task);
            }
            else
            {
                throw new NullReferenceException("newParent is null (MoveTask)");
            }

            // Only the task row is saved; the categories' rows are not touched.
            taskRepository.UpdateTask(task, profile.Name);
        }

        /// <summary>
        /// Saves a task changed elsewhere through TaskSystem.StartTask; no in-memory change is made
        /// here.
        /// </summary>
        public void UpdateTask(Task task, Profile profile = null)
        {
            if(task == null)
            {
                throw new NullReferenceException("Trying to update null task (UpdateTask)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot update task because there is no active profile! Task: " + task.Name);
                }
                profile = ActiveProfile;
            }

            TaskSystem.StartTask(new Action(() => // Task
            {
                taskRepository.UpdateTask(task, profile.Name);
            }));
        }

        /// <summary>
        /// Adds the timeline to the profile's TimelineManager at once and writes it through
        /// TaskSystem.StartTask. Reached through NewTimelineCreatedEvent, which
        /// CreateUntitledTimeline publishes, so this is where a default timeline is stored.
        /// </summary>
        public void AddTimeline(Timeline timeline, Profile profile = null)
        {
            if(timeline == null)
            {
                throw new NullReferenceException("Tried to add null timeline. Function: (AddTimeline)");
            }
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add Timeline because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            profile.TimelineManager.AddTimeline(timeline);
            TaskSystem.StartTask(new Action(() => // Task
            {
                timelineRepository.AddTimeline(timeline, profile.Name);
            }));
        }

        /// <summary>
        /// Removes the timeline from memory and deletes its row, then deletes its main elements,
        /// recurring elements and all their task holders, since deleting the timeline row does not
        /// remove them. If no timeline is left, an untitled one is created so the profile is not
        /// left without one.
        /// </summary>
        public void DeleteTimeline(Timeline timeline, Profile profile = null)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Tried to delete null timeline. Function: (DeleteTimeline)");
            }
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add Timeline because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            profile.TimelineManager.RemoveTimeline(timeline);
            TaskSystem.StartTask(new Action(() => // Task
            {
                timelineRepository.DeleteTimeline(timeline, profile.Name);
            }));

            // DeleteTimeline() does not automatically delete elements or task holders.
            // Delete elements and task holders directly since they don't exist without a timeline.
            if (timeline.MainElements.Count > 0 || timeline.RecurringElements.Count > 0)
            {
                // Holders are gathered from both element lists; elements without holders add
                // nothing.
                List<TaskHolder> taskHoldersToDelete = new List<TaskHolder>();

                foreach (TimelineElement te in timeline.MainElements)
                {
                    if (te.TaskHolders.Count > 0)
                    {
                        taskHoldersToDelete.AddRange(te.TaskHolders);
                    }
                }

                foreach (RecurringElement re in timeline.RecurringElements)
                {
                    if (re.TaskHolders.Count > 0)
                    {
                        taskHoldersToDelete.AddRange(re.TaskHolders);
                    }
                }

                // Delete anything left in timeline.
                TaskSystem.StartTask(new Action(() => // Task
                {
                    // The element rows are deleted by passing the removed timeline's own lists.
                    timelineElementRepository.DeleteTimelineElements(timeline.MainElements, profile.Name);
                    recurringElementRepository.DeleteRecurringElements(timeline.RecurringElements, profile.Name);
                    taskHolderRepository.DeleteTaskHolders(taskHoldersToDelete, profile.Name);

                }));
            }

            // If our profile doesn't have a default timeline, lets make sure to create one.
            if (profile.TimelineManager.Timelines.Count == 0)
            {
                // CreateUntitledTimeline publishes an event, which comes back to AddTimeline to
                // store the new timeline.
                CreateUntitledTimeline(profile);
            }
        }

        /// <summary>
        /// Builds a timeline named "Untitled Timeline" with a fresh "N" GUID but does not store it;
        /// publishing NewTimelineCreatedEvent hands it to AddTimeline and any other subscriber.
        /// Unlike the other methods, a null profile throws ArgumentNullException instead of using
        /// ActiveProfile.
        /// </summary>
        public void CreateUntitledTimeline(Profile profile)
        {
            if(profile == null)
            {
                throw new ArgumentNullException("Cannot create untitled timeline for null profile!");
            }

            Timeline timeline = new Timeline(Guid.NewGuid().ToString("N"), "Untitled Timeline");
            eventAggregator.Publish(new NewTimelineCreatedEvent(timeline, profile));
        }
        
        /// <summary>
        /// Saves a changed timeline through TaskSystem.StartTask; used for both option and name
        /// changes, with only the null check on the timeline and the ActiveProfile fallback
        /// beforehand.
        /// </summary>
        public void UpdateTimeline(Timeline timeline, Profile profile)
        {
            if(timeline == null)
            {
                throw new NullReferenceException("Tried to update null timeline. Function: (UpdateTimeline)");
            }
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot update Timeline because there is no active profile! Timeline: (" + timeline.ID + ", " + timeline.Name +")");
                }
                profile = ActiveProfile;
            }

            TaskSystem.StartTask(new Action(() => // Task
            {
                timelineRepository.UpdateTimeline(timeline, profile.Name);
            }));
        }

        /// <summary>
        /// Sets the profile's SelectedTimeline (null clears it), stores its ID or null in the
        /// profile settings, then publishes SelectedTimelineChangedEvent and
        /// ProfileSettingsChangedEvent. The second event comes back to this class and saves the
        /// settings through UpdateProfileSettings.
        /// </summary>
        public void ChangeSelectedTimeline(Timeline timeline, Profile profile)
        {
            if(profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot change SelectedTimeline because there is no active profile! Timeline: " + timeline?.Name);
                }
                profile = ActiveProfile;
            }


            // The timeline is not checked against the profile's timelines.
            profile.TimelineManager.SelectedTimeline = timeline;

            // Update our setting so that the profile remembers for next time's sake!
            if(timeline != null)
            {
                profile.Settings.SelectedTimelineID = timeline.ID;
            }
            else
            {
                profile.Settings.SelectedTimelineID = null;
            }

            eventAggregator.Publish(new SelectedTimelineChangedEvent(timeline, profile));
            // Published after the settings value is set, so the settings write sees the new ID.
            eventAggregator.Publish(new ProfileSettingsChangedEvent(profile, ProfileSetting.SelectedTimelineID));
        }

        /// <summary>
        /// First step of a chain: builds a new main element and one task holder per non-null task,
        /// saves the holders, then publishes NewTimelineElementCreatedEvent, whose handler
        /// AddTimelineElement inserts the element and saves it. The element's own row is therefore
        /// written by AddTimelineElement, not here.
        /// </summary>
        public void CreateTimelineElement(List<Task> tasks, Timeline timeline, Profile profile, int insertIndex)
        {
            #region Error Checks
            // If we do not have a profile, check the active profile.
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot create TimelineElement because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            // If we don't have a timeline, check the profile's selected timeline!:
            if (timeline == null)
            {
                if (profile.TimelineManager.SelectedTimeline == null)
                {
                    throw new NullReferenceException("Cannot create timeline element, profile (" + profile.Name + ") does not have a selected timeline!");
                }
                timeline = profile.TimelineManager.SelectedTimeline;
            }

            // Make sure that the timeline we do have exists in the given profile.
            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("Cannot create timeline element, profile (" + profile.Name + ") does not contain timeline (" + timeline.ID +", " + timeline.Name + ")");
            }

            // Make sure we have a task list.
            if(tasks == null || tasks.Count == 0)
            {
                throw new NullReferenceException("Cannot create empty TimelineElement, tasks list null!");
            }

            // Make sure that we have an appriate insert index (if not, default to at end of main timeline)
            if(insertIndex < 0 || insertIndex > timeline.MainElements.Count)
            {
                // Out-of-range indexes become -1, meaning append; the valid range includes
                // MainElements.Count, which is also the end of the list.
                insertIndex = -1;
            }
            #endregion

            // Set element position references based on the index we want to insert it at. (defaults to zero if main elements is empty)
            string prevElementID = null;
            string nextElementID = null;
            // The new element's links are computed from the list before insertion. Example with
            // [A,B,C]: insertIndex -1 or 3 gives previous C and no next; 0 gives next A and no
            // previous; 2 gives previous B and next C. On an empty list both stay null.
            if (timeline.MainElements.Count > 0)
            {
                if (insertIndex == -1 || insertIndex == timeline.MainElements.Count)
                {
                    prevElementID = timeline.MainElements[timeline.MainElements.Count - 1].ID;
                }
                else if (insertIndex == 0)
                {
                    nextElementID = timeline.MainElements[0].ID;
                }
                else
                {
                    prevElementID = timeline.MainElements[insertIndex - 1].ID;
                    nextElementID = timeline.MainElements[insertIndex].ID;
                }
            }

            // Create timeline element with default parameters.
            TimelineElement element = new TimelineElement(Guid.NewGuid().ToString("N"), timeline.ID, prevElementID, nextElementID, true,
                TimelineElement.SelectionOption.SelectRandomly, 1, false);

            // The element above is created enabled, in random mode with one selection and no
            // repeats; holders are added to it and also collected separately for the repository.
            List<TaskHolder> taskHolders = new List<TaskHolder>();
            foreach(Task task in tasks)
            {
                // Null tasks are skipped; each holder copies the task's defaults, such as
                // DefaultLength and the stopwatch, confirmation and nag options.
                if (task != null)
                {
                    TaskHolder taskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), element.ID, task.ID, true, task.DefaultLength, task.IsStopwatch, task.IsConfirmationRequiredAfterLengthElapsed,
                        task.IsContinuedAfterLengthElapsed, task.IsNagDuringConfirmationEnabled, task.IsCustomNagIntervalEnabled, task.CustomNagInterval, task.LogTaskHistory);
                    // Besides the task ID passed to the constructor, SetTask gives the holder the
                    // task object itself.
                    taskHolder.SetTask(task);
                    taskHolders.Add(taskHolder);
                    element.AddTaskHolder(taskHolder);
                }
            }

            // Save to db.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                // Only the holders are written here; the element row is written by
                // AddTimelineElement once the event below is handled.
                taskHolderRepository.AddTaskHolders(taskHolders, profile.Name);
            }));

            // Let things know that we created a new element..
            eventAggregator.Publish(new NewTimelineElementCreatedEvent(element, timeline, profile, insertIndex));
        }

        /// <summary>
        /// Moves existing task holders into a new main element by copying them: each copy gets a
        /// new ID, the new element as parent and the original's settings and task. The copies are
        /// saved, the new element goes through NewTimelineElementCreatedEvent as in
        /// CreateTimelineElement, and then a RequestDeleteTaskHolderEvent is published for every
        /// original.
        /// </summary>
        public void CreateTimelineElementFromTaskHolders(List<TaskHolder> taskHolders, Timeline timeline, Profile profile, int insertIndex)
        {
            #region Error Checks
            // If we do not have a profile, check the active profile.
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot create TimelineElement because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            // If we don't have a timeline, check the profile's selected timeline!:
            if (timeline == null)
            {
                if (profile.TimelineManager.SelectedTimeline == null)
                {
                    throw new NullReferenceException("Cannot create timeline element, profile (" + profile.Name + ") does not have a selected timeline!");
                }
                timeline = profile.TimelineManager.SelectedTimeline;
            }

            // Make sure that the timeline we do have exists in the given profile.
            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("Cannot create timeline element, profile (" + profile.Name + ") does not contain timeline (" + timeline.ID + ", " + timeline.Name + ")");
            }

            // Make sure we have a task list.
            if (taskHolders == null || taskHolders.Count == 0)
            {
                throw new NullReferenceException("Cannot create empty TimelineElement, taskHolders list null!");
            }

            // Make sure that we have an appriate insert index (if not, default to at end of main timeline)
            if (insertIndex < 0 || insertIndex > timeline.MainElements.Count)
            {
                insertIndex = -1;
            }
            #endregion

            // Set element position references based on the index we want to insert it at. (defaults to zero if main elements is empty)
            string prevElementID = null;
            string nextElementID = null;
            if (timeline.MainElements.Count > 0)
            {
                if (insertIndex == -1 || insertIndex == timeline.MainElements.Count)
                {
                    prevElementID = timeline.MainElements[timeline.MainElements.Count - 1].ID;
                }
                else if (insertIndex == 0)
                {
                    nextElementID = timeline.MainElements[0].ID;
                }
                else
                {
                    prevElementID = timeline.MainElements[insertIndex - 1].ID;
                    nextElementID = timeline.MainElements[insertIndex].ID;
                }
            }

            // Create list of duplicates for task holders of old parent container. (we must do this to prevent our task holder references from getting confused when they are in two places at same time
            TimelineElement duplicateContainer = new TimelineElement(Guid.NewGuid().ToString("N"), timeline.ID, prevElementID, nextElementID, true,
                TimelineElement.SelectionOption.SelectRandomly, 1, false);
            // The copies get the new element as parent both through its ID in the constructor and
            // through SetParentContainer below.
            List<TaskHolder> duplicateTaskHolders = new List<TaskHolder>();
            
            foreach (TaskHolder taskHolder in taskHolders)
            {
                if (taskHolder != null)
                {
                    // taskHolder.Task must be set on every non-null holder, since its ID is read
                    // here.
                    TaskHolder duplicateTaskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), duplicateContainer.ID, taskHolder.Task.ID, taskHolder.IsEnabled,
                        taskHolder.Length, taskHolder.IsStopwatch, taskHolder.IsConfirmationRequiredAfterLengthElapsed,
                        taskHolder.IsContinuedAfterLengthElapsed, taskHolder.IsNagDuringConfirmationEnabled,
                        taskHolder.IsCustomNagIntervalEnabled, taskHolder.CustomNagInterval, taskHolder.LogTaskHistory);
                    duplicateTaskHolder.SetParentContainer(duplicateContainer);
                    duplicateTaskHolder.SetTask(taskHolder.Task);
                    duplicateTaskHolders.Add(duplicateTaskHolder);
                    duplicateContainer.AddTaskHolder(duplicateTaskHolder);
                }
            }

            // Save to db.
            TaskSystem.StartTask(new Action(() => // Task
            {
                taskHolderRepository.AddTaskHolders(duplicateTaskHolders, profile.Name);

            }));

            // Let things know that we created a new element..
            eventAggregator.Publish(new NewTimelineElementCreatedEvent(duplicateContainer, timeline, profile, insertIndex));

            // Lastly, let's delete the old task holders now that we have duplicated our unique objects..
            foreach (TaskHolder taskHolder in taskHolders)
            {
                // Each original is removed through RequestDeleteTaskHolder, which deletes the
                // whole source element when the holder is its last one. Example: all three holders
                // of element E are moved and the requests handled in order; the first two go
                // through DeleteTaskHolder (3 to 2, then 2 to 1 with single-task settings), and
                // the third finds one holder left and deletes E.
                eventAggregator.Publish(new RequestDeleteTaskHolderEvent(taskHolder, taskHolder.ParentContainer, timeline, profile));
            }
        }

        /// <summary>
        /// Inserts an element into the timeline's main list at insertIndex, updates its neighbours'
        /// links, then writes the element and the changed neighbours together through
        /// TaskSystem.StartTask. Only the neighbours' links are changed here; the new element's own
        /// PreviousElementID and NextElementID come from its creator, as in CreateTimelineElement.
        /// </summary>
        public void AddTimelineElement(TimelineElement element, Timeline timeline, Profile profile, int insertIndex)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Tried to add null timeline.");
            }

            if(element == null)
            {
                throw new NullReferenceException("Tried to add null timeline element.");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add Timeline because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            List<TimelineElement> elementsToUpdate = new List<TimelineElement>();

            // Insert at specified index.
            if (timeline.MainElements.Count > 0)
            {
                // -1 or any index past the last element appends. With [A,B,C]: index 3 appends
                // after C and sets C.Next; 0 inserts before A and sets A.Prev; 1 inserts between A
                // and B and sets A.Next and B.Prev.
                if (insertIndex == -1 || insertIndex > timeline.MainElements.Count - 1)
                {
                    // Update last for our next reference.
                    TimelineElement lastElement = timeline.MainElements[timeline.MainElements.Count - 1];
                    // Same object as lastElement; the new element becomes its next.
                    timeline.MainElements[timeline.MainElements.Count - 1].NextElementID = element.ID;
                    elementsToUpdate.Add(lastElement);

                    timeline.MainElements.Add(element);
                }
                else if (insertIndex == 0)
                {
                    // Update first for our prev reference.
                    TimelineElement firstElement = timeline.MainElements[0];
                    firstElement.PreviousElementID = element.ID;
                    elementsToUpdate.Add(firstElement);

                    timeline.MainElements.Insert(0, element);
                }
                else
                {
                    // Update element before and after this new one.
                    TimelineElement prevElement = timeline.MainElements[insertIndex - 1];
                    prevElement.NextElementID = element.ID;
                    elementsToUpdate.Add(prevElement);

                    TimelineElement nextElement = timeline.MainElements[insertIndex];
                    nextElement.PreviousElementID = element.ID;
                    elementsToUpdate.Add(nextElement);

                    timeline.MainElements.Insert(insertIndex, element);
                }
            }
            else
            {
                // Inserting into empty list, add normally.
                timeline.MainElements.Add(element);
            }

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                // The new element and its changed neighbours are written in one repository call.
                timelineElementRepository.AddTimelineElement(element, elementsToUpdate, profile.Name);
            }));
        }

        /// <summary>
        /// Moves a main element to the drop slot newIndex, counted in the list before the move,
        /// where Count means after the last element. The element is unlinked from its old
        /// neighbours, linked to the elements at newIndex - 1 and newIndex, moved in the list,
        /// saved with every changed element, and announced with TimelineElementMovedEvent.
        /// </summary>
        public void MoveTimelineElement(TimelineElement timelineElement, Timeline timeline, int newIndex, Profile profile = null)
        {
            if(timeline == null)
            {
                throw new NullReferenceException("timeline null. Function: (MoveTimelineElement)");
            }

            if(timelineElement == null)
            {
                throw new NullReferenceException("Tried to move null timeline element. Function: (MoveTimelineElement)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot move TimelineElement because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            if (!timeline.MainElements.Contains(timelineElement))
            {
                throw new ArgumentException("This timeline: (" + timeline.Name + ", " + timeline.ID + ") does not contain this element: (" + timelineElement.ID + ")");
            }

            // newIndex may equal Count (drop after the last element), so the accepted range is 0
            // to Count inclusive.
            if (newIndex < 0 || newIndex > timeline.MainElements.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("newIndex ({0}) is out of range of timeline ({1}, {2}) elements ({3})", newIndex, timeline.Name, timeline.ID, timeline.MainElements.Count));
            }

            // Store all elements affected for easy access below and to pass to repository to update in our db.
            List<TimelineElement> elementsToUpdate = new List<TimelineElement>();
            elementsToUpdate.Add(timelineElement);

            // Update relationship between elements before and after old position.
            int originalIndex = timeline.MainElements.IndexOf(timelineElement);
            // Dropping the element on its own place or right after it leaves the order as it is.
            if (newIndex == originalIndex || newIndex == originalIndex + 1)
            {
                // Slots originalIndex and originalIndex + 1 both lie right beside the element, so
                // nothing is changed, written or published.
                return;
            }
            TimelineElement prevElement = null;
            TimelineElement nextElement = null;
            // Old neighbours are found in the unchanged list and joined to each other, closing the
            // gap the element leaves.
            if ((originalIndex - 1) >= 0)
            {
                prevElement = timeline.MainElements.ElementAt(originalIndex - 1);
                elementsToUpdate.Add(prevElement);
            }
            if ((originalIndex + 1) < timeline.MainElements.Count)
            {
                nextElement = timeline.MainElements.ElementAt(originalIndex + 1);
                elementsToUpdate.Add(nextElement);
            }
            if (prevElement != null)
            {
                if (nextElement != null)
                {
                    prevElement.NextElementID = nextElement.ID;
                }
                else
                {
                    prevElement.NextElementID = null;
                }
            }
            if (nextElement != null)
            {
                if (prevElement != null)
                {
                    nextElement.PreviousElementID = prevElement.ID;
                }
                else
                {
                    nextElement.PreviousElementID = null;
                }
            }


            // Update relationship for elements in timeline taking new place in list.
            TimelineElement afterElement = null;
            TimelineElement beforeElement = null;
            // New neighbours are also read from the unchanged list: afterElement will precede the
            // moved element and beforeElement will follow it. Contains keeps an element from being
            // queued twice when it was also an old neighbour.
            if ((newIndex - 1) >= 0)
            {
                afterElement = timeline.MainElements.ElementAt(newIndex - 1);
                afterElement.NextElementID = timelineElement.ID;
                timelineElement.PreviousElementID = afterElement.ID;
                if (!elementsToUpdate.Contains(afterElement))
                {
                    elementsToUpdate.Add(afterElement);
                }
            }
            else
            {
                timelineElement.PreviousElementID = null;
            }
            if (newIndex < timeline.MainElements.Count)
            {
                beforeElement = timeline.MainElements.ElementAt(newIndex);
                beforeElement.PreviousElementID = timelineElement.ID;
                timelineElement.NextElementID = beforeElement.ID;
                if (!elementsToUpdate.Contains(beforeElement))
                {
                    elementsToUpdate.Add(beforeElement);
                }
            }
            else
            {
                timelineElement.NextElementID = null;
            }

            // Remove at old index.
            timeline.MainElements.RemoveAt(originalIndex);

            // Insert at new index.
            int indexOfInserting = newIndex;
            // RemoveAt shifts every later index down by one, so a target past the old position is
            // decremented. Example [A,B,C,D], A (0) to slot 3: B.Prev cleared, C.Next = A, D.Prev
            // = A; after RemoveAt [B,C,D], insert at 2 gives [B,C,A,D]. Moving D (3) to slot 0
            // needs no adjustment and gives [D,A,B,C].
            if(newIndex > originalIndex)
            {
                indexOfInserting--;
            }
            timeline.MainElements.Insert(indexOfInserting, timelineElement);

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                // The event published next carries the requested newIndex, not the adjusted insert
                // position.
                timelineElementRepository.UpdateTimelineElements(elementsToUpdate, profile.Name);
            }));

            // Inform any interested parties of move.
            eventAggregator.Publish(new TimelineElementMovedEvent(timelineElement, timeline, newIndex, profile));

        }

        /// <summary>
        /// Deletes a main element: relinks its neighbours, removes it from the list, then deletes
        /// its row together with the neighbour updates and deletes its task holders, all through
        /// TaskSystem.StartTask.
        /// </summary>
        public void DeleteTimelineElement(TimelineElement element, Timeline timeline, Profile profile = null)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Tried to delete null timeline. Function: (DeleteTimelineElement)");
            }

            if (element == null)
            {
                throw new NullReferenceException("Tried to delete null timeline element. Function: (DeleteTimelineElement)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot delete TimelineElement because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            int elementIndex = timeline.MainElements.IndexOf(element);
            if(elementIndex == -1)
            {
                throw new ArgumentException("Timeline Element (" + element.ID + ") was not found in given Timeline: (" + timeline.ID + ", " + timeline.Name + ")");
            }

            List<TimelineElement> elementsToUpdate = new List<TimelineElement>();

            // Update element prev/next pointers (if there is more than one element in timeline, we don't need to do this with only one element)
            if (timeline.MainElements.Count > 1)
            {
                // Example [A,B,C]: deleting A clears B.Prev, deleting C clears B.Next, and
                // deleting B links A and C to each other. A lone element has no neighbours to
                // change.
                if (elementIndex == 0)
                {
                    TimelineElement afterElement = timeline.MainElements[1];
                    afterElement.PreviousElementID = null;
                    elementsToUpdate.Add(afterElement);
                }
                else if (elementIndex == timeline.MainElements.Count - 1)
                {
                    TimelineElement beforeElement = timeline.MainElements[elementIndex - 1];
                    beforeElement.NextElementID = null;
                    elementsToUpdate.Add(beforeElement);
                }
                else
                {
                    TimelineElement beforeElement = timeline.MainElements[elementIndex - 1];
                    TimelineElement afterElement = timeline.MainElements[elementIndex + 1];
                    beforeElement.NextElementID = afterElement.ID;
                    afterElement.PreviousElementID = beforeElement.ID;
                    elementsToUpdate.Add(beforeElement);
                    elementsToUpdate.Add(afterElement);
                }
            }

            // Remove from timeline
            timeline.MainElements.Remove(element);

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task  
            {
                timelineElementRepository.DeleteTimelineElement(element, elementsToUpdate, profile.Name);
                // The element's holders go with it; they are passed from the element's own
                // collection.
                taskHolderRepository.DeleteTaskHolders(element.TaskHolders, profile.Name);
            }));
        }

        /// <summary>
        /// Saves one changed main element through TaskSystem.StartTask after checking it belongs to
        /// the timeline; a null timeline falls back to the profile's SelectedTimeline. Reached
        /// through TimelineElementChangedEvent, which DeleteTaskHolder publishes when it switches
        /// an element to single-task settings.
        /// </summary>
        public void UpdateTimelineElement(TimelineElement timelineElement, Timeline timeline, Profile profile)
        {
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot update TimelineElement because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (timeline == null)
            {
                timeline = profile.TimelineManager.SelectedTimeline;
                if (timeline == null)
                {
                    throw new NullReferenceException("timeline null. Function: (UpdateTimelineElement)");
                }
            }

            if (timelineElement == null)
            {
                throw new NullReferenceException("Tried to move null timeline element. Function: (UpdateTimelineElement)");
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            if (!timeline.MainElements.Contains(timelineElement))
            {
                throw new ArgumentException("This timeline: (" + timeline.Name + ", " + timeline.ID + ") does not contain this element: (" + timelineElement.ID + ")");
            }

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task  
            {
                timelineElementRepository.UpdateTimelineElements(new List<TimelineElement>() { timelineElement }, profile.Name);
            }));
        }

        /// <summary>
        /// Recurring counterpart of CreateTimelineElement: builds a RecurringElement with one
        /// holder per non-null task, saves the holders and publishes
        /// NewRecurringElementCreatedEvent so AddRecurringElement inserts and stores it. Index
        /// checks and link computation work as for main elements, but over RecurringElements.
        /// </summary>
        public void CreateRecurringElement(List<Task> tasks, Timeline timeline, Profile profile, int insertIndex)
        {
            #region Error Checks
            // If we do not have a profile, check the active profile.
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot create RecurringElement because there is no active profile! Timeline: " + timeline?.Name);
                }
                profile = ActiveProfile;
            }

            // If we don't have a timeline, check the profile's selected timeline!:
            if (timeline == null)
            {
                if (profile.TimelineManager.SelectedTimeline == null)
                {
                    throw new NullReferenceException("Cannot create RecurringElement, profile (" + profile.Name + ") does not have a selected timeline!");
                }
                timeline = profile.TimelineManager.SelectedTimeline;
            }

            // Make sure that the timeline we do have exists in the given profile.
            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("Cannot create timeline element, profile (" + profile.Name + ") does not contain timeline (" + timeline.ID + ", " + timeline.Name + ")");
            }

            // Make sure we have a task list.
            if (tasks == null || tasks.Count == 0)
            {
                throw new NullReferenceException("Cannot create empty RecurringElement, tasks list null!");
            }

            // Make sure that we have an appriate insert index (if not, default to at end of main timeline)
            if (insertIndex < 0 || insertIndex > timeline.RecurringElements.Count)
            {
                // Out-of-range indexes become -1 (append); Count itself is kept and also appends.
                insertIndex = -1;
            }
            #endregion

            // Set element position references based on the index we want to insert it at. (defaults to zero if main elements is empty)
            string prevElementID = null;
            string nextElementID = null;
            if (timeline.RecurringElements.Count > 0)
            {
                if (insertIndex == -1 || insertIndex == timeline.RecurringElements.Count)
                {
                    prevElementID = timeline.RecurringElements[timeline.RecurringElements.Count - 1].ID;
                }
                else if (insertIndex == 0)
                {
                    nextElementID = timeline.RecurringElements[0].ID;
                }
                else
                {
                    prevElementID = timeline.RecurringElements[insertIndex - 1].ID;
                    nextElementID = timeline.RecurringElements[insertIndex].ID;
                }
            }

            // Create recurring element with default parameters.
            RecurringElement element = new RecurringElement(Guid.NewGuid().ToString("N"), timeline.ID, prevElementID, nextElementID, true, RecurringElement.SelectionOption.SelectRandomly, 1, false, 
                0, tasks[0].DefaultLength, false, false, true);

            // The element above takes the same selection defaults as a new main element, no
            // initial delay, a repeat interval equal to tasks[0].DefaultLength, and then false,
            // false, true, which by the parameter order used in
            // CreateRecurringElementFromTaskHolders are the separate-initial-delay,
            // pause-main-timeline and wait flags.
            List<TaskHolder> taskHolders = new List<TaskHolder>();
            foreach (Task task in tasks)
            {
                if (task != null)
                {
                    TaskHolder taskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), element.ID, task.ID, true, task.DefaultLength, task.IsStopwatch, task.IsConfirmationRequiredAfterLengthElapsed,
                        task.IsContinuedAfterLengthElapsed, task.IsNagDuringConfirmationEnabled, task.IsCustomNagIntervalEnabled, task.CustomNagInterval, task.LogTaskHistory);
                    taskHolder.SetTask(task);
                    taskHolders.Add(taskHolder);
                    element.AddTaskHolder(taskHolder);
                }
            }

            // Save to db.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                // Only the holders are written here; the element row is written by
                // AddRecurringElement once the event below is handled.
                taskHolderRepository.AddTaskHolders(taskHolders, profile.Name);
            }));

            // Let things know that we created a new element..
            eventAggregator.Publish(new NewRecurringElementCreatedEvent(element, timeline, profile, insertIndex));
        }

        /// <summary>
        /// Recurring counterpart of CreateTimelineElementFromTaskHolders: copies the holders into a
        /// new RecurringElement, saves the copies, publishes its creation and then requests
        /// deletion of every original.
        /// </summary>
        public void CreateRecurringElementFromTaskHolders(List<TaskHolder> taskHolders, Timeline timeline, Profile profile, int insertIndex)
        {
            #region Error Checks
            // If we do not have a profile, check the active profile.
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot create RecurringElement because there is no active profile! Timeline: " + timeline?.Name);
                }
                profile = ActiveProfile;
            }

            // If we don't have a timeline, check the profile's selected timeline!:
            if (timeline == null)
            {
                if (profile.TimelineManager.SelectedTimeline == null)
                {
                    throw new NullReferenceException("Cannot create RecurringElement, profile (" + profile.Name + ") does not have a selected timeline!");
                }
                timeline = profile.TimelineManager.SelectedTimeline;
            }

            // Make sure that the timeline we do have exists in the given profile.
            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("Cannot create RecurringElement, profile (" + profile.Name + ") does not contain timeline (" + timeline.ID + ", " + timeline.Name + ")");
            }

            // Make sure we have a task list.
            if (taskHolders == null || taskHolders.Count == 0)
            {
                throw new NullReferenceException("Cannot create empty RecurringElement, taskHolders list null!");
            }

            // Make sure that we have an appriate insert index (if not, default to at end of main timeline)
            if (insertIndex < 0 || insertIndex > timeline.RecurringElements.Count)
            {
                insertIndex = -1;
            }
            #endregion

            // Set element position references based on the index we want to insert it at. (defaults to zero if main elements is empty)
            string prevElementID = null;
            string nextElementID = null;
            if (timeline.RecurringElements.Count > 0)
            {
                if (insertIndex == -1 || insertIndex == timeline.RecurringElements.Count)
                {
                    prevElementID = timeline.RecurringElements[timeline.RecurringElements.Count - 1].ID;
                }
                else if (insertIndex == 0)
                {
                    nextElementID = timeline.RecurringElements[0].ID;
                }
                else
                {
                    prevElementID = timeline.RecurringElements[insertIndex - 1].ID;
                    nextElementID = timeline.RecurringElements[insertIndex].ID;
                }
            }


            // Create list of duplicates for task holders of old parent container. (we must do this to prevent our task holder references from getting confused when they are in two places at same time
            RecurringElement.SelectionOption selectionOption = RecurringElement.SelectionOption.SelectRandomly;
            int numRandomSelections = 1;
            bool allowSameTask = false;
            int initialDelay = 0;
            int repeatInterval = 0;
            bool isInitialDelayReal = false;
            bool shouldPauseMainTimeline = false;
            bool waitUntilTimeIntervalOrTaskConfirmed = true;

            // Timing is carried over only when a whole single-holder recurring element is moved:
            // one holder is given, and its parent is a RecurringElement holding just that holder.
            // Otherwise the new element gets no delay, a repeat interval of 0 and waits for the
            // interval or confirmation. Selection settings are reset to one random pick in both
            // cases.
            if (taskHolders[0].ParentContainer is RecurringElement && taskHolders.Count == 1 && taskHolders[0].ParentContainer.TaskHolders.Count == 1)
            {
                initialDelay = (taskHolders[0].ParentContainer as RecurringElement).InitialDelay;
                repeatInterval = (taskHolders[0].ParentContainer as RecurringElement).RepeatInterval;
                isInitialDelayReal = (taskHolders[0].ParentContainer as RecurringElement).IsInitialDelayDifferentThanRepeatInterval;
                shouldPauseMainTimeline = (taskHolders[0].ParentContainer as RecurringElement).IsPauseMainTimelineEnabled;
                waitUntilTimeIntervalOrTaskConfirmed = (taskHolders[0].ParentContainer as RecurringElement).IsWaitForTaskFinishEnabled;
            }

            RecurringElement duplicateContainer = new RecurringElement(Guid.NewGuid().ToString("N"), timeline.ID, prevElementID, nextElementID, true, selectionOption, numRandomSelections, allowSameTask,
                initialDelay, repeatInterval, isInitialDelayReal, shouldPauseMainTimeline, waitUntilTimeIntervalOrTaskConfirmed);
            List<TaskHolder> duplicateTaskHolders = new List<TaskHolder>();

            foreach (TaskHolder taskHolder in taskHolders)
            {
                if (taskHolder != null)
                {
                    TaskHolder duplicateTaskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), duplicateContainer.ID, taskHolder.Task.ID, taskHolder.IsEnabled,
                        taskHolder.Length, taskHolder.IsStopwatch, taskHolder.IsConfirmationRequiredAfterLengthElapsed,
                        taskHolder.IsContinuedAfterLengthElapsed, taskHolder.IsNagDuringConfirmationEnabled,
                        taskHolder.IsCustomNagIntervalEnabled, taskHolder.CustomNagInterval, taskHolder.LogTaskHistory);
                    duplicateTaskHolder.SetParentContainer(duplicateContainer);
                    duplicateTaskHolder.SetTask(taskHolder.Task);
                    duplicateTaskHolders.Add(duplicateTaskHolder);
                    duplicateContainer.AddTaskHolder(duplicateTaskHolder);
                }
            }

            // Save to db.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                taskHolderRepository.AddTaskHolders(duplicateTaskHolders, profile.Name);

            }));

            // Let things know that we created a new element..
            eventAggregator.Publish(new NewRecurringElementCreatedEvent(duplicateContainer, timeline, profile, insertIndex));

            // Lastly, let's delete the old task holders now that we have duplicated our unique objects..

            foreach (TaskHolder taskHolder in taskHolders)
            {
                // When the source was a single-holder recurring element, this request finds its
                // last holder and deletes that whole element, so the new element replaces it with
                // the same timing.
                eventAggregator.Publish(new RequestDeleteTaskHolderEvent(taskHolder, taskHolder.ParentContainer, timeline, profile));
            }
        }

        /// <summary>
        /// Recurring counterpart of AddTimelineElement: inserts into RecurringElements at
        /// insertIndex, updates the neighbours' links and writes the element with them in one call.
        /// </summary>
        public void AddRecurringElement(RecurringElement element, Timeline timeline, Profile profile, int insertIndex)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Tried to add Recurring Element to null timeline.");
            }

            if (element == null)
            {
                throw new NullReferenceException("Tried to add null Recurring Element.");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add Recurring Element to Timeline because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            List<RecurringElement> elementsToUpdate = new List<RecurringElement>();

            // Insert at specified index.
            if (timeline.RecurringElements.Count > 0)
            {
                // -1 or any index past the last element appends; 0 prepends; any other index
                // places the element between insertIndex - 1 and insertIndex.
                if (insertIndex == -1 || insertIndex > timeline.RecurringElements.Count - 1)
                {
                    // Update last for our next reference.
                    RecurringElement lastElement = timeline.RecurringElements[timeline.RecurringElements.Count - 1];
                    timeline.RecurringElements[timeline.RecurringElements.Count - 1].NextElementID = element.ID;
                    elementsToUpdate.Add(lastElement);

                    timeline.RecurringElements.Add(element);
                }
                else if (insertIndex == 0)
                {
                    // Update first for our prev reference.
                    RecurringElement firstElement = timeline.RecurringElements[0];
                    firstElement.PreviousElementID = element.ID;
                    elementsToUpdate.Add(firstElement);

                    timeline.RecurringElements.Insert(0, element);
                }
                else
                {
                    // Update element before and after this new one.
                    RecurringElement prevElement = timeline.RecurringElements[insertIndex - 1];
                    prevElement.NextElementID = element.ID;
                    elementsToUpdate.Add(prevElement);

                    RecurringElement nextElement = timeline.RecurringElements[insertIndex];
                    nextElement.PreviousElementID = element.ID;
                    elementsToUpdate.Add(nextElement);

                    timeline.RecurringElements.Insert(insertIndex, element);
                }
            }
            else
            {
                // Inserting into empty list, add normally.
                timeline.RecurringElements.Add(element);
            }

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                // The new recurring element and its changed neighbours are written together.
                recurringElementRepository.AddRecurringElement(element, elementsToUpdate, profile.Name);
            }));
        }

        /// <summary>
        /// Recurring counterpart of MoveTimelineElement, with the same drop-slot meaning of
        /// newIndex (0 to Count), the same early return for the element's own slot and the slot
        /// after it, and the same index adjustment after removal.
        /// </summary>
        public void MoveRecurringElement(RecurringElement recurringElement, Timeline timeline, int newIndex, Profile profile = null)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Timeline null.");
            }

            if (recurringElement == null)
            {
                throw new NullReferenceException("Tried to move null RecurringElement.");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot move RecurringElement because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            if (!timeline.RecurringElements.Contains(recurringElement))
            {
                throw new ArgumentException("This timeline: (" + timeline.Name + ", " + timeline.ID + ") does not contain this RecurringElement: (" + recurringElement.ID + ")");
            }

            if (newIndex < 0 || newIndex > timeline.RecurringElements.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("newIndex ({0}) is out of range of timeline ({1}, {2}) elements ({3})", newIndex, timeline.Name, timeline.ID, timeline.RecurringElements.Count));
            }

            // Store all elements affected for easy access below and to pass to repository to update in our db.
            List<RecurringElement> elementsToUpdate = new List<RecurringElement>();
            elementsToUpdate.Add(recurringElement);

            // Update relationship between elements before and after old position.
            int originalIndex = timeline.RecurringElements.IndexOf(recurringElement);
            // Dropping the element on its own place or right after it leaves the order as it is.
            if (newIndex == originalIndex || newIndex == originalIndex + 1)
            {
                // Returns before any link or list change, so nothing is written and no
                // RecurringElementMovedEvent is published.
                return;
            }
            RecurringElement prevElement = null;
            RecurringElement nextElement = null;
            if ((originalIndex - 1) >= 0)
            {
                prevElement = timeline.RecurringElements.ElementAt(originalIndex - 1);
                elementsToUpdate.Add(prevElement);
            }
            if ((originalIndex + 1) < timeline.RecurringElements.Count)
            {
                nextElement = timeline.RecurringElements.ElementAt(originalIndex + 1);
                elementsToUpdate.Add(nextElement);
            }
            if (prevElement != null)
            {
                if (nextElement != null)
                {
                    prevElement.NextElementID = nextElement.ID;
                }
                else
                {
                    prevElement.NextElementID = null;
                }
            }
            if (nextElement != null)
            {
                if (prevElement != null)
                {
                    nextElement.PreviousElementID = prevElement.ID;
                }
                else
                {
                    nextElement.PreviousElementID = null;
                }
            }


            // Update relationship for elements in timeline taking new place in list.
            RecurringElement afterElement = null;
            RecurringElement beforeElement = null;
            if ((newIndex - 1) >= 0)
            {
                afterElement = timeline.RecurringElements.ElementAt(newIndex - 1);
                afterElement.NextElementID = recurringElement.ID;
                recurringElement.PreviousElementID = afterElement.ID;
                if (!elementsToUpdate.Contains(afterElement))
                {
                    elementsToUpdate.Add(afterElement);
                }
            }
            else
            {
                recurringElement.PreviousElementID = null;
            }
            if (newIndex < timeline.RecurringElements.Count)
            {
                beforeElement = timeline.RecurringElements.ElementAt(newIndex);
                beforeElement.PreviousElementID = recurringElement.ID;
                recurringElement.NextElementID = beforeElement.ID;
                if (!elementsToUpdate.Contains(beforeElement))
                {
                    elementsToUpdate.Add(beforeElement);
                }
            }
            else
            {
                recurringElement.NextElementID = null;
            }

            // Remove at old index.
            timeline.RecurringElements.RemoveAt(originalIndex);

            // Insert at new index.
            int indexOfInserting = newIndex;
            // A target after the old position is decremented because RemoveAt shifted later
            // elements down; moving B at 1 of [A,B,C] to slot 3 links A and C, sets C.Next = B,
            // clears B.Next, and inserts at 2 to give [A,C,B].
            if (newIndex > originalIndex)
            {
                indexOfInserting--;
            }
            timeline.RecurringElements.Insert(indexOfInserting, recurringElement);

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                recurringElementRepository.UpdateRecurringElements(elementsToUpdate, profile.Name);
            }));

            // Inform any interested parties of move.
            eventAggregator.Publish(new RecurringElementMovedEvent(recurringElement, timeline, newIndex, profile));

        }

        /// <summary>
        /// Recurring counterpart of DeleteTimelineElement: relinks neighbours, removes the element
        /// from RecurringElements, and deletes its row with the neighbour updates and its task
        /// holders through TaskSystem.StartTask.
        /// </summary>
        public void DeleteRecurringElement(RecurringElement element, Timeline timeline, Profile profile = null)
        {

            if (timeline == null)
            {
                throw new NullReferenceException("Tried to delete RecurringElement from null timeline.");
            }

            if (element == null)
            {
                throw new NullReferenceException("Tried to delete null RecurringElement.");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot delete RecurringElement because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            int elementIndex = timeline.RecurringElements.IndexOf(element);
            if (elementIndex == -1)
            {
                throw new ArgumentException("RecurringElement (" + element.ID + ") was not found in given Timeline: (" + timeline.ID + ", " + timeline.Name + ")");
            }

            List<RecurringElement> elementsToUpdate = new List<RecurringElement>();

            // Update element prev/next pointers (if there is more than one element in timeline, we don't need to do this with only one element)
            if (timeline.RecurringElements.Count > 1)
            {
                // Index cases as for main elements: the first element clears the next one's Prev,
                // the last clears the previous one's Next, and a middle element joins both
                // neighbours.
                if (elementIndex == 0)
                {
                    RecurringElement afterElement = timeline.RecurringElements[1];
                    afterElement.PreviousElementID = null;
                    elementsToUpdate.Add(afterElement);
                }
                else if (elementIndex == timeline.RecurringElements.Count - 1)
                {
                    RecurringElement beforeElement = timeline.RecurringElements[elementIndex - 1];
                    beforeElement.NextElementID = null;
                    elementsToUpdate.Add(beforeElement);
                }
                else
                {
                    RecurringElement beforeElement = timeline.RecurringElements[elementIndex - 1];
                    RecurringElement afterElement = timeline.RecurringElements[elementIndex + 1];
                    beforeElement.NextElementID = afterElement.ID;
                    afterElement.PreviousElementID = beforeElement.ID;
                    elementsToUpdate.Add(beforeElement);
                    elementsToUpdate.Add(afterElement);
                }
            }

            // Remove from timeline
            timeline.RecurringElements.Remove(element);

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task  
            {
                recurringElementRepository.DeleteRecurringElement(element, elementsToUpdate, profile.Name);
                taskHolderRepository.DeleteTaskHolders(element.TaskHolders, profile.Name);
            }));
        }

        /// <summary>
        /// Saves one changed recurring element after the same checks as UpdateTimelineElement; a
        /// null timeline falls back to SelectedTimeline.
        /// </summary>
        public void UpdateRecurringElement(RecurringElement recurringElement, Timeline timeline, Profile profile)
        {
            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot update RecurringElement because there is no active profile! Timeline: " + timeline?.Name);
                }
                profile = ActiveProfile;
            }

            if (timeline == null)
            {
                timeline = profile.TimelineManager.SelectedTimeline;
                if (timeline == null)
                {
                    throw new NullReferenceException("Trying to update RecurringElement in null Timeline.");
                }
            }

            if (recurringElement == null)
            {
                throw new NullReferenceException("Tried to update null RecurringElement.");
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            if (!timeline.RecurringElements.Contains(recurringElement))
            {
                throw new ArgumentException("This timeline: (" + timeline.Name + ", " + timeline.ID + ") does not contain this element: (" + recurringElement.ID + ")");
            }

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task  
            {
                recurringElementRepository.UpdateRecurringElements(new List<RecurringElement>() { recurringElement }, profile.Name);
            }));
        }

        /// <summary>
        /// Decides how a holder removal is carried out and publishes the matching event instead of
        /// changing anything itself. When the holder is its container's last one, the whole
        /// container is deleted through DeleteTimelineElementEvent or DeleteRecurringElementEvent;
        /// otherwise DeleteTaskHolderEvent removes just the holder.
        /// </summary>
        public void RequestDeleteTaskHolder(TaskHolder taskHolder, ITaskHolderContainer parentContainer, Timeline timeline, Profile profile = null)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Tried to delete task holder in null timeline. Function: (RequestDeleteTaskHolder)");
            }

            if (parentContainer == null)
            {
                throw new NullReferenceException("Tried to delete task holder in null container. Function: (RequestDeleteTaskHolder)");
            }

            if (taskHolder == null)
            {
                throw new NullReferenceException("Tried to delete null task holder. Function: (RequestDeleteTaskHolder)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot delete TaskHolder because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            // The container must be one of this timeline's main or recurring elements.
            if (!timeline.MainElements.Contains(parentContainer) && !timeline.RecurringElements.Contains(parentContainer))
            {
                throw new ArgumentException("ITaskHolderContainer (" + parentContainer.ID + ") was not found in given Timeline: (" + timeline.ID + ", " + timeline.Name + ")");
            }

            if (!parentContainer.TaskHolders.Contains(taskHolder))
            {
                throw new ArgumentException("TaskHolder (" + taskHolder.ID + ") was not found in given ITaskHolderContainer: (" + parentContainer.ID + ")");
            }


            // If this is the last task holder in container, notify that we should delete this container instead of just this single task holder.
            if (parentContainer.TaskHolders.Count == 1)
            {
                // A one-holder container that is neither a TimelineElement nor a RecurringElement
                // gets no event.
                TimelineElement te = (parentContainer as TimelineElement);
                if (te != null)
                {
                    eventAggregator.Publish(new DeleteTimelineElementEvent(te, timeline, profile));
                    return;
                }
                RecurringElement re = (parentContainer as RecurringElement);
                if (re != null)
                {
                    eventAggregator.Publish(new DeleteRecurringElementEvent(re, timeline, profile));
                    return;
                }
            }
            else
            {
                eventAggregator.Publish(new DeleteTaskHolderEvent(taskHolder, parentContainer, timeline, profile));
            }
        }

        /// <summary>
        /// Adds holders that already carry their parent's ID to the container in memory, then saves
        /// them; used by MoveTaskHolders through NewTaskHoldersCreatedEvent.
        /// </summary>
        public void AddTaskHolders(List<TaskHolder> taskHolders, ITaskHolderContainer parentContainer, Timeline timeline, Profile profile = null)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Tried to add task holder in null timeline. Function: (AddTaskHolders)");
            }

            if (parentContainer == null)
            {
                throw new NullReferenceException("Tried to add task holder in null ITaskHolderContainer. Function: (AddTaskHolders)");
            }

            if (taskHolders == null)
            {
                throw new NullReferenceException("Tried to add null task holders. Function: (AddTaskHolders)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add TaskHolder because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            if (!timeline.MainElements.Contains(parentContainer) && !timeline.RecurringElements.Contains(parentContainer))
            {
                throw new ArgumentException("ITaskHolderContainer (" + parentContainer.ID + ") was not found in given Timeline: (" + timeline.ID + ", " + timeline.Name + ")");
            }

            foreach (TaskHolder taskHolder in taskHolders)
            {
                // Each holder joins the container in list order; the same list is then written in
                // one call.
                parentContainer.AddTaskHolder(taskHolder);
            }

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task  
            {
                taskHolderRepository.AddTaskHolders(taskHolders, profile.Name);
            }));
        }

        /// <summary>
        /// Removes one holder from a container that keeps at least one more; removal of the last
        /// holder is routed to element deletion by RequestDeleteTaskHolder. When exactly one holder
        /// remains, the container gets single-task settings and a changed event is published, which
        /// comes back to UpdateTimelineElement or UpdateRecurringElement to save it.
        /// </summary>
        public void DeleteTaskHolder(TaskHolder taskHolder, ITaskHolderContainer parentContainer, Timeline timeline, Profile profile = null)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Tried to delete task holder in null timeline. Function: (DeleteTaskHolder)");
            }

            if (parentContainer == null)
            {
                throw new NullReferenceException("Tried to delete task holder in null ITaskHolderContainer. Function: (DeleteTaskHolder)");
            }

            if (taskHolder == null)
            {
                throw new NullReferenceException("Tried to delete null task holder. Function: (DeleteTaskHolder)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot delete TaskHolder because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            if (!timeline.MainElements.Contains(parentContainer) && !timeline.RecurringElements.Contains(parentContainer))
            {
                throw new ArgumentException("ITaskHolderContainer (" + parentContainer.ID + ") was not found in given Timeline: (" + timeline.ID + ", " + timeline.Name + ")");
            }

            if (!parentContainer.TaskHolders.Contains(taskHolder))
            {
                throw new ArgumentException("TaskHolder (" + taskHolder.ID + ") was not found in given ITaskHolderContainer: (" + parentContainer.ID + ")");
            }

            // Remove from timeline.
            parentContainer.TaskHolders.Remove(taskHolder);

            // If parent container only has 1 task left, we want to set the selection option and num random selections so that it acts in single task mode.
            if(parentContainer.TaskHolders.Count == 1)
            {
                // Example: a container with three holders and two random selections drops to two
                // holders with nothing else changed; dropping to one sets one random selection,
                // random mode and no repeats.
                TimelineElement te = (parentContainer as TimelineElement);
                if (te != null)
                {
                    te.NumberOfRandomSelections = 1;
                    te.SelectionBehavior = TimelineElement.SelectionOption.SelectRandomly;
                    te.AllowSameTaskToBeSelectedMultipleTimes = false;
                    eventAggregator.Publish(new TimelineElementChangedEvent(te, timeline, profile));
                }
                else
                {
                    RecurringElement re = (parentContainer as RecurringElement);
                    if (re != null)
                    {
                        re.NumberOfRandomSelections = 1;
                        re.SelectionBehavior = RecurringElement.SelectionOption.SelectRandomly;
                        re.AllowSameTaskToBeSelectedMultipleTimes = false;
                        eventAggregator.Publish(new RecurringElementChangedEvent(re, timeline, profile));
                    }
                }
            }

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task 
            {
                // The holder row is deleted after the container change has been published.
                taskHolderRepository.DeleteTaskHolder(taskHolder, profile.Name);
            }));
        }

        /// <summary>
        /// Moves holders into parentContainer by copying: each copy gets a new ID,
        /// parentContainer's ID and the original's settings and task. NewTaskHoldersCreatedEvent
        /// brings the copies to AddTaskHolders, which adds and saves them, and a
        /// RequestDeleteTaskHolderEvent per original removes the originals, deleting a source
        /// container once its last holder goes.
        /// </summary>
        public void MoveTaskHolders(List<TaskHolder> taskHolders, ITaskHolderContainer parentContainer, Timeline timeline, Profile profile)
        {
            if (timeline == null)
            {
                throw new NullReferenceException("Tried to add task holder in null timeline.");
            }

            if (parentContainer == null)
            {
                throw new NullReferenceException("Tried to add task holder in null ITaskHolderContainer.");
            }

            if (taskHolders == null)
            {
                throw new NullReferenceException("Tried to add null task holders.");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot add TaskHolder because there is no active profile! Timeline: " + timeline.Name);
                }
                profile = ActiveProfile;
            }

            if (!profile.TimelineManager.Timelines.Contains(timeline))
            {
                throw new ArgumentException("This profile: (" + profile.Name + ") does not contain this timeline: (" + timeline.Name + ")");
            }

            // The target container must belong to this timeline; the originals' own containers are
            // not checked here.
            if (!timeline.MainElements.Contains(parentContainer) && !timeline.RecurringElements.Contains(parentContainer))
            {
                throw new ArgumentException("ITaskHolderContainer (" + parentContainer.ID + ") was not found in given Timeline: (" + timeline.ID + ", " + timeline.Name + ")");
            }

            // Create list of duplicates from old parent container. (we do this to prevent confusion of task holder graphical view items when the exist in two places at the same time)
            List<TaskHolder> duplicateTaskHolders = new List<TaskHolder>();
            foreach (TaskHolder taskHolder in taskHolders)
            {
                if (taskHolder != null)
                {
                    TaskHolder duplicateTaskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), parentContainer.ID, taskHolder.Task.ID, taskHolder.IsEnabled,
                        taskHolder.Length, taskHolder.IsStopwatch, taskHolder.IsConfirmationRequiredAfterLengthElapsed,
                        taskHolder.IsContinuedAfterLengthElapsed, taskHolder.IsNagDuringConfirmationEnabled,
                        taskHolder.IsCustomNagIntervalEnabled, taskHolder.CustomNagInterval, taskHolder.LogTaskHistory);
                    // SetParentContainer is not called on the copies; only the parent ID is set,
                    // and the container takes the copies through AddTaskHolders.
                    duplicateTaskHolder.SetTask(taskHolder.Task);
                    duplicateTaskHolders.Add(duplicateTaskHolder);
                }
            }

            // The copies are published before the delete requests, so when handled in that order a
            // target that is also the source holds both sets at once and is not emptied and
            // deleted.
            eventAggregator.Publish(new NewTaskHoldersCreatedEvent(duplicateTaskHolders, parentContainer, timeline, profile));

            foreach (TaskHolder taskHolder in taskHolders)
            {
                eventAggregator.Publish(new RequestDeleteTaskHolderEvent(taskHolder, taskHolder.ParentContainer, timeline, profile));
            }
        }

        /// <summary>
        /// Saves the given holders through TaskSystem.StartTask with no membership checks; the
        /// holders are saved as they are.
        /// </summary>
        public void UpdateTaskHolders(List<TaskHolder> taskHolders, Profile profile = null)
        {
            if(taskHolders == null)
            {
                throw new NullReferenceException("Tried to add null task holders. Function: (UpdateTaskHolders)");
            }

            if (profile == null)
            {
                if (ActiveProfile == null)
                {
                    throw new NullReferenceException("Cannot update TaskHolder because there is no active profile! taskHolders: " + taskHolders.ToString());
                }
                profile = ActiveProfile;
            }

            // Save in db.
            TaskSystem.StartTask(new Action(() => // Task  
            {
                taskHolderRepository.UpdateTaskHolders(taskHolders, profile.Name);
            }));
        }


        /// <summary>
        /// The handlers below forward each message to the matching method; those that pass no
        /// profile, like this one, act on ActiveProfile.
        /// </summary>
        public void Handle(DeleteTaskEvent message)
        {
            DeleteTask(message.task);
        }

        /// <summary>
        /// AddTask throws when there is no active profile, unlike DeleteTask above, which returns
        /// without throwing.
        /// </summary>
        public void Handle(NewTaskCreatedEvent message)
        {
            AddTask(message.task);
        }

        /// <summary>
        /// Category messages carry no profile, so each category handler acts on ActiveProfile.
        /// </summary>
        public void Handle(NewTaskCategoryCreatedEvent message)
        {
            AddTaskCategory(message.category);
        }

        public void Handle(CategoryChangedEvent message)
        {
            UpdateCategory(message.category);
        }

        /// <summary>
        /// Both parents come from the message and may be null; a null new parent makes the category
        /// top-level.
        /// </summary>
        public void Handle(CategoryMoveEvent message)
        {
            MoveTaskCategory(message.category, message.previousParent, message.newParent);
        }

        public void Handle(TaskChangedEvent message)
        {
            UpdateTask(message.task);
        }

        /// <summary>
        /// A null newParent in the message makes MoveTask throw.
        /// </summary>
        public void Handle(TaskMoveEvent message)
        {
            MoveTask(message.task, message.previousParent, message.newParent);
        }

        /// <summary>
        /// Also reached through ChangeSelectedTimeline, which publishes this event itself.
        /// </summary>
        public void Handle(ProfileSettingsChangedEvent message)
        {
            UpdateProfileSettings(message.profile);
        }

        /// <summary>
        /// Removes the profile from Profiles and the repository; ActiveProfile is not changed here.
        /// </summary>
        public void Handle(DeleteProfileEvent message)
        {
            DeleteProfile(message.profile);
        }

        /// <summary>
        /// Renames in the repository first; memory and global settings are changed only if that
        /// call returns true.
        /// </summary>
        public void Handle(ProfileRequestRenameEvent message)
        {
            if (profileRepository.RenameProfile(message.previousName, message.newName))
            {
                // Exact, case-sensitive name match, unlike the check in CreateProfile; if no
                // loaded profile matches, no ProfileRenamedEvent is published but the settings
                // check below still runs.
                Profile profileToRename = Profiles.FirstOrDefault(x => x.Name == message.previousName);
                if(profileToRename != null)
                {
                    profileToRename.Name = message.newName;
                    eventAggregator.Publish(new ProfileRenamedEvent(message.previousName, message.newName));
                }

                // Check if our old profile name is in our global settings as the ProfileToOpenOnStart and update if so.
                GlobalSettings globalSettings = globalSettingsManager.Settings;
                // Keeps the start-up profile setting pointing at the renamed profile.
                if (globalSettings.ProfileToOpenOnStart == message.previousName)
                {
                    globalSettings.ProfileToOpenOnStart = message.newName;
                    eventAggregator.Publish(new GlobalSettingsChangedEvent());
                }
            }
        }

        public void Handle(DeleteCategoryEvent message)
        {
            DeleteCategory(message.category);
        }

        /// <summary>
        /// Stores timelines announced by CreateUntitledTimeline and any other publisher.
        /// </summary>
        public void Handle(NewTimelineCreatedEvent message)
        {
            AddTimeline(message.timeline, message.profile);
        }

        /// <summary>
        /// Deleting the last timeline ends with a new untitled one being created.
        /// </summary>
        public void Handle(DeleteTimelineEvent message)
        {
            DeleteTimeline(message.timeline, message.profile);
        }

        public void Handle(TimelineOptionsChangedEvent message)
        {
            UpdateTimeline(message.timeline, message.profile);
        }

        /// <summary>
        /// Name and option changes both just save the timeline row.
        /// </summary>
        public void Handle(TimelineNameChangedEvent message)
        {
            UpdateTimeline(message.timeline, message.profile);
        }

        /// <summary>
        /// A null timeline in the message clears the selection.
        /// </summary>
        public void Handle(RequestSelectedTimelineChangeEvent message)
        {
            ChangeSelectedTimeline(message.timeline, message.profile);
        }

        /// <summary>
        /// First step of the element-creation chain; the next step is the
        /// NewTimelineElementCreatedEvent handler below.
        /// </summary>
        public void Handle(RequestCreateTimelineElementEvent message)
        {
            CreateTimelineElement(message.tasks, message.timeline, message.profile, message.insertIndex);
        }

        /// <summary>
        /// Second step; CreateTimelineElement and CreateTimelineElementFromTaskHolders both end up
        /// here.
        /// </summary>
        public void Handle(NewTimelineElementCreatedEvent message)
        {
            AddTimelineElement(message.timelineElement, message.timeline, message.profile, message.insertIndex);
        }

        public void Handle(DeleteTimelineElementEvent message)
        {
            DeleteTimelineElement(message.timelineElement, message.timeline, message.profile);
        }

        /// <summary>
        /// Holder removals from outside and from the copy-then-delete moves both enter here.
        /// </summary>
        public void Handle(RequestDeleteTaskHolderEvent message)
        {
            RequestDeleteTaskHolder(message.taskHolder, message.parentContainer, message.timeline, message.profile);
        }

        /// <summary>
        /// Reached for a container that keeps other holders, since RequestDeleteTaskHolder turns
        /// the last-holder case into an element deletion.
        /// </summary>
        public void Handle(DeleteTaskHolderEvent message)
        {
            DeleteTaskHolder(message.taskHolder, message.parentContainer, message.timeline, message.profile);
        }

        /// <summary>
        /// Receives the copies published by MoveTaskHolders.
        /// </summary>
        public void Handle(NewTaskHoldersCreatedEvent message)
        {
            AddTaskHolders(message.taskHolders, message.parentContainer, message.timeline, message.profile);
        }

        public void Handle(MoveTimelineElementEvent message)
        {
            MoveTimelineElement(message.timelineElement, message.timeline, message.newIndex, message.profile);
        }

        public void Handle(RequestCreateTimelineElementFromTaskHoldersEvent message)
        {
            CreateTimelineElementFromTaskHolders(message.taskHolders, message.timeline, message.profile, message.insertIndex);
        }

        public void Handle(MoveTaskHoldersEvent message)
        {
            MoveTaskHolders(message.taskHolders, message.parentContainer, message.timeline, message.profile);
        }

        /// <summary>
        /// Saves holders changed elsewhere, with no membership checks.
        /// </summary>
        public void Handle(TaskHoldersChangedEvent message)
        {
            UpdateTaskHolders(message.taskHolders, message.profile);
        }

        /// <summary>
        /// Also the save step for main elements switched to single-task settings by
        /// DeleteTaskHolder.
        /// </summary>
        public void Handle(TimelineElementChangedEvent message)
        {
            UpdateTimelineElement(message.timelineElement, message.timeline, message.profile);
        }

        // Recurring elements

        public void Handle(RequestCreateRecurringElementEvent message)
        {
            // The recurring handlers mirror the main-element ones for request, creation, move,
            // change and delete.
            CreateRecurringElement(message.tasks, message.timeline, message.profile, message.insertIndex);
        }

        public void Handle(RequestCreateRecurringElementFromTaskHoldersEvent message)
        {
            CreateRecurringElementFromTaskHolders(message.taskHolders, message.timeline, message.profile, message.insertIndex);
        }

        /// <summary>
        /// Second step for both recurring creation paths.
        /// </summary>
        public void Handle(NewRecurringElementCreatedEvent message)
        {
            AddRecurringElement(message.recurringElement, message.timeline, message.profile, message.insertIndex);
        }

        public void Handle(MoveRecurringElementEvent message)
        {
            MoveRecurringElement(message.recurringElement, message.timeline, message.newIndex, message.profile);
        }

        public void Handle(RecurringElementChangedEvent message)
        {
            // Also the save step for recurring elements switched to single-task settings by
            // DeleteTaskHolder.
            UpdateRecurringElement(message.recurringElement, message.timeline, message.profile);
        }

        public void Handle(DeleteRecurringElementEvent message)
        {
            // Also reached from RequestDeleteTaskHolder when a recurring element's last holder is
            // removed.
            DeleteRecurringElement(message.recurringElement, message.timeline, message.profile);
        }
    }
}
