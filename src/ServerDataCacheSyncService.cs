/*
 * Exposes the four server-side sync operations over WCF. Each call is forwarded, with its
 * arguments unchanged, to one server sync provider held by this service instance. That provider
 * owns the database connection and the note table's adapter, so the service keeps no other state.
 */
namespace SolnoFen
{
    using System.Data;
    using System.Collections.ObjectModel;
    using Microsoft.Synchronization.Data;
    using System.ServiceModel;

    public class ServerDataCacheSyncService : IServerDataCacheSyncContract
    {
        private ServerDataCacheServerSyncProvider _serverSyncProvider = null;
        public ServerDataCacheSyncService()
        {
            // The provider is built here with the connection string from application settings.
            this._serverSyncProvider = new ServerDataCacheServerSyncProvider();
        }

        public virtual SyncContext ApplyChanges(SyncGroupMetadata groupMetadata, DataSet dataSet, SyncSession syncSession)
        {
            return this._serverSyncProvider.ApplyChanges(groupMetadata, dataSet, syncSession);
        }

        public virtual SyncContext GetChanges(SyncGroupMetadata groupMetadata, SyncSession syncSession)
        {
            return this._serverSyncProvider.GetChanges(groupMetadata, syncSession);
        }

        public virtual SyncSchema GetSchema(Collection<string> tableNames, SyncSession syncSession)
        {
            return this._serverSyncProvider.GetSchema(tableNames, syncSession);
        }

        public virtual SyncServerInfo GetServerInfo(SyncSession syncSession)
        {
            return this._serverSyncProvider.GetServerInfo(syncSession);
        }
    }
}
