/*
 * Builds one sound setting row for each SoundManager.SoundType value and applies the rows back
 * through SoundManager. Each row's SettingChanged triggers a fresh match check and re-raises this
 * panel's SettingChanged. Matching is judged against each row's own original settings, not against
 * the global settings directly. For that reason ApplyToGlobalSettings pushes the rows into
 * SoundManager, has SoundManager write its global settings, and then marks the current row values
 * as the new originals before checking again.
 */
using Stylet;
using StyletIoC;
using System;
using System.Collections.Generic;
using NorroRa.Audio;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Pages
{
    public class SoundSettingsPanelViewModel : Screen, ISettingsPanel
    {
        IWindowManager windowManager;
        IEventAggregator eventAggregator;
        ISoundSettingFactory soundSettingFactory;

        SoundManager soundManager;

        public BindableCollection<SoundSettingViewModel> Sounds { get; set; } = new BindableCollection<SoundSettingViewModel>();

        public string Name { get; set; } = "Sound";
        public bool MatchesGlobalSettings { get; set; } = true;
        public bool AreSettingsValid { get; set; } = true;

        public event Action SettingChanged;

        // C ================================================================================
        public SoundSettingsPanelViewModel()
        {

        }

        public SoundSettingsPanelViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, ISoundSettingFactory soundSettingFactory, SoundManager soundManager)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.soundSettingFactory = soundSettingFactory;
            this.soundManager = soundManager;
            InitializeFromGlobalSettings();
        }

        void OnSoundSettingChanged()
        {
            CheckMatchesGlobalSettings();
            SettingChanged?.Invoke();
        }


        public void InitializeFromGlobalSettings()
        {
            CreateSoundSettings();
        }


        /// <summary>
        /// A type with no cached sound gets a null file name and its volume from the global
        /// settings; otherwise the cached sound supplies both the file name and the volume. Rows
        /// are gathered in a list and added with one AddRange call.
        /// </summary>
        void CreateSoundSettings()
        {
            List<SoundSettingViewModel> soundSettings = new List<SoundSettingViewModel>();

            List<string> availableSoundNames = soundManager.GetAvailableSoundNames();
            foreach (SoundManager.SoundType type in Enum.GetValues(typeof(SoundManager.SoundType)))
            {
                CachedSound sound = soundManager.GetSound(type);
                SoundSettingViewModel soundSetting = soundSettingFactory.CreateSoundSetting();
                soundSetting.SettingChanged += OnSoundSettingChanged;
                if (sound == null)
                {
                    soundSetting.InitializeSoundSetting(availableSoundNames, type, soundManager.GetSoundName(type), null, soundManager.GetSoundVolumeFromGlobalSettings(type));
                } else
                {
                    soundSetting.InitializeSoundSetting(availableSoundNames, type, soundManager.GetSoundName(type), soundManager.GetSoundFileName(sound), sound.Volume);
                }
                
                soundSettings.Add(soundSetting);
            }
            Sounds.AddRange(soundSettings);
        }


        /// <summary>
        /// The order matters: SoundManager must hold the new sounds before it copies them to global
        /// settings, and rows must adopt their values as originals before the check, which then
        /// reports a match.
        /// </summary>
        public void ApplyToGlobalSettings()
        {
            ApplyToSoundManager();
            soundManager.ApplyCurrentSettingsToGlobalSettings();
            UpdateSoundSettingsToCurrentSettings();
            CheckMatchesGlobalSettings();
        }

        void ApplyToSoundManager()
        {
            for (int i = 0; i < Sounds.Count; i++)
            {
                SoundSettingViewModel setting = Sounds[i];
                // Each row replaces the sound for its type with a cached sound built from the
                // chosen file name and volume.
                soundManager.SetSound(setting.soundType, soundManager.CreateCachedSoundFromFileName(setting.SelectedSoundFileName, setting.SoundVolumeValue));
            }
        }

        public void OpenSoundsDirectory()
        {
            string dir = soundManager.GetSoundsDirectory();
            if (dir == null)
                return;
            // A trailing directory separator is appended, and the path is opened through the
            // shell, so the folder opens in the system file browser.
            if (dir[dir.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                dir = dir + System.IO.Path.DirectorySeparatorChar;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dir, UseShellExecute = true });
        }

        void UpdateSoundSettingsToCurrentSettings()
        {
            for (int i = 0; i < Sounds.Count; i++)
            {
                Sounds[i].SetCurrentSettingsAsOriginalSettings();
            }
        }

        /// <summary>
        /// Stops at the first row that differs and sets false; the result is true only when every
        /// row matches. With no rows, the previous value is kept.
        /// </summary>
        void CheckMatchesGlobalSettings()
        {
            for (int i = 0; i < Sounds.Count; i++)
            {
                if (!Sounds[i].CheckMatchesOriginalSettings())
                {
                    MatchesGlobalSettings = false;
                    return;
                } else
                {
                    MatchesGlobalSettings = true;
                }
            }
        }
    }
}
