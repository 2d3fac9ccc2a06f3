/*
 * Tests the sound settings panel against a stored global settings file. Each test writes its
 * settings, builds a fresh container the way the program starts, and checks both the panel's view
 * models and what SoundManager has loaded. WithSettingsFile keeps the previous settings and writes
 * them back in finally, even when an assert throws. The AppData collection keeps these tests from
 * running at the same time as other tests that use the same folder.
 */
using System;
using System.Linq;
using NorroRa.Audio;
using NorroRa.DataAccess;
using NorroRa.Models;
using NorroRa.Pages;
using NorroRa.Startup;
using StyletIoC;
using Xunit;

namespace NorroRa.Tests
{
    [Collection("AppData")]
    public class SoundSettingsTests
    {
        // The five MP3s of src/Sounds, copied beside the program (here: beside the tests).
        private static readonly string[] ShippedSounds = { "Ring Alert.mp3", "Ring Attention.mp3", "Ring Check.mp3", "Ring Ding.mp3", "Ring Strum.mp3" };

        // Writes the settings file, builds the panel as the settings window gets it, and puts the previous file back.
        private static void WithSettingsFile(GlobalSettings settings, Action<IContainer, SoundSettingsPanelViewModel> test)
        {
            GlobalSettingsRepository repository = new GlobalSettingsRepository();
            // Read before the write below so the finally block can restore exactly this state.
            GlobalSettings previous = repository.GetGlobalSettings();
            repository.UpdateGlobalSettings(settings);
            try
            {
                // The container is built only after the write, so the managers it creates load the
                // settings this test just stored.
                IContainer container = ContainerConfiguration.CreateBuilder().BuildContainer();
                test(container, container.Get<SoundSettingsPanelViewModel>());
            }
            finally
            {
                repository.UpdateGlobalSettings(previous);
            }
        }

        private static SoundSettingViewModel For(SoundSettingsPanelViewModel panel, SoundManager.SoundType type)
        {
            // Single throws when a sound type has no view model or more than one, so every lookup
            // also checks that each type appears once.
            return panel.Sounds.Single(s => s.soundType == type);
        }

        [Fact]
        public void PanelListsTheShippedSoundsAndTheStoredChoicesAndAMissingFileLeavesOnlyItsTypeWithoutSound()
        {
            GlobalSettings settings = new GlobalSettings();
            settings.TaskCompleteSoundFileName = "Ring Strum.mp3";
            settings.TaskCompleteSoundVolume = 0.25f;
            // A new GUID in the name on each run gives a file that cannot be among the shipped
            // sounds.
            settings.TaskNagSoundFileName = "Missing " + Guid.NewGuid().ToString("N") + ".mp3";
            settings.TaskNagSoundVolume = 0.4f;

            WithSettingsFile(settings, (container, panel) =>
            {
                SoundManager soundManager = container.Get<SoundManager>();
                // One view model per SoundType value.
                Assert.Equal(Enum.GetValues(typeof(SoundManager.SoundType)).Length, panel.Sounds.Count);
                // Assert.Equal on sequences compares order too, so each type must offer the
                // shipped files in this order.
                Assert.All(panel.Sounds, s => Assert.Equal(ShippedSounds, s.SoundFileNames));

                SoundSettingViewModel taskComplete = For(panel, SoundManager.SoundType.TaskComplete);
                Assert.Equal("Task Complete", taskComplete.SoundName);
                Assert.Equal("Ring Strum.mp3", taskComplete.SelectedSoundFileName);
                Assert.Equal(0.25f, taskComplete.SoundVolumeValue);
                // This type was left unset above, so the expected file is the default that new
                // GlobalSettings holds.
                Assert.Equal("Ring Check.mp3", For(panel, SoundManager.SoundType.TaskRequestingConfirmation).SelectedSoundFileName);

                SoundSettingViewModel nag = For(panel, SoundManager.SoundType.TaskNag);
                // The missing file clears only the selection: the stored volume stays,
                // SoundManager has no sound for this type, and the other types still load.
                Assert.Null(nag.SelectedSoundFileName);
                Assert.Equal(0.4f, nag.SoundVolumeValue);
                Assert.Null(soundManager.GetSound(SoundManager.SoundType.TaskNag));
                Assert.Equal("Ring Strum.mp3", soundManager.GetSound(SoundManager.SoundType.TaskComplete).FileName);
            });
        }

        [Fact]
        public void ApplyingAChangedSoundAndVolumeStoresThemInTheGlobalSettings()
        {
            WithSettingsFile(new GlobalSettings(), (container, panel) =>
            {
                SoundSettingViewModel nag = For(panel, SoundManager.SoundType.TaskNag);
                nag.SelectedSoundFileName = "Ring Ding.mp3";
                nag.SoundVolumeValue = 0.35f;
                // Edits in the view model differ from the stored settings until
                // ApplyToGlobalSettings runs.
                Assert.False(panel.MatchesGlobalSettings);

                panel.ApplyToGlobalSettings();

                GlobalSettings settings = container.Get<GlobalSettingsManager>().Settings;
                Assert.Equal("Ring Ding.mp3", settings.TaskNagSoundFileName);
                Assert.Equal(0.35f, settings.TaskNagSoundVolume);
                // A type the panel did not touch keeps its default after the apply.
                Assert.Equal("Ring Strum.mp3", settings.TimelineCompleteSoundFileName);
                // Read from the same container, so SoundManager takes up the applied file and
                // volume without being rebuilt.
                CachedSound nagSound = container.Get<SoundManager>().GetSound(SoundManager.SoundType.TaskNag);
                Assert.Equal("Ring Ding.mp3", nagSound.FileName);
                Assert.Equal(0.35f, nagSound.Volume);
                Assert.True(panel.MatchesGlobalSettings);
            });
        }
    }
}
