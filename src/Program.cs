/*
 * Runs an interactive console sync that mirrors customer events, special times and absences into
 * an Outlook calendar. The data come from a .json.pmsnc file named on the command line, or from a
 * login posted through EventApiClient. If the web load fails, a download link opens and the
 * program waits for exactly one .json.pmsnc file beside the executable. A menu loop then works on
 * the loaded ApiResponse, looking up each source id in CsvEventStore to choose between updating
 * the stored Outlook entry and creating one. Static helpers gather calendar folders across all
 * Outlook stores without duplicates.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace LocalOutlookSync
{
    class Program
    {
        static async Task Main(string[] args)
        {
            string pw_salt = "YOUR_PASSWORD_SALT";
            // The value is read from the apiurl appSettings key; a missing key gives null, which
            // is passed on to EventApiClient unchanged.
            string apiurl = ConfigurationManager.AppSettings["apiurl"];

            string pm_username = "";
            string pm_password = "";

            bool DEBUG_TEXT = false;

            // Starts at 1 so the first pass of the menu loop runs option 1 without waiting for
            // input; the loop then resets it to 0.
            int AUTO_SYNC_COUNT = 1;

            var api = new global::EventApiClient(apiurl);

            // Überprüfe, ob eine gültige .pmsnc-Datei als Argument übergeben wurde
            string fileArg = null;
            try
            {
                // Takes the first argument that ends with .json.pmsnc in any letter case and names
                // an existing file. For example, args "-x" and "data.json.pmsnc" pick the second
                // when that file exists. With no match FirstOrDefault yields null, and the login
                // path is used instead.
                fileArg = args?.FirstOrDefault(a => !string.IsNullOrWhiteSpace(a)
                                                    && a.EndsWith(".json.pmsnc", StringComparison.OrdinalIgnoreCase)
                                                    && File.Exists(a));
            }
            catch { fileArg = null; }

            ApiResponse result;
            if (!string.IsNullOrWhiteSpace(fileArg))
            {
                Console.WriteLine($"Lade lokale pmsnc-Datei: {fileArg}");
                // Errors finding, reading or parsing the file are thrown by
                // LoadFromLocalPmsncAsync and are not caught here. Only a parsed response whose
                // success is false reaches the exit below.
                result = await api.LoadFromLocalPmsncAsync(fileArg);
                if (!result.success)
                {
                    Console.WriteLine("Fehler: Die angegebene Datei konnte nicht geladen werden. Programm wird beendet.");
                    return;
                }
            }
            else
            {
                Console.WriteLine("Bitte gebe dein PM Login ein.");
                Console.Write("PM Benutzername: ");
                pm_username = Console.ReadLine();

                Console.Write("PM Passwort: ");
                // Hash.ReadPassword supplies the value that LoginUndHoleEvents posts as the
                // passwordhash form field.
                pm_password = Hash.ReadPassword();

                // atNOW is sent as DisplayMode. On a non-success HTTP status HoleEvents returns
                // the JSON {}, so no lists arrive from the server and LoginUndHoleEvents fills all
                // three with empty lists.
                result = await api.LoginUndHoleEvents(pm_username, pm_password, "atNOW");
            }

            Console.WriteLine();
            if (result.success)
            {
                // A response with success true but a null userId only prints the login message.
                // Execution still continues into the Outlook part with whatever lists were
                // returned.
                if (result.userId == null)
                {
                    Console.WriteLine("Login fehlgeschlagen. Bitte überprüfe deine Zugangsdaten.");
                }
                else
                {
                    Console.WriteLine("Daten von PM-Webschnittstelle geladen.");

                    // Zähle geladene Einträge (robust gegen null)
                    int eventCount = 0;
                    int specialTimeCount = 0;
                    int absenceCount = 0;
                    try
                    {
                        if (result.Events != null) eventCount = result.Events.Count;
                        if (result.SpecialTime != null) specialTimeCount = result.SpecialTime.Count;
                        if (result.Absences != null) absenceCount = result.Absences.Count;
                    }
                    catch
                    {
                        // ignore counting errors
                    }

                    Console.WriteLine($"Es wurden ab heute {eventCount} Kundentermine, {specialTimeCount} Sonderzeiten und {absenceCount} Fehlzeiten für den Benutzer gefunden.");
                }
            }
            else
            {
                Console.WriteLine("Keine Daten von PM-Webschnittstelle erhalten.");
                Console.WriteLine("Lade dir die Sync Datei herunter und lege diese in den gleichen Ordner wie das Programm.");

                // Automatisches Öffnen der Login-URL im Standardbrowser
                String url = apiurl + "?download=true&email=" + Uri.EscapeDataString(pm_username ?? "") + "&passwordhash=" + Hash.Ripemd160Hash(pm_password, pw_salt);
                // The URL is apiurl plus ?download=true, the escaped user name and
                // Hash.Ripemd160Hash of the password with pw_salt. For example, the user name
                // "user name" becomes email=user%20name.
                global::EventApiClient.OpenUrl(url);
                Console.WriteLine("Drücke eine Taste zum Fortfahren...");
                Console.ReadKey();

                do
                {
                    // Called without a path, so it expects exactly one *.json.pmsnc file in the
                    // program directory. Zero or several files give success false and another
                    // round. Read or JSON errors throw out of Main. A key press is awaited after
                    // every attempt, including the successful one.
                    result = await api.LoadFromLocalPmsncAsync();
                    if (!result.success)
                    {
                        Console.WriteLine("Datei nicht gefunden. Bitte erneut versuchen.");
                    }
                    Console.WriteLine("Drücke eine Taste zum Fortfahren...");
                    Console.ReadKey();
                } while (!result.success);
            }

            
            // Constructing OutlookService starts its own Outlook COM object. SetCalendarToDefault
            // must run next, before any appointment call, because those calls use the selected
            // folder it sets.
            var outlook = new global::OutlookService();

            // Outlook Instanz (dieselbe Instanz wird von OutlookService verwendet). 
            Outlook.Application app = new Outlook.Application();

            // Optional: aktuell ausgewählten Ziel-Kalender-Ordner merken
            Outlook.MAPIFolder selectedFolder = null;

            Console.WriteLine();
            // Setze CalendarFolder to default if nothing is selected
            outlook.SetCalendarToDefault();

            while (true)
            {
                Console.WriteLine();
                Console.WriteLine("1)  Termine abgleichen");
                Console.WriteLine("2)  Termin suchen");
                Console.WriteLine("4)  Termin löschen");
                Console.WriteLine("40) Alle Termine löschen (VORSICHT!)");
                Console.WriteLine("9)  beenden");
                Console.WriteLine("d)  Debug Meldungen");
                Console.Write("Auswahl: ");
                var input = "";

                
                // Only the first pass takes this branch, so the sync runs once automatically right
                // after loading; the menu text and prompt are still printed before it.
                if(AUTO_SYNC_COUNT == 1)
                {
                    input = "1";
                    AUTO_SYNC_COUNT = 0;
                }
                else
                {
                    input = Console.ReadLine();
                }
                

                // Choices compare the raw line text, so input with surrounding spaces such as " 1"
                // falls through to default.
                switch (input)
                {
                    case "1":
                        if (selectedFolder != null) outlook.SetCalendarFolder(selectedFolder);

                        if (result.success)
                        {
                            // Each event is handled on its own. Its MP_DB_ID decides, through
                            // CsvEventStore.EventExists, whether the stored Outlook entry is
                            // updated or a new one is created and recorded.
                            foreach (var ev in result.Events)
                            {
                                var adresse = "";
                                var addPersonText = "";
                                var eventLogText = "";
                                // The subject is the status in brackets followed by the customer
                                // name, e.g. status "offen" and name "Kunde" give "[offen] Kunde".
                                var eventName = "[" + ev.EventStatus + "] " + ev.CustomerName;

                                // TerminTypeNr equal to 2 builds the location as "street , postal
                                // code town"; any other value gives the fixed text Remote. The
                                // same test labels each additional person [VorOrt] or [Remote].
                                if (ev.TerminTypeNr == 2)
                                {
                                    adresse = ev.CustomerStreet + " , " + ev.CustomerPLZ + " " + ev.CustomerOrt;
                                }
                                else
                                {
                                    adresse = "Remote";
                                }

                                foreach (AdditionalPerson addPerson in ev.AdditionalPersons)
                                {
                                    addPersonText += "\n - " + addPerson.FirstName + " " + addPerson.Surname;

                                    if (addPerson.TerminTypeNr == 2)
                                    {
                                        addPersonText += " [VorOrt] ";
                                    }
                                    else
                                    {
                                        addPersonText += " [Remote] ";
                                    }
                                }

                                // Each log entry starts on a new line with the mode in brackets,
                                // the date and the name; its description follows on the next line.
                                foreach (EventLogItem eventLogItem in ev.EventLog)
                                {
                                    eventLogText += "\n - [" + eventLogItem.Mode + "] " + eventLogItem.Date + " " + eventLogItem.FirstName + " " + eventLogItem.Surname + ": \n" + eventLogItem.Description;
                                }

                                // The body ends with DateTime.Now, so it differs on every sync,
                                // and each update rewrites the body even when the source data did
                                // not change.
                                var eventText = "Beschreibung: \n" + ev.Description + "\n\nAnsprechpartner: " + ev.APFirstname + " " + ev.APSurname + " " + ev.APMail + " " + ev.APMobileNr + " HauptNr:" + ev.CustomerHauoptTel + "\n\nAuftrag: " + ev.OrderName + "(" + ev.OrderNr + ")  >>" + ev.OperationName + "(" + ev.OperationNr + ")\n\nMitarbeiter: " + addPersonText + "\n\nEreignisprotokoll: " + eventLogText + "\n\n\nletzter Datenaustausch vom: " + DateTime.Now;


                                if (CsvEventStore.EventExists(ev.MP_DB_ID))
                                {
                                    if (DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"VORHANDEN Outlook-ID bereits vorhanden >> PM-ID:{ev.MP_DB_ID} ({ev.DateTimeFrom} - {ev.DateTimeUntil}) {ev.CustomerName}");
                                    }
                                    // The Outlook id comes from CsvEventStore.GetOutlookEntryId.
                                    // DateTime.Parse uses the current culture and throws on text
                                    // it cannot read; nothing in Main catches that. A false result
                                    // from UpdateAppointment, e.g. for an item no longer in the
                                    // folder, only shows in debug output, and the mapping stays.
                                    var updated = outlook.UpdateAppointment(CsvEventStore.GetOutlookEntryId(ev.MP_DB_ID), eventName, eventText, DateTime.Parse(ev.DateTimeFrom), DateTime.Parse(ev.DateTimeUntil), adresse);
                                    if(DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"UPDATE {updated}     Outlook-ID:{CsvEventStore.GetOutlookEntryId(ev.MP_DB_ID)} >> PM-ID:{ev.MP_DB_ID} ({ev.DateTimeFrom} - {ev.DateTimeUntil}) {ev.CustomerName}");
                                    }
                                }
                                else
                                {
                                    // Whatever id CreateAppointment returns, including the empty
                                    // retval when it skipped creation, is passed to
                                    // SaveEventMapping with an empty third argument.
                                    var newEvent = outlook.CreateAppointment(eventName, eventText, DateTime.Parse(ev.DateTimeFrom), DateTime.Parse(ev.DateTimeUntil), adresse);
                                    if(DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"NEU      Outlook-ID:{newEvent} >> PM-ID:{ev.MP_DB_ID} ({ev.DateTimeFrom} - {ev.DateTimeUntil}) {ev.CustomerName}");
                                    }
                                    CsvEventStore.SaveEventMapping(ev.MP_DB_ID, newEvent, "");
                                }
                            }


                            // Special times take the same update-or-create path. The subject is
                            // "[Sonderzeit] " plus Designation, the body is the description plus
                            // the exchange time, and the location is empty. Their DB_ID goes
                            // through the same CsvEventStore calls as the event ids.
                            foreach (var st in result.SpecialTime)
                            {
                                if (CsvEventStore.EventExists(st.DB_ID))
                                {
                                    if (DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"Sonderzeit VORHANDEN Outlook-ID bereits vorhanden >> PM-ID:{st.DB_ID} ({st.DateTimeFrom} - {st.DateTimeUntil}) {st.Designation}");
                                    }
                                    var updated = outlook.UpdateAppointment(CsvEventStore.GetOutlookEntryId(st.DB_ID), "[Sonderzeit] " + st.Designation, st.Description + "\n\n\nletzter Datenaustausch vom: " + DateTime.Now, DateTime.Parse(st.DateTimeFrom), DateTime.Parse(st.DateTimeUntil), "");
                                    if(DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"Sonderzeit UPDATE {updated}     Outlook-ID:{CsvEventStore.GetOutlookEntryId(st.DB_ID)} >> PM-ID:{st.DB_ID} ({st.DateTimeFrom} - {st.DateTimeUntil}) {st.Designation}");
                                    }
                                }
                                else
                                {
                                    var newEvent = outlook.CreateAppointment("[Sonderzeit] " + st.Designation, st.Description + "\n\n\nletzter Datenaustausch vom: " + DateTime.Now, DateTime.Parse(st.DateTimeFrom), DateTime.Parse(st.DateTimeUntil), "");
                                    if(DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"Sonderzeit NEU      Outlook-ID:{newEvent} >> PM-ID:{st.DB_ID} ({st.DateTimeFrom} - {st.DateTimeUntil}) {st.Description}");
                                    }
                                    CsvEventStore.SaveEventMapping(st.DB_ID, newEvent, "");
                                }
                            }


                            // Absences repeat that path but use Designation alone as the subject.
                            foreach (var ab in result.Absences)
                            {

                                if (CsvEventStore.EventExists(ab.DB_ID))
                                {
                                    if (DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"Sonderzeit VORHANDEN Outlook-ID bereits vorhanden >> PM-ID:{ab.DB_ID} ({ab.DateTimeFrom} - {ab.DateTimeUntil}) {ab.Designation}");
                                    }
                                    var updated = outlook.UpdateAppointment(CsvEventStore.GetOutlookEntryId(ab.DB_ID), ab.Designation, ab.Description + "\n\n\nletzter Datenaustausch vom: " + DateTime.Now, DateTime.Parse(ab.DateTimeFrom), DateTime.Parse(ab.DateTimeUntil), "");
                                    if(DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"Sonderzeit UPDATE {updated}     Outlook-ID:{CsvEventStore.GetOutlookEntryId(ab.DB_ID)} >> PM-ID:{ab.DB_ID} ({ab.DateTimeFrom} - {ab.DateTimeUntil}) {ab.Designation}");
                                    }
                                }
                                else
                                {
                                    var newEvent = outlook.CreateAppointment(ab.Designation, ab.Description + "\n\n\nletzter Datenaustausch vom: " + DateTime.Now, DateTime.Parse(ab.DateTimeFrom), DateTime.Parse(ab.DateTimeUntil), "");
                                    if(DEBUG_TEXT)
                                    {
                                        Console.WriteLine($"Sonderzeit NEU      Outlook-ID:{newEvent} >> PM-ID:{ab.DB_ID} ({ab.DateTimeFrom} - {ab.DateTimeUntil}) {ab.Description}");
                                    }
                                    CsvEventStore.SaveEventMapping(ab.DB_ID, newEvent, "");
                                }
                            }

                            Console.WriteLine("Abgleich Fertig.");
                        }
                        else
                        {
                            Console.WriteLine("Keine Daten von Webschnittstelle.");
                        }
                        break;
                    case "2":
                        Console.WriteLine($"Nach welchem Betreff soll gesuchet werden?");
                        var searchText = Console.ReadLine();
                        var found = outlook.FindAppointment(searchText);
                        Console.WriteLine(found != null ? $"Gefunden: {found.Subject} ({found.EntryID})" : "Kein Termin gefunden");
                        break;
                    case "3":
                        Console.Write("EntryID: ");
                        var updId = Console.ReadLine();
                        if (!string.IsNullOrWhiteSpace(updId) && outlook.UpdateAppointment(updId, newSubject: "Geänderter Termin"))
                        {
                            Console.WriteLine("Termin geändert.");
                        }
                        else Console.WriteLine("Änderung fehlgeschlagen (ungültige EntryID?).");
                        break;
                    case "4":
                        Console.Write("EntryID: ");
                        var delId = Console.ReadLine();
                        // Blank input is rejected before Outlook is called.
                        if (!string.IsNullOrWhiteSpace(delId))
                        {
                            // DeleteAppointment also reports true when no item matched the id, so
                            // in that case the mapping entry for the typed Outlook id is removed
                            // as well.
                            if (outlook.DeleteAppointment(delId))
                            {
                                Console.WriteLine("Termin gelöscht.");
                                CsvEventStore.RemoveItemByOutlookID(delId);
                            }
                            else Console.WriteLine("Löschen fehlgeschlagen (ungültige EntryID?).");
                        }
                        else Console.WriteLine("Löschen fehlgeschlagen (ungültige EntryID?).");
                        break;

                    case "40": // Alle Termine löschen
                        
                        // Only the events, special times and absences of the response loaded at
                        // startup are handled. For each, the mapped Outlook item is deleted first,
                        // then its mapping by source id. Calendar items not in this response stay.
                        // The bool from DeleteAppointment is ignored, so the mapping is removed
                        // even when the Outlook deletion failed.
                        if (result.success)
                        {
                            foreach (var ev in result.Events)
                            {
                                outlook.DeleteAppointment(CsvEventStore.GetOutlookEntryId(ev.MP_DB_ID));
                                CsvEventStore.RemoveItemByPMID(ev.MP_DB_ID);
                                if (DEBUG_TEXT)
                                {
                                    Console.WriteLine($"{ev.MP_DB_ID} Termin gelöscht.");
                                }
                            }
                            foreach (var st in result.SpecialTime)
                            {
                                outlook.DeleteAppointment(CsvEventStore.GetOutlookEntryId(st.DB_ID));
                                CsvEventStore.RemoveItemByPMID(st.DB_ID);
                                if (DEBUG_TEXT)
                                {
                                    Console.WriteLine($"{st.DB_ID} Sonderzeit gelöscht.");
                                }
                            }
                            foreach (var ab in result.Absences)
                            {
                                outlook.DeleteAppointment(CsvEventStore.GetOutlookEntryId(ab.DB_ID));
                                CsvEventStore.RemoveItemByPMID(ab.DB_ID);
                                if (DEBUG_TEXT)
                                {
                                    Console.WriteLine($"{ab.DB_ID} Fehlzeit gelöscht.");
                                }
                            }
                        }
                        break;
                    case "9":
                        // Environment.Exit ends the process immediately, from inside the loop.
                        Environment.Exit(0);
                        break;
                    case "d":
                        // Both checks read DEBUG_TEXT, not dst, so only one branch runs. For
                        // example, DEBUG_TEXT true makes the first branch set dst to false, the
                        // second is skipped, and the flag ends up false.
                        bool dst = DEBUG_TEXT;
                        if (DEBUG_TEXT)
                        {
                            dst = false;
                            Console.WriteLine("DEBUG inaktiv.");
                        } 
                        if (!DEBUG_TEXT)
                        {
                            dst = true;
                            Console.WriteLine("DEBUG aktiv.");
                        }
                        DEBUG_TEXT = dst;
                        break;

                    default:
                        Console.WriteLine("Unbekannte Auswahl.");
                        break;
                }
            }
        }

        /// <summary>
        /// Lists every store's default calendar first, then every calendar found by walking all
        /// root folders. The shared seen set keeps a calendar reached both ways only once. Errors
        /// from a single store or tree are swallowed, so the list holds whatever could be read and
        /// may be empty.
        /// </summary>
        static System.Collections.Generic.List<Outlook.MAPIFolder> GetAllCalendarFolders(Outlook.Application app)
        {
            var results = new System.Collections.Generic.List<Outlook.MAPIFolder>();
            var seen = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (Outlook.Store store in app.Session.Stores)
                {
                    try
                    {
                        Outlook.MAPIFolder calendarRoot = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                        if (calendarRoot != null) AddIfNew(calendarRoot, results, seen);
                    }
                    catch { }
                }
                foreach (Outlook.MAPIFolder root in app.Session.Folders)
                {
                    try { TraverseFolderTreeForCalendars(root, results, seen); } catch { }
                }
            }
            catch { }
            return results;
        }

        /// <summary>
        /// A folder counts as a calendar when its default item type is appointment. If that read
        /// fails or says otherwise, it still counts when its name is Calendar or Kalender, in any
        /// letter case.
        /// </summary>
        static void TraverseFolderTreeForCalendars(Outlook.MAPIFolder folder,
                                                   System.Collections.Generic.List<Outlook.MAPIFolder> result,
                                                   System.Collections.Generic.HashSet<string> seen)
        {
            if (folder == null) return;
            try
            {
                bool isCalendar = false;
                try { isCalendar = folder.DefaultItemType == Outlook.OlItemType.olAppointmentItem; } catch { }
                if (!isCalendar)
                {
                    try
                    {
                        var nm = folder.Name ?? "";
                        if (nm.Equals("Calendar", StringComparison.OrdinalIgnoreCase) ||
                            nm.Equals("Kalender", StringComparison.OrdinalIgnoreCase))
                        {
                            isCalendar = true;
                        }
                    }
                    catch { }
                }
                if (isCalendar) AddIfNew(folder, result, seen);
            }
            catch { }

            // Subfolders are searched whether or not this folder matched. Each child is wrapped on
            // its own, so one failing subtree does not stop its siblings.
            try
            {
                foreach (Outlook.MAPIFolder sub in folder.Folders)
                {
                    try { TraverseFolderTreeForCalendars(sub, result, seen); } catch { }
                }
            }
            catch { }
        }

        static void AddIfNew(Outlook.MAPIFolder folder,
                             System.Collections.Generic.List<Outlook.MAPIFolder> list,
                             System.Collections.Generic.HashSet<string> seen)
        {
            try
            {
                // EntryID is the key, and FolderPath is used only when EntryID is null. The set
                // compares keys ignoring case, and a folder whose key is blank is not added.
                string key = folder.EntryID ?? folder.FolderPath;
                if (string.IsNullOrWhiteSpace(key)) return;
                if (!seen.Contains(key))
                {
                    seen.Add(key);
                    list.Add(folder);
                }
            }
            catch { }
        }
    }
}
