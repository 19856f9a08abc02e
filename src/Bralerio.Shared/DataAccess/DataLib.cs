using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Bralerio.Shared.VMGold;

namespace Bralerio.Shared.DataAccess
{
    /// <summary>
    /// The reports' access to their database. DataSourceKey names an entry of the
    /// application's connectionStrings; its providerName picks the ADO.NET provider.
    /// Each key has one connection, opened once and kept, since the #temp tables that
    /// a report makes live on the connection that made them.
    /// </summary>
    public class DataLib
    {
        private string dataSourceKey = DBSettings.DBSourceKey;
        private Dictionary<string, IDbConnection> connections = new Dictionary<string, IDbConnection>();

        public string DataSourceKey
        {
            get { return dataSourceKey; }
            set { dataSourceKey = value; }
        }

        /// <summary>
        /// The database the current connection uses.
        /// </summary>
        public string DBInUse
        {
            get { return GetConnection().Database; }
        }

        private DbProviderFactory Factory
        {
            get { return DbProviderFactories.GetFactory(Settings.ProviderName); }
        }

        private ConnectionStringSettings Settings
        {
            get
            {
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[dataSourceKey];
                if (settings == null)
                {
                    throw new Bralerio.AppServices.Exception.Exception("No connection string named " + dataSourceKey);
                }
                return settings;
            }
        }

        /// <summary>
        /// The open connection of the current data source.
        /// </summary>
        public IDbConnection GetConnection()
        {
            IDbConnection connection;
            if (!connections.TryGetValue(dataSourceKey, out connection))
            {
                connection = Factory.CreateConnection();
                connection.ConnectionString = Settings.ConnectionString;
                connections[dataSourceKey] = connection;
            }
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            return connection;
        }

        public IDbCommand CreateCommand()
        {
            return GetConnection().CreateCommand();
        }

        public IDbDataAdapter CreateDataAdapter()
        {
            return Factory.CreateDataAdapter();
        }

        public DataSet ExecuteDataset(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return ExecuteDataset(GetConnection(), commandType, commandText, commandParameters);
        }

        public DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText)
        {
            return ExecuteDataset(connection, commandType, commandText, null);
        }

        /// <summary>
        /// A table of the query's rows, named tableName, that belongs to no DataSet.
        /// </summary>
        public DataTable GetDataTable(IDbConnection connection, string commandText, string tableName)
        {
            DataTable table = FirstTable(connection, CommandType.Text, commandText);
            table.TableName = tableName;
            return table;
        }

        public DataTable GetDataTable(string commandText, CommandType commandType)
        {
            return FirstTable(GetConnection(), commandType, commandText);
        }

        private DataTable FirstTable(IDbConnection connection, CommandType commandType, string commandText)
        {
            DataTable table = ExecuteDataset(connection, commandType, commandText, null).Tables[0];
            table.DataSet.Tables.Remove(table);
            return table;
        }

        private DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters)
        {
            DataSet dataSet = new DataSet();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandType = commandType;
                command.CommandText = commandText;
                command.CommandTimeout = 0;
                if (commandParameters != null)
                {
                    foreach (IDataParameter parameter in commandParameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                }
                IDbDataAdapter adapter = CreateDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(dataSet);
                // a parameter belongs to one command at a time: free them for the caller's next call
                command.Parameters.Clear();
            }
            return dataSet;
        }
    }
}
