/*
 * Working replacement for the sync library's adapter builder, written from the project's caller:
 * it reads a table's columns and key through its connection and writes the adapter's commands in
 * the form of a hand-written adapter, with every value a parameter.
 */
namespace Microsoft.Synchronization.Data.Server
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.Synchronization.Data;

    public class SqlSyncAdapterBuilder
    {
        private readonly SqlConnection connection;

        public SqlSyncAdapterBuilder(SqlConnection connection)
        {
            this.connection = connection;
        }

        // UploadOnly, the one direction written, gives an adapter without incremental selects.
        public SyncDirection SyncDirection { get; set; }

        public string CreationTrackingColumn { get; set; }

        public string UpdateTrackingColumn { get; set; }

        public string DeletionTrackingColumn { get; set; }

        public string TableName { get; set; }

        public string TombstoneTableName { get; set; }

        // The first two flags say whether the insert and update write the creation and the update
        // tracking column from the uploaded row (else they leave it out). The last two would have
        // the delete write the tombstone's key and deletion tracking column itself; the table's
        // delete trigger writes them here, so no generated command uses them.
        public SyncAdapter ToSyncAdapter(bool writeCreationTracking, bool writeUpdateTracking, bool writeTombstoneKey, bool writeDeletionTracking)
        {
            DataTable schema = DbServerSyncProvider.ReadSchema(this.connection, this.TableName);
            string table = "dbo." + this.TableName;
            string[] keys = schema.PrimaryKey.Select(c => c.ColumnName).ToArray();
            string[] columns = schema.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                .Where(c => (writeCreationTracking || c != this.CreationTrackingColumn) && (writeUpdateTracking || c != this.UpdateTrackingColumn)).ToArray();
            string where = " WHERE (" + string.Join(" AND ", keys.Select(c => "[" + c + "] = @" + c)) + ")";
            string guard = " AND (@sync_force_write = 1 OR ([" + this.UpdateTrackingColumn + "] <= @sync_last_received_anchor)) SET @sync_row_count = @@rowcount";
            SyncAdapter adapter = new SyncAdapter();
            adapter.TableName = this.TableName;
            adapter.InsertCommand = Command("SET IDENTITY_INSERT " + table + " ON INSERT INTO " + table + " (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ") VALUES (" + string.Join(", ", columns.Select(c => "@" + c)) + ") SET @sync_row_count = @@rowcount SET IDENTITY_INSERT " + table + " OFF");
            adapter.UpdateCommand = Command("UPDATE " + table + " SET " + string.Join(", ", columns.Except(keys).Select(c => "[" + c + "] = @" + c)) + where + guard);
            adapter.DeleteCommand = Command("DELETE FROM " + table + where + guard);
            adapter.SelectConflictUpdatedRowsCommand = Command("SELECT " + string.Join(", ", schema.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]")) + " FROM " + table + where);
            adapter.SelectConflictDeletedRowsCommand = Command("SELECT " + string.Join(", ", keys.Select(c => "[" + c + "]")) + ", [" + this.DeletionTrackingColumn + "] FROM dbo." + this.TombstoneTableName + where);
            return adapter;
        }

        private static SqlCommand Command(string text)
        {
            SqlCommand command = new SqlCommand(text);
            foreach (string name in Regex.Matches(text, @"(?<!@)@\w+").Cast<Match>().Select(m => m.Value).Distinct())
            {
                command.Parameters.Add(new SqlParameter { ParameterName = name, Direction = name == "@sync_row_count" ? ParameterDirection.Output : ParameterDirection.Input });
            }
            return command;
        }
    }
}
