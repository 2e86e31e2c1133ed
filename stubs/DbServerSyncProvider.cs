/*
 * Working replacement for the sync library's server provider, written from the project's callers:
 * the four operations of a sync, run through the provider's adapters and anchor command on its
 * connection's database (the SQL Server stand-in).
 */
namespace Microsoft.Synchronization.Data.Server
{
    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Linq;
    using Microsoft.Synchronization.Data;

    public class DbServerSyncProvider
    {
        public IDbConnection Connection { get; set; }

        public DbCommand SelectNewAnchorCommand { get; set; }

        public SyncAdapterCollection SyncAdapters { get; } = new SyncAdapterCollection();

        public SyncServerInfo GetServerInfo(SyncSession syncSession)
        {
            SyncServerInfo info = new SyncServerInfo();
            foreach (SyncAdapter adapter in this.SyncAdapters)
            {
                info.TableNames.Add(adapter.TableName);
            }
            return info;
        }

        public SyncSchema GetSchema(Collection<string> tableNames, SyncSession syncSession)
        {
            SyncSchema schema = new SyncSchema();
            foreach (string tableName in tableNames)
            {
                DataTable table = ReadSchema(this.Connection, this.Adapter(tableName).TableName);
                table.TableName = tableName;
                schema.SchemaDataSet.Tables.Add(table);
            }
            return schema;
        }

        public SyncContext GetChanges(SyncGroupMetadata groupMetadata, SyncSession syncSession)
        {
            SyncContext context = new SyncContext();
            this.Run(this.SelectNewAnchorCommand, null, null, null);
            context.NewAnchor = this.SelectNewAnchorCommand.Parameters["@sync_new_received_anchor"].Value;
            foreach (SyncTableMetadata table in groupMetadata.TablesMetadata)
            {
                SyncAdapter adapter = this.Adapter(table.TableName);
                this.Download(context, table, adapter.SelectIncrementalInsertsCommand, DataRowState.Added);
                this.Download(context, table, adapter.SelectIncrementalUpdatesCommand, DataRowState.Modified);
                this.Download(context, table, adapter.SelectIncrementalDeletesCommand, DataRowState.Deleted);
            }
            return context;
        }

        /// <summary>
        /// Unlike the sync library, whose server provider raises ApplyChangeFailed for a row it
        /// cannot apply so that a handler can retry it or force the write, this stub raises no
        /// events and runs no transaction around the rows. It only records each row that changed
        /// nothing as a conflict in the returned context and never applies that row again.
        /// </summary>
        public SyncContext ApplyChanges(SyncGroupMetadata groupMetadata, DataSet dataSet, SyncSession syncSession)
        {
            SyncContext context = new SyncContext();
            foreach (SyncTableMetadata table in groupMetadata.TablesMetadata)
            {
                SyncAdapter adapter = this.Adapter(table.TableName);
                foreach (DataRow row in dataSet.Tables[table.TableName].Rows)
                {
                    DbCommand command = row.RowState == DataRowState.Added ? adapter.InsertCommand
                        : row.RowState == DataRowState.Modified ? adapter.UpdateCommand
                        : row.RowState == DataRowState.Deleted ? adapter.DeleteCommand : null;
                    if (command == null)
                    {
                        continue;
                    }
                    this.Run(command, table, null, row);
                    if (Convert.ToInt32(command.Parameters["@sync_row_count"].Value) != 0)
                    {
                        continue;
                    }
                    SyncConflict conflict = new SyncConflict { TableName = table.TableName, ConflictType = ConflictType.ServerUpdate };
                    conflict.ServerChange = this.Run(adapter.SelectConflictUpdatedRowsCommand, table, null, row);
                    if (conflict.ServerChange.Rows.Count == 0)
                    {
                        conflict.ConflictType = ConflictType.ServerDelete;
                        conflict.ServerChange = this.Run(adapter.SelectConflictDeletedRowsCommand, table, null, row);
                    }
                    conflict.ServerChange.TableName = table.TableName;
                    context.Conflicts.Add(conflict);
                }
            }
            return context;
        }

        // The table's columns, their types and its key, as the database holds them.
        internal static DataTable ReadSchema(IDbConnection connection, string tableName)
        {
            return SqlServerStandIn.Execute(connection, new SqlCommand("SELECT * FROM dbo." + tableName + " WHERE 1 = 0"));
        }

        private SyncAdapter Adapter(string tableName)
        {
            SyncAdapter adapter = this.SyncAdapters.FirstOrDefault(a => a.TableName == tableName);
            if (adapter == null)
            {
                throw new ArgumentException("The server syncs no table named " + tableName + ".", "tableName");
            }
            return adapter;
        }

        // Adds the rows that the select returns to the table of the download as rows in the given state.
        private void Download(SyncContext context, SyncTableMetadata table, DbCommand command, DataRowState state)
        {
            if (command == null)
            {
                return;
            }
            DataTable found = this.Run(command, table, context.NewAnchor, null);
            if (!context.DataSet.Tables.Contains(table.TableName))
            {
                found.TableName = table.TableName;
                context.DataSet.Tables.Add(found.Clone());
            }
            DataTable changes = context.DataSet.Tables[table.TableName];
            foreach (DataRow row in found.Rows)
            {
                DataRow change = changes.NewRow();
                foreach (DataColumn column in found.Columns)
                {
                    if (changes.Columns.Contains(column.ColumnName))
                    {
                        change[column.ColumnName] = row[column];
                    }
                }
                changes.Rows.Add(change);
                if (state != DataRowState.Added)
                {
                    change.AcceptChanges();
                    if (state == DataRowState.Modified)
                    {
                        change.SetModified();
                    }
                    else
                    {
                        change.Delete();
                    }
                }
            }
        }

        // Binds the row's values and the sync values to the parameters of the same name and runs
        // the command on the database.
        private DataTable Run(DbCommand command, SyncTableMetadata table, object newAnchor, DataRow row)
        {
            DataRowVersion version = row != null && row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
            foreach (DbParameter parameter in command.Parameters)
            {
                string name = parameter.ParameterName.TrimStart('@');
                if (row != null && row.Table.Columns.Contains(name))
                {
                    parameter.Value = row[name, version];
                }
                else if (name == "sync_last_received_anchor")
                {
                    parameter.Value = table.LastReceivedAnchor ?? SqlDateTime.MinValue.Value;
                }
                else if (name == "sync_new_received_anchor" && parameter.Direction == ParameterDirection.Input)
                {
                    parameter.Value = newAnchor;
                }
                else if (name == "sync_initialized")
                {
                    parameter.Value = table.LastReceivedAnchor == null ? 0 : 1;
                }
                else if (name == "sync_force_write")
                {
                    // Always 0 here, so the update and delete guards are never skipped. The
                    // library sets it to 1 when a conflict handler asks for a retry with a forced
                    // write.
                    parameter.Value = 0;
                }
            }
            return SqlServerStandIn.Execute(this.Connection, command);
        }
    }
}
