/*
 * Keeps two dictionaries over the same MappingEntry objects, one keyed by Guid and one by Outlook
 * entry id compared without case. Every method works under one lock, so both indexes change
 * together. AddOrUpdate keeps the link one-to-one by dropping any entry that held the other side.
 * Lookups and removals reject Guid.Empty and blank ids before taking the lock.
 */
using System;
using System.Collections.Generic;

namespace LocalOutlookSync
{
    /// <summary>
    /// Interne In-Memory-Mapping zwischen Guid-ID (Webschnittstelle) und Outlook EntryID.
    /// Keine Dateispeicherung.
    /// </summary>
    public class SimpleEventLookup
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Guid, MappingEntry> _byGuid = new Dictionary<Guid, MappingEntry>();
        /// <summary>
        /// Keys compare ignoring case, so "abc" and "ABC" find the same entry.
        /// </summary>
        private readonly Dictionary<string, MappingEntry> _byOutlookId = new Dictionary<string, MappingEntry>(StringComparer.OrdinalIgnoreCase);

        public void AddOrUpdate(string email, string outlookEntryId, Guid id)
        {
            if (id == Guid.Empty) throw new ArgumentException("Id darf nicht leer sein.", nameof(id));
            if (string.IsNullOrWhiteSpace(outlookEntryId)) throw new ArgumentException("OutlookEntryId darf nicht leer sein.", nameof(outlookEntryId));

            lock (_sync)
            {
                // For a known Guid, the stored object is changed in place, so a MappingEntry
                // returned earlier by a lookup sees the new values. Example: with A(g1,"X") and
                // B(g2,"Y"), AddOrUpdate for g1 with "Y" removes key "X" and drops g2 from the
                // Guid index. "Y" then points to A, leaving one entry.
                if (_byGuid.TryGetValue(id, out var existing))
                {
                    // Falls OutlookEntryId geändert wurde, alten Eintrag aus dem Outlook-Index entfernen
                    if (!string.Equals(existing.OutlookEntryId, outlookEntryId, StringComparison.OrdinalIgnoreCase))
                    {
                        try { _byOutlookId.Remove(existing.OutlookEntryId); } catch { }
                        // Gehört die neue OutlookEntryId einem anderen Eintrag, diesen entfernen
                        if (_byOutlookId.TryGetValue(outlookEntryId, out var other)) _byGuid.Remove(other.Id);
                    }

                    existing.Email = email;
                    existing.OutlookEntryId = outlookEntryId;
                    _byOutlookId[outlookEntryId] = existing;
                    return;
                }

                // Falls die OutlookEntryId bereits für einen anderen Eintrag existiert, diesen zuerst entfernen
                if (_byOutlookId.TryGetValue(outlookEntryId, out var prev))
                {
                    try { _byGuid.Remove(prev.Id); } catch { }
                }

                var entry = new MappingEntry { Id = id, OutlookEntryId = outlookEntryId, Email = email };
                _byGuid[id] = entry;
                _byOutlookId[outlookEntryId] = entry;
            }
        }

        public bool TryGetByGuid(Guid id, out MappingEntry entry)
        {
            // AddOrUpdate never stores Guid.Empty, so that id is answered without locking.
            if (id == Guid.Empty) { entry = null; return false; }
            lock (_sync)
            {
                return _byGuid.TryGetValue(id, out entry);
            }
        }

        public bool TryGetByOutlookId(string outlookEntryId, out MappingEntry entry)
        {
            if (string.IsNullOrWhiteSpace(outlookEntryId)) { entry = null; return false; }
            lock (_sync)
            {
                return _byOutlookId.TryGetValue(outlookEntryId, out entry);
            }
        }

        public bool RemoveByGuid(Guid id)
        {
            if (id == Guid.Empty) return false;
            lock (_sync)
            {
                // The entry is removed from both indexes, so a lookup by either key stops finding
                // it.
                if (!_byGuid.TryGetValue(id, out var entry)) return false;
                _byGuid.Remove(id);
                try { _byOutlookId.Remove(entry.OutlookEntryId); } catch { }
                return true;
            }
        }

        public bool RemoveByOutlookId(string outlookEntryId)
        {
            if (string.IsNullOrWhiteSpace(outlookEntryId)) return false;
            lock (_sync)
            {
                // Mirrors RemoveByGuid: the entry is found by Outlook id, then dropped from the
                // Guid index as well.
                if (!_byOutlookId.TryGetValue(outlookEntryId, out var entry)) return false;
                _byOutlookId.Remove(outlookEntryId);
                try { _byGuid.Remove(entry.Id); } catch { }
                return true;
            }
        }
    }
}
