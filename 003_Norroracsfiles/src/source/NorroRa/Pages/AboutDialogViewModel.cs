using Stylet;
using NorroRa.Models;

namespace NorroRa.Pages
{
    /// <summary>
    /// The About dialog: the program name and the current version.
    /// </summary>
    public class AboutDialogViewModel : Screen
    {
        private IWindowManager windowManager;

        public string ProgramName { get; } = "NorroRa";

        public string Title
        {
            get { return "About " + ProgramName; }
        }

        public Version CurrentVersion { get; }

        public string VersionText
        {
            get { return "Version " + CurrentVersion; }
        }

        public AboutDialogViewModel(IWindowManager windowManager, VersionInfoManager versionInfoManager)
        {
            this.windowManager = windowManager;
            CurrentVersion = versionInfoManager.CurrentVersion;
        }

        public void Close()
        {
            RequestClose();
        }
    }
}
