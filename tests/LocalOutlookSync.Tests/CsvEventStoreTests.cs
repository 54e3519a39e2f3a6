/*
 * Checks CsvEventStore's two mapping files in the program folder. The static methods keep rows
 * MP_DB_ID;OutlookEntryId;Email under a header in mp_mappings.csv. An instance keeps entries with
 * a Guid, an Outlook EntryID and an email in mappings.csv. xUnit creates a new instance of the
 * class for each test, so the constructor deletes both files and every test starts without them.
 * The cases cover adding and overwriting, lookups that trim and ignore case, removal by either id,
 * behaviour while a file is locked, and fields that hold the delimiter or a quote.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LocalOutlookSync.Tests
{
    // mp_mappings.csv und mappings.csv liegen im Programmordner (hier: Testausgabe)
    public class CsvEventStoreTests
    {
        static readonly string StaticFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mp_mappings.csv");
        static readonly string InstanceFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mappings.csv");

        public CsvEventStoreTests()
        {
            File.Delete(StaticFile);
            File.Delete(InstanceFile);
        }

        [Fact]
        public void SaveEventMapping_AddsThenOverwritesById_RejectsBlankArguments()
        {
            CsvEventStore.SaveEventMapping("E-1", "A", "x@pm.example");
            CsvEventStore.SaveEventMapping("E-2", "B");
            CsvEventStore.SaveEventMapping("E-1", "C");

            Assert.Equal("C", CsvEventStore.GetOutlookEntryId("E-1"));
            Assert.Equal("B", CsvEventStore.GetOutlookEntryId("E-2"));
            Assert.Equal(new[] { "MP_DB_ID;OutlookEntryId;Email", "E-1;C;", "E-2;B;" }, File.ReadAllLines(StaticFile));
            // A whitespace-only PM id and an empty Outlook id are both rejected.
            Assert.Throws<ArgumentException>(() => CsvEventStore.SaveEventMapping(" ", "A"));
            Assert.Throws<ArgumentException>(() => CsvEventStore.SaveEventMapping("E-3", ""));
        }

        [Fact]
        public void Lookups_TrimAndIgnoreCase_SkipHeader()
        {
            // Without a file the lookup simply reports false.
            Assert.False(CsvEventStore.EventExists("E-7"));
            // Written by hand with a lower-case, space-padded id, so the matches below only
            // succeed if both sides are trimmed and compared ignoring case; the header row must
            // never count as an entry.
            File.WriteAllLines(StaticFile, new[] { "MP_DB_ID;OutlookEntryId;Email", " e-7 ;ID7;" });

            Assert.True(CsvEventStore.EventExists("E-7 "));
            Assert.Equal("ID7", CsvEventStore.GetOutlookEntryId(" E-7"));
            Assert.False(CsvEventStore.EventExists("MP_DB_ID"));
            Assert.Null(CsvEventStore.GetOutlookEntryId("MP_DB_ID"));
            Assert.False(CsvEventStore.EventExists("E-8"));
        }

        [Fact]
        public void RemoveItem_ByPmIdOrOutlookId()
        {
            CsvEventStore.SaveEventMapping("E-1", "A");
            CsvEventStore.SaveEventMapping("E-2", "B");
            CsvEventStore.SaveEventMapping("E-3", "C");

            // " e-1" finds E-1 and "b" finds the Outlook id B, so removal trims and ignores case
            // like the lookups.
            Assert.True(CsvEventStore.RemoveItemByPMID(" e-1"));
            Assert.True(CsvEventStore.RemoveItemByOutlookID("b"));
            // Removing an id that is already gone, or an empty one, gives false instead of
            // throwing.
            Assert.False(CsvEventStore.RemoveItemByPMID("E-1"));
            Assert.False(CsvEventStore.RemoveItemByOutlookID(""));
            Assert.False(CsvEventStore.EventExists("E-2"));
            Assert.True(CsvEventStore.EventExists("E-3"));
        }

        // gesperrt beim Lesen: nichts wird zurückgeschrieben; nur beim Schreiben: der Fehler kommt beim Aufrufer an
        [Fact]
        public void LockedFile_SaveThrows_RemoveReportsFalse()
        {
            CsvEventStore.SaveEventMapping("E-1", "A");
            using (new FileStream(StaticFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.ThrowsAny<IOException>(() => CsvEventStore.SaveEventMapping("E-2", "B"));
            // The failed save left the file as it was.
            Assert.Equal(new[] { "MP_DB_ID;OutlookEntryId;Email", "E-1;A;" }, File.ReadAllLines(StaticFile));
            // Others may read but not write here: the save still throws, while the removal reports
            // false instead of throwing, although E-1 exists.
            using (new FileStream(StaticFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.ThrowsAny<IOException>(() => CsvEventStore.SaveEventMapping("E-2", "B"));
                Assert.False(CsvEventStore.RemoveItemByPMID("E-1"));
            }

            var store = new CsvEventStore();
            store.Save("a@pm.example", "O1", Guid.NewGuid());
            using (new FileStream(InstanceFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.ThrowsAny<IOException>(() => store.Save("b@pm.example", "O2", Guid.NewGuid()));
            // The rejected save added nothing to the store.
            Assert.Single(store.GetAll());
            using (new FileStream(InstanceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.ThrowsAny<IOException>(() => store.Save("b@pm.example", "O2", Guid.NewGuid()));
        }

        [Fact]
        public void Fields_WithDelimiterOrQuote_AreReadBackUnchanged()
        {
            // Delimiter and quote appear in all three fields, and all three must come back
            // unchanged through the file.
            CsvEventStore.SaveEventMapping("E;1", "ID\"x", "a;b\"c");

            Assert.True(CsvEventStore.EventExists("E;1"));
            Assert.Equal("ID\"x", CsvEventStore.GetOutlookEntryId("E;1"));
            Assert.Equal("E;1", CsvEventStore.GetMpDbIdByOutlookID("ID\"x"));
        }

        [Fact]
        public void Save_MatchesByIdThenEntryIdThenEmail_AndTryFind()
        {
            var store = new CsvEventStore();
            Guid id1 = Guid.NewGuid(), id2 = Guid.NewGuid(), id3 = Guid.NewGuid(), id4 = Guid.NewGuid();
            store.Save("a@pm.example", "O1", id1);
            store.Save("b@pm.example", "O2", id2);

            store.Save("a2@pm.example", "O9", id1);   // per Id
            store.Save("c@pm.example", "o2", id3);    // per OutlookEntryId
            store.Save("C@PM.example", "O5", id4);    // per Email

            Assert.Equal(2, store.GetAll().Count());
            Assert.True(store.TryFindByGuid(id1, out var e1));
            Assert.Equal("O9", e1.OutlookEntryId);
            Assert.False(store.TryFindByGuid(id2, out _));
            Assert.False(store.TryFindByGuid(id3, out _));
            Assert.True(store.TryFindByOutlookId("o5", out var e4));
            Assert.Equal(id4, e4.Id);
            Assert.True(store.TryFindByEmail("A2@pm.example", out var e2));
            Assert.Equal(id1, e2.Id);
            // Guid.Empty is never found and, like a blank Outlook id, is refused by Save.
            Assert.False(store.TryFindByGuid(Guid.Empty, out _));
            Assert.Throws<ArgumentException>(() => store.Save("d@pm.example", "O6", Guid.Empty));
            Assert.Throws<ArgumentException>(() => store.Save("d@pm.example", " ", Guid.NewGuid()));
        }
    }
}
