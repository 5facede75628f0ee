/*
 * Records the steps of real-time calls in the TRANS_LOG table. The constructor builds database
 * settings from RTConfig.Instance, then uses them for the logger and for each later database call;
 * it also creates processor and memory performance counters and sets the trading partner fields
 * last. SaveToTransLog checks for a TRANS_LOG row by its transaction type and payload ID. It
 * updates only the columns it was given when the row exists, and inserts a full row when it does
 * not.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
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
        /// <summary>
        /// Shared by the logger and by each DBManager that SaveToTransLog creates, so both reach
        /// the same database.
        /// </summary>
        private DatabaseSettings _dbSettings;
        private RealTimeLogger _rtLogger;
        PerformanceCounter cpuCounter;
        PerformanceCounter ramCounter;
        private int largestWindowWidth = 125;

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
            // The "_Total" instance sums processor time over all processors.
            cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            ramCounter = new PerformanceCounter("Memory", "Available MBytes");
            // Runs after the settings, logger and counters are assigned, so those fields are
            // already set when it runs.
            SetTradingPartnerIdAndName();
        }

        /// <summary>
        /// Saves a step of a call into the TRANS_LOG row that tranType (the row's key, e.g.
        /// "TP1*a.x12" or the PayloadID; an empty key is a key too) and realtimepayloadID name:
        /// an existing row takes the values given, a null or empty argument leaving its column as
        /// it is; otherwise the row is added. FetchResult, FetchAck and GetErrorsFromTransLog find
        /// rows by PayloadID and read ResponseFile, AcknowledgementFile, ErrorCode and
        /// ErrorMessage. A failed write is logged and does not end the call.
        /// </summary>
        private void SaveToTransLog(string tranType, string realtimepayloadID, string tradingPartnerId, string tranStatus, string payloadType,
            DateTime? requestTime, TimeSpan? requestDuration, string responsePayloadType, string responsePayloadId,
            long? responseTime, DateTime? responseDuration, TimeSpan? applicationServer, long? payloadSize,
            string responseFile = null, string acknowledgementFile = null, int? statusCode = null, string errorCode = null, string errorMessage = null)
        {
            try
            {
                var dbManager = new DBManager(_dbSettings);
                // The INSERT column list and its VALUES list both come from this one array, so
                // their orders always match.
                var columns = new (string Column, object Value, DbType Type)[]
                {
                    ("TRADING_PARTNER", tradingPartnerId, DbType.String),
                    ("TranStatus", tranStatus, DbType.String),
                    ("PayloadType", payloadType, DbType.String),
                    ("PROCESS_DATE", requestTime, DbType.Date),
                    ("Process_Time", requestDuration, DbType.Time),
                    ("ResponsePayloadType", responsePayloadType, DbType.String),
                    ("ResponsePayloadID", responsePayloadId, DbType.String),
                    ("ResponseTime", responseTime, DbType.Int64),
                    ("ResponseDuration", responseDuration, DbType.DateTime),
                    ("ApplicationServer", applicationServer, DbType.Time),
                    ("PayloadSize", payloadSize, DbType.Int64),
                    ("ResponseFile", responseFile, DbType.String),
                    ("AcknowledgementFile", acknowledgementFile, DbType.String),
                    ("StatusCode", statusCode, DbType.Int32),
                    ("ErrorCode", errorCode, DbType.String),
                    ("ErrorMessage", errorMessage, DbType.String)
                };
                // DBManager copies each parameter into the command it runs, so one pair of key
                // parameters serves all three queries.
                var key = new[] { dbManager.CreateParameter("TranType", tranType, DbType.String), dbManager.CreateParameter("PayloadID", realtimepayloadID, DbType.String) };
                // Appends the two key parameters after the column parameters; for example, two
                // given columns yield four parameters.
                IDbDataParameter[] Parameters(IEnumerable<(string Column, object Value, DbType Type)> given) =>
                    given.Select(c => dbManager.CreateParameter(c.Column, c.Value, c.Type)).Concat(key).ToArray();
                // Used by both the COUNT and the UPDATE, so both match the same rows.
                const string where = " WHERE TRANSACTION_TYPE = @TranType AND PayloadID = @PayloadID";

                // Convert.ToInt64 accepts whatever numeric type the provider returns for COUNT; a
                // null result converts to 0 and leads to an insert.
                if (Convert.ToInt64(dbManager.GetScalarValue("SELECT COUNT(*) FROM TRANS_LOG" + where, CommandType.Text, key)) > 0)
                {
                    // Only null and the empty string are skipped; a non-string such as statusCode
                    // 0 is not equal to "", so it is still written.
                    var given = columns.Where(c => c.Value != null && !"".Equals(c.Value)).ToList();
                    // With no given columns, no UPDATE runs, since "SET" followed directly by
                    // WHERE would be invalid SQL.
                    if (given.Count > 0)
                    {
                        // Column names come only from the fixed array; values go in as parameters.
                        // Given TranStatus and ErrorCode, this yields "UPDATE TRANS_LOG SET
                        // TranStatus = @TranStatus, ErrorCode = @ErrorCode" plus the WHERE clause.
                        dbManager.Update("UPDATE TRANS_LOG SET " + string.Join(", ", given.Select(c => c.Column + " = @" + c.Column)) + where, CommandType.Text, Parameters(given));
                    }
                }
                else
                {
                    // A new row gets all sixteen columns, nulls included.
                    dbManager.Insert("INSERT INTO TRANS_LOG (TRANSACTION_TYPE, PayloadID, " + string.Join(", ", columns.Select(c => c.Column)) + ") " +
                                     "VALUES (@TranType, @PayloadID, " + string.Join(", ", columns.Select(c => "@" + c.Column)) + ")", CommandType.Text, Parameters(columns));
                }
            }
            catch (Exception error)
            {
                // The exception is logged and not rethrown, so the caller goes on.
                _logger.Error(error);
            }
        }
    }
}
