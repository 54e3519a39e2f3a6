using LocalOutlookSync;
using System;
using System.Diagnostics;              // Process.Start
using System.IO;                       // Directory, File
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;                // CancellationToken
using System.Threading.Tasks;

public class EventApiClient
{
    private readonly HttpClient _http;
    private readonly string _apiUrl;

    public EventApiClient(string apiUrl)
    {
        _apiUrl = apiUrl;
        _http = new HttpClient();
    }

    // Sendet Login + Dataset und holt die Events (bestehender Endpoint).
    public async Task<ApiResponse> LoginUndHoleEvents(string email, string password, string dataset = null)
    {
        var request = new LoginRequest
        {
            email = email,
            password = password,
            // dataset kann null/leerbleiben, wenn nicht gebraucht
            dataset = dataset
        };

        try
        {
            // The HTTP status is not checked. An error status whose body is JSON is deserialized
            // like a success, so the caller has to rely on the success field.
            HttpResponseMessage response = await _http.PostAsJsonAsync(_apiUrl, request);

            var status = response.StatusCode;
            var contentType = response.Content.Headers.ContentType?.MediaType;

            string body = await response.Content.ReadAsStringAsync();

            // Sehr einfache Diagnose: zeigt Status und Content-Type in der Konsole
            Console.WriteLine($"Verbindungs-Status: {status}, Content-Type: {contentType}");

            // Wenn der Body leer ist oder nicht wie JSON aussieht -> abbrechen mit Hinweis
            if (string.IsNullOrWhiteSpace(body) || (!body.TrimStart().StartsWith("{") && !body.TrimStart().StartsWith("[")))
            {
                Console.WriteLine("Fehler: Unerwarteter Response-Body (kein JSON).");
                // Every failure path returns the same shape, with success false and an empty,
                // non-null Events list, so callers can iterate Events without a null check.
                return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
            }

            // JSON-Optionen (tolerant gegenüber leichten Unterschieden wie Zahlen als Strings)
            var options = new JsonSerializerOptions
            {
                NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
            };

            try
            {
                var result = JsonSerializer.Deserialize<ApiResponse>(body, options);
                if (result == null)
                {
                    Console.WriteLine("Fehler: JSON wurde deserialisiert, ergibt aber null.");
                    return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
                }

                return result;
            }
            catch (JsonException jex)
            {
                Console.WriteLine("Fehler beim JSON-Parsing: " + jex.Message);
                return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
            }
        }
        catch (HttpRequestException hex)
        {
            Console.WriteLine($"Netzwerkfehler beim Aufruf der API '{_apiUrl}': {hex.Message}");
            return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
        }
        catch (TaskCanceledException tex)
        {
            // HttpClient reports its timeout as TaskCanceledException. This exception is not an
            // HttpRequestException, so it needs its own catch.
            Console.WriteLine("Timeout/Abbruch beim Aufruf der API: " + tex.Message);
            return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
        }
        catch (Exception ex)
        {
            Console.WriteLine("Unerwarteter Fehler: " + ex.Message);
            return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
        }
    }

    public static  bool isFileExists(string filePath = null)
    {
        // File.Exists returns false for null or invalid paths instead of throwing, so the default
        // argument only prints a message.
        bool exists = File.Exists(filePath);
        if (!exists)
            Console.WriteLine($"Datei nicht gefunden: {filePath}");
        return exists;
      
    }

    // Lädt die erste Datei im Programmverzeichnis, deren Name auf ".json.pmsnc" endet (oder die angegebene Datei).
    public async Task<ApiResponse> LoadFromLocalPmsncAsync(string filePath = null)
    {
        try
        {
            // The search uses the program directory, not the working directory. The fallback only
            // applies if BaseDirectory is null.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory ?? Environment.CurrentDirectory;

            // Falls kein Dateiname übergeben wurde: suche im Programmverzeichnis nach '*.json.pmsnc'
            if (string.IsNullOrWhiteSpace(filePath))
            {
                var files = Directory.GetFiles(baseDir, "*.json.pmsnc");
                if (files == null || files.Length == 0)
                {
                    Console.WriteLine("Keine *.json.pmsnc Datei im Startverzeichnis gefunden.");
                    return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
                }

                // Nimm die erste treffende Datei (falls mehrere vorhanden sind)
                filePath = files[0];
            }

            if (!File.Exists(filePath))
            {
                Console.WriteLine($"Datei nicht gefunden: {filePath}");
                return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
            }

            string body;
            try
            {
                body = await Task.Run(() => File.ReadAllText(filePath));
            }
            catch (Exception ioex)
            {
                Console.WriteLine($"Fehler beim Lesen der Datei '{filePath}': {ioex.Message}");
                return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
            }

            if (string.IsNullOrWhiteSpace(body) || (!body.TrimStart().StartsWith("{") && !body.TrimStart().StartsWith("[")))
            {
                Console.WriteLine("Fehler: Lokale Datei enthält kein gültiges JSON.");
                return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
            }

            var options = new JsonSerializerOptions
            {
                NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
            };

            ApiResponse result;
            try
            {
                result = JsonSerializer.Deserialize<ApiResponse>(body, options);
                if (result == null)
                {
                    Console.WriteLine("Fehler: JSON wurde deserialisiert, ergibt aber null.");
                    return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
                }
            }
            catch (JsonException jex)
            {
                Console.WriteLine("Fehler beim JSON-Parsing der lokalen Datei: " + jex.Message);
                return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
            }

            // Datei umbenennen (kein Löschen) damit nicht erneut geladen wird.
            // Wir hängen "_import" an. Falls Ziel bereits existiert, benutze Zeitstempel.
            try
            {
                string dest = filePath + "_import";
                if (File.Exists(dest))
                {
                    // Example: data.json.pmsnc becomes data.json.pmsnc_20240131153000_import when
                    // data.json.pmsnc_import already exists. Two imports within the same second
                    // would still collide, and the move would throw into the warning catch below.
                    dest = filePath + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_import";
                }
                File.Move(filePath, dest);
            }
            catch (Exception mex)
            {
                Console.WriteLine("Warnung: Datei konnte nicht umbenannt werden: " + mex.Message);
                // fortfahren — wir geben die deserialisierte Response trotzdem zurück
            }
            
            // The parsed result is returned even if the rename failed, which means the same file
            // will be imported again next time.
            return result;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Unerwarteter Fehler beim Laden der lokalen pmsnc-Datei: " + ex.Message);
            return new ApiResponse { success = false, userId = null, Events = new System.Collections.Generic.List<EventItem>() };
        }
    }

    // Öffnet eine URL im Standardbrowser (kann auch direkt von der Form genutzt werden)
    public static void OpenUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return;

        try
        {
            // UseShellExecute true lets Windows open the URL with the default handler. Without it,
            // Process.Start would try to run the URL as an executable.
            var psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Fehler beim Öffnen der URL: " + ex.Message);
        }
    }
}

public class OutlookService
{
    private Microsoft.Office.Interop.Outlook.Application _app;
    private Microsoft.Office.Interop.Outlook.MAPIFolder _calendar;

    public OutlookService()
    {
        _app = new Microsoft.Office.Interop.Outlook.Application();
        // The default calendar is chosen at construction, so CreateAppointment and FindAppointment
        // work without a Set* call. Any failed Set* call leaves the previous target unchanged.
        _calendar = _app.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
    }

    // Setzt den Kalender zurück auf den Standardkalender des Benutzers
    public bool SetCalendarToDefault()
    {
        try
        {
            _calendar = _app.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
            return true;
        }
        catch
        {
            return false;
        }
    }

    // Setzt direkt einen Outlook.MAPIFolder als Zielkalender (z. B. aus Dialog ausgewählt)
    public void SetCalendarFolder(Microsoft.Office.Interop.Outlook.MAPIFolder folder)
    {
        if (folder != null)
            _calendar = folder;
    }

    // Bequemer Weg: Sucht eine Mailbox per Anzeigenamen und setzt den Kalenderordner
    // mit dem angegebenen Namen (Standard: "Calendar")
    public bool SetCalendarByMailboxAndFolder(string mailboxName, string calendarFolderName = "Calendar")
    {
        if (string.IsNullOrWhiteSpace(mailboxName))
            return false;

        try
        {
            Microsoft.Office.Interop.Outlook.Folders nsFolders = _app.Session.Folders;
            // An unknown name makes the COM indexer throw rather than return null, so in practice
            // the catch below handles the miss and the method returns false.
            Microsoft.Office.Interop.Outlook.MAPIFolder mailboxFolder = nsFolders[mailboxName]; // versucht direkten Zugriff
            if (mailboxFolder == null)
                return false;

            // Innerhalb der Mailbox den Kalenderordner suchen
            Microsoft.Office.Interop.Outlook.MAPIFolder candidate = mailboxFolder.Folders[calendarFolderName];
            if (candidate == null)
                return false;

            _calendar = candidate;
            return true;
        }
        catch
        {
            return false;
        }
    }

    // Versucht, einen freigegebenen Kalender einer anderen Person zu öffnen:
    // recipientNameOrAddress -> z.B. "Mustermann, Max" oder "max.mustermann@example.com"
    public bool SetSharedCalendar(string recipientNameOrAddress)
    {
        if (string.IsNullOrWhiteSpace(recipientNameOrAddress))
            return false;

        try
        {
            Microsoft.Office.Interop.Outlook.Recipient recipient = _app.Session.CreateRecipient(recipientNameOrAddress);
            // Resolve checks the name against the address book. Without it, Resolved stays false
            // and GetSharedDefaultFolder would fail.
            recipient.Resolve();

            if (!recipient.Resolved)
                return false;

            // Versuch, den freigegebenen Kalender der gegebenen Mailbox zu abrufen
            Microsoft.Office.Interop.Outlook.MAPIFolder sharedCal = _app.Session.GetSharedDefaultFolder(recipient,
                Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);

            if (sharedCal == null)
                return false;

            _calendar = sharedCal;
            return true;
        }
        catch
        {
            return false;
        }
    }

    // Gibt eine Liste (Outlook.MAPIFolder) zurück, die vom aktuell angemeldeten Benutzer (Session)
    // beschreibbar sind. Prüft nur beschreibbare Kalenderordner (GetDefaultFolder(olFolderCalendar)) und
    // zusätzlich alle Folders[...] namens "Calendar" in allen Mailboxen.
    // Rückgabe kann mit CreateAppointment verwendet werden, indem vorher SetCalendarFolder(...) aufgerufen wird.
    public System.Collections.Generic.List<Microsoft.Office.Interop.Outlook.MAPIFolder> GetWritableCalendars()
    {
        var list = new System.Collections.Generic.List<Microsoft.Office.Interop.Outlook.MAPIFolder>();

        try
        {
            // 1) Standardkalender aller Mailboxen (Stores)
            foreach (Microsoft.Office.Interop.Outlook.Store store in _app.Session.Stores)
            {
                try
                {
                    // Each store and each folder has its own try block, so one unreachable mailbox
                    // does not discard the calendars already collected.
                    Microsoft.Office.Interop.Outlook.MAPIFolder storeCal = null;
                    try
                    {
                        storeCal = store.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
                    }
                    catch
                    {
                        storeCal = null;
                    }

                    if (storeCal != null)
                    {
                        // Nur hinzufügen, wenn Create-Berechtigung vorhanden
                        if (HasWriteAccess(storeCal))
                            list.Add(storeCal);
                    }
                }
                catch
                {
                    // Ignoriere einzelne Store-Fehler
                }
            }

            // 2) Alle Foldernamen namens "Calendar" im Navigationsbaum (z. B. freigegebene Kalender)
            foreach (Microsoft.Office.Interop.Outlook.MAPIFolder root in _app.Session.Folders)
            {
                try
                {
                    Microsoft.Office.Interop.Outlook.MAPIFolder candidate = null;
                    try
                    {
                        // Folders["Calendar"] matches the literal folder name only. A mailbox
                        // whose calendar has a localized name is not found here and depends on
                        // step 1.
                        candidate = root.Folders["Calendar"];
                    }
                    catch
                    {
                        candidate = null;
                    }

                    // List.Contains compares the COM wrapper references, not the folder identity.
                    // A folder already found in step 1 may therefore be tested again and added
                    // twice.
                    if (candidate != null && !list.Contains(candidate))
                    {
                        if (HasWriteAccess(candidate))
                            list.Add(candidate);
                    }
                }
                catch
                {
                    // Ignoriere einzelne Ordnerfehler
                }
            }
        }
        catch
        {
            // Falls Zugriff auf Stores/Session fehlschlägt, gib was vorhanden ist zurück
        }

        return list;
    }

    // Prüft ob der angegebene Ordner zum Anlegen von Items berechtigt ist (beschreibbar)
    private bool HasWriteAccess(Microsoft.Office.Interop.Outlook.MAPIFolder folder)
    {
        if (folder == null) return false;
        try
        {
            // Write access is tested by saving and deleting a real, uniquely named item, not by
            // reading permissions. A store that rejects the item makes Save or Delete throw, and
            // that throw is taken as "no access". If Save succeeds but Delete fails, the test item
            // is left behind and the method returns false.
            Microsoft.Office.Interop.Outlook.Items items = folder.Items;
            // Versuche ein temporäres Item zu erstellen und sofort wieder zu löschen.
            Microsoft.Office.Interop.Outlook.AppointmentItem test = (Microsoft.Office.Interop.Outlook.AppointmentItem)
                items.Add(Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);

            // Markiere Test-Item und versuche direkt zu speichern + zu löschen.
            test.Subject = "__perm_test__" + Guid.NewGuid().ToString("N");
            // The test item lies in the future, is marked free and has its reminder off. While it
            // exists it blocks no time and raises no reminder.
            test.Start = DateTime.Now.AddMinutes(5);
            test.End = DateTime.Now.AddMinutes(6);
            test.BusyStatus = Microsoft.Office.Interop.Outlook.OlBusyStatus.olFree;
            test.ReminderSet = false;
            test.Save();
            test.Delete();

            return true;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // Keine Schreibrechte oder Operation nicht erlaubt
            return false;
        }
        catch
        {
            return false;
        }
    }

    // Erstellt einen Termin und gibt die EntryID des erstellten Termins zurück.
    // Die EntryID ist nach Speicherung verfügbar.
    public string CreateAppointment(string subject, string body, DateTime start, DateTime end, string location = "")
    {
        // Wenn _calendar nicht gesetzt ist, verwende den Standardkalender
        if (_calendar == null)
        {
            // _calendar is only null if it was never set. Set methods never assign null, so this
            // acts as a fallback only.
            _calendar = _app.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
        }

        Microsoft.Office.Interop.Outlook.AppointmentItem appt =
            (Microsoft.Office.Interop.Outlook.AppointmentItem)_calendar.Items.Add(Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);

        appt.Subject = subject;
        appt.Body = body;
        appt.Start = start;
        appt.End = end;
        appt.Location = location;

        // Erinnerung
        appt.ReminderSet = true;
        // Every created appointment gets a fixed 15-minute reminder. UpdateAppointment does not
        // change it.
        appt.ReminderMinutesBeforeStart = 15;

        appt.Save();

        // Nach Save ist die EntryID verfügbar (GlobalAppointmentID alternativ verfügbar bei speziellen Backends)
        return appt.EntryID;
    }

    // Holt ein AppointmentItem anhand der EntryID (nach Save verfügbar)
    public Microsoft.Office.Interop.Outlook.AppointmentItem GetAppointmentById(string entryId)
    {
        try
        {
            // Statt direkt auf _app.GetItemFromID zuzugreifen (Late-Binding-Problem),
            // nutze die Session (NameSpace) — liefert den Termin, falls passende ID.
            return _app.Session.GetItemFromID(entryId, Type.Missing) as Microsoft.Office.Interop.Outlook.AppointmentItem;
        }
        catch
        {
            return null;
        }
    }
    // Aktualisiert einen bestehenden Termin. Nur nicht-null Parameter werden geändert.
    // Rückgabe: true bei Erfolg, false wenn Termin nicht gefunden oder Fehler.
    public bool UpdateAppointment(string entryId, string newSubject = null, string newBody = null,
                                  DateTime? newStart = null, DateTime? newEnd = null, string newLocation = null)
    {
        // Only the ID lookup is guarded. Exceptions from the setters or from Save, for example End
        // before Start, reach the caller instead of returning false.
        Microsoft.Office.Interop.Outlook.AppointmentItem appt = GetAppointmentById(entryId);
        if (appt == null)
            return false;

        if (newSubject != null)
            appt.Subject = newSubject;

        if (newBody != null)
            appt.Body = newBody;

        // Start and End are set independently. Moving only Start past the current End fails on
        // Save.
        if (newStart.HasValue)
            appt.Start = newStart.Value;

        if (newEnd.HasValue)
            appt.End = newEnd.Value;

        if (newLocation != null)
            appt.Location = newLocation;

        appt.Save();
        return true;
    }

    // Löscht einen Termin anhand EntryID. Rückgabe true bei Erfolg.
    public bool DeleteAppointment(string entryId)
    {
        Microsoft.Office.Interop.Outlook.AppointmentItem appt = GetAppointmentById(entryId);
        if (appt == null)
            return false;

        try
        {
            appt.Delete();
        }
        catch
        {
            return false;
        }

        return true;
    }

    // Einfache Suche nach Betreff (enthält). Gibt den ersten Treffer zurück oder null.
    public Microsoft.Office.Interop.Outlook.AppointmentItem FindAppointment(string subjectContains)
    {
        // Wenn _calendar null ist, verwenden wir den Standardkalender
        if (_calendar == null)
        {
            _calendar = _app.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
        }

        Microsoft.Office.Interop.Outlook.Items items = _calendar.Items;
        // Sortieren nach Start
        items.Sort("[Start]");
        // Serien nicht in Einzeltermine aufklappen: eine Serie ohne Enddatum hätte unendlich viele,
        // und ohne Treffer liefe die Schleife endlos. Die Serie selbst trägt denselben Betreff.
        items.IncludeRecurrences = false;

        // The foreach casts every item to AppointmentItem, so a non-appointment item in the folder
        // throws an InvalidCastException to the caller. There is no try/catch here, unlike the
        // other lookups.
        foreach (Microsoft.Office.Interop.Outlook.AppointmentItem item in items)
        {
            // The match is case-insensitive and ordinal, and the first match in start order is
            // returned. A null subjectContains makes IndexOf throw, and an empty string matches
            // the first item with a subject.
            if (item.Subject != null && item.Subject.IndexOf(subjectContains, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return item;
            }
        }

        return null;
    }
}
