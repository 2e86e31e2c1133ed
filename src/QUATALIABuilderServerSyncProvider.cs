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
            this.Connection = new SqlConnection(SolnoFen.Properties.Settings.Default.ServerNoteDBConnectionString);
            SqlCommand regCommand = new SqlCommand();
            regCommand.CommandText = "SELECT @sync_new_received_anchor = GETUTCDATE()";
            SqlParameter regParam = new SqlParameter();
            regParam.ParameterName = "@sync_new_received_anchor";
            regParam.DbType = System.Data.DbType.DateTime;
            regParam.Direction = System.Data.ParameterDirection.Output;
            regCommand.Parameters.Add(regParam);
            this.SelectNewAnchorCommand = regCommand;
            SqlSyncAdapterBuilder regBuilder = new SqlSyncAdapterBuilder((System.Data.SqlClient.SqlConnection)this.Connection);
            // UploadOnly makes the generated adapter apply client changes to the server without
            // selecting server changes for download.
            regBuilder.SyncDirection = Microsoft.Synchronization.Data.SyncDirection.UploadOnly;
            regBuilder.CreationTrackingColumn = "CreationDate";
            regBuilder.UpdateTrackingColumn = "LastEditDate";
            regBuilder.DeletionTrackingColumn = "DeletionDate";
            regBuilder.TableName = "NoteInfo";
            regBuilder.TombstoneTableName = regBuilder.TableName + "_Tombstone";
            this.SyncAdapters.Add(regBuilder.ToSyncAdapter(true, true, false, false));
        }
    }
}
