/*
 * Runs Fill and Update through a provider data adapter built fresh for each call, SqlDataAdapter
 * or NpgsqlDataAdapter, chosen from the connection's TypeOfDb. The four NorneniaDBCommand
 * properties are read at that moment and their provider commands are attached, so commands set
 * after construction take effect. Run opens the connection, performs the action, disposes the
 * adapter and turns a DbException into a NorneniaDBException that carries the select command's
 * text.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>Fills DataSets and DataTables from a <see cref="NorneniaDBCommand"/> through the provider's data adapter.</summary>
        public partial class NorneniaDBDataAdapter : IDisposable
        {
            /// <summary>
            /// Taken from the select command or given directly; only its TypeOfDb and EnsureOpen
            /// are used.
            /// </summary>
            private readonly NorneniaDBConnection _connection;

            public NorneniaDBDataAdapter(NorneniaDBCommand selectCommand)
            {
                if (selectCommand == null)
                    throw new ArgumentNullException(nameof(selectCommand));
                _connection = selectCommand.Connection;
                SelectCommand = selectCommand;
            }

            public NorneniaDBDataAdapter(NorneniaDBConnection connection)
            {
                _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            }

            public NorneniaDBCommand SelectCommand { get; set; }
            public NorneniaDBCommand InsertCommand { get; set; }
            public NorneniaDBCommand UpdateCommand { get; set; }
            public NorneniaDBCommand DeleteCommand { get; set; }

            private DbDataAdapter CreateProviderAdapter()
            {
                DbDataAdapter adapter;
                switch (GetProviderType(_connection.TypeOfDb))
                {
                    case DbProviderType.SqlClient:
                        adapter = new System.Data.SqlClient.SqlDataAdapter();
                        break;
                    case DbProviderType.Npgsql:
                        adapter = new Npgsql.NpgsqlDataAdapter();
                        break;
                    default:
                        throw new NorneniaDBException($"Database type '{_connection.TypeOfDb}' is not supported.");
                }
                // A property left null leaves that adapter command null, and Update then fails for
                // any kind of changed row whose command is missing.
                adapter.SelectCommand = SelectCommand?.DbCommand;
                adapter.InsertCommand = InsertCommand?.DbCommand;
                adapter.UpdateCommand = UpdateCommand?.DbCommand;
                adapter.DeleteCommand = DeleteCommand?.DbCommand;
                return adapter;
            }

            private T Run<T>(Func<DbDataAdapter, T> action)
            {
                // The connection is opened before the adapter sees it. DbDataAdapter returns a
                // connection to the state it found it in, so the connection stays open after the
                // call instead of being closed again.
                _connection.EnsureOpen();
                using (DbDataAdapter adapter = CreateProviderAdapter())
                {
                    try
                    {
                        return action(adapter);
                    }
                    catch (DbException ex)
                    {
                        // The wrapped error reports SelectCommand's text, even when an Update
                        // command failed.
                        throw NorneniaDBException.Wrap(ex, SelectCommand);
                    }
                }
            }

            /// <summary>
            /// Returns the number of rows that the provider adapter added or refreshed.
            /// </summary>
            public int Fill(DataSet dataSet) => Run(a => a.Fill(dataSet));

            public int Fill(DataSet dataSet, string srcTable) => Run(a => a.Fill(dataSet, srcTable));

            public int Fill(DataTable dataTable) => Run(a => a.Fill(dataTable));

            /// <summary>Fills <paramref name="srcTable"/> with <paramref name="maxRecords"/> rows from row <paramref name="startRecord"/> (0-based) on.</summary>
            public int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable) => Run(a => a.Fill(dataSet, startRecord, maxRecords, srcTable));

            /// <summary>Writes the changed rows of the table back through the Insert/Update/Delete commands.</summary>
            public int Update(DataTable dataTable) => Run(a => a.Update(dataTable));

            public int Update(DataSet dataSet, string srcTable) => Run(a => a.Update(dataSet, srcTable));

            /// <summary>
            /// Nothing to release: each provider adapter is created and disposed inside Run, and
            /// the commands and the connection are not disposed here.
            /// </summary>
            public void Dispose()
            {
            }
        }

        public partial class NorneniaDBCommand
        {
            /// <summary>A data adapter that selects with this command.</summary>
            public NorneniaDBDataAdapter CreateDataAdapter() => new NorneniaDBDataAdapter(this);
        }
    }
}
