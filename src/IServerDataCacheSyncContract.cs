/*
 * Declares the four WCF operations a client proxy calls during a sync: reading server info and
 * table schema, downloading server changes and uploading client changes, each passing the caller's
 * SyncSession.
 */
namespace SolnoFen
{
    using System.Data;
    using System.Collections.ObjectModel;
    using Microsoft.Synchronization.Data;
    using System.ServiceModel;
    
    [ServiceContract]
    public interface IServerDataCacheSyncContract
    {
        [OperationContract]
        SyncContext ApplyChanges(SyncGroupMetadata groupMetadata, DataSet dataSet, SyncSession syncSession);

        [OperationContract]
        SyncContext GetChanges(SyncGroupMetadata groupMetadata, SyncSession syncSession);

        [OperationContract]
        SyncSchema GetSchema(Collection<string> tableNames, SyncSession syncSession);

        [OperationContract]
        SyncServerInfo GetServerInfo(SyncSession syncSession);
    }
}
