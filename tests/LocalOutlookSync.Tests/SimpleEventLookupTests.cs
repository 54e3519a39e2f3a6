/*
 * Checks that the lookup keeps its Guid index and its Outlook-id index in step: re-adding an Id
 * moves its entry, re-using an Outlook id evicts the Id that held it, and removing by either key
 * clears both.
 */
using System;
using Xunit;

namespace LocalOutlookSync.Tests
{
    public class SimpleEventLookupTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with an empty
        /// lookup and fresh Guids.
        /// </summary>
        readonly SimpleEventLookup lookup = new SimpleEventLookup();
        readonly Guid id1 = Guid.NewGuid(), id2 = Guid.NewGuid();

        [Fact]
        public void AddOrUpdate_MovesEntryToNewEntryId()
        {
            lookup.AddOrUpdate("a@pm.example", "O1", id1);
            lookup.AddOrUpdate("a@pm.example", "O2", id1);

            Assert.False(lookup.TryGetByOutlookId("O1", out _));
            // The lowercase "o2" still finds the entry stored as "O2", so Outlook-id lookups are
            // expected to ignore case.
            Assert.True(lookup.TryGetByOutlookId("o2", out var entry));
            Assert.Equal(id1, entry.Id);
        }

        [Fact]
        public void AddOrUpdate_EntryIdTakenOverByAnotherId()
        {
            lookup.AddOrUpdate("a@pm.example", "O1", id1);
            lookup.AddOrUpdate("b@pm.example", "O1", id2);

            // When id2 takes O1, id1 is dropped entirely rather than kept without an Outlook id.
            Assert.False(lookup.TryGetByGuid(id1, out _));
            Assert.True(lookup.TryGetByOutlookId("O1", out var entry));
            Assert.Equal(id2, entry.Id);

            // eine vorhandene Id übernimmt die EntryID: id2 verschwindet ganz
            lookup.AddOrUpdate("a@pm.example", "O3", id1);
            lookup.AddOrUpdate("a@pm.example", "O1", id1);
            Assert.False(lookup.RemoveByGuid(id2));
            Assert.True(lookup.TryGetByOutlookId("O1", out entry));
            Assert.Equal(id1, entry.Id);
        }

        [Fact]
        public void Remove_ByGuidOrOutlookId_ClearsBothIndexes()
        {
            lookup.AddOrUpdate("a@pm.example", "O1", id1);
            lookup.AddOrUpdate("b@pm.example", "O2", id2);

            Assert.True(lookup.RemoveByGuid(id1));
            Assert.False(lookup.TryGetByOutlookId("O1", out _));
            Assert.True(lookup.RemoveByOutlookId("O2"));
            Assert.False(lookup.TryGetByGuid(id2, out _));
            // A second removal returns false, so the result tells whether an entry was there.
            Assert.False(lookup.RemoveByGuid(id1));
            Assert.False(lookup.RemoveByOutlookId("O2"));
        }
    }
}
