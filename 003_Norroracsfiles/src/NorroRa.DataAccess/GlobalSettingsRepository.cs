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

                GlobalSettings settings = null;
                try
                {
                    settings = JsonConvert.DeserializeObject<GlobalSettings>(File.ReadAllText(GlobalSettingsFilePath));
                }
                catch (JsonException)
                {
                    // A damaged file gives way to the default settings; the next save replaces it.
                }

                return settings ?? new GlobalSettings();
            }
        }

        public void UpdateGlobalSettings(GlobalSettings globalSettings)
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(GlobalSettingsFilePath));

                // Write beside the file first so that a crash while writing never leaves a half-written file.
                string temporaryFilePath = GlobalSettingsFilePath + ".tmp";
                File.WriteAllText(temporaryFilePath, JsonConvert.SerializeObject(globalSettings, Formatting.Indented));
                File.Move(temporaryFilePath, GlobalSettingsFilePath, true);
            }
        }
    }
}
