/*
 * Checks the container built at program start: the profile, settings and timeline player managers
 * are one shared instance each, and the confirmation dialog factory hands out a new dialog on
 * every call. It also checks that the automatic backup already listens as soon as the container is
 * built.
 */
using System;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Pages;
using NorroRa.Startup;
using Stylet;
using StyletIoC;
using Xunit;

namespace NorroRa.Tests
{
    [Collection("AppData")]
    public class StartTests
    {
        [Fact]
        public void TheContainerOfTheStartJoinsOneManagerOfEachKindAndNewViewModels()
        {
            IContainer container = ContainerConfiguration.CreateBuilder().BuildContainer();
            Assert.Same(container.Get<ProfileManager>(), container.Get<ProfileManager>());
            Assert.Same(container.Get<GlobalSettingsManager>(), container.Get<GlobalSettingsManager>());
            Assert.Same(container.Get<TimelinePlayerManager>(), container.Get<TimelinePlayerManager>());
            IConfirmationDialogFactory confirmationDialogFactory = container.Get<IConfirmationDialogFactory>();
            Assert.NotSame(confirmationDialogFactory.CreateConfirmationDialog(), confirmationDialogFactory.CreateConfirmationDialog());

            // The automatic backup listens from the start on: loading a profile that was never backed up backs it up
            Profile profile = container.Get<ProfileManager>().CreateProfile("Start " + Guid.NewGuid().ToString("N"));
            container.Get<IEventAggregator>().Publish(new LoadProfileEvent(profile));
            // A timestamp of zero means the profile was never backed up, so a nonzero value shows
            // the backup ran.
            Assert.NotEqual(0, profile.Info.LatestBackupTimestamp);
            // Lets the background writes of this profile finish before the test returns.
            ProfileDataApp.WaitForBackgroundWrites();
        }
    }
}
