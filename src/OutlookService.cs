/*
 * Wraps an Outlook COM session to create, update and delete appointments in one chosen calendar
 * folder. The constructor starts the COM object and its MAPI namespace. SetCalendarToDefault or
 * SetCalendarFolder must run before any item call, because those calls all work on
 * m_selectedCalendarFolder. Items are addressed by their Outlook EntryID: CreateAppointment
 * returns it, and UpdateAppointment and DeleteAppointment look it up with Items.Find.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;

namespace LocalOutlookSync
{
    public class OutlookService
    {
        private Outlook.Application _app;
        private Outlook.NameSpace _ns;

        /// <summary>
        /// Default calendar, set only by SetCalendarToDefault; CreateAppointment compares the
        /// selected folder against it.
        /// </summary>
        public MAPIFolder m_CalendarFolder;
        public MAPIFolder m_selectedCalendarFolder;

        public OutlookService()
        {
            // Creates the COM object from a fixed CLSID through late binding and casts it to
            // Outlook.Application.
            _app = (Outlook.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            _ns = _app.GetNamespace("MAPI");
           
        }

        // Methoden zum Suchen/Anlegen eines Termins im Kalender
        public void SetCalendarFolder(MAPIFolder calendarFolder)
        {
            m_selectedCalendarFolder = calendarFolder;
        }

        public void SetCalendarToDefault()
        {
            m_CalendarFolder = _ns.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            m_selectedCalendarFolder = m_CalendarFolder;
        }
        public AppointmentItem FindAppointment(string subject)
        {
            return null;
        }

        public string CreateAppointment(string subject, string body,
                                        DateTime start, DateTime end, String location)
        {
            string retval = "";
            // An item is created only when the selected folder's Folders collection does not
            // compare Equal to the default calendar's. Otherwise nothing is saved and the empty
            // retval is returned. Both folder fields must be set, or this line throws, and that
            // exception is not caught here.
            if (!m_selectedCalendarFolder.Folders.Equals(m_CalendarFolder.Folders))
            {
                System.Diagnostics.Debug.WriteLine("CreateApp: " + subject);
                // Builds the item from the calendaritem.oft template directly inside the selected
                // folder, so it never lands in the default calendar first.
                AppointmentItem appt = (AppointmentItem)_app.CreateItemFromTemplate("calendaritem.oft", m_selectedCalendarFolder);
                appt.Subject = subject;
                appt.Body = body;
                appt.Start = start;
                appt.End = end;
                appt.Location = location;
                appt.ReminderSet = false;
                appt.BusyStatus = OlBusyStatus.olFree;
                appt.Save();
                // EntryID is read after Save; callers keep it as the key for later
                // UpdateAppointment and DeleteAppointment calls.
                retval = appt.EntryID;
            }           

            return retval;
        }

        public bool UpdateAppointment(string entryId, string subject = null,
                                      string body = null, DateTime? start = null,
                                      DateTime? end = null, String location = null)
        {
            try
            {

                // Find returns null when no item matches the EntryID filter. The first property
                // set then throws, and the catch turns that into false. Parameters left null keep
                // the values already stored on the item.
                Outlook.AppointmentItem appt = (Outlook.AppointmentItem)m_selectedCalendarFolder.Items.Find($"[EntryID] = '{entryId}'");
                if (subject != null) appt.Subject = subject;
                if (body != null) appt.Body = body;
                if (start != null) appt.Start = start.Value;
                if (end != null) appt.End = end.Value;
                if (location != null) appt.Location = location;
                // The reminder is switched off on every update, whatever the caller passed.
                appt.ReminderSet = false;
                appt.Save();
                return true;
            }
            catch { return false; }
        }

        public bool DeleteAppointment(string entryId)
        {
            try
            {
                Outlook.AppointmentItem appt = (Outlook.AppointmentItem)m_selectedCalendarFolder.Items.Find($"[EntryID] = '{entryId}'");
                // A missing item is skipped and still reported as true. Only exceptions, such as
                // no folder being selected, give false.
                if(appt != null)appt.Delete();
                return true;
            }
            catch { return false; }
        }
    }
}
