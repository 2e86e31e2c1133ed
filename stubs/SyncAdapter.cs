/*
 * Working replacement for the sync library's adapter, written from the project's callers: the
 * commands that move one table's rows through a sync, and the provider's list of adapters.
 */
namespace Microsoft.Synchronization.Data.Server
{
    using System.Collections.ObjectModel;
    using System.Data.Common;

    public class SyncAdapter
    {
        public string TableName { get; set; }

        public DbCommand InsertCommand { get; set; }

        public DbCommand UpdateCommand { get; set; }

        public DbCommand DeleteCommand { get; set; }

        public DbCommand SelectConflictUpdatedRowsCommand { get; set; }

        public DbCommand SelectConflictDeletedRowsCommand { get; set; }

        public DbCommand SelectIncrementalInsertsCommand { get; set; }

        public DbCommand SelectIncrementalUpdatesCommand { get; set; }

        public DbCommand SelectIncrementalDeletesCommand { get; set; }
    }

    public class SyncAdapterCollection : Collection<SyncAdapter>
    {
    }
}
