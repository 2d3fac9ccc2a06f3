using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace NorroRa.Tests
{
    // Points the ApplicationData folder (XDG_CONFIG_HOME on Linux) at a temporary folder before any test runs,
    // so that no test touches the real user folders.
    public static class TestEnvironment
    {
        public static string ConfigHome { get; private set; }

        /// <summary>
        /// Runs when the test assembly loads, before any test code reads the folders.
        /// </summary>
        [ModuleInitializer]
        public static void Initialize()
        {
            // A new GUID gives each run its own folder.
            ConfigHome = Path.Combine(Path.GetTempPath(), "norrora-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            // Also setting HOME moves folders derived from it.
            Environment.SetEnvironmentVariable("HOME", ConfigHome);
        }
    }

    // The tests that read and write the files of the ApplicationData folder run one after another.
    [CollectionDefinition("AppData")]
    public class AppDataCollection
    {
    }
}
