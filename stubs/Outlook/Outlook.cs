// Stand-in für Outlooks Interop-Assembly (Microsoft.Office.Interop.Outlook), die hier nicht bezogen
// werden kann: nur die Typen und Member, die src/ verwendet. Eine Sitzung mit einem Postfach und dessen
// Standardkalender; die Termine liegen in outlook_kalender.xml im Programmverzeichnis, damit sie wie in
// einem Postfach einen Programmlauf überdauern.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderCalendar = 9 }

    public enum OlItemType { olAppointmentItem = 1 }

    public enum OlBusyStatus { olFree = 0, olBusy = 2 }

    public class Application
    {
        // Alle Application-Objekte eines Prozesses teilen sich eine Sitzung, wie bei Outlook
        static readonly NameSpace session = new NameSpace();

        public NameSpace Session => session;

        /// <summary>
        /// The type argument is ignored here; Outlook supports only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string type) => session;

        // Vorlagen (.oft) gibt es im Stand-in nicht
        public object CreateItemFromTemplate(string templatePath, object inFolder) =>
            throw new COMException("Vorlage nicht gefunden: " + templatePath);
    }

    public class NameSpace
    {
        readonly MAPIFolder calendar = new MAPIFolder(@"\\Postfach\Kalender", OlItemType.olAppointmentItem,
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outlook_kalender.xml"));

        internal NameSpace()
        {
            var mailbox = new MAPIFolder(@"\\Postfach", default, null);
            mailbox.Folders.Add(calendar);
            Folders.Add(mailbox);
            Stores.Add(new Store(calendar));
        }

        public Folders Folders { get; } = new Folders();

        public List<Store> Stores { get; } = new List<Store>();

        /// <summary>
        /// Any folder type gives the calendar here, while Outlook returns the default folder of the
        /// requested type.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType) => calendar;

        // Eine unbekannte EntryID wirft wie bei Outlook
        public object GetItemFromID(string entryIDItem, object entryIDStore) =>
            calendar.Appointments.FirstOrDefault(a => string.Equals(a.EntryID, entryIDItem, StringComparison.OrdinalIgnoreCase))
            ?? throw new COMException("Element nicht gefunden: " + entryIDItem);

        public Recipient CreateRecipient(string recipientName) => new Recipient();

        /// <summary>
        /// Always throws here, while Outlook returns the recipient's shared folder when it can be
        /// opened.
        /// </summary>
        public MAPIFolder GetSharedDefaultFolder(Recipient recipient, OlDefaultFolders folderType) =>
            throw new COMException("Kein freigegebener Kalender vorhanden.");
    }

    public class Store
    {
        readonly MAPIFolder calendar;

        internal Store(MAPIFolder calendar) { this.calendar = calendar; }

        /// <summary>
        /// The folder type is ignored here as well, unlike Outlook.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType) => calendar;
    }

    public class Recipient
    {
        // Ohne Adressbuch wird kein Name aufgelöst
        public bool Resolved { get; private set; }

        public bool Resolve() => Resolved;
    }

    /// <summary>
    /// The inherited integer indexer counts from 0, while Outlook collections count from 1.
    /// </summary>
    public class Folders : List<MAPIFolder>
    {
        // Ein unbekannter Name wirft wie der COM-Indexer
        public MAPIFolder this[string name] =>
            Find(f => f.Name == name) ?? throw new COMException("Ordner nicht gefunden: " + name);
    }

    public class MAPIFolder
    {
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(List<AppointmentItem>));
        readonly string file;
        internal readonly List<AppointmentItem> Appointments = new List<AppointmentItem>();

        internal MAPIFolder(string folderPath, OlItemType defaultItemType, string file)
        {
            FolderPath = folderPath;
            DefaultItemType = defaultItemType;
            this.file = file;
            if (file != null && File.Exists(file))
            {
                using (var fs = File.OpenRead(file))
                    Appointments.AddRange((List<AppointmentItem>)serializer.ReadObject(fs));
            }
            foreach (var a in Appointments) a.Folder = this;
        }

        public string Name => FolderPath.Substring(FolderPath.LastIndexOf('\\') + 1);

        public string FolderPath { get; }

        public string EntryID => FolderPath;

        public OlItemType DefaultItemType { get; }

        public Folders Folders { get; } = new Folders();

        public Items Items => new Items(this);

        internal void Keep(AppointmentItem item)
        {
            if (item.EntryID == null)
            {
                item.EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
                Appointments.Add(item);
            }
            Write();
        }

        internal void Remove(AppointmentItem item)
        {
            if (!Appointments.Remove(item)) throw new COMException("Element nicht gefunden: " + item.EntryID);
            Write();
        }

        void Write()
        {
            using (var fs = File.Create(file))
                serializer.WriteObject(fs, Appointments);
        }
    }

    public class Items : IEnumerable
    {
        readonly MAPIFolder folder;
        List<AppointmentItem> list;

        internal Items(MAPIFolder folder)
        {
            this.folder = folder;
            list = folder.Appointments.ToList();
        }

        // Serientermine gibt es im Stand-in nicht
        public bool IncludeRecurrences { get; set; }

        /// <summary>
        /// The type argument is ignored and an appointment is always created, while Outlook creates
        /// an item of the given type.
        /// </summary>
        public object Add(object type) => new AppointmentItem { Folder = folder, BusyStatus = OlBusyStatus.olBusy };

        public void Sort(string property)
        {
            var p = Property(property);
            list = list.OrderBy(a => p.GetValue(a)).ToList();
        }

        // Filter der Form "[Eigenschaft] = 'Wert'"
        public object Find(string filter)
        {
            var m = Regex.Match(filter, @"^\s*(\[\w+\])\s*=\s*'(.*)'\s*$");
            if (!m.Success) throw new COMException("Ungültiger Filter: " + filter);
            var p = Property(m.Groups[1].Value);
            return list.FirstOrDefault(a => string.Equals(Convert.ToString(p.GetValue(a)), m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
        }

        static PropertyInfo Property(string name) =>
            typeof(AppointmentItem).GetProperty(name.Trim('[', ']')) ?? throw new COMException("Unbekannte Eigenschaft: " + name);

        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    [DataContract(Namespace = "")]
    public class AppointmentItem
    {
        internal MAPIFolder Folder;

        [DataMember] public string EntryID { get; internal set; }
        [DataMember] public string Subject { get; set; }
        [DataMember] public string Body { get; set; }
        [DataMember] public string Location { get; set; }
        [DataMember] public DateTime Start { get; set; }
        [DataMember] public DateTime End { get; set; }
        [DataMember] public bool ReminderSet { get; set; }
        [DataMember] public int ReminderMinutesBeforeStart { get; set; }
        [DataMember] public OlBusyStatus BusyStatus { get; set; }

        public void Save() => Folder.Keep(this);

        /// <summary>
        /// Removes the item for good, while Outlook moves a deleted item to the Deleted Items
        /// folder.
        /// </summary>
        public void Delete() => Folder.Remove(this);
    }
}
