/*
 * Working replacement for the sync library's types that cross the WCF contract, written from the
 * project's callers: what the server syncs, each table's schema, the client's metadata with its
 * anchors, and the result of a download or upload.
 */
namespace Microsoft.Synchronization.Data
{
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Runtime.Serialization;

    public enum SyncDirection
    {
        UploadOnly
    }

    public enum ConflictType
    {
        ServerUpdate,
        ServerDelete
    }

    [DataContract]
    public class SyncSession
    {
    }

    [DataContract]
    public class SyncTableMetadata
    {
        [DataMember]
        public string TableName { get; set; }

        // The new anchor of the client's last download; null for a client that never synced.
        [DataMember]
        public object LastReceivedAnchor { get; set; }
    }

    [DataContract]
    public class SyncGroupMetadata
    {
        [DataMember]
        public Collection<SyncTableMetadata> TablesMetadata { get; set; } = new Collection<SyncTableMetadata>();
    }

    [DataContract]
    public class SyncConflict
    {
        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public ConflictType ConflictType { get; set; }

        // The server's row, or its tombstone for a ServerDelete.
        [DataMember]
        public DataTable ServerChange { get; set; }
    }

    [DataContract]
    public class SyncContext
    {
        [DataMember]
        public DataSet DataSet { get; set; } = new DataSet();

        // The anchor the client keeps for its next download.
        [DataMember]
        public object NewAnchor { get; set; }

        [DataMember]
        public Collection<SyncConflict> Conflicts { get; set; } = new Collection<SyncConflict>();
    }

    [DataContract]
    public class SyncSchema
    {
        // One table a name, with its columns, their types and its primary key.
        [DataMember]
        public DataSet SchemaDataSet { get; set; } = new DataSet();
    }

    [DataContract]
    public class SyncServerInfo
    {
        [DataMember]
        public Collection<string> TableNames { get; set; } = new Collection<string>();
    }
}
