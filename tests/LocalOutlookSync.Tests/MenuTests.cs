/*
 * Drives the program's menu through ProgramRun.Run: each run gets a sync file as argument and the
 * menu choices as stdin. The tests then check the printed text, the calendar file and
 * mp_mappings.csv. In the scripts, d toggles debug output, 1 syncs, 2 searches by subject, 3
 * changes and 4 deletes by EntryID, 40 deletes the loaded data, and each script ends with 9.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LocalOutlookSync.Tests
{
    public class MenuTests
    {
        // Erster Start mit Sync-Datei (Ids E-/S-/F-<id>), danach liegen Kalender und Mappings im Ordner
        static string SyncedFolder(string id = "1")
        {
            var dir = ProgramRun.NewFolder();
            ProgramRun.WriteSyncFile(dir, "A.json.pmsnc", id);
            ProgramRun.Run(dir, "A.json.pmsnc", "9\n");
            return dir;
        }

        /// <summary>
        /// Same ids 1, one hour later and optionally with another customer, so a sync has to update
        /// the appointments already mapped.
        /// </summary>
        static string SecondStart(string dir, string input, string customer = "Muster GmbH")
        {
            ProgramRun.WriteSyncFile(dir, "B.json.pmsnc", "1", customer, ProgramRun.From.AddHours(1));
            return ProgramRun.Run(dir, "B.json.pmsnc", input);
        }

        /// <summary>
        /// Number of non-overlapping occurrences of text.
        /// </summary>
        static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        [Fact]
        public void Sync_SecondStartAndSecondSync_UpdateTheSameAppointments()
        {
            var dir = SyncedFolder();
            var first = ProgramRun.Mappings(dir);

            var output = SecondStart(dir, "d\n1\n9\n", "Neu GmbH");

            Assert.Contains("VORHANDEN Outlook-ID bereits vorhanden >> PM-ID:E-1", output);
            // Only the menu sync runs with debug on, giving one UPDATE True per entry; there is no
            // NEU line, since all ids are mapped already.
            Assert.Equal(3, Count(output, "UPDATE True"));
            Assert.DoesNotContain("NEU ", output);
            Assert.Equal(first, ProgramRun.Mappings(dir));
            Assert.Equal(3, ProgramRun.Calendar(dir).Count);
            var ev = ProgramRun.Appointment(dir, first["E-1"]);
            // The subject is the status in brackets followed by the customer.
            Assert.Equal("[geplant] Neu GmbH", (string)ev.Element("Subject"));
            Assert.Equal(ProgramRun.From.AddHours(1), (System.DateTime)ev.Element("Start"));
        }

        [Fact]
        public void Search_FindsSubjectPartInAnyCase()
        {
            var dir = ProgramRun.NewFolder();
            ProgramRun.WriteSyncFile(dir, "A.json.pmsnc");

            // "mUSTER gmbh" must match "[geplant] Muster GmbH", and "Nirgends" matches nothing.
            var output = ProgramRun.Run(dir, "A.json.pmsnc", "2\nmUSTER gmbh\n2\nNirgends\n9\n");

            Assert.Contains($"Gefunden: [geplant] Muster GmbH ({ProgramRun.Mappings(dir)["E-1"]})", output);
            Assert.Contains("Kein Termin gefunden", output);
        }

        [Fact]
        public void ChangeSubject_ByEntryId_RefusesEmptyOrUnknownId()
        {
            var dir = SyncedFolder();
            var id = ProgramRun.Mappings(dir)["E-1"];

            // Change with the real id, then with an empty line, then with an unknown id; only the
            // first succeeds.
            var output = SecondStart(dir, $"3\n{id}\n3\n\n3\nunbekannt\n9\n");

            Assert.Equal(1, Count(output, "Termin geändert."));
            Assert.Equal(2, Count(output, "Änderung fehlgeschlagen (ungültige EntryID?)."));
            Assert.Equal("Geänderter Termin", (string)ProgramRun.Appointment(dir, id).Element("Subject"));
        }

        [Fact]
        public void Delete_ByEntryId_DropsMapping_RefusesEmptyOrUnknownId()
        {
            var dir = SyncedFolder();
            var id = ProgramRun.Mappings(dir)["S-1"];

            var output = SecondStart(dir, $"4\n{id}\n4\n\n4\nunbekannt\n9\n");

            Assert.Equal(1, Count(output, "Termin gelöscht."));
            Assert.Equal(2, Count(output, "Löschen fehlgeschlagen (ungültige EntryID?)."));
            Assert.Null(ProgramRun.Appointment(dir, id));
            Assert.Equal(2, ProgramRun.Calendar(dir).Count);
            // The mapping of S-1 goes together with its appointment.
            Assert.Equal(new[] { "E-1", "F-1" }, ProgramRun.Mappings(dir).Keys.OrderBy(k => k));
        }

        [Fact]
        public void DeleteAll_RemovesOnlyTheLoadedData()
        {
            var dir = SyncedFolder("2");

            // The folder holds id 2 and the second start loads id 1. Then 40 removes what was
            // loaded, leaving the three id-2 appointments and their mappings.
            SecondStart(dir, "40\n9\n");

            Assert.Equal(3, ProgramRun.Calendar(dir).Count);
            Assert.Equal(new[] { "E-2", "F-2", "S-2" }, ProgramRun.Mappings(dir).Keys.OrderBy(k => k));
        }

        [Fact]
        public void Debug_TogglesDetailLines_UnknownChoiceIsReported()
        {
            var dir = ProgramRun.NewFolder();
            ProgramRun.WriteSyncFile(dir, "A.json.pmsnc");

            // x is unknown, and debug is on only for the first of the two menu syncs.
            var output = ProgramRun.Run(dir, "A.json.pmsnc", "x\nd\n1\nd\n1\n9\n");

            Assert.Contains("Unbekannte Auswahl.", output);
            var on = output.IndexOf("DEBUG aktiv.");
            var off = output.IndexOf("DEBUG inaktiv.");
            Assert.True(on > 0 && off > on);
            // Without debug, the sync at start prints no detail lines.
            Assert.DoesNotContain("NEU ", output.Substring(0, on));
            Assert.Equal(3, Count(output.Substring(on, off - on), "UPDATE True"));
            Assert.DoesNotContain("UPDATE", output.Substring(off));
        }
    }
}
