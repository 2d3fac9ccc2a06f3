/*
 * Keeps one cached sound per sound kind, loaded at construction from the file names and volumes
 * held in the global settings, and plays a sound by adding a fresh reader of its samples to a
 * single mixer. The output device is opened lazily on the first play and kept only once it has
 * opened; every later play reuses it. Failures to load, to open the device or to add a sound are
 * logged as warnings and end as a null sound or silence, not as exceptions. Choices made with
 * SetSound reach the settings object only when ApplyCurrentSettingsToGlobalSettings runs, and this
 * class does not save that object itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NorroRa.Models;

namespace NorroRa.Audio
{
    /// <summary>
    /// Holds the sound chosen for each <see cref="SoundType"/> and plays sounds, on top of each other,
    /// through one output device. One instance for the program.
    /// </summary>
    public class SoundManager
    {
        /// <summary>
        /// Each value has a matching file name and volume in the global settings, reached through
        /// the switches below; a value added without cases there loads no file, gets volume 1, is
        /// shown by its enum name and is never written back.
        /// </summary>
        public enum SoundType
        {
            TimelineComplete,
            TaskComplete,
            TaskRequestingConfirmation,
            TaskNag,
            RecurringElementStarted
        }

        /// <summary>
        /// Folder name under the executable's base directory that holds the sound files.
        /// </summary>
        private const string SoundsDirectoryName = "Sounds";

        private GlobalSettingsManager globalSettingsManager;

        /// <summary>
        /// After construction there is an entry for every SoundType, but its value is null when the
        /// file was not chosen, was missing or could not be decoded.
        /// </summary>
        private Dictionary<SoundType, CachedSound> sounds = new Dictionary<SoundType, CachedSound>();

        /// <summary>
        /// Created once in the constructor with CachedSound's playback format, so it matches every
        /// reader from CreateSampleProvider; it is the device's only source and outlives any single
        /// sound.
        /// </summary>
        private MixingSampleProvider mixer;
        /// <summary>
        /// Stays null until EnsureOutputDevice has opened a device; once set it is reused by every
        /// later play.
        /// </summary>
        private WaveOutEvent outputDevice;

        // C ================================================================================
        public SoundManager(GlobalSettingsManager globalSettingsManager)
        {
            // Must be assigned before LoadSoundsFromGlobalSettings, which reads the settings
            // through it.
            this.globalSettingsManager = globalSettingsManager;
            // ReadFully: the mixer keeps giving silence when nothing plays, so the device never stops.
            mixer = new MixingSampleProvider(CachedSound.PlaybackWaveFormat) { ReadFully = true };
            // Decodes every chosen file now, so the first play of a sound does not wait on reading
            // and decoding it.
            LoadSoundsFromGlobalSettings();
        }

        /// <summary>
        /// Reads the file name and volume for each SoundType, loads the file and stores the result,
        /// null included, replacing any earlier choice.
        /// </summary>
        private void LoadSoundsFromGlobalSettings()
        {
            foreach (SoundType type in Enum.GetValues(typeof(SoundType)))
            {
                SetSound(type, CreateCachedSoundFromFileName(GetSoundFileNameFromGlobalSettings(type), GetSoundVolumeFromGlobalSettings(type)));
            }
        }

        // Playing ==========================================================================
        public void PlaySound(SoundType soundType)
        {
            // GetSound gives null for a kind with no loaded sound, and PlayCachedSound then simply
            // returns.
            PlayCachedSound(GetSound(soundType));
        }

        /// <summary>
        /// Each call adds a new reader starting at the first sample, so a sound played again while
        /// still sounding overlaps itself instead of restarting. Any CachedSound is accepted, not
        /// only one held for a sound kind.
        /// </summary>
        public void PlayCachedSound(CachedSound sound)
        {
            if (sound == null)
            {
                return;
            }

            // Each play retries opening while no device can be opened, so a device that appears
            // later is picked up without a restart.
            if (!EnsureOutputDevice())
            {
                return;
            }

            try
            {
                // The reader looks up the sound's Volume on every Read, so a SetVolume on the
                // CachedSound also changes a playing copy; a failure here is logged and the other
                // sounds keep playing.
                mixer.AddMixerInput(sound.CreateSampleProvider());
            }
            catch (Exception e)
            {
                Diagnostics.Debug.LogWarning("Could not play sound " + sound.FileName + ": " + e.Message);
            }
        }

        /// <summary>
        /// Stops every sound that is playing.
        /// </summary>
        public void Stop()
        {
            // With ReadFully set, the device keeps running on silence afterwards, so the next play
            // needs no reopening.
            mixer.RemoveAllMixerInputs();
        }

        /// <summary>
        /// Opens the output device on the first sound played.
        /// Returns false when no device can be opened: the program then stays silent.
        /// </summary>
        private bool EnsureOutputDevice()
        {
            // A non-null device means Init and Play both succeeded on an earlier call.
            if (outputDevice != null)
            {
                return true;
            }

            WaveOutEvent device = null;
            try
            {
                device = new WaveOutEvent();
                device.Init(mixer);
                device.Play();
                // Assigned only after Init and Play both succeed, so a half-opened device is never
                // kept and the next play tries again from scratch.
                outputDevice = device;
                return true;
            }
            catch (Exception e)
            {
                // The device is still null when its constructor was what threw.
                device?.Dispose();
                Diagnostics.Debug.LogWarning("Could not open the sound output device: " + e.Message);
                return false;
            }
        }

        // Sound choices ====================================================================
        public CachedSound GetSound(SoundType soundType)
        {
            CachedSound sound;
            // A missing key leaves sound null, so callers cannot tell an unknown kind from one
            // whose file failed to load.
            sounds.TryGetValue(soundType, out sound);
            return sound;
        }

        public void SetSound(SoundType soundType, CachedSound sound)
        {
            // A null sound is stored as is: that kind then plays nothing, and
            // ApplyCurrentSettingsToGlobalSettings leaves its settings unchanged.
            sounds[soundType] = sound;
        }

        /// <summary>
        /// Reads a file of the sounds directory. Returns null when the file is missing or cannot be read.
        /// </summary>
        public CachedSound CreateCachedSoundFromFileName(string fileName, float volume)
        {
            // A null, empty or whitespace-only name means no sound is chosen; null is returned
            // without touching the disk or logging.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            // Only the last part of the name is used, so "sub/beep.mp3" loads beep.mp3 straight
            // from the sounds folder; a missing folder surfaces below as a logged load failure.
            string filePath = Path.Combine(GetSoundsDirectoryPath(), Path.GetFileName(fileName));
            try
            {
                // The whole file is decoded here, so this call lasts as long as decoding and the
                // samples stay in memory with the returned sound.
                return new CachedSound(filePath, volume);
            }
            catch (Exception e)
            {
                Diagnostics.Debug.LogWarning("Could not load sound " + filePath + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The display name of a kind of sound.
        /// </summary>
        public string GetSoundName(SoundType soundType)
        {
            switch (soundType)
            {
                case SoundType.TimelineComplete:
                    return "Timeline Complete";
                case SoundType.TaskComplete:
                    return "Task Complete";
                case SoundType.TaskRequestingConfirmation:
                    return "Task Requesting Confirmation";
                case SoundType.TaskNag:
                    return "Task Nag";
                case SoundType.RecurringElementStarted:
                    return "Recurring Element Started";
                default:
                    // Reached only by a value with no case above, which falls back to its enum
                    // name.
                    return soundType.ToString();
            }
        }

        public string GetSoundFileName(CachedSound sound)
        {
            return sound != null ? sound.FileName : null;
        }

        // Global settings ==================================================================
        public float GetSoundVolumeFromGlobalSettings(SoundType soundType)
        {
            // The settings object is read on every call, so the result follows its current values.
            GlobalSettings settings = globalSettingsManager.Settings;
            switch (soundType)
            {
                case SoundType.TimelineComplete:
                    return settings.TimelineCompleteSoundVolume;
                case SoundType.TaskComplete:
                    return settings.TaskCompleteSoundVolume;
                case SoundType.TaskRequestingConfirmation:
                    return settings.TaskRequestingConfirmationSoundVolume;
                case SoundType.TaskNag:
                    return settings.TaskNagSoundVolume;
                case SoundType.RecurringElementStarted:
                    return settings.RecurringElementStartedSoundVolume;
                default:
                    // Full volume, as recorded, for a kind that has no volume setting.
                    return 1;
            }
        }

        private string GetSoundFileNameFromGlobalSettings(SoundType soundType)
        {
            GlobalSettings settings = globalSettingsManager.Settings;
            switch (soundType)
            {
                case SoundType.TimelineComplete:
                    return settings.TimelineCompleteSoundFileName;
                case SoundType.TaskComplete:
                    return settings.TaskCompleteSoundFileName;
                case SoundType.TaskRequestingConfirmation:
                    return settings.TaskRequestingConfirmationSoundFileName;
                case SoundType.TaskNag:
                    return settings.TaskNagSoundFileName;
                case SoundType.RecurringElementStarted:
                    return settings.RecurringElementStartedSoundFileName;
                default:
                    // A kind with no setting gets a null name, which CreateCachedSoundFromFileName
                    // turns into no sound.
                    return null;
            }
        }

        /// <summary>
        /// Writes the current sound choices (file and volume) into the global settings.
        /// A sound that could not be loaded keeps what the settings held.
        /// </summary>
        public void ApplyCurrentSettingsToGlobalSettings()
        {
            GlobalSettings settings = globalSettingsManager.Settings;
            foreach (SoundType type in Enum.GetValues(typeof(SoundType)))
            {
                CachedSound sound = GetSound(type);
                if (sound == null)
                {
                    continue;
                }

                // A kind with no case here is skipped silently, leaving its settings untouched.
                switch (type)
                {
                    case SoundType.TimelineComplete:
                        settings.TimelineCompleteSoundFileName = sound.FileName;
                        settings.TimelineCompleteSoundVolume = sound.Volume;
                        break;
                    case SoundType.TaskComplete:
                        settings.TaskCompleteSoundFileName = sound.FileName;
                        settings.TaskCompleteSoundVolume = sound.Volume;
                        break;
                    case SoundType.TaskRequestingConfirmation:
                        settings.TaskRequestingConfirmationSoundFileName = sound.FileName;
                        settings.TaskRequestingConfirmationSoundVolume = sound.Volume;
                        break;
                    case SoundType.TaskNag:
                        settings.TaskNagSoundFileName = sound.FileName;
                        settings.TaskNagSoundVolume = sound.Volume;
                        break;
                    case SoundType.RecurringElementStarted:
                        settings.RecurringElementStartedSoundFileName = sound.FileName;
                        settings.RecurringElementStartedSoundVolume = sound.Volume;
                        break;
                }
            }
        }

        // Sounds directory =================================================================
        /// <summary>
        /// The Sounds folder beside the program's executable, or null when it does not exist.
        /// </summary>
        public string GetSoundsDirectory()
        {
            string directory = GetSoundsDirectoryPath();
            // Existence is checked on each call, nothing is cached, so a folder created later is
            // found.
            return Directory.Exists(directory) ? directory : null;
        }

        /// <summary>
        /// The names of the MP3 files in the sounds directory, sorted.
        /// </summary>
        public List<string> GetAvailableSoundNames()
        {
            List<string> names = new List<string>();
            string directory = GetSoundsDirectory();
            if (directory == null)
            {
                return names;
            }

            // Only files directly in the folder are listed; subfolders are not searched.
            foreach (string filePath in Directory.GetFiles(directory, "*.mp3"))
            {
                // Just the bare names are kept, the form that CreateCachedSoundFromFileName and
                // the settings expect.
                names.Add(Path.GetFileName(filePath));
            }

            // Ordinal, case-insensitive order compares character codes, so "Beep10.mp3" sorts
            // before "Beep2.mp3".
            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names;
        }

        private static string GetSoundsDirectoryPath()
        {
            // Built from the executable's base directory, not the working directory, so the path
            // does not depend on where the program was started.
            return Path.Combine(AppContext.BaseDirectory, SoundsDirectoryName);
        }
    }
}
