using System;
using System.Data;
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

        /// <summary>
        /// Adds one TRANS_LOG row for a step of a call. FetchResult, FetchAck and
        /// GetErrorsFromTransLog find rows by PayloadID and read ResponseFile, AcknowledgementFile,
        /// ErrorCode and ErrorMessage. A failed write is logged and does not end the call.
        /// </summary>
        private void SaveToTransLog(string tranType, string realtimepayloadID, string tradingPartnerId, string tranStatus, string payloadType,
            DateTime? requestTime, TimeSpan? requestDuration, string responsePayloadType, string responsePayloadId,
            long? responseTime, DateTime? responseDuration, TimeSpan? applicationServer, long? payloadSize,
            string responseFile = null, string acknowledgementFile = null, int? statusCode = null, string exceptionSource = null, string exceptionMessage = null)
        {
            try
            {
                var dbManager = new DBManager(_dbSettings);
                string query = "INSERT INTO TRANS_LOG (TRANSACTION_TYPE, PayloadID, TRADING_PARTNER, TranStatus, PayloadType, PROCESS_DATE, Process_Time, " +
                               "ResponsePayloadType, ResponsePayloadID, ResponseTime, ResponseDuration, ApplicationServer, PayloadSize, " +
                               "ResponseFile, AcknowledgementFile, StatusCode, ErrorCode, ErrorMessage) " +
                               "VALUES (@TranType, @PayloadID, @TradingPartner, @TranStatus, @PayloadType, @ProcessDate, @ProcessTime, " +
                               "@ResponsePayloadType, @ResponsePayloadID, @ResponseTime, @ResponseDuration, @ApplicationServer, @PayloadSize, " +
                               "@ResponseFile, @AcknowledgementFile, @StatusCode, @ErrorCode, @ErrorMessage)";
                dbManager.Insert(query, CommandType.Text, new[]
                {
                    dbManager.CreateParameter("TranType", tranType, DbType.String),
                    dbManager.CreateParameter("PayloadID", realtimepayloadID, DbType.String),
                    dbManager.CreateParameter("TradingPartner", tradingPartnerId, DbType.String),
                    dbManager.CreateParameter("TranStatus", tranStatus, DbType.String),
                    dbManager.CreateParameter("PayloadType", payloadType, DbType.String),
                    dbManager.CreateParameter("ProcessDate", requestTime, DbType.Date),
                    dbManager.CreateParameter("ProcessTime", requestDuration, DbType.Time),
                    dbManager.CreateParameter("ResponsePayloadType", responsePayloadType, DbType.String),
                    dbManager.CreateParameter("ResponsePayloadID", responsePayloadId, DbType.String),
                    dbManager.CreateParameter("ResponseTime", responseTime, DbType.Int64),
                    dbManager.CreateParameter("ResponseDuration", responseDuration, DbType.DateTime),
                    dbManager.CreateParameter("ApplicationServer", applicationServer, DbType.Time),
                    dbManager.CreateParameter("PayloadSize", payloadSize, DbType.Int64),
                    dbManager.CreateParameter("ResponseFile", responseFile, DbType.String),
                    dbManager.CreateParameter("AcknowledgementFile", acknowledgementFile, DbType.String),
                    dbManager.CreateParameter("StatusCode", statusCode, DbType.Int32),
                    dbManager.CreateParameter("ErrorCode", exceptionSource, DbType.String),
                    dbManager.CreateParameter("ErrorMessage", exceptionMessage, DbType.String)
                });
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }
    }
}
