/*
 * Makes a timed automatic copy of a profile file whenever a profile is loaded. The constructor
 * subscribes the instance to the event aggregator, so each LoadProfileEvent reaches Handle, which
 * passes the profile to CreateBackupIfNecessary. That method checks the global settings, compares
 * the elapsed time with the configured interval and asks ProfileBackupCreator for the copy.
 */
using Stylet;
using NorroRa.Models;
using NorroRa.Events;
using NorroRa.Utilities;
using System;

namespace NorroRa.DataAccess.ProfileMaintenance
{
    public class ProfileAutoBackupManager : IHandle<LoadProfileEvent>
    {

        private IEventAggregator _eventAggregator;
        private ProfileInfoRepository _profileInfoRepository;
        private GlobalSettingsManager _globalSettingsManager;

        public ProfileAutoBackupManager(
            IEventAggregator eventAggregator,
            ProfileInfoRepository profileInfoRepository,
            GlobalSettingsManager globalSettingsManager)
        {
            _eventAggregator = eventAggregator;
            _profileInfoRepository = profileInfoRepository;
            _globalSettingsManager = globalSettingsManager;

            _eventAggregator.Subscribe(this);
        }

        public void CreateBackupIfNecessary(Profile profile)
        {
            GlobalSettings globalSettings = _globalSettingsManager.Settings;
            if (!globalSettings.AutoBackupProfiles) return;

            // The interval setting is in hours. With 24, a last backup 30 hours ago triggers a
            // copy and one 23 hours ago does not.
            TimeSpan interval = TimeSpan.FromHours(globalSettings.AutoBackupProfileInterval);

            DateTime currentDateTime = Timestamp.GetDateTimeFromUnixTimestamp(Timestamp.GetCurrentUnixTimestampSeconds());
            DateTime latestBackupDateTime = Timestamp.GetDateTimeFromUnixTimestamp(profile.Info.LatestBackupTimestamp);

            TimeSpan differenceFromDateTimes = currentDateTime - latestBackupDateTime;
            if (differenceFromDateTimes >= interval)
            {
                // The timestamp is updated and saved only when the copy succeeds, so a failed copy
                // is tried again on the next load.
                if (ProfileBackupCreator.CreateProfileAutoBackup(profile.Name))
                {
                    profile.Info.LatestBackupTimestamp = Timestamp.GetCurrentUnixTimestampSeconds();
                    _profileInfoRepository.UpdateProfileInfo(profile);
                }
            }
        }

        private void OnProfileLoaded(Profile profile)
        {
            CreateBackupIfNecessary(profile);
        }

        #region IHandle<LoadProfileEvent> interface

        public void Handle(LoadProfileEvent message)
        {
            OnProfileLoaded(message.profile);
        }
        #endregion IHandle<LoadProfileEvent> interface
    }
}
