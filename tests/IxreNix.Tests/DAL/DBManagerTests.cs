/*
 * Tests DBManager's ADO.NET helpers against a local MariaDB database: parameterised inserts,
 * updates, readers, tables and scalars, a parameter from another provider, closing the connection
 * on failure, and settings read from the registry. Each test writes rows keyed by its own random
 * id, and Dispose deletes them from TradingPartner and TRANS_LOG. GetDataReader hands back the
 * open connection through an out parameter, and the caller owns both the reader and that
 * connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using IxreNix.Common.Regitries;
using IxreNix.DAL.ADONET.Utils;
using Microsoft.Win32;
using Xunit;

namespace IxreNix.Tests.DAL
{
    /// <summary>
    /// DBManager on the local MariaDB (database ixrenix, see scripts/setup.sh). Each test works on
    /// rows of its own id and deletes them.
    /// </summary>
    public class DBManagerTests : IDisposable
    {
        private readonly DBManager _manager = new DBManager(new DatabaseSettings("MySQL", "127.0.0.1", "ixrenix", "ixrenix", "ixrenix", true, ""));
        /// <summary>
        /// 'T' plus 20 hex digits of a GUID, fresh for each test because xUnit builds one class
        /// instance per test.
        /// </summary>
        private readonly string _id = "T" + Guid.NewGuid().ToString("N").Substring(0, 20);

        public void Dispose()
        {
            // One parameter array serves both deletes, since both filter on @Id.
            var id = new[] { _manager.CreateParameter("Id", _id, DbType.String) };
            _manager.Update("DELETE FROM TradingPartner WHERE TradingPartnerID = @Id", CommandType.Text, id);
            _manager.Update("DELETE FROM TRANS_LOG WHERE PayloadID = @Id", CommandType.Text, id);
        }

        private IDbDataParameter[] Parameters(string name)
        {
            // Queries that use only @Id still receive @Name, so an unused parameter is tolerated;
            // Parameters(null) sets @Name to null.
            return new[] { _manager.CreateParameter("Id", _id, DbType.String), _manager.CreateParameter("Name", name, DbType.String) };
        }

        [Fact]
        public void ParameterisedQueryThroughReaderTableAndScalar()
        {
            _manager.Insert("INSERT INTO TradingPartner (TradingPartnerID, NAME) VALUES (@Id, @Name)", CommandType.Text, Parameters("ACME"));
            const string query = "SELECT NAME FROM TradingPartner WHERE TradingPartnerID = @Id";

            // The reader does not close its connection: GetDataReader returns it through the out
            // parameter, and the second using block closes it after the reader is disposed.
            using (var reader = _manager.GetDataReader(query, CommandType.Text, Parameters(null), out IDbConnection connection))
            using (connection)
            {
                Assert.True(reader.Read());
                Assert.Equal("ACME", reader["NAME"]);
                // Exactly one row carries this test's id.
                Assert.False(reader.Read());
            }

            var table = _manager.GetDataTable(query, CommandType.Text, Parameters(null));
            Assert.Equal("ACME", Assert.Single(table.Rows.Cast<DataRow>())["NAME"]);
            // GetScalarValue returns the first column of the first row.
            Assert.Equal("ACME", _manager.GetScalarValue(query, CommandType.Text, Parameters(null)));
        }

        [Fact]
        public void UpdateChangesTheInsertedRowAndNullsAreWritten()
        {
            // Insert and Update return the number of affected rows, one here.
            Assert.Equal(1, _manager.Insert("INSERT INTO TradingPartner (TradingPartnerID, NAME) VALUES (@Id, @Name)", CommandType.Text, Parameters("OLD")));
            Assert.Equal(1, _manager.Update("UPDATE TradingPartner SET NAME = @Name WHERE TradingPartnerID = @Id", CommandType.Text, Parameters("NEW")));
            Assert.Equal("NEW", _manager.GetScalarValue("SELECT NAME FROM TradingPartner WHERE TradingPartnerID = @Id", CommandType.Text, Parameters(null)));

            _manager.Update("UPDATE TradingPartner SET NAME = @Name WHERE TradingPartnerID = @Id", CommandType.Text, Parameters(null));
            // A null parameter value is written as SQL NULL and read back as DBNull.Value, not as
            // null.
            Assert.Equal(DBNull.Value, _manager.GetScalarValue("SELECT NAME FROM TradingPartner WHERE TradingPartnerID = @Id", CommandType.Text, Parameters(null)));
        }

        /// <summary>
        /// As RealTime's GetErrorsFromTransLog does it: a SqlParameter reaches MariaDB.
        /// </summary>
        [Fact]
        public void ParameterOfAnotherProviderIsHandedOn()
        {
            _manager.Insert("INSERT INTO TRANS_LOG (PayloadID, ErrorCode, ErrorMessage) VALUES (@Id, 'Receiver', 'No responder')", CommandType.Text, Parameters(null));

            // A SqlClient parameter whose name keeps the @ prefix; the row is found only if its
            // name and value reach the MariaDB query.
            IDbDataParameter[] parameters = { new SqlParameter("@PayloadID", _id) };
            using (var reader = _manager.GetDataReader("SELECT ErrorCode, ErrorMessage from TRANS_LOG WHERE PayloadID = @PayloadID", CommandType.Text, parameters, out IDbConnection connection))
            using (connection)
            {
                Assert.True(reader.Read());
                Assert.Equal("Receiver", reader["ErrorCode"]);
                Assert.Equal("No responder", reader["ErrorMessage"]);
            }
        }

        [Fact]
        public void FailedReaderQueryClosesTheConnection()
        {
            IDbConnection connection = null;
            // connection is assigned before the query fails, so it is not null after the exception
            // and must already be closed.
            Assert.ThrowsAny<DbException>(() => _manager.GetDataReader("SELECT * FROM NoSuchTable", CommandType.Text, null, out connection));
            Assert.Equal(ConnectionState.Closed, connection.State);
        }

        [Fact]
        public void CommonSettingsComeFromTheProgramHubsDatabaseServerKeys()
        {
            // A random hub name, so these registry keys do not clash with real ones or with other
            // runs.
            string hub = "IxreNixTests" + Guid.NewGuid().ToString("N");
            try
            {
                // Writes the common database keys under this hub through RegistryUtil;
                // GetCommonDatabaseSettings then reads them back.
                var keys = new DatabaseServerKeys(hub);
                keys["Type"] = "MySQL";
                keys["DSN"] = "127.0.0.1";
                keys["Database"] = "ixrenix";
                keys["Username"] = "ixrenix";
                keys["Password"] = "ixrenix";

                var settings = DatabaseSettings.GetCommonDatabaseSettings(hub);

                Assert.Equal("MySQL", settings.ServerType);
                // SELECT DATABASE() names the database the new settings actually connected to.
                Assert.Equal("ixrenix", new DBManager(settings).GetScalarValue("SELECT DATABASE()", CommandType.Text));
            }
            finally
            {
                // The keys may sit under the current user or the local machine hive, so both trees
                // are removed; false means an absent tree raises no error.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\IxreNix\" + hub, false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\IxreNix\" + hub, false);
            }
        }

        /// <summary>
        /// Calls RegistryUtil's CommonDatabaseKeys from its constructor, so the test can set the
        /// database keys of a given hub.
        /// </summary>
        private sealed class DatabaseServerKeys : RegistryUtil
        {
            public DatabaseServerKeys(string appName) : base(appName)
            {
                CommonDatabaseKeys();
            }
        }
    }
}
