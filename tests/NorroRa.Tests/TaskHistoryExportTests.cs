/*
 * Checks that TaskHistoryCSVWriter writes only the entries whose times fall inside the chosen
 * range. Three entries lie before, inside and after that range. The test reads back the file whose
 * path the writer returns, looks for each task name, and deletes the file at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NorroRa.Models;
using NorroRa.Models.History;
using NorroRa.Pages;
using NorroRa.Utilities;
using Xunit;

namespace NorroRa.Tests
{
    public class TaskHistoryExportTests
    {
        [Fact]
        public void CsvExportWritesOnlyTheEntriesOfTheChosenRange()
        {
            DateTime rangeStart = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Local);
            // The end is the last second of the range's last day, so that whole day counts as
            // inside.
            DateTime rangeEnd = new DateTime(2026, 3, 31, 23, 59, 59, DateTimeKind.Local);
            List<TaskHistoryEntry> entries = new List<TaskHistoryEntry>
            {
                CreateEntry("Before range", new DateTime(2026, 2, 27, 10, 0, 0, DateTimeKind.Local)),
                CreateEntry("In range", new DateTime(2026, 3, 15, 10, 0, 0, DateTimeKind.Local)),
                CreateEntry("After range", new DateTime(2026, 4, 2, 10, 0, 0, DateTimeKind.Local)),
            };

            string path = new TaskHistoryCSVWriter().WriteToCSVFile(new Profile("Export " + Guid.NewGuid().ToString("N")), rangeStart, rangeEnd, entries);

            string csv = File.ReadAllText(path);
            Assert.Contains("In range", csv);
            Assert.DoesNotContain("Before range", csv);
            Assert.DoesNotContain("After range", csv);
            File.Delete(path);
        }

        private static TaskHistoryEntry CreateEntry(string taskName, DateTime started)
        {
            long startedSeconds = Timestamp.GetUnixTimestampSecondsFromDateTime(started);
            // Each entry lasts 600 seconds and ends 600 seconds after its start, so the middle
            // entry lies inside the range at both ends and the other two lie wholly outside it.
            return new TaskHistoryEntry(Guid.NewGuid().ToString(), "task", taskName, "timeline", "Timeline", 600, startedSeconds, startedSeconds + 600);
        }
    }
}
