/*
 * Tests the four operations of ServerDataCacheServerSyncProvider. Each test starts from a freshly
 * created database file, built from NoteDB.sql on first open, and most tests seed it through
 * Notes.UploadEditAndDelete before checking downloads and conflicts.
 */
namespace SolnoFen.Tests
{
    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using Microsoft.Synchronization.Data;
    using Xunit;

    // The four operations of ServerDataCacheServerSyncProvider, each test on a new database of its own.
    public class ProviderTests
    {
        private static ServerDataCacheServerSyncProvider Provider(string catalog)
        {
            Notes.DropDatabase(catalog);
            return new ServerDataCacheServerSyncProvider("Data Source=localhost;Initial Catalog=" + catalog + ";Integrated Security=True");
        }

        [Fact]
        public void GetServerInfoNamesNoteInfo()
        {
            Assert.Equal(new[] { "NoteInfo" }, Provider("ServerInfoTest").GetServerInfo(new SyncSession()).TableNames);
        }

        [Fact]
        public void GetSchemaReadsTheColumnsAndKeyAndRefusesAnUnknownTable()
        {
            ServerDataCacheServerSyncProvider provider = Provider("SchemaTest");
            DataTable table = provider.GetSchema(new Collection<string> { "NoteInfo" }, new SyncSession()).SchemaDataSet.Tables["NoteInfo"];
            Assert.Equal(new[] { "NoteID", "Author", "Age", "Phone", "Address", "LastEditDate", "CreationDate" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(DateTime), table.Columns["LastEditDate"].DataType);
            Assert.Equal("NoteID", table.PrimaryKey.Single().ColumnName);
            // An unknown table fails in the provider's adapter lookup, before any SQL runs.
            ArgumentException refused = Assert.Throws<ArgumentException>(() => provider.GetSchema(new Collection<string> { "Orders" }, new SyncSession()));
            Assert.Contains("Orders", refused.Message);
        }

        [Fact]
        public void UploadsAreDownloadedAsInsertsUpdatesAndDeletes()
        {
            ServerDataCacheServerSyncProvider provider = Provider("ChangesTest");
            Notes.UploadEditAndDelete(provider);

            // A null anchor marks a client that never synced. Because note 2 is already deleted,
            // the test expects note 1 as the only change, downloaded as an insert with its edited
            // author.
            SyncContext first = provider.GetChanges(Notes.Metadata(null), new SyncSession());
            DataRow inserted = first.DataSet.Tables["NoteInfo"].Rows.Cast<DataRow>().Single();
            Assert.Equal(DataRowState.Added, inserted.RowState);
            Assert.Equal("Ann Lee", inserted["Author"]);
            Assert.IsType<DateTime>(first.NewAnchor);

            // OlderAnchor falls after Created, so neither note counts as new here. Note 1's later
            // edit comes back as Modified and note 2's delete as Deleted, in the order that
            // GetChanges downloads updates before deletes.
            DataRow[] changes = provider.GetChanges(Notes.Metadata(Notes.OlderAnchor), new SyncSession()).DataSet.Tables["NoteInfo"].Rows.Cast<DataRow>().ToArray();
            Assert.Equal(2, changes.Length);
            Assert.Equal(DataRowState.Modified, changes[0].RowState);
            Assert.Equal("Ann Lee", changes[0]["Author"]);
            Assert.Equal(DataRowState.Deleted, changes[1].RowState);
            // A deleted row's values can only be read from its Original version, which Download
            // fills by accepting the row before deleting it.
            Assert.Equal(2, changes[1]["NoteID", DataRowVersion.Original]);
        }

        [Fact]
        public void AStaleUpdateOrDeleteIsReportedAsAConflictAndTheServerRowStays()
        {
            ServerDataCacheServerSyncProvider provider = Provider("ConflictTest");
            Notes.UploadEditAndDelete(provider);
            DataSet stale = new DataSet();
            DataTable notes = Notes.Table(stale);
            Notes.Synced(notes, 1, "Ann", Notes.Created)["Author"] = "Ann Smith";
            // Both rows start as synced copies from before the first edit: one is edited again and
            // the other deleted again, neither knowing about the server's changes.
            Notes.Synced(notes, 2, "Bob", Notes.Created).Delete();

            SyncConflict[] conflicts = provider.ApplyChanges(Notes.Metadata(Notes.OlderAnchor), stale, new SyncSession()).Conflicts.ToArray();
            Assert.Equal(ConflictType.ServerUpdate, conflicts[0].ConflictType);
            Assert.Equal("Ann Lee", conflicts[0].ServerChange.Rows[0]["Author"]);
            Assert.Equal(ConflictType.ServerDelete, conflicts[1].ConflictType);
            // ServerChange holds the tombstone exactly as the database returned it, not copied
            // into a typed table, so the key is compared after conversion.
            Assert.Equal(2L, Convert.ToInt64(conflicts[1].ServerChange.Rows[0]["NoteID"]));
            Assert.Equal(2, conflicts.Length);
            // The rejected edit left the server's row unchanged.
            Assert.Equal("Ann Lee", provider.GetChanges(Notes.Metadata(null), new SyncSession()).DataSet.Tables["NoteInfo"].Rows[0]["Author"]);
        }
    }
}
