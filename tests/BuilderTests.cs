/*
 * Runs one end-to-end test on the NoteDB database through a QUATALIABuilderServerSyncProvider. It
 * uploads, edits and deletes notes, checks that a stale edit comes back as a conflict, and checks
 * that this provider downloads nothing while the delete still leaves a tombstone that another
 * provider can read.
 */
namespace SolnoFen.Tests
{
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
            Notes.UploadEditAndDelete(provider);

            DataSet stale = new DataSet();
            Notes.Synced(Notes.Table(stale), 1, "Ann", Notes.Created)["Author"] = "Ann Smith";
            // The earlier edit moved the server's note 1 past OlderAnchor, so this edit of the
            // older copy changes no row. It is reported as a ServerUpdate conflict that carries
            // the server's current row.
            SyncConflict conflict = provider.ApplyChanges(Notes.Metadata(Notes.OlderAnchor), stale, new SyncSession()).Conflicts.Single();
            Assert.Equal(ConflictType.ServerUpdate, conflict.ConflictType);
            Assert.Equal("Ann Lee", conflict.ServerChange.Rows[0]["Author"]);

            SyncContext download = provider.GetChanges(Notes.Metadata(null), new SyncSession());
            // A ServerDataCacheServerSyncProvider on the same connection string reads the same
            // file. Row 1 is the delete, because Download adds updates before deletes, so note 2
            // left a tombstone even though this provider downloads nothing.
            DataRow tombstone = new ServerDataCacheServerSyncProvider(provider.Connection.ConnectionString).GetChanges(Notes.Metadata(Notes.OlderAnchor), new SyncSession()).DataSet.Tables["NoteInfo"].Rows[1];
            Assert.Equal(2, tombstone["NoteID", DataRowVersion.Original]);
            Assert.Equal(0, download.DataSet.Tables.Cast<DataTable>().Sum(t => t.Rows.Count));
        }
    }
}
