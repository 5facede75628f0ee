/*
 * Tests the server-side licence setup against the refusing licence server, reaching the server
 * assembly through the extern alias "server". One test builds a ProgramLicense as the service host
 * does and checks that it ends as an unrevoked evaluation with the revocation flag written to
 * RTConfig.xml. The other moves the installed RTConfig.xml aside, so ConfigSettingsProvider has to
 * create the file, and then checks the values stored under its QLM element.
 */
extern alias server;
using System.IO;
using System.Xml.Linq;
using HIPAABase.License;
using IxreNix.BLL.Logger;
using IxreNix.Common.License;
using IxreNix.Common.Models;
using server::IxreNix.CoreServerAdmin.Models;
using IxreNix.DAL.ADONET.Utils;
using Xunit;
using ProgramLicense = IxreNix.Common.License.ProgramLicense;
using LicensingPlatform = server::ZalmeTor.CoreServerHosts.LicensingPlatform;

namespace IxreNix.Tests.Server
{
    public class ServerLicenceTests
    {
        /// <summary>
        /// Under the common application-data folder, so both tests work on the machine's installed
        /// configuration file.
        /// </summary>
        private static readonly string ConfigFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)
            + "/IxreNix/HIPAA RealTime Server Admin/Configuration/RTConfig.xml";

        /// <summary>
        /// The licence RealTimeServiceHost.Start builds, under the refusing licence server, is an
        /// evaluation that is not revoked: the server takes its trial branch (unsecured test host).
        /// </summary>
        [Fact]
        public void ServerLicenceUnderTheRefusingServerIsAnUnrevokedEvaluation()
        {
            RTConfig config = RTConfig.Instance;
            // The log is built from the database settings held in the installed RTConfig.
            NLogRTS nlog = NLogRTS.GetLog(new DatabaseSettings(config.DatabaseType, config.ServerIP, config.DSN, config.User, config.Password, config.Direct, config.PortOracle, false));
            ProgramLicense license = new ProgramLicense(
                LicensingPlatform.HIPAARealTimeServer, "HIPAA RealTime Server", "", 1, 0, "",
                "{00000000-0000-0000-0000-000000000000}", "YOUR_PRODUCT_KEY", "YOUR_LICENSE_KEY",
                new ProgramFeatures(), nlog, new ConfigSettingsProvider());
            // Here validation runs as a task, so the test waits for it before reading the results.
            license.MainLicenseValidationTask.Wait();

            Assert.True(license.IsEvaluation);
            Assert.False(license.MainKeyIsRevoked);
            Assert.True(license.NeedToShowFormLicense);
            // The refused answer is saved as "False" under QLM/Rev in the configuration file.
            Assert.Equal("False", XElement.Load(ConfigFile).Element("QLM").Element("Rev").Value);
        }

        /// <summary>
        /// ConfigSettingsProvider creates a missing RTConfig.xml and keeps plain and encrypted
        /// values in its QLM element; the installed file is put back afterwards.
        /// </summary>
        [Fact]
        public void ConfigSettingsProviderCreatesTheFileAndKeepsValuesInTheQlmElement()
        {
            // With the installed file moved aside, the provider starts from no file; finally
            // deletes the file it created and moves the original back.
            File.Move(ConfigFile, ConfigFile + ".kept");
            try
            {
                var provider = new ConfigSettingsProvider();
                provider["ServerTestValue"] = "42";
                provider.SetEncryptedValue("ServerTestSecret", "key-123");

                XElement qlm = XElement.Load(ConfigFile).Element("QLM");
                Assert.Equal("42", qlm.Element("ServerTestValue").Value);
                // An encrypted value is stored in a form other than its plain text.
                Assert.NotEqual("key-123", qlm.Element("ServerTestSecret").Value);

                // A second provider instance reads the values back, parsing the number and
                // decrypting the secret.
                var reread = new ConfigSettingsProvider();
                Assert.Equal(42, reread.IntegerValue("ServerTestValue"));
                Assert.Equal("key-123", reread.GetEncryptedValue("ServerTestSecret"));
                // A missing key reads as an empty string.
                Assert.Equal("", reread.StringValue("ServerTestMissing"));
            }
            finally
            {
                File.Delete(ConfigFile);
                File.Move(ConfigFile + ".kept", ConfigFile);
            }
        }
    }
}
