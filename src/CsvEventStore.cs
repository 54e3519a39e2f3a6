/*
 * Keeps two semicolon-delimited mapping files in the application's base directory. The instance
 * side uses a chosen file, default mappings.csv, with Email, OutlookEntryId and a Guid. The static
 * side always uses mp_mappings.csv with MpDbId, OutlookEntryId and Email. Every change reads the
 * whole file under a lock, edits the rows in memory and rewrites the full file through a .tmp
 * copy. Lookups read the file again on each call. Instance methods lock on the per-instance _sync,
 * static methods on the shared _staticSync. The same file also declares the plain data classes for
 * login requests and the calendar response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace LocalOutlookSync
{
    public class CsvEventStore
    {
        #region copy IDs from of Mailbox Person to the .csv
        /// <summary>
        /// Upserts one row. The first match found gets all three values overwritten. Example: the
        /// file holds {a@x, E1, G1} and Save("a@x", "E2", G2) is called. No row has Id G2 and none
        /// has entry id E2, so the email match wins and the row becomes {a@x, E2, G2}. Only that
        /// first match changes. With no match at all, the new row is appended after the existing
        /// ones.
        /// </summary>
        public void Save(string email, string outlookEntryId, Guid id)
        {
            // Rows whose Id column fails to parse are read back with Guid.Empty. An empty id would
            // therefore match those rows first in the Id search.
            if (id == Guid.Empty) throw new ArgumentException("Id darf nicht leer sein.", nameof(id));
            // The email is not checked, so null or blank is accepted; ToCsvLine writes null as an
            // empty field.
            if (string.IsNullOrWhiteSpace(outlookEntryId)) throw new ArgumentException("OutlookEntryId darf nicht leer sein.", nameof(outlookEntryId));

            lock (_sync)
            {
                // ReadAllInternal throws on a read error, so Save fails before WriteAllInternal
                // can run on a partial list.
                var items = ReadAllInternal().ToList();

                // suche nach existierendem Eintrag (primär per Id, sonst per OutlookEntryId, dann per Email)
                var existing = items.FirstOrDefault(x => x.Id == id)
                               ?? items.FirstOrDefault(x => string.Equals(x.OutlookEntryId, outlookEntryId, StringComparison.OrdinalIgnoreCase))
                               ?? items.FirstOrDefault(x => !string.IsNullOrWhiteSpace(email) && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));

                if (existing != null)
                {
                    // A blank email overwrites a stored email here, even though a blank email
                    // never serves as a match key.
                    existing.Email = email;
                    existing.OutlookEntryId = outlookEntryId;
                    existing.Id = id;
                }
                else
                {
                    items.Add(new MappingEntry { Email = email, OutlookEntryId = outlookEntryId, Id = id });
                }

                // The whole list is written back in its current order, header first; a failed
                // write throws to the caller and leaves the previous file in place.
                WriteAllInternal(items);
            }
        }
        #endregion copy IDs from of Mailbox Person to the .csv

        #region Suche Funktionen für Eintrag
        /// <summary>
        /// Returns the first row with this Id. Guid.Empty returns false without touching the file.
        /// Read errors propagate, unlike the static getters, which return null on errors.
        /// </summary>
        public bool TryFindByGuid(Guid id, out MappingEntry entry)
        {
            entry = null;
            if (id == Guid.Empty) return false;

            lock (_sync)
            {
                entry = ReadAllInternal().FirstOrDefault(x => x.Id == id);
                return entry != null;
            }
        }

        /// <summary>
        /// Matches the stored entry id ignoring case but without trimming, so a stored value with
        /// surrounding spaces is not found.
        /// </summary>
        public bool TryFindByOutlookId(string outlookEntryId, out MappingEntry entry)
        {
            entry = null;
            if (string.IsNullOrWhiteSpace(outlookEntryId)) return false;

            lock (_sync)
            {
                entry = ReadAllInternal().FirstOrDefault(x => string.Equals(x.OutlookEntryId, outlookEntryId, StringComparison.OrdinalIgnoreCase));
                return entry != null;
            }
        }

        /// <summary>
        /// Blank emails return false at once. Otherwise the first row whose Email equals the
        /// argument, ignoring case and without trimming, is returned.
        /// </summary>
        public bool TryFindByEmail(string email, out MappingEntry entry)
        {
            entry = null;
            if (string.IsNullOrWhiteSpace(email)) return false;

            lock (_sync)
            {
                entry = ReadAllInternal().FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
                return entry != null;
            }
        }
        #endregion Suche Funktionen für Eintrag

        #region CSV FUNCTIONS
        /// <summary>
        /// The array is built while the lock is held, so callers enumerate a finished snapshot that
        /// later Save calls do not change.
        /// </summary>
        public IEnumerable<MappingEntry> GetAll()
        {
            lock (_sync)
            {
                return ReadAllInternal().ToArray();
            }
        }


        /// <summary>
        /// Returns every row in file order. It yields an empty list when the file is missing, and
        /// throws when the file cannot be read. The first line is skipped only when it
        /// equals Header after trimming, ignoring case. Otherwise it is parsed as data.
        /// </summary>
        private IEnumerable<MappingEntry> ReadAllInternal()
        {
            var list = new List<MappingEntry>();
            try
            {
                // A missing file counts as empty; nothing is created here, unlike ReadAllStatic.
                if (!File.Exists(_filePath)) return list;

                using (var fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var sr = new StreamReader(fs, Encoding.UTF8))
                {
                    string line;
                    bool first = true;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // header check (erste Zeile)
                        if (first)
                        {
                            first = false;
                            // StreamReader with UTF-8 strips a leading byte order mark, so the
                            // header still compares equal in a file saved with one.
                            if (string.Equals(line.Trim(), Header, StringComparison.OrdinalIgnoreCase))
                            {
                                continue; // überspringe Header
                            }
                        }

                        // Blank lines are skipped only after the header check, so a blank first
                        // line just uses up the header slot.
                        if (string.IsNullOrWhiteSpace(line)) continue;

                        // Rows with fewer than three fields are dropped, and fields past the third
                        // are ignored. A dropped row disappears from the file on the next Save.
                        var parts = ParseCsvLine(line, Delimiter).ToArray();
                        if (parts.Length < 3) continue;

                        // The return value is ignored on purpose: an unparseable id leaves Id as
                        // Guid.Empty instead of dropping the row.
                        Guid.TryParse(parts[2], out var id);

                        list.Add(new MappingEntry
                        {
                            Email = parts[0],
                            OutlookEntryId = parts[1],
                            Id = id
                        });
                    }
                }
            }
            catch
            {
                // weiterreichen — eine unvollständige Liste würde von Save zurückgeschrieben
                throw;
            }

            return list;
        }

        /// <summary>
        /// Writes the header and all rows to a .tmp file first, then copies it over the real file.
        /// If writing fails, the previous file stays untouched, the .tmp file is removed and the
        /// error is thrown on to the caller of Save.
        /// </summary>
        private void WriteAllInternal(IEnumerable<MappingEntry> items)
        {
            // write temp file then replace
            var tmp = _filePath + ".tmp";
            try
            {
                // FileMode.Create truncates any .tmp left behind by an earlier run, and
                // FileShare.None keeps other readers out while it is written.
                using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var sw = new StreamWriter(fs, new UTF8Encoding(false)))
                {
                    sw.WriteLine(Header);
                    foreach (var it in items)
                    {
                        sw.WriteLine(ToCsvLine(it));
                    }
                }

                // File.Copy overwrites the target only after the .tmp file is complete. A failure
                // while writing rows therefore never touches the existing file.
                File.Copy(tmp, _filePath, overwrite: true);
                // Once the copy succeeds, the data is in place; a leftover .tmp is harmless and is
                // truncated by the next write.
                try { File.Delete(tmp); } catch { /* ignore */ }
            }
            catch
            {
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Column order Email;OutlookEntryId;Id matches Header and the parts[0..2] indexes in
        /// ReadAllInternal. Guid.ToString() uses the hyphenated form, which never contains a
        /// character that needs quoting.
        /// </summary>
        private static string ToCsvLine(MappingEntry it)
        {
            return string.Join(Delimiter.ToString(), new[]
            {
                CsvEscape(it.Email ?? ""),
                CsvEscape(it.OutlookEntryId ?? ""),
                CsvEscape(it.Id.ToString())
            });
        }

        /// <summary>
        /// Quotes are doubled in every value, but the value is wrapped in quotes only when it
        /// contains the delimiter, a quote, CR or LF. Any value with a quote is always wrapped, so
        /// doubling never appears unwrapped. Example: a"b;c becomes "a""b;c".
        /// </summary>
        private static string CsvEscape(string value)
        {
            if (value == null) return "";
            var needsQuotes = value.IndexOf(Delimiter) >= 0 || value.IndexOf('\"') >= 0 || value.IndexOf('\n') >= 0 || value.IndexOf('\r') >= 0;
            var v = value.Replace("\"", "\"\"");
            return needsQuotes ? $"\"{v}\"" : v;
        }

        // simple CSV parse that handles quoted fields and escaped quotes
        private static IEnumerable<string> ParseCsvLine(string line, char delimiter)
        {
            if (line == null) yield break;
            var sb = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    if (c == '\"')
                    {
                        // Inside quotes, a doubled quote is an escaped literal and both characters
                        // are consumed. A single quote closes the quoted part, and any following
                        // characters continue the same field.
                        if (i + 1 < line.Length && line[i + 1] == '\"')
                        {
                            sb.Append('\"');
                            i++; // skip escaped
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                else
                {
                    if (c == '\"')
                    {
                        inQuotes = true;
                    }
                    else if (c == delimiter)
                    {
                        // Delimiters inside quotes never reach this branch, so they stay part of
                        // the field.
                        yield return sb.ToString();
                        sb.Clear();
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
            }
            // The last field is always emitted. An empty line therefore yields one empty field,
            // and a;b; yields three fields: a, b and an empty one.
            yield return sb.ToString();
        }
        #endregion CSV FUNCTIONS

        #region Behandle "event" Objekte. 

        // statisches Dateinamensmuster
        const string StaticFileName = "mp_mappings.csv";
        /// <summary>
        /// Column order differs from the instance Header: the id comes first here and the email
        /// last, matching ReadAllStatic and WriteAllStatic.
        /// </summary>
        const string StaticHeader = "MP_DB_ID;OutlookEntryId;Email";
        /// <summary>
        /// Static, so every static method in the process shares this one lock, separate from each
        /// instance's _sync.
        /// </summary>
        static readonly object _staticSync = new object();

        /// <summary>
        /// Prüft, ob ein Eintrag für die gegebene Mailbox-Person-ID bereits existiert.
        /// Erwartet, dass die CSV-Datei im gleichen Verzeichnis (Program) liegt und Spalten: MP_DB_ID, OutlookEntryId, Email.
        /// </summary>
        /// <param name="mpDbId">Mailbox-Person-ID</param>
        /// <returns>true wenn ein Eintrag gefunden wurde, sonst false</returns>
        public static bool EventExists(string mpDbId)
        {
            if (string.IsNullOrWhiteSpace(mpDbId)) return false;
            var path = GetStaticFilePath();
            lock (_staticSync)
            {
                // Reads the file line by line and stops at the first hit, without building the row
                // list. A missing file is not created here, unlike ReadAllStatic.
                try
                {
                    if (!File.Exists(path))
                    {
                        return false;
                    }

                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var sr = new StreamReader(fs, Encoding.UTF8))
                    {
                        string line;
                        bool first = true;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (first)
                            {
                                first = false;
                                if (string.Equals(line.Trim(), StaticHeader, StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                            }
                            if (string.IsNullOrWhiteSpace(line)) continue;

                            var parts = ParseCsvLine(line, Delimiter).ToArray();
                            if (parts.Length < 1) continue;

                            // Both sides are trimmed and compared ignoring case. A row with only
                            // one field still counts here, while ReadAllStatic drops rows with
                            // fewer than two fields.
                            if (string.Equals(parts[0]?.Trim(), mpDbId.Trim(), StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                    }
                }
                catch
                {
                    // Fehler lesen => vorsichtig false zurückgeben
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Inserts or updates by MpDbId. Unlike the lookups, this match does not trim, so an id
        /// with stray spaces can add a second row that the lookups then find first. The email is
        /// overwritten even when it is empty. Errors from reading and writing are thrown, as are
        /// blank arguments.
        /// </summary>
        public static void SaveEventMapping(string mpDbId, string outlookEntryId, string email = "")
        {
            if (string.IsNullOrWhiteSpace(mpDbId)) throw new ArgumentException("mpDbId darf nicht leer sein.", nameof(mpDbId));
            if (string.IsNullOrWhiteSpace(outlookEntryId)) throw new ArgumentException("outlookEntryId darf nicht leer sein.", nameof(outlookEntryId));

            var path = GetStaticFilePath();
            lock (_staticSync)
            {
                // If the file is missing, ReadAllStatic creates it with the header and returns no
                // rows, so the first save appends to an empty list.
                var items = ReadAllStatic(path).ToList();
                // The match uses the raw argument, not a trimmed one; the doc comment above covers
                // what that allows.
                var existing = items.FirstOrDefault(x => string.Equals(x.MpDbId, mpDbId, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    existing.OutlookEntryId = outlookEntryId;
                    existing.Email = email;
                }
                else
                {
                    items.Add(new CsvRow { MpDbId = mpDbId, OutlookEntryId = outlookEntryId, Email = email });
                }

                WriteAllStatic(path, items);
            }
        }

        /// <summary>
        /// Returns the entry id of the first row whose trimmed MpDbId matches, ignoring case. A
        /// missing row or a blank entry id gives null, and so does any read error. Through
        /// ReadAllStatic, calling it can create an empty mp_mappings.csv.
        /// </summary>
        public static string GetOutlookEntryId(string mpDbId)
        {
            if (string.IsNullOrWhiteSpace(mpDbId)) return null;
            var path = GetStaticFilePath();
            lock (_staticSync)
            {
                try
                {
                    var items = ReadAllStatic(path).ToList();
                    var existing = items.FirstOrDefault(x => string.Equals(x.MpDbId?.Trim(), mpDbId.Trim(), StringComparison.OrdinalIgnoreCase));
                    return string.IsNullOrWhiteSpace(existing?.OutlookEntryId) ? null : existing.OutlookEntryId;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// The mirror of GetOutlookEntryId: it matches the trimmed OutlookEntryId ignoring case and
        /// returns that row's MpDbId. A blank MpDbId, a missing row or an error gives null.
        /// </summary>
        public static string GetMpDbIdByOutlookID(string outlookEntryId)
        {
            if (string.IsNullOrWhiteSpace(outlookEntryId)) return null;
            var path = GetStaticFilePath();
            lock (_staticSync)
            {
                try
                {
                    var items = ReadAllStatic(path).ToList();
                    var existing = items.FirstOrDefault(x => string.Equals(x.OutlookEntryId?.Trim(), outlookEntryId.Trim(), StringComparison.OrdinalIgnoreCase));
                    return string.IsNullOrWhiteSpace(existing?.MpDbId) ? null : existing.MpDbId;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Entfernt Einträge anhand der Mailbox-Person-ID (PMID). true wenn mindestens ein Eintrag entfernt wurde.
        /// </summary>
        public static bool RemoveItemByPMID(string mpDbId)
        {
            if (string.IsNullOrWhiteSpace(mpDbId)) return false;
            var path = GetStaticFilePath();
            lock (_staticSync)
            {
                try
                {
                    var items = ReadAllStatic(path).ToList();
                    var removed = items.RemoveAll(x => string.Equals(x.MpDbId?.Trim(), mpDbId.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (removed > 0)
                    {
                        WriteAllStatic(path, items);
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Entfernt Einträge anhand des Outlook EntryID. true wenn mindestens ein Eintrag entfernt wurde.
        /// </summary>
        public static bool RemoveItemByOutlookID(string outlookEntryId)
        {
            if (string.IsNullOrWhiteSpace(outlookEntryId)) return false;
            var path = GetStaticFilePath();
            lock (_staticSync)
            {
                try
                {
                    var items = ReadAllStatic(path).ToList();
                    var removed = items.RemoveAll(x => string.Equals(x.OutlookEntryId?.Trim(), outlookEntryId.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (removed > 0)
                    {
                        WriteAllStatic(path, items);
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        private static string GetStaticFilePath()
        {
            // Falls back to the current directory only when BaseDirectory is null. By default this
            // is the same folder the instance constructor uses.
            var dir = AppDomain.CurrentDomain.BaseDirectory ?? Environment.CurrentDirectory;
            return Path.Combine(dir, StaticFileName);
        }

        // internes Read Feature
        private static IEnumerable<CsvRow> ReadAllStatic(string path)
        {
            var list = new List<CsvRow>();
            try
            {
                if (!File.Exists(path))
                {
                    // CreateNew throws if another process created the file in between. The catch
                    // below throws that on.
                    using (var fs = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    using (var sw = new StreamWriter(fs, new UTF8Encoding(false)))
                    {
                        // The header is written without a byte order mark, matching
                        // WriteAllStatic, so the header check on the next read succeeds.
                        sw.WriteLine(StaticHeader);
                    }
                    return list;
                }

                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var sr = new StreamReader(fs, Encoding.UTF8))
                {
                    string line;
                    bool first = true;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (first)
                        {
                            first = false;
                            if (string.Equals(line.Trim(), StaticHeader, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                        }
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        var parts = ParseCsvLine(line, Delimiter).ToArray();
                        if (parts.Length < 2) continue;
                        var row = new CsvRow
                        {
                            MpDbId = parts.Length >= 1 ? parts[0] : "",
                            OutlookEntryId = parts.Length >= 2 ? parts[1] : "",
                            Email = parts.Length >= 3 ? parts[2] : ""
                        };
                        list.Add(row);
                    }
                }
            }
            catch
            {
                // weiterreichen — eine leere Liste würde von SaveEventMapping zurückgeschrieben
                throw;
            }

            return list;
        }

        // internes Write Feature
        private static void WriteAllStatic(string path, IEnumerable<CsvRow> items)
        {
            var tmp = path + ".tmp";
            try
            {
                using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var sw = new StreamWriter(fs, new UTF8Encoding(false)))
                {
                    sw.WriteLine(StaticHeader);
                    foreach (var it in items)
                    {
                        // Field order MpDbId;OutlookEntryId;Email must stay aligned with
                        // StaticHeader and the parts indexes in ReadAllStatic.
                        var line = string.Join(Delimiter.ToString(), new[]
                        {
                            CsvEscape(it.MpDbId ?? ""),
                            CsvEscape(it.OutlookEntryId ?? ""),
                            CsvEscape(it.Email ?? "")
                        });
                        sw.WriteLine(line);
                    }
                }

                // Ersetzen des File 
                File.Copy(tmp, path, overwrite: true);
                try { File.Delete(tmp); } catch { }
            }
            catch
            {
                // best-effort: lösche tmp wenn möglich
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                throw;
            }
        }

        // Simple CSV entry model for internal use
        private class CsvRow
        {
            public string MpDbId { get; set; }
            public string OutlookEntryId { get; set; }
            public string Email { get; set; }
        }
        #endregion Behandle "event" Objekte. 
        
        /// <summary>
        /// Shared by both files and by CsvEscape, so changing it changes which values get quoted as
        /// well as how rows split.
        /// </summary>
        private const char Delimiter = ';';
        private const string Header = "Email;OutlookEntryId;Id";

        /// <summary>
        /// Set once in the constructor; every instance method reads and writes this one path.
        /// </summary>
        private readonly string _filePath;
        private readonly object _sync = new object();

        /// <summary>
        /// Path.Combine returns fileName unchanged when it is an absolute path, so the base
        /// directory applies only to relative names.
        /// </summary>
        public CsvEventStore(string fileName = "mappings.csv")
        {
            // Program-Verzeichnis (wo die Anwendung läuft)
            var dir = AppDomain.CurrentDomain.BaseDirectory ?? Environment.CurrentDirectory;
            _filePath = Path.Combine(dir, fileName);
            EnsureFileExists();
        }

        /// <summary>
        /// Creation errors are swallowed, so construction succeeds even when the file cannot be
        /// made. Reads then see an empty store, and the first Save creates the file through
        /// WriteAllInternal.
        /// </summary>
        private void EnsureFileExists()
        {
            lock (_sync)
            {
                try
                {
                    // CreateNew throws if the file appears between this check and the open; that
                    // lands in the empty catch, which leaves the existing file as it is.
                    if (!File.Exists(_filePath))
                    {
                        // im gleichen Verzeichnis wie die App (BaseDirectory)
                        using (var fs = new FileStream(_filePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                        using (var sw = new StreamWriter(fs, new UTF8Encoding(false)))
                        {
                            sw.WriteLine(Header);
                        }
                    }
                }
                catch
                {
                }
            }
        }

    }

    internal class DataDTO
    {
        public DataDTO()
        {
        }
    }

    public class LoginRequest
    {
        public LoginRequest()
        {
        }

        public string email { get; set; }
        public string password { get; set; }
        /// <summary>
        /// dataset starts as null and dbdatetime as an empty string unless a caller sets them.
        /// </summary>
        public string dataset { get; set; } = null;
        public string dbdatetime { get; set; } = ""; 
    }

    public class AdditionalPerson
    {
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public int TerminTypeNr { get; set; }
    }

    public class EventLogItem
    {
        public string Date { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public int Mode { get; set; }
    }

    /// <summary>
    /// All dates and ids are kept as strings; nothing in this file parses them.
    /// </summary>
    public class EventItem
    {
        // Event-Attribute
        public string MP_DB_ID { get; set; }
        public string DB_ID { get; set; }
        public string Description { get; set; }
        public string DateTimeFrom { get; set; }
        public string DateTimeUntil { get; set; }
        public int TerminTypeNr { get; set; }

        // Customer-Attribute
        public string ID_Customer { get; set; }
        public string CustomerName { get; set; }
        public string CustomerStreet { get; set; }
        public string CustomerPLZ { get; set; }
        public string CustomerOrt { get; set; }
        public string CustomerHauoptTel { get; set; }

        // AddressPerson Attribute
        public string APFirstname { get; set; }
        public string APSurname { get; set; }
        public string APPhone { get; set; }
        public string APMobileNr { get; set; }
        public string APMail { get; set; }

        // Event-Status und Farben
        public string EventStatus { get; set; }
        public string BackgroundColor { get; set; }
        public string EventColor { get; set; }

        // Verantwortlicher in ST2 
        public string UserUsername { get; set; }
        public string UserFirstname { get; set; }
        public string UserLastname { get; set; }
        public string UserID { get; set; }

        // Related Objects
        public string OrderNr { get; set; }
        public string OrderName { get; set; }
        public string OperationNr { get; set; }
        public string OperationName { get; set; }
        public List<AdditionalPerson> AdditionalPersons { get; set; }
        public List<EventLogItem> EventLog { get; set; }
    }

    public class SpecialTimeItem
    {
        // Special Time Attribute
        public string DB_ID { get; set; }
        public string Description { get; set; }
        public string DateTimeFrom { get; set; }
        public string DateTimeUntil { get; set; }
        public string SpecialtimeNr { get; set; }
        public string Designation { get; set; }
    }

    public class AbsenceItem
    {
        public string DB_ID { get; set; }
        public string DateTimeFrom { get; set; }
        public string DateTimeUntil { get; set; }
        public string Description { get; set; }
        public string CAbsenceType { get; set; }

        // Verantwortlicher in ST2
        public string UserUsername { get; set; }
        public string UserFirstname { get; set; }
        public string UserLastname { get; set; }
        public string UserID { get; set; }

        public string ID_Site { get; set; }
        public string AbsenceNr { get; set; }
        public string Designation { get; set; }
        public string BackgroundColor { get; set; }
    }

    /// <summary>
    /// The lists stay null unless they are assigned.
    /// </summary>
    public class ApiResponse
    {
        public bool success { get; set; }
        public string userId { get; set; }
        public List<EventItem> Events { get; set; }
        public List<SpecialTimeItem> SpecialTime { get; set; }
        public List<AbsenceItem> Absences { get; set; }
    }
}
