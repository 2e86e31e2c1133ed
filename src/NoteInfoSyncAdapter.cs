/*
 * Defines the SQL that moves rows of dbo.NoteInfo through a sync session. Three selects pick rows
 * that were created, edited or tombstoned between the last and new anchors, and these are sent for
 * download. Insert, update and delete commands apply the client's changes. Update and delete
 * change a row only if the server has not edited it since the client's last anchor, or if the
 * write is forced. When they change nothing, two conflict selects read the current server row or
 * its tombstone.
 */
namespace SolnoFen
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.Common;
    using Microsoft.Synchronization.Data;
    using Microsoft.Synchronization.Data.Server;

    public class NoteInfoSyncAdapter : SyncAdapter
    {
        public NoteInfoSyncAdapter()
        {
            this.InitializeCommands();
            this.InitializeAdapterProperties();
        }

        private void InitializeCommands()
        {
            this.InsertCommand = new SqlCommand();
            // IDENTITY_INSERT is switched on so the NoteID the client sent is stored as sent, not
            // replaced by a new identity value, and switched off afterwards so other inserts get
            // generated keys again; @sync_row_count takes @@rowcount, so 1 means the row went in.
            this.InsertCommand.CommandText = @" SET IDENTITY_INSERT dbo.NoteInfo ON INSERT INTO dbo.NoteInfo ([NoteID], [Author], [Age], [Phone], [Address], [LastEditDate], [CreationDate]) VALUES (@NoteID, @Author, @Age, @Phone, @Address, @LastEditDate, @CreationDate) SET @sync_row_count = @@rowcount SET IDENTITY_INSERT dbo.NoteInfo OFF ";
            this.InsertCommand.CommandType = CommandType.Text;
            this.InsertCommand.Parameters.Add(new SqlParameter("@NoteID", SqlDbType.Int));
            this.InsertCommand.Parameters.Add(new SqlParameter("@Author", SqlDbType.NVarChar));
            this.InsertCommand.Parameters.Add(new SqlParameter("@Age", SqlDbType.Int));
            this.InsertCommand.Parameters.Add(new SqlParameter("@Phone", SqlDbType.NVarChar));
            this.InsertCommand.Parameters.Add(new SqlParameter("@Address", SqlDbType.NVarChar));
            this.InsertCommand.Parameters.Add(new SqlParameter("@LastEditDate", SqlDbType.DateTime));
            this.InsertCommand.Parameters.Add(new SqlParameter("@CreationDate", SqlDbType.DateTime));
            SqlParameter insertRowCountParam = new SqlParameter("@sync_row_count", SqlDbType.Int);
            insertRowCountParam.Direction = ParameterDirection.Output;
            this.InsertCommand.Parameters.Add(insertRowCountParam);
            this.DeleteCommand = new SqlCommand();
            // The row is removed only when @sync_force_write is 1 or its LastEditDate is not later
            // than the client's last received anchor; with anchor 100, a server row edited at 120
            // stays, @sync_row_count returns 0, and the sync runtime then reads the row or its
            // tombstone to report a conflict.
            this.DeleteCommand.CommandText = "DELETE FROM dbo.NoteInfo WHERE ([NoteID] = @NoteID) AND (@sync_force_write = 1 OR ([LastEditDate] <= @sync_last_received_anchor)) SET @sync_row_count = @@rowcount";
            this.DeleteCommand.CommandType = CommandType.Text;
            this.DeleteCommand.Parameters.Add(new SqlParameter("@NoteID", SqlDbType.Int));
            this.DeleteCommand.Parameters.Add(new SqlParameter("@sync_force_write", SqlDbType.Bit));
            this.DeleteCommand.Parameters.Add(new SqlParameter("@sync_last_received_anchor", SqlDbType.DateTime));
            SqlParameter deleteRowCountParam = new SqlParameter("@sync_row_count", SqlDbType.Int);
            deleteRowCountParam.Direction = ParameterDirection.Output;
            this.DeleteCommand.Parameters.Add(deleteRowCountParam);
            this.UpdateCommand = new SqlCommand();
            // Uses the same guard as the delete; LastEditDate is overwritten with the client's
            // value, so later download windows compare against that timestamp rather than the
            // server's earlier one.
            this.UpdateCommand.CommandText = "UPDATE dbo.NoteInfo SET [Author] = @Author, [Age] = @Age, [Phone] = @Phone, [Address] = @Address, [LastEditDate] = @LastEditDate, [CreationDate] = @CreationDate WHERE ([NoteID] = @NoteID) AND (@sync_force_write = 1 OR ([LastEditDate] <= @sync_last_received_anchor)) SET @sync_row_count = @@rowcount";
            this.UpdateCommand.CommandType = CommandType.Text;
            this.UpdateCommand.Parameters.Add(new SqlParameter("@Author", SqlDbType.NVarChar));
            this.UpdateCommand.Parameters.Add(new SqlParameter("@Age", SqlDbType.Int));
            this.UpdateCommand.Parameters.Add(new SqlParameter("@Phone", SqlDbType.NVarChar));
            this.UpdateCommand.Parameters.Add(new SqlParameter("@Address", SqlDbType.NVarChar));
            this.UpdateCommand.Parameters.Add(new SqlParameter("@LastEditDate", SqlDbType.DateTime));
            this.UpdateCommand.Parameters.Add(new SqlParameter("@CreationDate", SqlDbType.DateTime));
            this.UpdateCommand.Parameters.Add(new SqlParameter("@NoteID", SqlDbType.Int));
            this.UpdateCommand.Parameters.Add(new SqlParameter("@sync_force_write", SqlDbType.Bit));
            this.UpdateCommand.Parameters.Add(new SqlParameter("@sync_last_received_anchor", SqlDbType.DateTime));
            SqlParameter updateRowCountParam = new SqlParameter("@sync_row_count", SqlDbType.Int);
            updateRowCountParam.Direction = ParameterDirection.Output;
            this.UpdateCommand.Parameters.Add(updateRowCountParam);
            this.SelectConflictDeletedRowsCommand = new SqlCommand();
            // Read after a failed update or delete, to show whether and when the note was deleted
            // on the server.
            this.SelectConflictDeletedRowsCommand.CommandText = "SELECT [NoteID], [DeletionDate] FROM dbo.NoteInfo_Tombstone WHERE ([NoteID] = @NoteID)";
            this.SelectConflictDeletedRowsCommand.CommandType = CommandType.Text;
            this.SelectConflictDeletedRowsCommand.Parameters.Add(new SqlParameter("@NoteID", SqlDbType.Int));
            this.SelectConflictUpdatedRowsCommand = new SqlCommand();
            // Returns the server's current copy of the note so the reported conflict carries the
            // server-side values.
            this.SelectConflictUpdatedRowsCommand.CommandText = "SELECT [NoteID], [Author], [Age], [Phone], [Address], [LastEditDate], [CreationDate] FROM dbo.NoteInfo WHERE ([NoteID] = @NoteID)";
            this.SelectConflictUpdatedRowsCommand.CommandType = CommandType.Text;
            this.SelectConflictUpdatedRowsCommand.Parameters.Add(new SqlParameter("@NoteID", SqlDbType.Int));
            this.SelectIncrementalInsertsCommand = new SqlCommand();
            // A row counts as an insert when it was created after the last anchor, up to and
            // including the new one; with anchors 100 and 200, a note created at 150 is sent,
            // while one created at 100 went out in the previous sync.
            this.SelectIncrementalInsertsCommand.CommandText = "SELECT [NoteID], [Author], [Age], [Phone], [Address], [LastEditDate], [CreationDate] FROM dbo.NoteInfo WHERE ([CreationDate] > @sync_last_received_anchor AND [CreationDate] <= @sync_new_received_anchor)";
            this.SelectIncrementalInsertsCommand.CommandType = CommandType.Text;
            this.SelectIncrementalInsertsCommand.Parameters.Add(new SqlParameter("@sync_last_received_anchor", SqlDbType.DateTime));
            this.SelectIncrementalInsertsCommand.Parameters.Add(new SqlParameter("@sync_new_received_anchor", SqlDbType.DateTime));
            this.SelectIncrementalDeletesCommand = new SqlCommand();
            // When @sync_initialized is 0 (a client that has never synced) no tombstones are
            // returned, since that client holds no rows to delete; otherwise deletions dated in
            // the anchor window are sent as NoteID plus DeletionDate.
            this.SelectIncrementalDeletesCommand.CommandText = "SELECT [NoteID], [DeletionDate] FROM dbo.NoteInfo_Tombstone WHERE (@sync_initialized = 1 AND [DeletionDate] > @sync_last_received_anchor AND [DeletionDate] <= @sync_new_received_anchor)";
            this.SelectIncrementalDeletesCommand.CommandType = CommandType.Text;
            this.SelectIncrementalDeletesCommand.Parameters.Add(new SqlParameter("@sync_initialized", SqlDbType.Bit));
            this.SelectIncrementalDeletesCommand.Parameters.Add(new SqlParameter("@sync_last_received_anchor", SqlDbType.DateTime));
            this.SelectIncrementalDeletesCommand.Parameters.Add(new SqlParameter("@sync_new_received_anchor", SqlDbType.DateTime));
            this.SelectIncrementalUpdatesCommand = new SqlCommand();
            // The CreationDate bound keeps each row in one change set only: with anchors 100 and
            // 200, a note created at 90 and edited at 150 is an update, while one created at 150
            // and edited at 180 goes out only as an insert.
            this.SelectIncrementalUpdatesCommand.CommandText = "SELECT [NoteID], [Author], [Age], [Phone], [Address], [LastEditDate], [CreationDate] FROM dbo.NoteInfo WHERE ([LastEditDate] > @sync_last_received_anchor AND [LastEditDate] <= @sync_new_received_anchor AND [CreationDate] <= @sync_last_received_anchor)";
            this.SelectIncrementalUpdatesCommand.CommandType = CommandType.Text;
            this.SelectIncrementalUpdatesCommand.Parameters.Add(new SqlParameter("@sync_last_received_anchor", SqlDbType.DateTime));
            this.SelectIncrementalUpdatesCommand.Parameters.Add(new SqlParameter("@sync_new_received_anchor", SqlDbType.DateTime));
        }

        private void InitializeAdapterProperties()
        {
            // This name ties the adapter to the NoteInfo table of the sync group, so it must match
            // the table name the client requests.
            this.TableName = "NoteInfo";
        }
    }
}
