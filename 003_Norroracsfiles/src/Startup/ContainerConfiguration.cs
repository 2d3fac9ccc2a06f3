/*
 * Builds the StyletIoC builder for the program's dependency container, but does not build the
 * container itself. Each manager and repository is bound to its own class in singleton scope, so
 * every consumer that asks for that class gets the same shared instance. Each factory interface is
 * bound as an abstract factory whose implementation StyletIoC generates. Calling one of its
 * methods asks the container for the method's return type, so each call gives a new object with
 * its constructor dependencies injected.
 */
using Stylet;
using StyletIoC;
using NorroRa.Audio;
using NorroRa.DataAccess;
using NorroRa.DataAccess.ProfileMaintenance;
using NorroRa.Models;
using NorroRa.Models.History;
using NorroRa.Pages;

namespace NorroRa.Startup
{
    /// <summary>
    /// The bindings of the program's container: one instance of each manager and repository, the factory
    /// interfaces as abstract factories, and view models and players built new on each request.
    /// The App adds CustomBackgroundColorManager, whose Color fields need WPF to load.
    /// </summary>
    public static class ContainerConfiguration
    {
        public static StyletIoCBuilder CreateBuilder()
        {
            StyletIoCBuilder builder = new StyletIoCBuilder();

            // One aggregator serves the whole program, because publishers and subscribers only
            // reach each other through the same instance; a new instance per request would never
            // deliver their messages.
            builder.Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();
            // A single shared window manager; WindowStackViewModel, for example, calls its
            // ShowWindow to open each sub window as a window of its own.
            builder.Bind<IWindowManager>().To<WindowManager>().InSingletonScope();

            // Managers
            builder.Bind<ProfileManager>().ToSelf().InSingletonScope();
            // ToSelf binds the concrete class rather than an interface, so consumers must depend
            // on the class itself to receive the shared instance.
            builder.Bind<GlobalSettingsManager>().ToSelf().InSingletonScope();
            builder.Bind<StartupManager>().ToSelf().InSingletonScope();
            builder.Bind<TimelinePlayerManager>().ToSelf().InSingletonScope();
            builder.Bind<TimelineVisualizerManager>().ToSelf().InSingletonScope();
            builder.Bind<TaskHistoryManager>().ToSelf().InSingletonScope();
            builder.Bind<SoundManager>().ToSelf().InSingletonScope();
            builder.Bind<ProfileAutoBackupManager>().ToSelf().InSingletonScope();
            builder.Bind<TaskSectionDialogManager>().ToSelf().InSingletonScope();

            // Repositories
            builder.Bind<ProfileRepository>().ToSelf().InSingletonScope();
            // Repositories are singletons too, so managers that use the same repository share one
            // instance and whatever state it holds.
            builder.Bind<ProfileInfoRepository>().ToSelf().InSingletonScope();
            builder.Bind<ProfileSettingsRepository>().ToSelf().InSingletonScope();
            builder.Bind<TaskRepository>().ToSelf().InSingletonScope();
            builder.Bind<TaskCategoryRepository>().ToSelf().InSingletonScope();
            builder.Bind<TimelineRepository>().ToSelf().InSingletonScope();
            builder.Bind<TimelineElementRepository>().ToSelf().InSingletonScope();
            builder.Bind<RecurringElementRepository>().ToSelf().InSingletonScope();
            builder.Bind<TaskHolderRepository>().ToSelf().InSingletonScope();
            builder.Bind<TaskHistoryEntryRepository>().ToSelf().InSingletonScope();
            builder.Bind<GlobalSettingsRepository>().ToSelf().InSingletonScope();

            // View model factories
            builder.Bind<IAboutDialogFactory>().ToAbstractFactory();
            // ToAbstractFactory needs no implementing class: StyletIoC generates one whose methods
            // resolve their return types from this container.
            builder.Bind<IConfirmationDialogFactory>().ToAbstractFactory();
            builder.Bind<IExtendTrialDialogFactory>().ToAbstractFactory();
            builder.Bind<IGlobalSettingsScreenFactory>().ToAbstractFactory();
            builder.Bind<IHistoryFactory>().ToAbstractFactory();
            builder.Bind<ILicenseRegistrationEntryDialogFactory>().ToAbstractFactory();
            builder.Bind<ILicenseRegistrationViewFactory>().ToAbstractFactory();
            builder.Bind<IMainViewFactory>().ToAbstractFactory();
            builder.Bind<IProfileCreationDialogFactory>().ToAbstractFactory();
            builder.Bind<IProfileFactory>().ToAbstractFactory();
            builder.Bind<IProfileSelectionFactory>().ToAbstractFactory();
            builder.Bind<IRecurringElementFactory>().ToAbstractFactory();
            builder.Bind<IRenameTaskHistoryEntryDialogFactory>().ToAbstractFactory();
            builder.Bind<ISoundSettingFactory>().ToAbstractFactory();
            builder.Bind<ITaskCategoryCreationDialogFactory>().ToAbstractFactory();
            builder.Bind<ITaskCategoryLabelFactory>().ToAbstractFactory();
            builder.Bind<ITaskCreationDialogFactory>().ToAbstractFactory();
            builder.Bind<ITaskHistoryEntryCreationDialogFactory>().ToAbstractFactory();
            builder.Bind<ITaskHolderFactory>().ToAbstractFactory();
            builder.Bind<ITaskLabelFactory>().ToAbstractFactory();
            builder.Bind<ITimelineCreationDialogFactory>().ToAbstractFactory();
            builder.Bind<ITimelineElementFactory>().ToAbstractFactory();
            builder.Bind<ITimelineElementInstanceVisualizerFactory>().ToAbstractFactory();
            builder.Bind<ITimelineMainTimelineVisualizerFactory>().ToAbstractFactory();
            builder.Bind<ITimelineVisualizerFactory>().ToAbstractFactory();
            // Supplies the sub windows for WindowStackViewModel, which keeps the factory in its
            // subWindowFactory field.
            builder.Bind<ISubWindowFactory>().ToAbstractFactory();

            // Player factories
            builder.Bind<IRecurringElementInstancePlayerFactory>().ToAbstractFactory();
            // These follow the same pattern as the view model factories: each call gives a new
            // player, and any manager or repository in its constructor is the shared singleton.
            builder.Bind<IRecurringElementPlayerFactory>().ToAbstractFactory();
            builder.Bind<ITaskHolderPlayerFactory>().ToAbstractFactory();
            builder.Bind<ITimelineElementPlayerFactory>().ToAbstractFactory();
            builder.Bind<ITimelinePlayerFactory>().ToAbstractFactory();

            // The builder is returned unbuilt, so the caller can still add bindings before it
            // builds the container.
            return builder;
        }
    }
}
