/*
 * Configures a second server provider whose NoteInfo adapter SqlSyncAdapterBuilder generates at
 * run time from the tracking column names and the NoteInfo_Tombstone table, instead of from
 * written SQL. It uses the same settings connection and the same UTC anchor command as the other
 * provider.
 */
namespace SolnoFen
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Microsoft.Synchronization.Data;
    using Microsoft.Synchronization.Data.Server;

    public class QUATALIABuilderServerSyncProvider : DbServerSyncProvider
    {
        public QUATALIABuilderServerSyncProvider()
        {
            this.Connection = new SqlConnection(Properties.Settings.Default.ServerNoteDBConnectionString);
            SqlCommand anchorCommand = new SqlCommand();
            anchorCommand.CommandText = "SELECT @sync_new_received_anchor = GETUTCDATE()";
            SqlParameter anchorParam = new SqlParameter();
            anchorParam.ParameterName = "@sync_new_received_anchor";
            anchorParam.DbType = DbType.DateTime;
            anchorParam.Direction = ParameterDirection.Output;
            anchorCommand.Parameters.Add(anchorParam);
            this.SelectNewAnchorCommand = anchorCommand;
            SqlSyncAdapterBuilder builder = new SqlSyncAdapterBuilder((SqlConnection)this.Connection);
            // UploadOnly makes the generated adapter apply client changes to the server without
            // selecting server changes for download.
            builder.SyncDirection = SyncDirection.UploadOnly;
            builder.CreationTrackingColumn = "CreationDate";
            builder.UpdateTrackingColumn = "LastEditDate";
            builder.DeletionTrackingColumn = "DeletionDate";
            builder.TableName = "NoteInfo";
            builder.TombstoneTableName = builder.TableName + "_Tombstone";
            this.SyncAdapters.Add(builder.ToSyncAdapter(true, true, false, false));
        }
    }
}
