/*
 * Runs the program end to end on a sync file and checks its console summary, the renaming of the
 * consumed file, the id mapping and the appointments written to the calendar.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LocalOutlookSync.Tests
{
    public class SyncFileStartTests
    {
        [Fact]
        public void StartWithSyncFile_LoadsRenamesAndSyncsIntoCalendar()
        {
            var dir = ProgramRun.NewFolder();
            ProgramRun.WriteSyncFile(dir, "X.json.pmsnc");

            var output = ProgramRun.Run(dir, "X.json.pmsnc", "9\n");

            Assert.Contains("1 Kundentermine, 1 Sonderzeiten und 1 Fehlzeiten", output);
            Assert.Contains("Abgleich Fertig.", output);
            // The consumed file is expected to remain only under its name plus "_import".
            Assert.False(File.Exists(Path.Combine(dir, "X.json.pmsnc")));
            Assert.True(File.Exists(Path.Combine(dir, "X.json.pmsnc_import")));

            var map = ProgramRun.Mappings(dir);
            // Each source key maps to one appointment, and the three keys match the three calendar
            // entries.
            Assert.Equal(new[] { "E-1", "F-1", "S-1" }, map.Keys.OrderBy(k => k));
            Assert.Equal(3, ProgramRun.Calendar(dir).Count);

            var ev = ProgramRun.Appointment(dir, map["E-1"]);
            // The subject carries the bracketed prefix before the customer name, and the
            // appointment is expected to start at From and end two hours later.
            Assert.Equal("[geplant] Muster GmbH", (string)ev.Element("Subject"));
            Assert.Equal("Hauptstraße 1 , 12345 Musterstadt", (string)ev.Element("Location"));
            Assert.Equal(ProgramRun.From, (DateTime)ev.Element("Start"));
            Assert.Equal(ProgramRun.From.AddHours(2), (DateTime)ev.Element("End"));
            Assert.Contains("Max Mustermann [VorOrt]", (string)ev.Element("Body"));

            var st = ProgramRun.Appointment(dir, map["S-1"]);
            Assert.Equal("[Sonderzeit] Schulung", (string)st.Element("Subject"));
            Assert.Equal(ProgramRun.From.AddDays(1), (DateTime)st.Element("Start"));

            var ab = ProgramRun.Appointment(dir, map["F-1"]);
            Assert.Equal("Urlaub", (string)ab.Element("Subject"));
            // The absence is checked by its end, nine days after From, while the special time is
            // checked by its start, one day after From.
            Assert.Equal(ProgramRun.From.AddDays(9), (DateTime)ab.Element("End"));
        }
    }
}
