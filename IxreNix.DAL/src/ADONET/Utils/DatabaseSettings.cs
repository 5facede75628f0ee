using IxreNix.Common.Regitries;

namespace IxreNix.DAL.ADONET.Utils
{
    /// <summary>
    /// Where and how DBManager connects: the database type ("MySQL", "SQL Server" or "Oracle"),
    /// the server, the database (DSN) and the login.
    /// </summary>
    public class DatabaseSettings
    {
        /// <param name="direct">Oracle only: connect straight to serverIP and portOracle with dsn as
        /// the service name, instead of taking dsn as a TNS alias.</param>
        /// <param name="integratedSecurity">SQL Server and Oracle: log in as the Windows/OS user
        /// instead of with user and password.</param>
        public DatabaseSettings(string databaseType, string serverIP, string dsn, string user, string password, bool direct, string portOracle, bool integratedSecurity = false)
        {
            ServerType = databaseType;
            ServerIP = serverIP;
            DSN = dsn;
            User = user;
            Password = password;
            Direct = direct;
            PortOracle = portOracle;
            IntegratedSecurity = integratedSecurity;
        }

        public string ServerType { get; }
        internal string ServerIP { get; }
        internal string DSN { get; }
        internal string User { get; }
        internal string Password { get; }
        internal bool Direct { get; }
        internal string PortOracle { get; }
        internal bool IntegratedSecurity { get; }

        /// <summary>
        /// Reads the "Database Server" settings of the program hub's registry hive; an empty hub
        /// gives the ones shared by every IxreNix program. "DSN" names the server, "Database" the
        /// database; "PasswordEncrypted" tells whether "Password" is stored encrypted.
        /// </summary>
        public static DatabaseSettings GetCommonDatabaseSettings(string programHub)
        {
            var registry = new DatabaseRegistry(programHub);
            string password = registry.BooleanValue("PasswordEncrypted") ? registry.GetEncryptedValue("Password") : registry.StringValue("Password");
            return new DatabaseSettings(registry.StringValue("Type"), registry.StringValue("DSN"), registry.StringValue("Database"),
                registry.StringValue("Username"), password, registry.BooleanValue("DirectConnection"), registry.StringValue("Port"));
        }

        /// <summary>
        /// The program hub's registry values with the common database keys registered.
        /// </summary>
        private class DatabaseRegistry : RegistryUtil
        {
            public DatabaseRegistry(string programHub) : base(programHub)
            {
                CommonDatabaseKeys();
            }
        }
    }
}
