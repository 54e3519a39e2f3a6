/*
 * Runs the program against the PmServer program over HTTP. PmServerFixture writes a data file with
 * two users, starts PmServer.exe under mono on a free loopback port and waits for its first output
 * line before any test runs. xUnit shares the fixture among all tests of LoginTests and kills the
 * server when they are done. The tests either type the login into a Terminal and check the printed
 * text and the mappings left behind, or call EventApiClient directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace LocalOutlookSync.Tests
{
    // Startet den PM-Stand-in auf einem freien Port mit zwei Benutzern; bert ist gesperrt.
    public sealed class PmServerFixture : IDisposable
    {
        readonly Process server;

        public string Url { get; }

        public PmServerFixture()
        {
            var data = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N") + ".json");
            // Entries start yesterday at 9:00. The appointment ends yesterday at 11:00 and is
            // dropped by the atNOW filter. The special time (today 9:00 to 13:00) and the absence
            // (six to eight days ahead) remain, hence the counts 0, 1 and 1 below.
            var yesterday = DateTime.Today.AddDays(-1).AddHours(9);
            File.WriteAllText(data, "[" +
                @"{""email"":""anna@pm.example"",""password"":""geheim"",""userId"":""17""," + ProgramRun.Entries("1", "Anna AG", yesterday) + "}," +
                @"{""email"":""bert@pm.example"",""password"":""sommer"",""userId"":""18"",""blocked"":true," + ProgramRun.Entries("2", "Bert AG", yesterday) + "}]");
            var prefix = $"http://127.0.0.1:{FreePort()}/webcal/";
            Url = prefix + "locoutsy.php";
            server = Process.Start(new ProcessStartInfo("mono", $"PmServer.exe {prefix} {data}")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The first line is the listening message printed after Start, so requests cannot
            // arrive before the server is ready.
            server.StandardOutput.ReadLine();
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released for the
            // caller.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => server.Kill();
    }

    public class LoginTests : IClassFixture<PmServerFixture>
    {
        readonly PmServerFixture server;

        public LoginTests(PmServerFixture server) { this.server = server; }

        static void Login(Terminal t, string user, string password)
        {
            t.WaitFor("PM Benutzername: ");
            t.Type(user + "\n");
            t.WaitFor("PM Passwort: ");
            t.Type(password + "\n");
        }

        [Fact]
        public void Login_SyncsTheEntriesFromTodayOn()
        {
            var dir = ProgramRun.NewFolder(server.Url);
            using (var t = new Terminal(dir))
            {
                Login(t, "anna@pm.example", "geheim");
                t.WaitFor("Abgleich Fertig.");
                t.Type("9\n");
                Assert.Contains("ab heute 0 Kundentermine, 1 Sonderzeiten und 1 Fehlzeiten", t.Output);
            }
            // E-1 ended yesterday, so only the special time and the absence got mappings.
            Assert.Equal(new[] { "F-1", "S-1" }, ProgramRun.Mappings(dir).Keys.OrderBy(k => k));
        }

        [Fact]
        public void Login_WrongPassword_IsReported()
        {
            using (var t = new Terminal(ProgramRun.NewFolder(server.Url)))
            {
                Login(t, "anna@pm.example", "falsch");
                t.WaitFor("Login fehlgeschlagen. Bitte überprüfe deine Zugangsdaten.");
                t.Type("9\n");
            }
        }

        [Fact]
        public void NoDataFromServer_WaitsForSyncFileInProgramFolder()
        {
            var dir = ProgramRun.NewFolder(server.Url);
            using (var t = new Terminal(dir))
            {
                Login(t, "bert@pm.example", "sommer");
                t.WaitFor("Drücke eine Taste zum Fortfahren...");
                // bert is blocked, so the server answers success false and the program waits for a
                // sync file instead.
                Assert.Contains("Keine Daten von PM-Webschnittstelle erhalten.", t.Output);
                t.Type("x");
                t.WaitFor("Datei nicht gefunden. Bitte erneut versuchen.");
                ProgramRun.WriteSyncFile(dir, "pm_18.json.pmsnc", "2");
                t.Type("x");
                // WaitFor counts every occurrence in the whole output, so a count of 3 is needed
                // to get past the prompts printed before.
                t.WaitFor("Drücke eine Taste zum Fortfahren...", 3);
                t.Type("x");
                t.WaitFor("Abgleich Fertig.");
                t.Type("9\n");
            }
            Assert.True(File.Exists(Path.Combine(dir, "pm_18.json.pmsnc_import")));
            // Unlike the login, the sync file's entries all get mappings, customer appointment
            // included.
            Assert.Equal(new[] { "E-2", "F-2", "S-2" }, ProgramRun.Mappings(dir).Keys.OrderBy(k => k));
        }

        [Fact]
        public async Task LoginUndHoleEvents_NoJsonOrNoServer_GivesNoSuccessAndEmptyEvents()
        {
            // The PM server answers 404 plain text for any other path, and nothing listens on a
            // newly freed port; both cases must give success false with an empty, non-null Events
            // list.
            var notJson = server.Url.Replace("locoutsy.php", "anders.php");
            var noServer = $"http://127.0.0.1:{PmServerFixture.FreePort()}/webcal/locoutsy.php";
            foreach (var url in new[] { notJson, noServer })
            {
                var result = await new global::EventApiClient(url).LoginUndHoleEvents("anna@pm.example", "geheim", "atNOW");
                Assert.False(result.success, url);
                Assert.NotNull(result.Events);
                Assert.Empty(result.Events);
            }
        }
    }
}
