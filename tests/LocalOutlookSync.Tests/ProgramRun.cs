/*
 * Runs the built LocalOutlookSync.exe under mono as a child process and reads back what it leaves
 * in its folder. NewFolder copies the program, its config and all DLLs into a fresh temp folder,
 * so each run has its own calendar file and mapping files. WriteSyncFile adds a sync file, Run or
 * Terminal starts the program there, and Mappings, Calendar and Appointment read the results. Run
 * hands over all input at once and returns stdout at exit. Terminal runs the program under script,
 * so it has a terminal and a test can answer prompts as they appear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LocalOutlookSync.Tests
{
    // Startet das gebaute Programm mit Mono in einem eigenen Ordner und liest Kalender und Mappings aus.
    internal static class ProgramRun
    {
        public static string NewFolder(string apiUrl = null)
        {
            var dir = Path.Combine(Path.GetTempPath(), "los-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                var name = Path.GetFileName(f);
                // The prefix also takes LocalOutlookSync.exe.config, which the next step may edit.
                if (name.EndsWith(".dll") || name.StartsWith("LocalOutlookSync.exe"))
                    File.Copy(f, Path.Combine(dir, name));
            }
            var config = Path.Combine(dir, "LocalOutlookSync.exe.config");
            if (apiUrl != null)
                File.WriteAllText(config, File.ReadAllText(config).Replace("https://servicebericht.example/webcal/locoutsy.php", apiUrl));
            return dir;
        }

        // Kundentermin, Sonderzeit und Fehlzeit mit den Ids E-, S- und F-<id>
        public static string Entries(string id, string customer, DateTime from) =>
            $@"""Events"":[{{""MP_DB_ID"":""E-{id}"",""DateTimeFrom"":""{from:yyyy-MM-dd HH:mm:ss}"",""DateTimeUntil"":""{from.AddHours(2):yyyy-MM-dd HH:mm:ss}"",
""TerminTypeNr"":2,""CustomerName"":""{customer}"",""CustomerStreet"":""Hauptstraße 1"",""CustomerPLZ"":""12345"",""CustomerOrt"":""Musterstadt"",""EventStatus"":""geplant"",
""AdditionalPersons"":[{{""FirstName"":""Max"",""Surname"":""Mustermann"",""TerminTypeNr"":2}}],""EventLog"":[{{""Date"":""2030-01-02"",""Description"":""angelegt"",""Mode"":1}}]}}],
""SpecialTime"":[{{""DB_ID"":""S-{id}"",""DateTimeFrom"":""{from.AddDays(1):yyyy-MM-dd HH:mm:ss}"",""DateTimeUntil"":""{from.AddDays(1).AddHours(4):yyyy-MM-dd HH:mm:ss}"",""Designation"":""Schulung""}}],
""Absences"":[{{""DB_ID"":""F-{id}"",""DateTimeFrom"":""{from.AddDays(7):yyyy-MM-dd HH:mm:ss}"",""DateTimeUntil"":""{from.AddDays(9):yyyy-MM-dd HH:mm:ss}"",""Designation"":""Urlaub""}}]";

        /// <summary>
        /// A fixed start, so tests can compare exact times such as From.AddHours(1).
        /// </summary>
        public static readonly DateTime From = new DateTime(2030, 3, 4, 9, 0, 0);

        public static string WriteSyncFile(string dir, string name, string id = "1", string customer = "Muster GmbH", DateTime? from = null)
        {
            var path = Path.Combine(dir, name);
            // userId stays 17 whatever id is used.
            File.WriteAllText(path, @"{""success"":true,""userId"":""17""," + Entries(id, customer, from ?? From) + "}");
            return path;
        }

        public static string Run(string dir, string args, string input)
        {
            var psi = new ProcessStartInfo("mono", "LocalOutlookSync.exe " + args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var p = Process.Start(psi))
            {
                // Reading starts before input is written, so the program cannot stall on a full
                // output pipe.
                var output = p.StandardOutput.ReadToEndAsync();
                p.StandardInput.Write(input);
                // Closing stdin ends the input after the scripted answers.
                p.StandardInput.Close();
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    // After Kill the pipe closes, so the output read so far can go into the
                    // message.
                    throw new TimeoutException("Programm endete nicht: " + output.Result);
                }
                return output.Result;
            }
        }

        // MP_DB_ID -> OutlookEntryId aus mp_mappings.csv
        public static Dictionary<string, string> Mappings(string dir) =>
            File.ReadAllLines(Path.Combine(dir, "mp_mappings.csv")).Skip(1)
                .Select(l => l.Split(';')).ToDictionary(p => p[0], p => p[1]);

        /// <summary>
        /// Each AppointmentItem element is one saved appointment, with its EntryID as a child
        /// element.
        /// </summary>
        public static List<XElement> Calendar(string dir) =>
            XDocument.Load(Path.Combine(dir, "outlook_kalender.xml")).Root.Elements("AppointmentItem").ToList();

        /// <summary>
        /// Null when no appointment has this EntryID, as after a delete.
        /// </summary>
        public static XElement Appointment(string dir, string entryId) =>
            Calendar(dir).SingleOrDefault(a => (string)a.Element("EntryID") == entryId);
    }

    // Das Programm ohne Sync-Datei in einem Terminal (script), da die Passworteingabe Console.ReadKey braucht.
    internal sealed class Terminal : IDisposable
    {
        readonly Process p;
        readonly StringBuilder output = new StringBuilder();

        public Terminal(string dir)
        {
            // -q suppresses script's own messages, -e passes on the program's exit code, -c names
            // the command, and /dev/null discards the typescript.
            var psi = new ProcessStartInfo("script", "-qec \"mono LocalOutlookSync.exe\" /dev/null")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            psi.EnvironmentVariables["TERM"] = "xterm";
            p = Process.Start(psi);
            // Characters are copied one at a time, so prompts without a line end, such as "PM
            // Passwort: ", show up in Output at once.
            Task.Run(() =>
            {
                int c;
                while ((c = p.StandardOutput.Read()) >= 0)
                    lock (output) output.Append((char)c);
            });
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void Type(string text)
        {
            p.StandardInput.Write(text);
            // Flush so the text reaches the program without waiting for the buffer to fill.
            p.StandardInput.Flush();
        }

        // Wartet, bis der Text count-mal ausgegeben wurde
        public void WaitFor(string text, int count = 1)
        {
            var until = DateTime.Now.AddSeconds(60);
            string o;
            // Each occurrence removed shortens the text by its length: for output "ab ab" and text
            // "ab", (5 - 1) / 2 = 2.
            while (((o = Output).Length - o.Replace(text, "").Length) / text.Length < count)
            {
                // Fails after 60 seconds, or once the program has exited, showing the output so
                // far.
                if (DateTime.Now > until || p.HasExited) throw new TimeoutException("Nicht ausgegeben: " + text + "\n" + o);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // Gives the program ten seconds to finish after the test's last input before killing
            // it.
            if (!p.WaitForExit(10000)) p.Kill();
        }
    }
}
