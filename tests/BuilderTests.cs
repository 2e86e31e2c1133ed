namespace SolnoFen.Tests
{
    using System;
    using System.Data;
    using System.Linq;
    using Microsoft.Synchronization.Data;
    using Xunit;

    // The upload-only provider whose NoteInfo adapter SqlSyncAdapterBuilder generates, on the database of the settings.
    public class BuilderTests
    {
        [Fact]
        public void TheBuiltAdapterAppliesInsertsEditsAndDeletesReportsAStaleEditAndDownloadsNothing()
        {
            Notes.DropDatabase("NoteDB");
            QUATALIABuilderServerSyncProvider provider = new QUATALIABuilderServerSyncProvider();
            DateTime created = DateTime.UtcNow.AddHours(-2), anchor = DateTime.UtcNow.AddHours(-1);
            DataSet upload = new DataSet();
            DataTable notes = Notes.Table(upload);
            notes.Rows.Add(1, "Ann", 30, "555-0100", "1 Main Street", created, created);
            notes.Rows.Add(2, "Bob", 40, "555-0101", "2 Main Street", created, created);
            Assert.Empty(provider.ApplyChanges(Notes.Metadata(anchor), upload, new SyncSession()).Conflicts);
            upload.AcceptChanges();
            notes.Rows[0]["Author"] = "Ann Lee";
            notes.Rows[0]["LastEditDate"] = DateTime.UtcNow.AddMinutes(-1);
            notes.Rows[1].Delete();
            Assert.Empty(provider.ApplyChanges(Notes.Metadata(anchor), upload, new SyncSession()).Conflicts);

            DataSet stale = new DataSet();
            Notes.Synced(Notes.Table(stale), 1, "Ann", created)["Author"] = "Ann Smith";
            SyncConflict conflict = provider.ApplyChanges(Notes.Metadata(anchor), stale, new SyncSession()).Conflicts.Single();
            Assert.Equal(ConflictType.ServerUpdate, conflict.ConflictType);
            Assert.Equal("Ann Lee", conflict.ServerChange.Rows[0]["Author"]);

            SyncContext download = provider.GetChanges(Notes.Metadata(null), new SyncSession());
            DataRow tombstone = new ServerDataCacheServerSyncProvider(provider.Connection.ConnectionString).GetChanges(Notes.Metadata(anchor), new SyncSession()).DataSet.Tables["NoteInfo"].Rows[1];
            Assert.Equal(2, tombstone["NoteID", DataRowVersion.Original]);
            Assert.Equal(0, download.DataSet.Tables.Cast<DataTable>().Sum(t => t.Rows.Count));
        }
    }
}
