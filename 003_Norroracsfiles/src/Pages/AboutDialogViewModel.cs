/*
 * Exposes the About dialog's bound texts: a fixed program name, a title built from it, and a
 * version string read once from VersionInfoManager. Close ends the dialog through Stylet's
 * RequestClose.
 */
using Stylet;
using NorroRa.Models;

namespace NorroRa.Pages
{
    /// <summary>
    /// The About dialog: the program name and the current version.
    /// </summary>
    public class AboutDialogViewModel : Screen
    {
        public string ProgramName { get; } = "NorroRa";

        public string Title
        {
            get { return "About " + ProgramName; }
        }

        public string VersionText { get; }

        public AboutDialogViewModel(VersionInfoManager versionInfoManager)
        {
            VersionText = "Version " + versionInfoManager.CurrentVersion;
        }

        public void Close()
        {
            RequestClose();
        }
    }
}
