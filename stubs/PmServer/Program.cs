// Stand-in für die PM-Webschnittstelle (.../webcal/locoutsy.php): ein kleiner HttpListener-Server.
// Benutzer und ihre Einträge liegen in einer Datendatei; jede Antwort wird aus ihr und der Anfrage berechnet.
// Aufruf: mono PmServer.exe [Präfix] [Datendatei] [Salt]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PmServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/webcal/";
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pmserver_daten.json");
            var salt = args.Length > 2 ? args[2] : "YOUR_PASSWORD_SALT";

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("PM-Stand-in lauscht auf " + prefix + "locoutsy.php");

            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    Answer(ctx, JsonNode.Parse(File.ReadAllText(dataFile)).AsArray(), salt);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Fehler: " + ex.Message);
                    Send(ctx, 500, "text/plain", "Serverfehler");
                }
            }
        }

        static void Answer(HttpListenerContext ctx, JsonArray users, string salt)
        {
            var req = ctx.Request;
            if (!req.Url.AbsolutePath.EndsWith("/locoutsy.php"))
            {
                Send(ctx, 404, "text/plain", "Nicht gefunden");
                return;
            }

            // Download der Sync-Datei: passwordhash = RIPEMD160(Passwort + Salt) in Hex
            if (req.HttpMethod == "GET" && req.QueryString["download"] == "true")
            {
                var user = users.FirstOrDefault(u => string.Equals((string)u["email"], req.QueryString["email"], StringComparison.OrdinalIgnoreCase));
                if (user == null || Ripemd160((string)user["password"] + salt) != req.QueryString["passwordhash"])
                {
                    Send(ctx, 403, "text/plain", "Zugriff verweigert");
                    return;
                }
                ctx.Response.AddHeader("Content-Disposition", "attachment; filename=\"pm_" + user["userId"] + ".json.pmsnc\"");
                Send(ctx, 200, "application/json", Entries(user, null));
                return;
            }

            JsonObject login = null;
            try
            {
                login = JsonNode.Parse(new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd()) as JsonObject;
            }
            catch (JsonException) { }
            if (req.HttpMethod != "POST" || login?["email"] == null || login["password"] == null)
            {
                Send(ctx, 400, "text/plain", "Keine gültige Login-Anfrage");
                return;
            }

            var found = users.FirstOrDefault(u => string.Equals((string)u["email"], (string)login["email"], StringComparison.OrdinalIgnoreCase)
                                                  && (string)u["password"] == (string)login["password"]);
            if (found != null && (bool?)found["blocked"] == true)
                Send(ctx, 200, "application/json", new JsonObject { ["success"] = false, ["message"] = "Benutzer gesperrt" }.ToJsonString());
            else
                Send(ctx, 200, "application/json", Entries(found, (string)login["dataset"]));
        }

        // Antwort mit den Einträgen des Benutzers; "atNOW": nur was heute oder später endet. Ohne Benutzer: leer.
        static string Entries(JsonNode user, string dataset)
        {
            var answer = new JsonObject { ["success"] = true, ["userId"] = user?["userId"]?.DeepClone() };
            foreach (var list in new[] { "Events", "SpecialTime", "Absences" })
            {
                var items = user?[list]?.AsArray().Where(e => dataset != "atNOW" || DateTime.Parse((string)e["DateTimeUntil"]) >= DateTime.Today);
                answer[list] = new JsonArray((items ?? Enumerable.Empty<JsonNode>()).Select(e => e.DeepClone()).ToArray());
            }
            return answer.ToJsonString();
        }

        static string Ripemd160(string value)
        {
            using (var ripemd = RIPEMD160.Create())
                return string.Concat(ripemd.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(b => b.ToString("x2")));
        }

        static void Send(HttpListenerContext ctx, int status, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
