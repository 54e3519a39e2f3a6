using System;
using System.Diagnostics;


namespace LocalOutlookSync
{
    class CsvEventStore
    {
        public static void DeleteAllEvents(Guid PM_ID)
        {
        }

        public static String GetOutlookEntryId(int PM_ID)
        {
            String retval = "";

            Debug.WriteLine(PM_ID);

            return retval;
        }

        public static void RemoveItemByOutlookID(string outlookEntryId)
        {
        }

        public static void RemoveItemByPMID(int PM_ID)
        {
        }

        public static bool EventExists(int PM_ID)
        {
            return false;
        }

        public static void SaveEventMapping(int PM_ID, String outlookEntryID, String message)
        {
            Debug.WriteLine(PM_ID);
            Debug.WriteLine(outlookEntryID);
            Debug.WriteLine(message);
        }
    }
}
