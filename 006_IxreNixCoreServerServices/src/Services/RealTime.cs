using System.Diagnostics;
using System.ServiceModel;
using IxreNix.BLL.Logger;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.DAL.ADONET.Utils;

namespace IxreNix.CoreServerServices.Services
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        internal string _TradingPartnerID;
        internal string _TradingPartnerName;
        private DatabaseSettings _dbSettings;
        private RealTimeLogger _rtLogger;
        PerformanceCounter cpuCounter;
        PerformanceCounter ramCounter;
        private int largestWindowWidth = 125;

        /// <summary>
        /// Each call builds new settings, a logger and two performance counters from the shared
        /// RTConfig.Instance, so construction cost and configuration reads repeat whenever WCF
        /// creates an instance.
        /// </summary>
        public RealTime()
        {
            _dbSettings = new DatabaseSettings(
                Common.Models.RTConfig.Instance.DatabaseType,
                Common.Models.RTConfig.Instance.ServerIP,
                Common.Models.RTConfig.Instance.DSN,
                Common.Models.RTConfig.Instance.User,
                Common.Models.RTConfig.Instance.Password,
                Common.Models.RTConfig.Instance.Direct,
                Common.Models.RTConfig.Instance.PortOracle,
                false);
            _rtLogger = new RealTimeLogger(_dbSettings);
            // The "_Total" instance reports CPU use summed across all processors, not this process
            // alone.
            cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            ramCounter = new PerformanceCounter("Memory", "Available MBytes");
            // Runs last, after the settings and logger exist, so the trading partner lookup can
            // use them.
            SetTradingPartnerIdAndName();
        }
    }
}
