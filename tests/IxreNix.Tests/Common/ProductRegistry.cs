using System;
using IxreNix.Common.Regitries;
using Microsoft.Win32;

namespace IxreNix.Tests.Common
{
    /// <summary>
    /// A product's registry settings as products register them (RegistryUtil with the database
    /// keys), under a program hive of its own that Dispose deletes.
    /// </summary>
    internal sealed class ProductRegistry : RegistryUtil, IDisposable
    {
        public ProductRegistry() : this("IxreNixTests" + Guid.NewGuid().ToString("N"))
        {
        }

        public ProductRegistry(string appName) : base(appName)
        {
            AppName = appName;
            CommonDatabaseKeys();
        }

        public string AppName { get; }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\IxreNix\" + AppName, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\IxreNix\" + AppName, false);
        }
    }
}
