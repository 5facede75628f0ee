/*
 * Answers a batch results retrieval request by fetching the stored result payload for the
 * request's PayloadID and returning it in a response envelope. A helper looks up a payload's error
 * code and message in the TRANS_LOG table. GenericBatchRetrieval records the request in the
 * transaction log, then gets the payload and its error fields through FetchResult. It maps the
 * requested payload type to a response type, fills the envelope and logs a summary. Both methods
 * report progress or failures to the real-time log through _rtLogger, and the batch method calls
 * BulkWrite on every exit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

using IxreNix.Common.Models;
using IxreNix.Common.Utils;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using IxreNix.DAL.ADONET;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.BLL.Logger;
using IxreNix.Logger.ConsoleLog;
using System.Net.Http;
using IxreNix.CoreServerServices.Interfaces;
using System.Security.Cryptography;
using System.Security;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

using NLog;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        /// <summary>
        /// Looks up the first TRANS_LOG row for payloadId and copies its ErrorCode and ErrorMessage
        /// into the out parameters, returning true only when a row was read. Both out values start
        /// as empty strings, so a caller gets "" when the input is rejected, no row matches or the
        /// query fails. Failures are logged and swallowed, so false covers rejection, no match and
        /// errors alike.
        /// </summary>
        private bool GetErrorsFromTransLog(string payloadId, out string errorCode, out string errorMessage)
        {
            bool Recordfound = false;
            errorCode = errorMessage = "";

            // A payloadId flagged by IsSQLInjection returns false before any database work and
            // without writing any log entry.
            if(payloadId.IsSQLInjection()){
                return false;
            }

            try
            {
                // An exception from constructing the manager or building the query lands in the
                // outer catch, not the inner one.
                DBManager dbManager = new DBManager(_dbSettings);


                string query = "SELECT ErrorCode, ErrorMessage from TRANS_LOG WHERE PayloadID = @PayloadID";
                // The id is sent as a parameter, not spliced into the query text.
                IDbDataParameter[] parameters = new IDbDataParameter[] { new SqlParameter("@PayloadID", payloadId) };
                try
                {
                    // GetDataReader returns the open connection through conn; the second using
                    // disposes it along with the reader, including when reading throws.
                    using (IDataReader dr = dbManager.GetDataReader(query, CommandType.Text, parameters, out IDbConnection conn))
                    using (conn)
                    {
                        // Only the first row is read; any further rows with the same PayloadID are
                        // ignored.
                        if (dr.Read())
                        {
                            // ToString on a DBNull column gives an empty string, so a NULL
                            // ErrorCode or ErrorMessage still yields "".
                            errorCode = dr["ErrorCode"].ToString();
                            errorMessage = dr["ErrorMessage"].ToString();
                            Recordfound = true;
                        }
                        else
                        {
                            // No matching row is logged as an error but raises nothing; the method
                            // then returns false.
                            _rtLogger.SaveToRealTimeLog(payloadId, "S", ConsoleBox.ErrorList(new List<BoxDefinition>()
                            {
                                new BoxDefinition() { Word = new BoxItem() { Text = DateTime.Now.ToString(), Color = ConsoleColor.Red }, Definition = new BoxItem() {  Text = $"Query for PayloadID: {payloadId} yielded no results." , Color = ConsoleColor.Red } },
                            }, false, "Error", RTConfig.Instance.DebugMode));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Query errors are logged with CPU and memory figures, then recorded twice in
                    // the real-time log: a timestamped line naming the payload, and a box with the
                    // exception message.
                    _logger.Error(ex);
                    _logger.Info($"CurrentCpuUsage: {getCurrentCpuUsage()}, AvailableRAM: {getAvailableRAM()}");

                    _rtLogger.SaveToRealTimeLog(payloadId, "S", ConsoleBox.ErrorList(new List<BoxDefinition>()
                    {
                        new BoxDefinition() { Word = new BoxItem() { Text = DateTime.Now.ToString(), Color = ConsoleColor.Red }, Definition = new BoxItem() {  Text = $"Query for PayloadID: {payloadId} caused an exception." , Color = ConsoleColor.Red } },
                    }, false, "Error", RTConfig.Instance.DebugMode));
                    _rtLogger.SaveToRealTimeLog(payloadId, "S", ConsoleBox.ErrorBox(ex.Message, statusString: "Error", debugMode: RTConfig.Instance.DebugMode));
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as constructing DBManager; the log
                // text calls these a connection failure whatever the cause.
                _logger.Error(ex);
                _logger.Info($"CurrentCpuUsage: {getCurrentCpuUsage()}, AvailableRAM: {getAvailableRAM()}");

                _rtLogger.SaveToRealTimeLog(payloadId, "S", ConsoleBox.ErrorList(new List<BoxDefinition>()
                {
                    new BoxDefinition() { Word = new BoxItem() { Text = DateTime.Now.ToString(), Color = ConsoleColor.Red }, Definition = new BoxItem() {  Text = $"Unable to open DB connection." , Color = ConsoleColor.Red } },
                }, false, "Error", RTConfig.Instance.DebugMode));
                _rtLogger.SaveToRealTimeLog(payloadId, "S", ConsoleBox.ErrorBox(ex.Message, statusString: "Error", debugMode: RTConfig.Instance.DebugMode));
            }

            return Recordfound;
        }

        #region Batch Calls
        /// <summary>
        /// Handles a batch results retrieval request and returns the fetched payload in a
        /// COREEnvelopeBatchResultsRetrievalResponse whose error fields come from the fetch. An
        /// empty fetched payload still produces a response, with PayloadLength 0 and an empty
        /// Payload array. Any exception is written to the transaction log as a SERVER error and
        /// rethrown.
        /// </summary>
        public BatchResultsRetrievalTransactionResponse GenericBatchRetrieval(BatchResultsRetrievalTransactionRequest message)
        {
            try
            {
                var response = new COREEnvelopeBatchResultsRetrievalResponse();

                String strPayload = "";

                string resultFileName;
                string errorMessage;
                string errorCode;
                // The request is recorded in the transaction log before any work, with the
                // PayloadID in both of the first two positions and the remaining fields empty or
                // null.
                SaveToTransLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, String.Empty, String.Empty, String.Empty, null, null, String.Empty, String.Empty, null, null, null, null, null, null, null, null, null);

                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.InformationBox($"Processing {message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID} as batch results retrieval.", debugMode: RTConfig.Instance.DebugMode));
                
                // The request fields are echoed to the real-time log for tracing only; nothing
                // here affects the response.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.List("GENERIC REQUEST", new List<BoxDefinition>()
                {
                    new BoxDefinition() { Word = new BoxItem() { Text = "PayloadType" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.PayloadType , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "ProcessingMode" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.ProcessingMode , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "PayloadID" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID , Color = ConsoleColor.Yellow } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "TimeStamp" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.TimeStamp , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "SenderID" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.SenderID , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "ReceiverID" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.ReceiverID , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "CORERuleV" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.CORERuleVersion , Color  = ConsoleColor.Cyan} },
                }, keyColor: ConsoleColor.DarkGray, valueColor: ConsoleColor.White, debugMode: RTConfig.Instance.DebugMode, marginLeft: 2));

                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.InformationBox("Fetching response.", debugMode: RTConfig.Instance.DebugMode));

                // resultFileName is only used in the success log line. errorCode and errorMessage are
                // copied into the envelope unchanged.
                strPayload = FetchResult(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, out resultFileName, out errorCode, out errorMessage);

                // This only picks which log line is written; the response is built the same way
                // whether or not a payload came back.
                if (!String.IsNullOrEmpty(strPayload))
                {
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.SuccessBox($"Fetched results Payload from {resultFileName}", debugMode: RTConfig.Instance.DebugMode));
                }
                else
                {
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.ErrorBox($"Fetched results Payload failed.", debugMode: RTConfig.Instance.DebugMode));
                }

                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.InformationBox("Generating response...", debugMode: RTConfig.Instance.DebugMode));
                // Apply appropriate response based on request Payload
                switch (message.COREEnvelopeBatchResultsRetrievalRequest.PayloadType)
                {
                    // Each known request type maps to one fixed response type; for example
                    // X12_005010_Request_Batch_Results_271 becomes X12_271_Response_005010X279A1.
                    // Two of the entries return the request type unchanged. Matching is exact and
                    // case-sensitive.
                    case "X12_005010_Request_Batch_Results_271":
                        response.PayloadType = "X12_271_Response_005010X279A1";
                        break;
                    case "X12_005010_Request_Batch_Results_277":
                        response.PayloadType = "X12_277_Response_005010X212";
                        break;
                    case "X12_278_Request_Batch_Results_005010X217E1":
                        response.PayloadType = "X12_278_Response_005010X217E1";
                        break;
                    case "X12_278_Request_005010X215E1":
                        response.PayloadType = "X12_278_Request_005010X215E1";
                        break;
                    case "X12_278_005010X216E1_2":
                        response.PayloadType = "X12_278_005010X216E1_2";
                        break;
                    case "X12_835_Request_005010X221A1":
                        response.PayloadType = "X12_835_Response_005010X221A1";
                        break;
                    // Any other value, including null, lands here, and the request is still
                    // answered rather than rejected.
                    default:
                        response.PayloadType = "unknown PayLoadType";
                        break;
                }
                // ProcessingMode is set to Batch whatever mode the request named.
                response.ProcessingMode = "Batch";
                response.PayloadID = message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID;
                // This is the byte count of the UTF-8 payload set below, not the string's
                // character count. For "é" the length is 1 but the payload has 2 bytes.
                response.PayloadLength = Encoding.UTF8.GetByteCount(strPayload);
                // The "s" format gives a sortable local time shaped like yyyy-MM-ddTHH:mm:ss, with
                // no zone offset.
                response.TimeStamp = DateTime.Now.ToString("s"); ;
                response.SenderID = RTConfig.Instance.SenderID;
                // Sender and receiver are swapped: the response's receiver is the request's
                // sender, and the sender comes from configuration.
                response.ReceiverID = message.COREEnvelopeBatchResultsRetrievalRequest.SenderID;
                // The same version literal is repeated in the response log below, so the two must
                // be changed together.
                response.CORERuleVersion = "2.2.0";
                // GetHashString is called again on the same string for the log line below, so the
                // logged checksum matches this one.
                response.CheckSum = GetHashString(strPayload);
                response.Payload = Encoding.UTF8.GetBytes(strPayload);

                // Whatever FetchResult returned is passed through, including an empty code; the
                // log below shows an empty code as Success.
                response.ErrorCode = errorCode;
                response.ErrorMessage = errorMessage;

                string payloadPreview;

                // The preview is used only in the log. A whitespace-only payload counts as empty
                // here, although its bytes are still sent in the envelope.
                if (String.IsNullOrWhiteSpace(strPayload))
                {
                    payloadPreview = "There is no payload.";
                }
                else if (strPayload.Length < 48)
                {
                    // The under-48 test uses the raw length, whitespace included, so such a
                    // payload is logged unchanged.
                    payloadPreview = strPayload;
                }
                else
                {
                    // Longer payloads show either a marker or the first 48 non-whitespace
                    // characters plus "..."; a 200-character payload with ShowPayLoad off gives a
                    // 51-character preview. The marker text must match the check below exactly.
                    payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." :   new string(strPayload.RemoveWhitespace().Take(48).ToArray()) + "...";
                }

                // The TimeStamp shown is a fresh DateTime.Now in the default format, so it can
                // differ from the envelope's value. ErrorCode and ErrorMessage are green when the
                // code is empty or equals SUCCESS in any letter case, and red otherwise.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.List("GENERIC RESPONSE", new List<BoxDefinition>()
                {
                    new BoxDefinition() { Word = new BoxItem() { Text = "PayloadType" }, Definition = new BoxItem() {  Text = response.PayloadType , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "ProcessingMode" }, Definition = new BoxItem() {  Text = "Batch" , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "PayloadID" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID , Color = ConsoleColor.Yellow } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "PayloadLength" }, Definition = new BoxItem() {  Text = response.PayloadLength.ToString() , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "TimeStamp" }, Definition = new BoxItem() {  Text = DateTime.Now.ToString() , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "SenderID" }, Definition = new BoxItem() {  Text = RTConfig.Instance.SenderID , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "ReceiverID" }, Definition = new BoxItem() {  Text = message.COREEnvelopeBatchResultsRetrievalRequest.SenderID , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "CORERuleV" }, Definition = new BoxItem() {  Text = "2.2.0" , Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "CheckSum" }, Definition = new BoxItem() {  Text = GetHashString(strPayload), Color = ConsoleColor.Cyan } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "ErrorCode" }, Definition = new BoxItem() {  Text = String.IsNullOrEmpty(errorCode) ? "Success" : errorCode, Color = (String.IsNullOrEmpty(errorCode) || errorCode.ToUpper() == "SUCCESS" ? ConsoleColor.Green : ConsoleColor.Red) } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "ErrorMessage" }, Definition = new BoxItem() {  Text = errorMessage  , Color = (String.IsNullOrEmpty(errorCode) || errorCode.ToUpper() == "SUCCESS" ? ConsoleColor.Green : ConsoleColor.Red) } },
                    new BoxDefinition() { Word = new BoxItem() { Text = "Payload" }, Definition = new BoxItem() {  Text = payloadPreview , Color = ConsoleColor.Yellow } },
                }, keyColor: ConsoleColor.DarkGray, valueColor: ConsoleColor.White, debugMode: RTConfig.Instance.DebugMode, marginLeft: 2));

                // Comparing with the marker string is how the ShowPayLoad branch is detected; the
                // full payload is then written in a box as wide as largestWindowWidth.
                if (payloadPreview == "See payload below...")
                {
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.WarningBox(strPayload, statusString: "Warning", borderLineLength: largestWindowWidth, debugMode: RTConfig.Instance.DebugMode));
                }

                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now.ToString("hh:mm:ss tt")}: Response sent.", debugMode: RTConfig.Instance.DebugMode));

                return new BatchResultsRetrievalTransactionResponse(response);
            }
            catch (Exception ex)
            {
                // The failure row differs from the opening one by carrying _TradingPartnerID, a
                // value of 1, the SERVER label and the exception message.
                SaveToTransLog(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID, _TradingPartnerID, string.Empty, string.Empty, null, null, string.Empty, String.Empty, null, null, null, null, null, null, 1, "SERVER", LogUtil.MessageFromException(ex));

                _logger.Error(ex);
                _logger.Info($"CurrentCpuUsage: {getCurrentCpuUsage()}, AvailableRAM: {getAvailableRAM()}");

                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Placed in finally, so it runs after both the normal return and the rethrow.
                _rtLogger.BulkWrite(); 
            }
        }

        #endregion
    }
}
