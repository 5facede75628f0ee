/*
 * Checks CheckForUpdate.CheckForNewVersion by sending all NLog output to an in-memory target, then
 * restores the previous global configuration so later tests log as before.
 */
using System;
using IxreNix.Common.Utils;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace IxreNix.Tests.Common
{
    public class CheckForUpdateTests
    {
        /// <summary>
        /// The update service has 1.0.0.0 on record for the server; without a message box the news
        /// goes to the log.
        /// </summary>
        [Fact]
        public void TellsOfANewerVersionAndNotOfAnEqualOne()
        {
            var target = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            // Kept so the finally block can put back the process-wide NLog configuration that
            // other tests share.
            LoggingConfiguration previous = LogManager.Configuration;
            LogManager.Configuration = config;
            try
            {
                // Equal to the version on record, so nothing is logged; a lower version produces
                // exactly one message naming the recorded version.
                CheckForUpdate.CheckForNewVersion("HIPAARealTimeServer", null, new Version(1, 0, 0, 0), false);
                Assert.Empty(target.Logs);

                CheckForUpdate.CheckForNewVersion("HIPAARealTimeServer", null, new Version(0, 9, 0, 0), false);
                Assert.Contains("1.0.0.0", Assert.Single(target.Logs));
            }
            finally
            {
                LogManager.Configuration = previous;
            }
        }
    }
}
