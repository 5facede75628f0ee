using System;
using IxreNix.Common.Models;
using Xunit;

namespace IxreNix.Tests.Common
{
    public class RTConfigTests
    {
        /// <summary>
        /// A new RTConfig reads the installed RTConfig.xml (setup.sh copies the shipped one there),
        /// each setting from its own element.
        /// </summary>
        [Fact]
        public void ConnectionSettingsAreReadFromTheirOwnElements()
        {
            var config = (RTConfig)Activator.CreateInstance(typeof(RTConfig), true);

            Assert.Equal("MySQL", config.DatabaseType);
            Assert.Equal("false", config.IntegratedSecurity);
        }
    }
}
