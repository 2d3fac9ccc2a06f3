/*
 * Drives the program's profile data jobs end to end: each test publishes, through ProfileDataApp,
 * the same messages the view models publish, or calls a repository or dialog directly, and then
 * checks both the in-memory objects and what a fresh ProfileDataApp.Start() reads back from the
 * files. The helpers build tasks and task holders the way the dialogs and sections do, and turn a
 * timeline into sorted text so that two loads can be compared field by field. Every profile gets a
 * unique name from NewName, so tests that share one data folder never see each other's profiles.
 * The xUnit "AppData" collection keeps these tests from running in parallel with the others in
 * that collection. ProfileDataApp.Do waits for the background writes after each message, so every
 * reload sees the finished state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorroRa.DataAccess;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Models.History;
using NorroRa.Pages;
using NorroRa.Utilities;
using Xunit;

namespace NorroRa.Tests
{
    // The profile data jobs as the view models publish them to ProfileManager; every result is read back by a new start
    // of the program from the files. Deleting a profile is left out: it goes through the Recycle Bin API, which throws
    // PlatformNotSupportedException off Windows.
    [Collection("AppData")]
    public class ProfileDataTests
    {
        // As TaskSectionDialogManager.ShowTaskCreationDialog builds a task.
        private static Task NewTask(string categoryID, string name, int defaultLength)
        {
            // Gets a fresh ID on every call. A null categoryID puts the task in the root category,
            // which the creation test expects to load with a null ID. The remaining flags and the
            // zero nag interval are the dialog's defaults, passed by position.
            return new Task(ProfileDataApp.NewId(), categoryID, name, defaultLength, false, false, true, false, false, 0, true);
        }

        // As the timeline and recurring sections build a task holder for a task label dropped on an element.
        private static TaskHolder NewHolder(ITaskHolderContainer container, Task task)
        {
            // Copies each of the task's options into the holder, with Length taken from
            // DefaultLength, so a new holder starts with its task's defaults and its own fresh ID.
            TaskHolder holder = new TaskHolder(ProfileDataApp.NewId(), container.ID, task.ID, true, task.DefaultLength, task.IsStopwatch,
                task.IsConfirmationRequiredAfterLengthElapsed, task.IsContinuedAfterLengthElapsed, task.IsNagDuringConfirmationEnabled,
                task.IsCustomNagIntervalEnabled, task.CustomNagInterval, task.LogTaskHistory);
            // TaskNames and Describe read h.Task, and the move and delete handlers reach the
            // holder's element through it, so both links are set before the holder is published.
            holder.SetTask(task);
            holder.SetParentContainer(container);
            return holder;
        }

        /// <summary>
        /// Sorting makes the comparison ignore the order of holders inside an element. A holder
        /// whose Task is null yields a null name, which OrderBy places first.
        /// </summary>
        private static string[] TaskNames(ITaskHolderContainer container)
        {
            return container.TaskHolders.Select(h => h.Task?.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// The request events take a List&lt;Task&gt;, so this turns a params list into one. Two or
        /// more tasks stand for a dropped category and give a single element with one holder per
        /// task.
        /// </summary>
        private static List<Task> Tasks(params Task[] tasks)
        {
            return tasks.ToList();
        }

        // A new open profile with tasks at the root and its untitled timeline selected, as the timeline section selects it.
        private static ProfileDataApp StartWithTasks(string prefix, out Profile profile, out Timeline timeline, out Task[] tasks, params string[] names)
        {
            // Each Do waits for its write, so all tasks are on disk before the timeline is
            // selected.
            ProfileDataApp app = ProfileDataApp.StartWithNewProfile(prefix, out profile);
            tasks = names.Select(n => NewTask(null, n, 60)).ToArray();
            foreach (Task task in tasks)
            {
                app.Do(new NewTaskCreatedEvent(task));
            }
            // A new profile holds exactly one timeline, the untitled one, so Single succeeds here
            // and fails loudly if that changes.
            timeline = profile.TimelineManager.Timelines.Single();
            app.Do(new RequestSelectedTimelineChangeEvent(timeline, profile));
            return app;
        }

        private static Timeline Reloaded(Profile profile, Timeline timeline)
        {
            // A whole new program start that reads from the files. The timeline is found by ID
            // because names may repeat, and Single throws if the timeline was not saved.
            return ProfileDataApp.Start().Profile(profile.Name).TimelineManager.Timelines.Single(t => t.ID == timeline.ID);
        }

        private static string Describe(TaskHolder h)
        {
            // Joins the ID, the task name and every option, so a change lost in any one field
            // shows up as a differing string in the assertion message.
            return string.Join(" ", h.ID, h.Task?.Name, h.IsEnabled, h.Length, h.IsStopwatch, h.IsConfirmationRequiredAfterLengthElapsed,
                h.IsContinuedAfterLengthElapsed, h.IsNagDuringConfirmationEnabled, h.IsCustomNagIntervalEnabled, h.CustomNagInterval, h.LogTaskHistory);
        }

        private static string Holders(ITaskHolderContainer container)
        {
            // An ordinal sort makes the result independent of holder order within an element and
            // of the current culture.
            return string.Join(" | ", container.TaskHolders.Select(Describe).OrderBy(d => d, StringComparer.Ordinal));
        }

        // The elements of a timeline in order, with their options and task holders.
        private static string[] Describe(Timeline timeline)
        {
            // Main elements come first, then recurring ones, each in list order, so element order
            // is compared while holder order is not. The "main" and "recurring" prefixes keep an
            // element from matching one of the other kind.
            return timeline.MainElements
                .Select(e => string.Join(" ", "main", e.ID, e.IsEnabled, e.SelectionBehavior, e.NumberOfRandomSelections,
                    e.AllowSameTaskToBeSelectedMultipleTimes, Holders(e)))
                .Concat(timeline.RecurringElements
                    .Select(e => string.Join(" ", "recurring", e.ID, e.IsEnabled, e.SelectionBehavior, e.NumberOfRandomSelections,
                        e.AllowSameTaskToBeSelectedMultipleTimes, e.InitialDelay, e.RepeatInterval, e.IsInitialDelayDifferentThanRepeatInterval,
                        e.IsPauseMainTimelineEnabled, e.IsWaitForTaskFinishEnabled, Holders(e))))
                .ToArray();
        }

        // A new start reads the timeline back as the program holds it now.
        private static void AssertKept(Profile profile, Timeline timeline)
        {
            // Assert.Equal on two arrays compares them element by element, so a missing, extra or
            // reordered element fails the test.
            Assert.Equal(Describe(timeline), Describe(Reloaded(profile, timeline)));
        }

        // One user action, then a new start reads the timeline back as the program holds it now.
        private static Action<object> DoAndAssertKept(ProfileDataApp app, Profile profile, Timeline timeline)
        {
            // Each step restarts the program from the files and compares, so a failure points at
            // the exact message whose change was not written.
            return message =>
            {
                app.Do(message);
                AssertKept(profile, timeline);
            };
        }

        private static string[] BackupsOf(string profileName)
        {
            // Automatic backups go under ProfilesDirectoryPath in Backup/AutoBackup. The pattern
            // keeps only files named after this profile, followed by an underscore, with the
            // profile extension. A missing folder counts as no backups.
            string folder = Path.Combine(ProfileRepository.ProfilesDirectoryPath, "Backup", "AutoBackup");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, profileName + "_*" + ProfileRepository.ProfileFileExtension) : new string[0];
        }

        [Fact]
        public void ACreatedProfileIsStoredWithItsInfoRootCategoryAndUntitledTimeline()
        {
            // CreateProfile is called directly, with no message, and returns the new profile,
            // which the in-memory list already holds.
            ProfileDataApp app = ProfileDataApp.Start();
            string name = ProfileDataApp.NewName("Create");
            Profile created = app.ProfileManager.CreateProfile(name);
            Assert.Contains(created, app.ProfileManager.Profiles);

            // A second start reads the file, so everything asserted below comes from disk.
            Profile loaded = ProfileDataApp.Start().Profile(name);
            Assert.Equal(ProfileInfo.NorroraProfileVersion, loaded.Info.ProfileVersion);
            Assert.Equal(ProfileInfo.NorroraLowestCompatibleProfileVersion, loaded.Info.LowestCompatibleProfileVersion);
            // Exactly one category, the root one with a null ID, and exactly one timeline come
            // with a new profile.
            Assert.Null(Assert.Single(loaded.TaskManager.TaskCategories).ID);
            Assert.Equal("Untitled Timeline", Assert.Single(loaded.TimelineManager.Timelines).Name);
        }

        [Fact]
        public void AFavouredProfileStaysFavoured()
        {
            ProfileDataApp app = ProfileDataApp.StartWithNewProfile("Favourite", out Profile profile);

            // ProfileViewModel.ToggleFavorite
            profile.Settings.IsFavorited = true;
            // The setting is changed on the object first; the event names which setting changed so
            // the handler can write it.
            app.Do(new ProfileSettingsChangedEvent(profile, ProfileSetting.IsFavorited));

            Assert.True(ProfileDataApp.Start().Profile(profile.Name).Settings.IsFavorited);
        }

        [Fact]
        public void CategoriesAndTasksCreatedEditedMovedAndDeletedAreKept()
        {
            ProfileDataApp app = ProfileDataApp.StartWithNewProfile("Tasks", out Profile profile);
            TaskCategory work = new TaskCategory(ProfileDataApp.NewId(), null, "Work");
            TaskCategory home = new TaskCategory(ProfileDataApp.NewId(), null, "Home");
            TaskCategory old = new TaskCategory(ProfileDataApp.NewId(), null, "Old");
            // Meetings is created under Work, so its later move and Work's rename test a nested
            // category.
            TaskCategory meetings = new TaskCategory(ProfileDataApp.NewId(), work.ID, "Meetings");
            foreach (TaskCategory category in new[] { work, home, old, meetings })
            {
                app.Do(new NewTaskCategoryCreatedEvent(category));
            }
            Task mail = NewTask(work.ID, "Mail", 300);
            Task call = NewTask(work.ID, "Call", 60);
            Task loose = NewTask(null, "Loose", 10);
            Task temp = NewTask(home.ID, "Temp", 10);
            foreach (Task task in new[] { mail, call, loose, temp })
            {
                app.Do(new NewTaskCreatedEvent(task));
            }

            // TaskSectionDialogManager.ShowEditTaskDialog: another task's name is refused, a changed length alone is not
            TaskCreationDialogViewModel editDialog = app.Get<ITaskCreationDialogFactory>().CreateTaskCreationDialog();
            // The dialog is loaded with Call. A new hour count alone leaves it confirmable.
            editDialog.EditTask(call);
            editDialog.Hours = "2";
            Assert.True(editDialog.CanConfirmCreateTask);
            // "mail" differs from the existing "Mail" only in case and is still refused, so the
            // name check ignores case.
            editDialog.Name = "mail";
            Assert.False(editDialog.CanConfirmCreateTask);
            // TaskSectionDialogManager.ShowEditCategoryDialog: a name in use shows its message until another parent makes it confirmable
            TaskCategoryCreationDialogViewModel categoryDialog = app.Get<ITaskCategoryCreationDialogFactory>().CreateTaskCategoryCreationDialogViewModel();
            // Meetings sits under Work while the name "Home" belongs to a root category; the test
            // expects the message anyway. The dialog is never confirmed, so Meetings keeps its
            // name.
            categoryDialog.EditCategory(meetings);
            categoryDialog.Name = "Home";
            Assert.True(categoryDialog.ShowInvalidCategoryNameMessage);
            List<string> changed = new List<string>();
            // Recording PropertyChanged proves the view is told to refresh the message, not only
            // that the getter's value changes.
            categoryDialog.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            categoryDialog.SelectedCategory = categoryDialog.Categories.Single(c => c.ID == home.ID);
            Assert.Contains(nameof(categoryDialog.ShowInvalidCategoryNameMessage), changed);
            Assert.False(categoryDialog.ShowInvalidCategoryNameMessage);

            // TaskSectionDialogManager: a task edited in its category, a task given another category
            mail.Name = "Email";
            mail.DefaultLength = 900;
            mail.IsStopwatch = true;
            mail.IsCustomNagIntervalEnabled = true;
            mail.CustomNagInterval = 45;
            mail.LogTaskHistory = false;
            // Only the changed object is sent; the handler has to write every edited field, which
            // the tuple assertion below checks.
            app.Do(new TaskChangedEvent(mail));
            // The arguments are the task, the category it leaves and the category it joins; Call
            // ends up as Home's only task.
            app.Do(new TaskMoveEvent(call, work, home));
            // a category renamed in its dialog and collapsed in the tree (TaskCategoryLabelViewModel), another moved under another parent
            work.Name = "Job";
            work.IsExpanded = false;
            app.Do(new CategoryChangedEvent(work));
            // Meetings goes from Work to Home, which the ChildCategories check below confirms
            // after the reload.
            app.Do(new CategoryMoveEvent(meetings, work, home));
            app.Do(new DeleteTaskEvent(temp));
            // Old has no tasks or child categories, so this deletes only the category itself.
            app.Do(new DeleteCategoryEvent(old));

            TaskManager loaded = ProfileDataApp.Start().Profile(profile.Name).TaskManager;
            // Four categories remain: Home, Job (Work renamed), Meetings and the root one, which
            // loads with the name Uncategorized. Old is gone.
            Assert.Equal(new[] { "Home", "Job", "Meetings", "Uncategorized" }, loaded.TaskCategories.Select(c => c.Name).OrderBy(n => n));
            TaskCategory loadedWork = loaded.TaskCategories.Single(c => c.ID == work.ID);
            TaskCategory loadedHome = loaded.TaskCategories.Single(c => c.ID == home.ID);
            // Only the name and the expansion flag changed, so Work stays at the root.
            Assert.Null(loadedWork.ParentID);
            Assert.False(loadedWork.IsExpanded);
            Assert.Equal(meetings.ID, Assert.Single(loadedHome.ChildCategories).ID);
            // Work holds Mail alone because Call moved to Home.
            Task loadedMail = Assert.Single(loadedWork.Tasks);
            Assert.Equal(("Email", 900, true, true, 45, false), (loadedMail.Name, loadedMail.DefaultLength, loadedMail.IsStopwatch,
                loadedMail.IsCustomNagIntervalEnabled, loadedMail.CustomNagInterval, loadedMail.LogTaskHistory));
            Assert.Equal("Call", Assert.Single(loadedHome.Tasks).Name);
            Assert.Equal("Loose", Assert.Single(loaded.TaskCategories.Single(c => c.ID == null).Tasks).Name);
            // Email, Call and Loose remain; Temp was deleted.
            Assert.Equal(3, loaded.Tasks.Count);
        }

        [Fact]
        public void ATimelineCreatedRenamedGivenOptionsAndSelectedIsKeptAndADeletedOneIsGone()
        {
            ProfileDataApp app = ProfileDataApp.StartWithNewProfile("Timeline", out Profile profile);
            // Captured before the new timelines so it can be deleted last.
            Timeline untitled = Assert.Single(profile.TimelineManager.Timelines);

            // TimelineSectionViewModel: create and rename one timeline, give another the repeat and default nag interval options,
            // select it, delete the untitled one
            Timeline daily = new Timeline(ProfileDataApp.NewId(), "Daily");
            Timeline weekly = new Timeline(ProfileDataApp.NewId(), "Weekly");
            app.Do(new NewTimelineCreatedEvent(daily));
            app.Do(new NewTimelineCreatedEvent(weekly));
            daily.Name = "Daily routine";
            // The name change has its own event, separate from the options event used below.
            app.Do(new TimelineNameChangedEvent(daily));
            weekly.RepeatTimelineOnComplete = true;
            // Each option change is published on its own, so the second write must keep the first
            // option as well.
            app.Do(new TimelineOptionsChangedEvent(weekly, profile));
            weekly.DefaultNagInterval = 90;
            app.Do(new TimelineOptionsChangedEvent(weekly, profile));
            app.Do(new RequestSelectedTimelineChangeEvent(weekly, profile));
            // The untitled timeline is deleted after Weekly is selected, so the selection does not
            // point at a deleted timeline.
            app.Do(new DeleteTimelineEvent(untitled));

            TimelineManager loaded = ProfileDataApp.Start().Profile(profile.Name).TimelineManager;
            // Daily's nag interval was not set, so 300 is what a new timeline carries. Creation
            // order is kept after the untitled timeline is removed.
            Assert.Equal(new[] { (daily.ID, "Daily routine", false, 300), (weekly.ID, "Weekly", true, 90) },
                loaded.Timelines.Select(t => (t.ID, t.Name, t.RepeatTimelineOnComplete, t.DefaultNagInterval)));
            Assert.Equal(weekly.ID, loaded.SelectedTimeline.ID);
        }

        [Fact]
        public void TimelineElementsAndTaskHoldersCreatedEditedMovedAndDeletedAreKept()
        {
            // The three tasks are at the root and the profile's single timeline is selected.
            ProfileDataApp app = StartWithTasks("Elements", out Profile profile, out Timeline timeline, out Task[] tasks, "A", "B", "C");
            Task a = tasks[0];
            Task b = tasks[1];
            Task c = tasks[2];
            Action<object> act = DoAndAssertKept(app, profile, timeline);

            // TimelineSectionViewModel: a task or a category dropped on the timeline, at the end or at an index
            act(new RequestCreateTimelineElementEvent(Tasks(a), timeline, profile, -1));
            // Index -1 appends, so the list becomes [A][B,C].
            act(new RequestCreateTimelineElementEvent(Tasks(b, c), timeline, profile, -1));
            // Index 0 inserts at the front, giving [C][A][B,C]; the three names below follow that
            // order.
            act(new RequestCreateTimelineElementEvent(Tasks(c), timeline, profile, 0));
            TimelineElement first = timeline.MainElements[0];
            TimelineElement withA = timeline.MainElements[1];
            TimelineElement withBC = timeline.MainElements[2];
            // a drop of an element on its own place changes nothing
            act(new MoveTimelineElementEvent(first, timeline, 0, profile));
            TaskHolder addedB = NewHolder(withA, b);
            // withA now holds A and B.
            act(new NewTaskHoldersCreatedEvent(new List<TaskHolder> { addedB }, withA, timeline, profile));
            // TimelineElementViewModel and TaskHolderViewModel options
            withBC.SelectionBehavior = TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete;
            withBC.NumberOfRandomSelections = 2;
            // The two nulls are passed as the event's remaining arguments; only the changed
            // element is written.
            act(new TimelineElementChangedEvent(withBC, null, null));
            addedB.Length = 42;
            addedB.IsStopwatch = true;
            // Holder options are written through their own event, separate from the task's
            // defaults.
            act(new TaskHoldersChangedEvent(new List<TaskHolder> { addedB }));
            // the first element dragged to the end, A's holder dragged into the other element, a holder and an element deleted
            act(new MoveTimelineElementEvent(first, timeline, 3, profile));
            // A's holder moves, so withA keeps B and withBC holds A, B and C.
            act(new MoveTaskHoldersEvent(withA.TaskHolders.Where(h => h.Task == a).ToList(), withBC, timeline, profile));
            // withBC is left with A and B.
            act(new RequestDeleteTaskHolderEvent(withBC.TaskHolders.Single(h => h.Task == c), withBC, timeline, profile));
            // Only withA and withBC remain, in that order, which the assertions below check in
            // memory after each step was checked on disk.
            act(new DeleteTimelineElementEvent(first, timeline, profile));

            Assert.Equal(new[] { withA.ID, withBC.ID }, timeline.MainElements.Select(e => e.ID));
            Assert.Equal(new[] { "B" }, TaskNames(withA));
            Assert.Equal(new[] { "A", "B" }, TaskNames(withBC));
        }

        [Fact]
        public void RecurringElementsCreatedEditedMovedAndDeletedAreKept()
        {
            ProfileDataApp app = StartWithTasks("Recurring", out Profile profile, out Timeline timeline, out Task[] tasks, "A", "B", "C");
            Task a = tasks[0];
            Task b = tasks[1];
            Task c = tasks[2];
            Action<object> act = DoAndAssertKept(app, profile, timeline);

            // RecurringTasksSectionViewModel: elements from a task and a category, a task label dropped on an element
            act(new RequestCreateRecurringElementEvent(Tasks(a), timeline, profile, -1));
            act(new RequestCreateRecurringElementEvent(Tasks(b, c), timeline, profile, -1));
            RecurringElement withA = timeline.RecurringElements[0];
            RecurringElement withBC = timeline.RecurringElements[1];
            // A holder for C added to withA, which then holds A and C.
            act(new NewTaskHoldersCreatedEvent(new List<TaskHolder> { NewHolder(withA, c) }, withA, timeline, profile));
            // RecurringElementViewModel options
            withA.InitialDelay = 30;
            withA.RepeatInterval = 600;
            withA.IsInitialDelayDifferentThanRepeatInterval = true;
            withA.IsPauseMainTimelineEnabled = true;
            withA.IsWaitForTaskFinishEnabled = false;
            // All five timing and behaviour options are set before a single event, so one write
            // has to carry all of them.
            act(new RecurringElementChangedEvent(withA, null, null));
            // a drop right after its own place changes nothing
            act(new MoveRecurringElementEvent(withA, timeline, 1, profile));
            // moved to the front; B's holder dragged out into a new element at the end; the element left with C deleted
            act(new MoveRecurringElementEvent(withBC, timeline, 0, profile));
            // B's holder leaves withBC for a new element appended at index 2, so withBC keeps only
            // C.
            act(new RequestCreateRecurringElementFromTaskHoldersEvent(withBC.TaskHolders.Where(h => h.Task == b).ToList(), timeline, profile, -1));
            RecurringElement withB = timeline.RecurringElements[2];
            // Deleting withBC leaves [A,C][B].
            act(new DeleteRecurringElementEvent(withBC, timeline, profile));

            Assert.Equal(new[] { withA.ID, withB.ID }, timeline.RecurringElements.Select(e => e.ID));
            Assert.Equal(new[] { "A", "C" }, TaskNames(withA));
            Assert.Equal(new[] { "B" }, TaskNames(withB));
        }

        [Fact]
        public void ElementsRequestedForAProfileThatIsNotTheActiveOneGoToItsSelectedTimeline()
        {
            // The selected timeline belongs to this profile, which stops being the active one once
            // the next profile is opened.
            ProfileDataApp app = StartWithTasks("Inactive", out Profile profile, out Timeline timeline, out Task[] tasks, "A");
            string activeName = ProfileDataApp.NewName("Active");
            app.ProfileManager.CreateProfile(activeName);
            // Open publishes LoadProfileEvent and makes the new profile the active one.
            Profile active = app.Open(activeName);
            Action<object> act = DoAndAssertKept(app, profile, timeline);

            // a task dropped on each section, then its holder dragged out into a new element, which leaves the first one empty
            act(new RequestCreateTimelineElementEvent(Tasks(tasks[0]), null, profile, -1));
            TimelineElement first = Assert.Single(timeline.MainElements);
            // Dragging the lone holder out moves it to a new element and leaves the first one
            // empty; the test expects the empty one to be removed.
            act(new RequestCreateTimelineElementFromTaskHoldersEvent(first.TaskHolders.ToList(), null, profile, -1));
            act(new RequestCreateRecurringElementEvent(Tasks(tasks[0]), null, profile, -1));
            RecurringElement firstRecurring = Assert.Single(timeline.RecurringElements);
            act(new RequestCreateRecurringElementFromTaskHoldersEvent(firstRecurring.TaskHolders.ToList(), null, profile, -1));

            // A single element remains, and it is the new one.
            Assert.NotEqual(first.ID, Assert.Single(timeline.MainElements).ID);
            Assert.NotEqual(firstRecurring.ID, Assert.Single(timeline.RecurringElements).ID);
            // Concat<object> joins the two element lists of different types so one Assert.Empty
            // covers both.
            Assert.All(active.TimelineManager.Timelines, t => Assert.Empty(t.MainElements.Concat<object>(t.RecurringElements)));
        }

        [Fact]
        public void HistoryEntriesAddedEditedRenamedAndDeletedAreKept()
        {
            ProfileDataApp app = ProfileDataApp.StartWithNewProfile("History", out Profile profile);
            // The history is written through the repository directly, as the history manager and
            // view model do, with no message in between.
            TaskHistoryEntryRepository history = app.Get<TaskHistoryEntryRepository>();
            DateTime start = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);

            // TaskHistoryManager logs a completed task holder; TaskHistoryViewModel creates entries from its dialog
            TaskHistoryEntry read = new TaskHistoryEntry(ProfileDataApp.NewId(), "task", "Read", "timeline", "Morning", 600,
                Timestamp.GetUnixTimestampSecondsFromDateTime(start), Timestamp.GetUnixTimestampSecondsFromDateTime(start.AddMinutes(10)));
            // Built with placeholder values and then given its real fields through properties, as
            // the dialog fills an entry.
            TaskHistoryEntry walk = new TaskHistoryEntry(ProfileDataApp.NewId(), "unassigned", "unassigned", "unassigned", "unassigned", 0, 0, 0)
            {
                TaskName = "Walk",
                StartedTimestampUtc = start.AddHours(-2),
                EndedTimestampUtc = start.AddHours(-1),
                TimeElapsed = TimeSpan.FromMinutes(50)
            };
            // Two entries to be deleted together by one call.
            TaskHistoryEntry gone = new TaskHistoryEntry(ProfileDataApp.NewId(), "task", "Read", "timeline", "Morning", 60, 100, 160);
            TaskHistoryEntry alsoGone = new TaskHistoryEntry(ProfileDataApp.NewId(), "task", "Read", "timeline", "Morning", 60, 200, 260);
            foreach (TaskHistoryEntry entry in new[] { read, walk, gone, alsoGone })
            {
                history.AddHistoryEntry(entry, profile.Name);
            }

            // edited in the dialog, then both renamed to a name that is no task, then two deleted at once
            walk.EndedTimestampUtc = start.AddHours(-1).AddMinutes(5);
            walk.TimeElapsed = TimeSpan.FromMinutes(55);
            // A single entry update, before the batch update below.
            history.UpdateHistoryEntry(walk, profile.Name);
            foreach (TaskHistoryEntry entry in new[] { read, walk })
            {
                // The new task ID and name are set on both entries, which the batch call then
                // writes in one go.
                entry.TaskID = "unassigned";
                entry.TaskName = "Study";
            }
            history.UpdateHistoryEntries(new List<TaskHistoryEntry> { read, walk }, profile.Name);
            // Both entries go in one call, and neither is loaded back.
            history.DeleteHistoryEntries(new List<TaskHistoryEntry> { gone, alsoGone }, profile.Name);

            List<TaskHistoryEntry> loaded = ProfileDataApp.Start().Get<TaskHistoryEntryRepository>().GetAllHistoryEntries(profile.Name);
            // Walk started two hours before Read and comes first, so the entries load in ascending
            // order of start time.
            Assert.Equal(new[] { walk.ID, read.ID }, loaded.Select(e => e.ID));
            Assert.All(loaded, e => Assert.Equal(("unassigned", "Study"), (e.TaskID, e.TaskName)));
            // Walk keeps its dialog edits: the later end time and the 55 minutes.
            Assert.Equal((start.AddHours(-2), start.AddHours(-1).AddMinutes(5), TimeSpan.FromMinutes(55)),
                (loaded[0].StartedTimestampUtc, loaded[0].EndedTimestampUtc, loaded[0].TimeElapsed));
            // Read keeps the timeline fields that the rename did not touch.
            Assert.Equal(("timeline", "Morning", start, TimeSpan.FromMinutes(10)),
                (loaded[1].TimelineID, loaded[1].TimelineName, loaded[1].StartedTimestampUtc, loaded[1].TimeElapsed));
        }

        [Fact]
        public void GlobalSettingsSavedOnChangeAreReadAtTheNextStart()
        {
            ProfileDataApp app = ProfileDataApp.Start();
            GlobalSettingsRepository repository = app.Get<GlobalSettingsRepository>();
            // The settings file is shared by every start, so the current contents are kept and
            // written back in finally whatever the test's outcome.
            GlobalSettings before = repository.GetGlobalSettings();
            try
            {
                // The saver subscribes in its constructor and turns GlobalSettingsChangedEvent
                // into a background write that app.Do then waits for.
                new GlobalSettingsSaver(app);
                GlobalSettings settings = app.GlobalSettings;
                // Every field set here is checked after the restart, so each kind of value (theme,
                // flags, numbers, enum, float) is shown to survive a save.
                settings.Theme = new ThemeInfo(ThemeInfo.ThemeStyle.Light, "F0F0F0", "202020");
                settings.OpenProfileOnStart = true;
                settings.ProfileToOpenOnStart = "Work";
                settings.AutoBackupProfileInterval = 24;
                settings.MinimumTimeToLogHistory = 30;
                settings.TimelineVisualizerTaskPlacement = WindowStackViewModel.SubWindowPlacement.Top;
                settings.TaskNagSoundVolume = 0.25f;
                app.Do(new GlobalSettingsChangedEvent());

                // A new start reads the settings from the file, not from this app's objects.
                GlobalSettings read = ProfileDataApp.Start().GlobalSettings;
                Assert.Equal((ThemeInfo.ThemeStyle.Light, "F0F0F0", "202020"), (read.Theme.Style, read.Theme.BackgroundColorHex, read.Theme.ForegroundColorHex));
                Assert.Equal((true, "Work", 24, 30), (read.OpenProfileOnStart, read.ProfileToOpenOnStart, read.AutoBackupProfileInterval, read.MinimumTimeToLogHistory));
                Assert.Equal((WindowStackViewModel.SubWindowPlacement.Top, 0.25f), (read.TimelineVisualizerTaskPlacement, read.TaskNagSoundVolume));
            }
            finally
            {
                repository.UpdateGlobalSettings(before);
            }
        }

        [Fact]
        public void OpeningAProfileBacksItUpWhenNeverBackedUpAndNotAgainRightAfter()
        {
            ProfileDataApp app = ProfileDataApp.Start();
            string name = ProfileDataApp.NewName("Backup");
            app.ProfileManager.CreateProfile(name);
            // The settings are changed in memory only; Open reads them when it decides on a
            // backup.
            app.GlobalSettings.AutoBackupProfiles = true;
            app.GlobalSettings.AutoBackupProfileInterval = 2;

            // The new profile has no backup yet, so opening it makes one.
            Profile profile = app.Open(name);
            Assert.Single(BackupsOf(name));
            long stamp = profile.Info.LatestBackupTimestamp;
            // The stored timestamp is in Unix seconds and must lie within the last minute.
            Assert.InRange(Timestamp.GetCurrentUnixTimestampSeconds() - stamp, 0, 60);

            // Opened again right away the interval has not passed, so no second file appears.
            app.Open(name);
            Assert.Single(BackupsOf(name));
            // The restart shows the timestamp on disk was left as the first open wrote it.
            Assert.Equal(stamp, ProfileDataApp.Start().Profile(name).Info.LatestBackupTimestamp);
        }

        // Rules the jobs rest on

        [Fact]
        public void ABackupIsDueOnlyOnceTheIntervalInHoursHasPassedAndNeverWhenTurnedOff()
        {
            ProfileDataApp app = ProfileDataApp.Start();
            string name = ProfileDataApp.NewName("Due");
            Profile profile = app.ProfileManager.CreateProfile(name);
            app.GlobalSettings.AutoBackupProfiles = true;
            app.GlobalSettings.AutoBackupProfileInterval = 2;
            // Timestamps are in Unix seconds, so an hour is 3600.
            long now = Timestamp.GetCurrentUnixTimestampSeconds();

            // One hour ago against a two-hour interval: not due.
            profile.Info.LatestBackupTimestamp = now - 3600;
            app.Open(name);
            Assert.Empty(BackupsOf(name));

            // Three hours ago exceeds two hours, so a backup is made.
            profile.Info.LatestBackupTimestamp = now - 3 * 3600;
            app.Open(name);
            Assert.Single(BackupsOf(name));

            // Turned off, an overdue timestamp makes no new backup.
            app.GlobalSettings.AutoBackupProfiles = false;
            profile.Info.LatestBackupTimestamp = now - 3 * 3600;
            app.Open(name);
            Assert.Single(BackupsOf(name));
        }

        [Fact]
        public void DeletingACategoryDeletesItsCategoriesAndTasksAndStripsThemFromTheTimeline()
        {
            // Dishes is at the root, outside the category about to be deleted.
            ProfileDataApp app = StartWithTasks("Cascade", out Profile profile, out Timeline timeline, out Task[] tasks, "Dishes");
            Task dishes = tasks[0];
            TaskCategory work = new TaskCategory(ProfileDataApp.NewId(), null, "Work");
            TaskCategory meetings = new TaskCategory(ProfileDataApp.NewId(), work.ID, "Meetings");
            app.Do(new NewTaskCategoryCreatedEvent(work));
            app.Do(new NewTaskCategoryCreatedEvent(meetings));
            Task mail = NewTask(work.ID, "Mail", 60);
            Task standup = NewTask(meetings.ID, "Standup", 60);
            app.Do(new NewTaskCreatedEvent(mail));
            app.Do(new NewTaskCreatedEvent(standup));
            // timeline [Dishes] [Standup] [Mail, Dishes (2 selections)] [Dishes], recurring [Standup, Dishes]
            foreach (List<Task> elementTasks in new[] { Tasks(dishes), Tasks(standup), Tasks(mail, dishes), Tasks(dishes) })
            {
                // Standup and Mail sit in Work or its child Meetings; Dishes does not.
                app.Do(new RequestCreateTimelineElementEvent(elementTasks, timeline, profile, -1));
            }
            TimelineElement mixed = timeline.MainElements[2];
            // Two random selections on a two-holder element, so the effect of losing a holder can
            // be checked.
            mixed.NumberOfRandomSelections = 2;
            app.Do(new TimelineElementChangedEvent(mixed, null, null));
            app.Do(new RequestCreateRecurringElementEvent(Tasks(standup, dishes), timeline, profile, -1));
            // The element holding only Standup is left out because the test expects it to be
            // removed once its only holder goes.
            string[] keptElementIDs = { timeline.MainElements[0].ID, mixed.ID, timeline.MainElements[3].ID };

            // Deleting Work takes Meetings, Mail and Standup with it.
            app.Do(new DeleteCategoryEvent(work));

            Assert.Equal(keptElementIDs, timeline.MainElements.Select(e => e.ID));
            Assert.All(timeline.MainElements, e => Assert.Equal(new[] { "Dishes" }, TaskNames(e)));
            // Only one holder is left, so the selection count drops from 2 to 1.
            Assert.Equal(1, mixed.NumberOfRandomSelections);
            Assert.Equal(new[] { "Dishes" }, TaskNames(Assert.Single(timeline.RecurringElements)));
            AssertKept(profile, timeline);
            TaskManager loaded = ProfileDataApp.Start().Profile(profile.Name).TaskManager;
            // Only the root category and Dishes remain on disk.
            Assert.Null(Assert.Single(loaded.TaskCategories).ID);
            Assert.Equal("Dishes", Assert.Single(loaded.Tasks).Name);
        }

        [Fact]
        public void AnElementWhoseLastTaskHolderGoesIsDeletedAndOneLeftWithOneFallsBackToSingleTaskMode()
        {
            ProfileDataApp app = StartWithTasks("Holders", out Profile profile, out Timeline timeline, out Task[] tasks, "A", "B", "C");
            Task a = tasks[0];
            Task b = tasks[1];
            Task c = tasks[2];
            // Elements [A][B][A,C][C] on the main timeline.
            foreach (List<Task> elementTasks in new[] { Tasks(a), Tasks(b), Tasks(a, c), Tasks(c) })
            {
                app.Do(new RequestCreateTimelineElementEvent(elementTasks, timeline, profile, -1));
            }
            TimelineElement onlyA = timeline.MainElements[0];
            TimelineElement onlyB = timeline.MainElements[1];
            TimelineElement withAC = timeline.MainElements[2];
            TimelineElement onlyC = timeline.MainElements[3];
            // Random selection with two picks on the pair, so the fallback after a deletion can be
            // seen.
            withAC.SelectionBehavior = TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete;
            withAC.NumberOfRandomSelections = 2;
            app.Do(new TimelineElementChangedEvent(withAC, null, null));
            app.Do(new RequestCreateRecurringElementEvent(Tasks(b), timeline, profile, -1));
            RecurringElement recurring = timeline.RecurringElements[0];
            Action<object> act = DoAndAssertKept(app, profile, timeline);

            // TaskHolderViewModel.DeleteTaskHolder on a lone holder, a lone holder dragged into another element,
            // a holder deleted from a pair, the lone holder of a recurring element deleted
            act(new RequestDeleteTaskHolderEvent(onlyB.TaskHolders[0], onlyB, timeline, profile));
            // onlyA is emptied by the move and removed; onlyC gains A.
            act(new MoveTaskHoldersEvent(onlyA.TaskHolders.ToList(), onlyC, timeline, profile));
            // withAC keeps only A and falls back to SelectRandomly with one selection.
            act(new RequestDeleteTaskHolderEvent(withAC.TaskHolders.Single(h => h.Task == c), withAC, timeline, profile));
            // A recurring element left without holders is removed as well.
            act(new RequestDeleteTaskHolderEvent(recurring.TaskHolders[0], recurring, timeline, profile));

            Assert.Equal(new[] { withAC.ID, onlyC.ID }, timeline.MainElements.Select(e => e.ID));
            Assert.Equal((TimelineElement.SelectionOption.SelectRandomly, 1), (withAC.SelectionBehavior, withAC.NumberOfRandomSelections));
            Assert.Equal(new[] { "A", "C" }, TaskNames(onlyC));
            Assert.Empty(timeline.RecurringElements);
        }

        [Fact]
        public void DeletingATimelineDeletesItsElementsAndDeletingTheLastLeavesANewUntitledOne()
        {
            ProfileDataApp app = StartWithTasks("Timelines", out Profile profile, out Timeline untitled, out Task[] tasks, "A");
            // Both elements hang on the untitled timeline that is deleted next.
            app.Do(new RequestCreateTimelineElementEvent(Tasks(tasks[0]), untitled, profile, -1));
            app.Do(new RequestCreateRecurringElementEvent(Tasks(tasks[0]), untitled, profile, -1));
            Timeline second = new Timeline(ProfileDataApp.NewId(), "Second");
            app.Do(new NewTimelineCreatedEvent(second));

            // The deletion takes the timeline's elements and their holders with it.
            app.Do(new DeleteTimelineEvent(untitled));
            // Deleting the last timeline is expected to leave a new untitled one in its place.
            app.Do(new DeleteTimelineEvent(second));

            ProfileDataApp restarted = ProfileDataApp.Start();
            Timeline left = Assert.Single(restarted.Profile(profile.Name).TimelineManager.Timelines);
            Assert.Equal("Untitled Timeline", left.Name);
            // The new timeline has an ID of its own, not one of the deleted ones.
            Assert.DoesNotContain(left.ID, new[] { untitled.ID, second.ID });
            Assert.Empty(restarted.Get<TimelineElementRepository>().GetAllTimelineElements(profile.Name));
            Assert.Empty(restarted.Get<RecurringElementRepository>().GetAllRecurringElements(profile.Name));
            // The repositories read the profile's whole store, so no orphaned element or holder is
            // left anywhere in it.
            Assert.Empty(restarted.Get<TaskHolderRepository>().GetAllTaskHolders(profile.Name));
        }

        [Fact]
        public void ProfilesAreKeptInTheFolderSetForThemAndAFileThatIsNoDatabaseIsSkipped()
        {
            // ProfilesDirectoryPath is static and every start reads it, so it is restored in
            // finally for the other tests.
            string before = ProfileRepository.ProfilesDirectoryPath;
            // A uniquely named folder, so it contains nothing but the file written below.
            string folder = Path.Combine(TestEnvironment.ConfigHome, "Profiles " + ProfileDataApp.NewId());
            try
            {
                ProfileRepository.ProfilesDirectoryPath = folder;
                Directory.CreateDirectory(folder);
                // The file has the profile extension but text content, so reading it as a profile
                // fails.
                File.WriteAllText(Path.Combine(folder, "Broken" + ProfileRepository.ProfileFileExtension), "not a database");

                // The start finds no profile in the folder and creates one there
                ProfileDataApp app = ProfileDataApp.Start();

                // The broken file is not listed, and a profile named Unnamed Profile is created in
                // its place.
                Assert.Equal("Unnamed Profile", Assert.Single(app.ProfileManager.Profiles).Name);
                Assert.True(File.Exists(Path.Combine(folder, "Unnamed Profile" + ProfileRepository.ProfileFileExtension)));
            }
            finally
            {
                ProfileRepository.ProfilesDirectoryPath = before;
            }
        }

        [Fact]
        public void AProfileNameInUseIsRefusedInAnyCaseAndARenameKeepsTheDataAndTheOpenOnStartChoice()
        {
            ProfileDataApp app = ProfileDataApp.Start();
            string name = ProfileDataApp.NewName("Name");
            Profile profile = app.ProfileManager.CreateProfile(name);
            Profile other = app.ProfileManager.CreateProfile(ProfileDataApp.NewName("Other"));
            // The same name in upper case gives null and no new profile.
            Assert.Null(app.ProfileManager.CreateProfile(name.ToUpperInvariant()));
            Assert.Single(app.ProfileManager.Profiles, p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            // ProfileSelectionViewModel.CreateNewProfile: the dialog refuses a name in use followed by spaces, which it trims
            ProfileCreationDialogViewModel creationDialog = app.Get<IProfileCreationDialogFactory>().CreateProfileCreationDialogViewModel();
            // The dialog trims the trailing spaces, leaving a name already in use.
            creationDialog.Name = name + "  ";
            Assert.False(creationDialog.CanConfirmCreateProfile);

            // Pointing the open-on-start choice at this profile lets the rename show it is carried
            // over.
            app.GlobalSettings.ProfileToOpenOnStart = name;
            // The recorders subscribe before the renames so they catch every event these produce.
            Recorder<ProfileRenamedEvent> renamed = new Recorder<ProfileRenamedEvent>(app.Events);
            Recorder<GlobalSettingsChangedEvent> settingsChanged = new Recorder<GlobalSettingsChangedEvent>(app.Events);
            // ProfileViewModel.RenameProfile
            app.Do(new ProfileRequestRenameEvent(name, other.Name.ToUpperInvariant()));
            Assert.Equal(name, profile.Name);
            Assert.Empty(renamed.Messages);

            string newName = ProfileDataApp.NewName("Renamed");
            // Renamed to a free name: one ProfileRenamedEvent, the settings now naming the new
            // name, and one GlobalSettingsChangedEvent so the change is saved.
            app.Do(new ProfileRequestRenameEvent(name, newName));
            Assert.Equal(newName, profile.Name);
            Assert.Single(renamed.Messages);
            Assert.Equal(newName, app.GlobalSettings.ProfileToOpenOnStart);
            Assert.Single(settingsChanged.Messages);

            ProfileDataApp restarted = ProfileDataApp.Start();
            // The restart finds the profile only under its new name, still holding its untitled
            // timeline.
            Assert.DoesNotContain(restarted.ProfileManager.Profiles, p => p.Name == name);
            Assert.Equal("Untitled Timeline", Assert.Single(restarted.Profile(newName).TimelineManager.Timelines).Name);
        }
    }
}
