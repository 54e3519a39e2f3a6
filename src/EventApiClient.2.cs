using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;


namespace LocalOutlookSync
{
    /// <summary>
    /// Wraps the web interface's event endpoint and loading of local .json.pmsnc files; both paths
    /// return an ApiResponse whose three lists are never null.
    /// </summary>
    class EventApiClient
    {
        private readonly HttpClient _client;
        private readonly string _apiUrl;

        /// <summary>
        /// One HttpClient per instance, reused for every request this client sends.
        /// </summary>
        public EventApiClient(string apiUrl)
        {
            _client = new HttpClient();
            _apiUrl = apiUrl;
        }

        /// <summary>
        /// Lädt Login- und Event-Daten von der Webschnittstelle (Cloud) und liefert ApiResponse mit allen Events.
        /// </summary>
        public async Task<ApiResponse> LoginUndHoleEvents(string username, string password, string DisplayMode = "ALLE")
        {
            // liest alle Events als JSON-String
            var responseJson = await HoleEvents(username, password, DisplayMode);
            Debug.WriteLine(responseJson);

            // Case-insensitive matching, so "success", "Events" and similar field names bind
            // regardless of the casing the server uses.
            var response = JsonSerializer.Deserialize<ApiResponse>(responseJson, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // Fehlt die Liste? Dann mit leerer Liste aktualisieren
            if (response.Events == null) response.Events = new List<EventItem>();
            // Same null-to-empty rule for all three lists, so callers can iterate them without
            // null checks.
            if (response.SpecialTime == null) response.SpecialTime = new List<SpecialTimeItem>();
            if (response.Absences == null) response.Absences = new List<AbsenceItem>();
            return response;
        }

        /// <summary>
        /// Lädt die JSON-Daten aus einer lokalen .pmsnc-Datei und deserialisiert sie in eine ApiResponse.
        /// Erwartetes JSON-Format siehe <see cref="ApiResponse"/> (z. B. Felder "success", "Events", "SpecialTime", "Absences").
        /// </summary>
        /// <param name="filePath">Absoluter oder relativer Pfad zur Datei (z. B. C:\data\sync.pmsnc)</param>
        /// <returns>ApiResponse mit geladenen Daten</returns>
        /// <exception cref="FileNotFoundException">Wenn die Datei nicht existiert</exception>
        /// <exception cref="JsonException">Wenn der Inhalt kein gültiges JSON ist</exception>
        public async Task<ApiResponse> LoadFromLocalPmsncAsync(string filePath = null)
        {
            // Wenn kein Pfad angegeben wurde: im Programmverzeichnis die einzige .pmsnc-Datei erwarten
            string json;
            // Blank path means auto-discovery. Exactly one candidate is required, because picking
            // one of several could sync the wrong file.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                var baseDir = AppDomain.CurrentDomain.BaseDirectory ?? Directory.GetCurrentDirectory();
                // The pattern requires the double extension, so "data.json.pmsnc" matches but
                // "data.pmsnc" does not.
                var matches = Directory.GetFiles(baseDir, "*.json.pmsnc");
                // Returns a failed response instead of throwing, so Main's retry loop can prompt
                // again after the user drops the file in.
                if (matches == null || matches.Length == 0)
                {
                    Console.WriteLine("Fehler: Keine *.pmsnc-Datei im Programmverzeichnis gefunden.");
                    return new ApiResponse { success = false, Events = new List<EventItem>(), SpecialTime = new List<SpecialTimeItem>(), Absences = new List<AbsenceItem>() };
                }
                if (matches.Length > 1)
                {
                    Console.WriteLine("Es existieren mehrere *.pmsnc - Dateien im Programmverzeichnis. Bitte übergebe den vollständigen Dateipfad als Startparameter.");
                    Console.WriteLine("Fehler: Mehrere .pmsnc-Dateien im Programmverzeichnis gefunden. Bitte gib einen eindeutigen Dateipfad an.");
                    return new ApiResponse { success = false, Events = new List<EventItem>(), SpecialTime = new List<SpecialTimeItem>(), Absences = new List<AbsenceItem>() };
                }
                // A path found here comes from GetFiles and existed a moment ago; File.Exists
                // below still guards against it being removed in between.
                filePath = matches[0];
            }

            // Explicitly passed paths that do not exist throw here rather than returning success =
            // false, unlike the discovery branch.
            if (!File.Exists(filePath))
                throw new FileNotFoundException("Datei nicht gefunden.", filePath);

            try
            {
                // Runs the synchronous read on the thread pool so the awaiting caller is not
                // blocked.
                json = await Task.Run(() => File.ReadAllText(filePath));
            }
            catch (UnauthorizedAccessException ex)
            {
                // Rewrapped so callers only need to handle IOException and JsonException.
                throw new IOException("Keine Berechtigung zum Lesen der Datei.", ex);
            }

            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            ApiResponse response;
            try
            {
                response = JsonSerializer.Deserialize<ApiResponse>(json, options);
            }
            catch (JsonException ex)
            {
                throw new JsonException("Ungültiges JSON in der Datei.", ex);
            }

            // A file containing the JSON literal null deserializes without error, so it is
            // rejected here explicitly.
            if (response == null)
                throw new JsonException("Deserialisierung ergab null.");
            // Fehlt die Liste? Dann mit leerer Liste aktualisieren
            if (response.Events == null) response.Events = new List<EventItem>();
            if (response.SpecialTime == null) response.SpecialTime = new List<SpecialTimeItem>();
            if (response.Absences == null) response.Absences = new List<AbsenceItem>();
            return response;
        }

        // sendet eine Http get Rquest an die Url
        async private Task<string> GetUrl(String url)
        {
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, url);
            var resp = await this._client.SendAsync(req);
            if (!resp.IsSuccessStatusCode)
            {
                Console.WriteLine("Log-in fehlgeschlagen: HTTP " + resp.StatusCode);
            }

            var json = await resp.Content.ReadAsStringAsync();

            return json;
        }

        /// <summary>
        /// Posts credentials and the display mode to the configured API URL; the response body is
        /// returned unparsed.
        /// </summary>
        async private Task<string> HoleEvents(string email, string passwordHash, string DisplayMode = "ALLE")
        {
            // Zugangsdaten im Body (POST), nicht in der URL
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, this._apiUrl);
            // Null arguments are sent as empty fields, so the request is always well formed.
            req.Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "email", email ?? "" },
                { "passwordhash", passwordHash ?? "" },
                { "action", "GetEvents" },
                { "DisplayMode", DisplayMode ?? "" }
            });
            var resp = await this._client.SendAsync(req);
            if (!resp.IsSuccessStatusCode)
            {
                Console.WriteLine("Abruf von Termine fehlgeschlagen: HTTP " + resp.StatusCode);
                return "{}"; // Fehlertext nicht als Events lesen: leere Antwort, success = false
            }

            var json = await resp.Content.ReadAsStringAsync();

            return json;
        }

        /// <summary>
        /// Hands the URL to Process.Start; Main uses it to open the download link.
        /// </summary>
        public static void OpenUrl(string url)
        {
            System.Diagnostics.Process.Start(url);
        }
    }
}
