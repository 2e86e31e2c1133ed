/*
 * Sets up the server side of a sync against SQL Server. It opens a connection from settings or
 * from the caller, registers one NoteInfo adapter in the provider's adapter list, and adds an
 * anchor command that marks the end of each download window. Both constructors run these same
 * steps in the same order.
 */
namespace SolnoFen
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using Microsoft.Synchronization.Data;
    using Microsoft.Synchronization.Data.Server;

    public class ServerDataCacheServerSyncProvider : DbServerSyncProvider
    {
        private NoteInfoSyncAdapter _noteInfoSyncAdapter;
        public ServerDataCacheServerSyncProvider()
        {
            string connectionString = Properties.Settings.Default.ServerNoteDBConnectionString;
            this.InitializeConnection(connectionString);
            this.InitializeSyncAdapters();
            this.InitializeNewAnchorCommand();
            this.OnInitialized();
        }

        public ServerDataCacheServerSyncProvider(string connectionString)
        {
            this.InitializeConnection(connectionString);
            this.InitializeSyncAdapters();
            this.InitializeNewAnchorCommand();
            this.OnInitialized();
        }

        /// <summary>
        /// The setter only replaces this field; the adapter added to SyncAdapters during
        /// construction remains the one the provider runs.
        /// </summary>
        public NoteInfoSyncAdapter NoteInfoSyncAdapter
        {
            get
            {
                return this._noteInfoSyncAdapter;
            }
            set
            {
                this._noteInfoSyncAdapter = value;
            }
        }

        private void InitializeConnection(string connectionString)
        {
            this.Connection = new SqlConnection(connectionString);
        }

        private void InitializeSyncAdapters()
        {
            this._noteInfoSyncAdapter = new NoteInfoSyncAdapter();
            this.SyncAdapters.Add(this._noteInfoSyncAdapter);
        }

        private void InitializeNewAnchorCommand()
        {
            this.SelectNewAnchorCommand = new SqlCommand();
            // GETUTCDATE supplies the new anchor, the inclusive upper bound of the adapter's
            // incremental selects, so the tracking columns are compared against UTC server time.
            this.SelectNewAnchorCommand.CommandText = "Select @sync_new_received_anchor = GETUTCDATE()";
            this.SelectNewAnchorCommand.CommandType = CommandType.Text;
            SqlParameter anchorParam = new SqlParameter("@sync_new_received_anchor", SqlDbType.DateTime);
            anchorParam.Direction = ParameterDirection.Output;
            this.SelectNewAnchorCommand.Parameters.Add(anchorParam);
        }

        private void OnInitialized()
        {
        }
    }
}
