using System;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Data.SqlClient;
using MySqlConnector;

namespace IxreNix.DAL.ADONET.Utils
{
    /// <summary>
    /// Runs queries on the database the settings name, through the provider of its ServerType:
    /// MySqlConnector for MySQL/MariaDB, System.Data.SqlClient for SQL Server,
    /// System.Data.OracleClient for Oracle. The constructor opens the connection, so an unreachable
    /// database fails there; GetDataReader hands it to its caller, the other calls close it when done.
    /// </summary>
    public class DBManager
    {
        private readonly DbProviderFactory _factory;
        private readonly string _connectionString;
        private DbConnection _connection;

        public DBManager(DatabaseSettings settings)
        {
            if (settings.ServerType.Contains("SQL Server"))
            {
                _factory = SqlClientFactory.Instance;
                _connectionString = new SqlConnectionStringBuilder { DataSource = settings.ServerIP, InitialCatalog = settings.DSN, IntegratedSecurity = settings.IntegratedSecurity, UserID = settings.User, Password = settings.Password }.ConnectionString;
            }
            else if (settings.ServerType.Contains("Oracle"))
            {
                _factory = OracleClientFactory.Instance;
                string dataSource = settings.Direct
                    ? $"(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={settings.ServerIP})(PORT={settings.PortOracle}))(CONNECT_DATA=(SERVICE_NAME={settings.DSN})))"
                    : settings.DSN;
                _connectionString = new OracleConnectionStringBuilder { DataSource = dataSource, IntegratedSecurity = settings.IntegratedSecurity, UserID = settings.User, Password = settings.Password }.ConnectionString;
            }
            else if (settings.ServerType.Contains("MySQL"))
            {
                _factory = MySqlConnectorFactory.Instance;
                _connectionString = new MySqlConnectionStringBuilder { Server = settings.ServerIP, Database = settings.DSN, UserID = settings.User, Password = settings.Password, NoBackslashEscapes = true }.ConnectionString;
            }
            else
            {
                throw new NotSupportedException("Unknown database type: " + settings.ServerType);
            }

            OpenConnection();
        }

        /// <summary>
        /// A parameter of this manager's provider; null becomes DBNull.
        /// </summary>
        public IDbDataParameter CreateParameter(string name, object value, DbType dbType)
        {
            var parameter = _factory.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        /// <summary>
        /// Runs the query and hands back the open reader and, through connection, the manager's
        /// connection, which the caller disposes when done with the reader; a later call opens a
        /// new one.
        /// </summary>
        public IDataReader GetDataReader(string query, CommandType commandType, IDbDataParameter[] parameters, out IDbConnection connection)
        {
            var command = CreateCommand(query, commandType, parameters);
            connection = _connection;
            try
            {
                return command.ExecuteReader();
            }
            catch
            {
                _connection.Close();
                throw;
            }
        }

        public DataTable GetDataTable(string query, CommandType commandType = CommandType.Text, IDbDataParameter[] parameters = null)
        {
            return Execute(query, commandType, parameters, command =>
            {
                var adapter = _factory.CreateDataAdapter();
                adapter.SelectCommand = command;
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            });
        }

        public object GetScalarValue(string query, CommandType commandType, IDbDataParameter[] parameters = null)
        {
            return Execute(query, commandType, parameters, command => command.ExecuteScalar());
        }

        /// <summary>
        /// Runs an INSERT; returns the number of rows written.
        /// </summary>
        public int Insert(string query, CommandType commandType, IDbDataParameter[] parameters = null)
        {
            return Execute(query, commandType, parameters, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs an UPDATE or DELETE; returns the number of rows changed.
        /// </summary>
        public int Update(string query, CommandType commandType, IDbDataParameter[] parameters = null)
        {
            return Execute(query, commandType, parameters, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Closes the connection the manager holds open.
        /// </summary>
        public void CloseConnection()
        {
            _connection.Close();
        }

        /// <summary>
        /// Runs one command and closes the connection afterwards; the next call opens it again.
        /// </summary>
        private T Execute<T>(string query, CommandType commandType, IDbDataParameter[] parameters, Func<DbCommand, T> run)
        {
            try
            {
                using (var command = CreateCommand(query, commandType, parameters))
                {
                    return run(command);
                }
            }
            finally
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Opens a new connection unless the one held is open.
        /// </summary>
        private void OpenConnection()
        {
            if (_connection?.State != ConnectionState.Open)
            {
                _connection = _factory.CreateConnection();
                _connection.ConnectionString = _connectionString;
                _connection.Open();
                if (_connection is MySqlConnection)
                {
                    // The product's SQL quotes literals as SQL Server does: a backslash is no escape.
                    using (var command = _connection.CreateCommand())
                    {
                        command.CommandText = "SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')";
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// A command on the open connection. The parameters may come from any provider: each is
        /// copied (name, type, value) into a parameter of this connection's own provider.
        /// </summary>
        private DbCommand CreateCommand(string query, CommandType commandType, IDbDataParameter[] parameters)
        {
            OpenConnection();
            var command = _connection.CreateCommand();
            command.CommandText = query;
            command.CommandType = commandType;
            foreach (var parameter in parameters ?? new IDbDataParameter[0])
            {
                command.Parameters.Add(CreateParameter(parameter.ParameterName, parameter.Value, parameter.DbType));
            }
            return command;
        }
    }
}
