/*
 * Links one Guid id to an Outlook entry id and an email.
 */
using System;

namespace LocalOutlookSync
{
    public class MappingEntry
    {
        public Guid Id { get; set; }
        public string OutlookEntryId { get; set; }
        public string Email { get; set; }
    }
}
