using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NorroRa.Models;
using NorroRa.Models.History;

namespace NorroRa.Pages
{
    /// <summary>
    /// Writes the task history entries of a date range to a CSV file in Documents\norrora\Task History,
    /// and shows that file in Explorer.
    /// </summary>
    public class TaskHistoryCSVWriter
    {
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        private static string GetExportFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "norrora", "Task History");
        }

        /// <summary>
        /// Writes the entries that lie between start and end (local times, inclusive) to a new CSV file.
        /// </summary>
        /// <returns>The path of the created file</returns>
        public string WriteToCSVFile(Profile profile, DateTime start, DateTime end, List<TaskHistoryEntry> historyEntries)
        {
            string folder = GetExportFolderPath();
            Directory.CreateDirectory(folder);

            string fileName = string.Format(CultureInfo.InvariantCulture, "{0} Task History {1:yyyy-MM-dd} to {2:yyyy-MM-dd} ({3:yyyyMMdd-HHmmss}).csv",
                profile.Name, start, end, DateTime.Now);
            string path = Path.Combine(folder, fileName);

            StringBuilder csv = new StringBuilder();
            AppendRow(csv, "Task Name", "Timeline Name", "Started", "Ended", "Time Active", "Time Active (Seconds)");

            IEnumerable<TaskHistoryEntry> entriesInRange = historyEntries
                .Where(e => e.StartedTimestampUtc.ToLocalTime() >= start && e.EndedTimestampUtc.ToLocalTime() <= end);

            foreach (TaskHistoryEntry entry in entriesInRange)
            {
                TimeSpan timeActive = entry.TimeElapsed;
                AppendRow(csv,
                    entry.TaskName,
                    entry.TimelineName,
                    entry.StartedTimestampUtc.ToLocalTime().ToString(DateTimeFormat, CultureInfo.InvariantCulture),
                    entry.EndedTimestampUtc.ToLocalTime().ToString(DateTimeFormat, CultureInfo.InvariantCulture),
                    ((int)timeActive.TotalHours).ToString("00", CultureInfo.InvariantCulture) + ":" + timeActive.ToString(@"mm\:ss", CultureInfo.InvariantCulture),
                    ((long)timeActive.TotalSeconds).ToString(CultureInfo.InvariantCulture));
            }

            // UTF-8 with a byte order mark so that spreadsheet programs read the names right
            File.WriteAllText(path, csv.ToString(), new UTF8Encoding(true));
            return path;
        }

        /// <summary>
        /// Opens Explorer with the file selected.
        /// </summary>
        public void ShowCSVFileInExplorer(string path)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = "/select,\"" + path + "\"",
                UseShellExecute = true
            });
        }

        private static void AppendRow(StringBuilder csv, params string[] fields)
        {
            csv.Append(string.Join(",", fields.Select(QuoteField)));
            csv.Append("\r\n");
        }

        private static string QuoteField(string field)
        {
            return "\"" + (field ?? "").Replace("\"", "\"\"") + "\"";
        }
    }
}
