// The tests share the NoteDB database of the settings, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SolnoFen.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using Microsoft.Synchronization.Data;
    using Microsoft.Synchronization.Data.Server;
    using Xunit;

    // Builds what a client sends: its NoteInfo changes and its metadata.
    internal static class Notes
    {
        internal static readonly DateTime Created = DateTime.UtcNow.AddHours(-2);
        internal static readonly DateTime OlderAnchor = DateTime.UtcNow.AddHours(-1);

        internal static DataTable Table(DataSet dataSet)
        {
            DataTable table = dataSet.Tables.Add("NoteInfo");
            table.Columns.Add("NoteID", typeof(int));
            table.Columns.Add("Author", typeof(string));
            table.Columns.Add("Age", typeof(int));
            table.Columns.Add("Phone", typeof(string));
            table.Columns.Add("Address", typeof(string));
            table.Columns.Add("LastEditDate", typeof(DateTime));
            table.Columns.Add("CreationDate", typeof(DateTime));
            return table;
        }

        // A row already on the client, so that the test can edit or delete it.
        internal static DataRow Synced(DataTable table, int noteId, string author, DateTime created)
        {
            DataRow row = table.Rows.Add(noteId, author, 30, "555-0100", "1 Main Street", created, created);
            row.AcceptChanges();
            return row;
        }

        internal static SyncGroupMetadata Metadata(object lastReceivedAnchor)
        {
            SyncGroupMetadata metadata = new SyncGroupMetadata();
            metadata.TablesMetadata.Add(new SyncTableMetadata { TableName = "NoteInfo", LastReceivedAnchor = lastReceivedAnchor });
            return metadata;
        }

        // Uploads notes 1 and 2, then, as a client synced at OlderAnchor, edits note 1 and deletes note 2.
        internal static void UploadEditAndDelete(DbServerSyncProvider provider)
        {
            DataSet upload = new DataSet();
            DataTable notes = Table(upload);
            notes.Rows.Add(1, "Ann", 30, "555-0100", "1 Main Street", Created, Created);
            notes.Rows.Add(2, "Bob", 40, "555-0101", "2 Main Street", Created, Created);
            Assert.Empty(provider.ApplyChanges(Metadata(OlderAnchor), upload, new SyncSession()).Conflicts);
            upload.AcceptChanges();
            notes.Rows[0]["Author"] = "Ann Lee";
            notes.Rows[0]["LastEditDate"] = DateTime.UtcNow.AddMinutes(-1);
            notes.Rows[1].Delete();
            Assert.Empty(provider.ApplyChanges(Metadata(OlderAnchor), upload, new SyncSession()).Conflicts);
        }

        internal static void DropDatabase(string catalog)
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, catalog + ".sqlite"));
        }
    }
}
