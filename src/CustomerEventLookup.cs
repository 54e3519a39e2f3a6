/*
 * Holds one mapping row of three string properties; CustomerEventLookup declares no members.
 */
namespace LocalOutlookSync
{
    public class MappingDatenCSV
    {
        public string DB_ID { get; set; } = "";
        public string OutlookGUID { get; set; } = "";
        public string SyncTimeStamp { get; set; } = "";
    }

    class CustomerEventLookup
    {
    }
}
