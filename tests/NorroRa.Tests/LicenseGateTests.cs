/*
 * Drives the license gate through objects the container builds: the registration view model and
 * the entry dialog come from their factories, and a recorder listens on the container's event
 * aggregator. Each test deletes the license file first, so no earlier run can leave the program
 * licensed. The AppData collection keeps these tests from running in parallel with the other
 * classes that use that file.
 */
using System.IO;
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
    public class LicenseGateTests
    {
        [Fact]
        public async System.Threading.Tasks.Task WithoutLicenseTheGateDoesNotLetTheProgramOnAndAnInvalidKeyLeavesItUnlicensed()
        {
            // File.Delete does not throw when the file is missing, so this also works when no file
            // exists yet.
            File.Delete(LicenseInformationRepository.LicenseFilePath);
            IContainer container = ContainerConfiguration.CreateBuilder().BuildContainer();
            // Subscribed before anything runs, so a registration event published at any later step
            // would be caught.
            Recorder<LicenseSuccessfullyRegisteredEvent> recorder = new Recorder<LicenseSuccessfullyRegisteredEvent>(container.Get<IEventAggregator>());

            LicenseRegistrationViewModel gate = container.Get<ILicenseRegistrationViewFactory>().CreateLicenseRegistrationViewModel();
            await gate.InitializeAsync();
            Assert.False(gate.IsLicenseValid);

            LicenseRegistrationEntryDialogViewModel entryDialog = container.Get<ILicenseRegistrationEntryDialogFactory>().CreateLicenseRegistrationEntryDialog();
            // LicenseTests shows that this key is refused by the validator, so registration must
            // fail even with an acceptable name and email.
            entryDialog.LicenseKey = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-ZABCD";
            entryDialog.Name = "Test User";
            entryDialog.Email = "user@example.com";
            await entryDialog.RegisterLicense();
            Assert.False(entryDialog.IsLicenseValid);
            // The shared LicenseManager instance must stay unlicensed as well, not just the
            // dialog.
            Assert.False(LicenseManager.InitializedInstance.IsLicenseValid);

            Assert.Empty(recorder.Messages);
            File.Delete(LicenseInformationRepository.LicenseFilePath);
        }

        /// <summary>
        /// Each row keeps one field as in the first test and changes the other: a two-letter name,
        /// or a different email.
        /// </summary>
        [Theory]
        [InlineData("Al", "user@example.com")]
        [InlineData("Test User", "al@host")]
        public async System.Threading.Tasks.Task TheEntryDialogRefusesInformationTheLicenseFileWouldNotKeep(string name, string email)
        {
            File.Delete(LicenseInformationRepository.LicenseFilePath);
            LicenseRegistrationEntryDialogViewModel entryDialog = ContainerConfiguration.CreateBuilder().BuildContainer().Get<ILicenseRegistrationEntryDialogFactory>().CreateLicenseRegistrationEntryDialog();
            entryDialog.LicenseKey = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-ZABCD";
            entryDialog.Name = name;
            entryDialog.Email = email;
            await entryDialog.RegisterLicense();
            Assert.False(entryDialog.IsLicenseValid);
            Assert.Contains("at least 3 characters", entryDialog.Message);
            // The dialog refuses before anything is stored, whereas RegisterLicenseOnlineAsync in
            // LicenseTests writes the name and email even for an unaccepted key.
            Assert.False(File.Exists(LicenseInformationRepository.LicenseFilePath));
        }
    }
}
