using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using NorroRa.DataAccess;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Startup;
using NorroRa.Threading;
using Stylet;
using StyletIoC;

namespace NorroRa.Tests
{
    // The program's container (ContainerConfiguration, as App builds it without the WPF-only CustomBackgroundColorManager):
    // one EventAggregator, one instance of each manager and repository. Each Start() is a start of the program.
    internal sealed class ProfileDataApp
    {
        /// <summary>
        /// Each ProfileDataApp has its own container, so a second Start() shares no objects with
        /// the first and must read the files.
        /// </summary>
        private readonly IContainer container = ContainerConfiguration.CreateBuilder().BuildContainer();

        public IEventAggregator Events
        {
            get { return container.Get<IEventAggregator>(); }
        }

        public ProfileManager ProfileManager
        {
            get { return container.Get<ProfileManager>(); }
        }

        public GlobalSettings GlobalSettings
        {
            get { return container.Get<GlobalSettingsManager>().Settings; }
        }

        public T Get<T>()
        {
            return container.Get<T>();
        }

        // A start of the program once the background writes of the previous one are done: the profiles are read from disk
        // (ShellViewModel calls InitializeProfileManager once the licence gate is passed).
        public static ProfileDataApp Start()
        {
            // Waiting first makes the new start read the files only after the previous app's
            // writes have finished.
            WaitForBackgroundWrites();
            ProfileDataApp app = new ProfileDataApp();
            app.ProfileManager.InitializeProfileManager();
            return app;
        }

        // Starts the program, creates a profile as ProfileSelectionViewModel.CreateNewProfile does and opens it.
        public static ProfileDataApp StartWithNewProfile(string prefix, out Profile profile)
        {
            ProfileDataApp app = Start();
            string name = NewName(prefix);
            app.ProfileManager.CreateProfile(name);
            profile = app.Open(name);
            return app;
        }

        public Profile Profile(string name)
        {
            return ProfileManager.Profiles.Single(p => p.Name == name);
        }

        // ProfileViewModel.LoadProfile publishes LoadProfileEvent; ShellViewModel then makes the profile the active one.
        public Profile Open(string name)
        {
            Profile profile = Profile(name);
            Events.Publish(new LoadProfileEvent(profile));
            ProfileManager.SetActiveProfile(profile);
            // Opening can start background writes (a backup, as ProfileDataTests shows), so return
            // only once they are done.
            WaitForBackgroundWrites();
            return profile;
        }

        // One user action: a message published as a view model publishes it; the next action comes once the writes are done.
        public void Do(object message)
        {
            Events.Publish(message);
            WaitForBackgroundWrites();
        }

        public static void WaitForBackgroundWrites()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Polls TaskSystem's count of running tasks every 5 ms. After 30 seconds it throws, so
            // a stuck write fails the test instead of hanging it.
            while (TaskSystem.NumberOfActiveTasks > 0)
            {
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(30))
                {
                    throw new TimeoutException("The background writes did not finish.");
                }
                Thread.Sleep(5);
            }
        }

        public static string NewName(string prefix)
        {
            return prefix + " " + NewId();
        }

        public static string NewId()
        {
            // "N" gives 32 hex digits without hyphens, so names and IDs never clash across tests
            // or runs.
            return Guid.NewGuid().ToString("N");
        }
    }

    // Keeps the messages of one kind that are published.
    internal sealed class Recorder<T> : IHandle<T>
    {
        public List<T> Messages { get; } = new List<T>();

        public Recorder(IEventAggregator events)
        {
            // Subscribing in the constructor means only messages published after the Recorder is
            // made are kept.
            events.Subscribe(this);
        }

        public void Handle(T message)
        {
            Messages.Add(message);
        }
    }

    // Saves the global settings on GlobalSettingsChangedEvent as ShellViewModel.OnGlobalSettingsChanged does.
    internal sealed class GlobalSettingsSaver : IHandle<GlobalSettingsChangedEvent>
    {
        private readonly ProfileDataApp app;

        public GlobalSettingsSaver(ProfileDataApp app)
        {
            this.app = app;
            app.Events.Subscribe(this);
        }

        public void Handle(GlobalSettingsChangedEvent message)
        {
            // The save runs as a TaskSystem task, so app.Do waits for it before the next start
            // reads the settings.
            TaskSystem.StartTask(() => app.Get<GlobalSettingsRepository>().UpdateGlobalSettings(app.GlobalSettings));
        }
    }
}
