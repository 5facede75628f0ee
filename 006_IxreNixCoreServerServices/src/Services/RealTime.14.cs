using IxreNix.CoreServerServices.Interfaces;
using IxreNix.DAL.ADONET.Utils;
using System;
using System.Data;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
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
