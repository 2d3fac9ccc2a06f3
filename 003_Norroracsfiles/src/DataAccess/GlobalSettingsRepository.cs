/*
 * Loads and saves the program-wide settings as indented JSON in a fixed file in a norrora folder
 * under the user's application data folder. All instances share one static lock, so reads and
 * writes within the process never overlap; a missing file reads as default settings.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using NorroRa.Models;

namespace NorroRa.DataAccess
{
    public class GlobalSettingsRepository
    {
        private static readonly string GlobalSettingsFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "norrora", "GlobalSettings.json");

        // The settings are written from background tasks as well as from the UI thread.
        private static readonly object FileLock = new object();

        public GlobalSettings GetGlobalSettings()
        {
            lock (FileLock)
            {
                if (!File.Exists(GlobalSettingsFilePath))
                {
                    return new GlobalSettings();
                }

                return JsonConvert.DeserializeObject<GlobalSettings>(File.ReadAllText(GlobalSettingsFilePath));
            }
        }

        public void UpdateGlobalSettings(GlobalSettings globalSettings)
        {
            lock (FileLock)
            {
                // Creates the norrora folder on the first save; it does nothing when the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(GlobalSettingsFilePath));
                File.WriteAllText(GlobalSettingsFilePath, JsonConvert.SerializeObject(globalSettings, Formatting.Indented));
            }
        }
    }
}
