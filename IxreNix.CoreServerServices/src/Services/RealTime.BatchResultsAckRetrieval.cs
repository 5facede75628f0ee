/*
 * Serves a batch acknowledgment retrieval request inside the partial RealTime service. It logs the
 * incoming envelope, and only when the payload type names the X12 999 retrieval request does it
 * call FetchAck and fill a response envelope with the ack bytes, byte length, checksum and error
 * fields. Any other payload type returns an envelope with no fields set. On an exception the error
 * goes to the real-time log, the summary log, the transaction log and NLog, and is then rethrown.
 * The finally block logs the elapsed time and calls _rtLogger.BulkWrite() on both the success and
 * the failure path.
 */
using IxreNix.BLL;
using IxreNix.BLL.Logger;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using IxreNix.Common.Models;
using IxreNix.Common.Utils;
using IxreNix.DAL;
using IxreNix.Logger.ConsoleLog;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel.Web;
using System.Text;
using System.Data.SqlClient;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using static System.Net.Mime.MediaTypeNames;
using ConsoleTextBox = IxreNix.Logger.ConsoleLog.ConsoleBox;
using System.Timers;
using System.ServiceModel;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        #region Overridden Methods
        /// <summary>
        /// Builds the result in AckResponse and wraps it in
        /// BatchSubmitAckRetrievalTransactionResponse. A failed fetch is not an exception: it still
        /// returns an envelope whose ErrorCode and ErrorMessage come from FetchAck.
        /// </summary>
        public BatchSubmitAckRetrievalTransactionResponse BatchResultsAckRetrieval(BatchSubmitAckRetrievalTransactionRequest message)
        {
            // Declared outside the try so the finally block can stop it and read the elapsed time
            // whether the call returned or threw.
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                // Most steps log twice with the same PayloadID and status "S": once to the
                // detailed real-time log and once to the summary log.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                ConsoleTextBox.InformationBox($"Processing {message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID} as batch results ACK retrieval at {DateTime.Now}", debugMode: Common.Models.RTConfig.Instance.DebugMode));
                _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                ConsoleTextBox.InformationBox($"Processing {message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID} as batch results ACK retrieval at {DateTime.Now}", debugMode: Common.Models.RTConfig.Instance.DebugMode));
                // Echoes every request envelope field before any processing, so the request is on
                // record even if a later step throws.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                               ConsoleTextBox.List("REQUEST", new List<BoxDefinition> (){
                                        new BoxDefinition() {Word =new BoxItem { Text = "PayloadType"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadType, Color = ConsoleColor.Cyan }},
                                        new BoxDefinition() {Word =new BoxItem { Text = "ProcessingMode"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.ProcessingMode, Color = ConsoleColor.Cyan }},
                                        new BoxDefinition() {Word =new BoxItem { Text = "PayloadID"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, Color = ConsoleColor.Yellow }},
                                        new BoxDefinition() {Word =new BoxItem { Text = "TimeStamp"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.TimeStamp, Color = ConsoleColor.Cyan }},
                                        new BoxDefinition() {Word =new BoxItem { Text = "SenderID"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.SenderID, Color = ConsoleColor.Cyan }},
                                        new BoxDefinition() {Word =new BoxItem { Text = "ReceiverID"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.ReceiverID, Color = ConsoleColor.Cyan }},
                                        new BoxDefinition() {Word =new BoxItem { Text = "CORERuleV"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.CORERuleVersion, Color = ConsoleColor.Cyan }},
                                        }, debugMode: Common.Models.RTConfig.Instance.DebugMode));
                // Only responseAck and the three out variables are used, and all of them are set
                // by FetchAck in the matching branch.
                string responseAck = "", errorCode = "", errorMessage = "", ackFileName = "";
                // Created before the payload-type check, so a request of any other type falls
                // through and returns this unpopulated envelope.
                COREEnvelopeBatchSubmissionAckRetrievalResponse AckResponse = new COREEnvelopeBatchSubmissionAckRetrievalResponse();
                // An exact, case-sensitive string comparison against the enum member's name; a
                // type string that differs in case does not match.
                if (message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadType == RealTimeTransactionType.X12_999_RetrievalRequest_005010X231A1.ToString())
                {
                    
                    // FetchAck looks the ack up by the request's PayloadID, returns its text, and
                    // reports the source file name and any error code and message through out
                    // parameters.
                    responseAck = FetchAck(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, out ackFileName, out errorCode, out errorMessage);
                    // An empty result is logged as a failure, but processing continues and the
                    // response is still built from the empty text.
                    if (!String.IsNullOrEmpty(responseAck))
                    {
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                            ConsoleTextBox.SuccessBox($"Fetched ack Payload from " + ackFileName, debugMode: Common.Models.RTConfig.Instance.DebugMode));
                        _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                            ConsoleTextBox.SuccessBox($"Fetched ack Payload from " + ackFileName, debugMode: Common.Models.RTConfig.Instance.DebugMode));
                    }
                    else
                    {
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                            ConsoleTextBox.ErrorBox($"Fetch ack Payload failed.", debugMode: Common.Models.RTConfig.Instance.DebugMode));
                        _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                                ConsoleTextBox.ErrorBox($"Fetch ack Payload failed.", debugMode: Common.Models.RTConfig.Instance.DebugMode));
                    }

                    string payloadMessage;
                    // payloadMessage is used only for the log line, never for the response. A
                    // blank ack becomes a fixed notice, and an ack under 48 characters is shown
                    // whole.
                    if (String.IsNullOrWhiteSpace(responseAck))
                    {
                        payloadMessage = "There is no payload.";
                    }
                    else if (responseAck.Length < 48)
                    {
                        payloadMessage = responseAck;
                    }
                    else
                    {
                        // The 48-character test uses the raw length, but truncation happens after
                        // whitespace is removed. For example, a 60-character ack holding 20 spaces
                        // becomes its 40 remaining characters plus "...". When ShowPayLoad is set,
                        // the placeholder text is chosen instead, and the full dump follows below.
                        payloadMessage = Common.Models.RTConfig.Instance.ShowPayLoad ? "See payload below..." : new string(responseAck.RemoveWhitespace().Take(48).ToArray()) + "...";
                    }

                    // The response is typed as the X12 999 response in batch mode, whatever
                    // processing mode the request carried.
                    AckResponse.PayloadType = RealTimeTransactionType.X12_999_Response_005010X231A1.ToString();
                    AckResponse.ProcessingMode = ProcessingModeType.Batch.ToString();
                    AckResponse.PayloadID = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID;
                    // The byte count of the UTF-8 Payload, which differs from the string's length
                    // whenever the ack holds non-ASCII characters.
                    AckResponse.PayloadLength = System.Text.Encoding.UTF8.GetByteCount(responseAck);
                    // The "s" format gives a sortable local time such as 2024-05-01T13:45:00 with
                    // no time-zone offset.
                    AckResponse.TimeStamp = DateTime.Now.ToString("s");
                    AckResponse.SenderID = Common.Models.RTConfig.Instance.SenderID;
                    AckResponse.ReceiverID = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.SenderID; // We receive from the trading partner which could be anything
                    // The rule version is fixed here and repeated as a literal in the response log
                    // below. Both places must change together.
                    AckResponse.CORERuleVersion = "2.2.0";
                    // The checksum comes from GetHashString over the ack text. The response log
                    // calls it again rather than reusing this value.
                    AckResponse.CheckSum = GetHashString(responseAck);
                    // Encoded with UTF-8, the same encoding used for PayloadLength above, so the
                    // length and the bytes agree.
                    AckResponse.Payload = System.Text.Encoding.UTF8.GetBytes(responseAck);
                    // Error code and message from FetchAck are passed through unchanged. An empty
                    // code is what the log below treats as success.
                    AckResponse.ErrorCode = errorCode;
                    AckResponse.ErrorMessage = errorMessage;

                    // The log shows an empty ErrorCode as "Success". It colours the error fields
                    // green when the code is empty or equals "SUCCESS" ignoring case. The logged
                    // TimeStamp is a fresh DateTime.Now in default format, so it can differ from
                    // the one in the envelope.
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                                        ConsoleTextBox.List("RESPONSE", new List<BoxDefinition> (){
                                                new BoxDefinition() {Word =new BoxItem { Text = "PayloadType"}, Definition = new BoxItem { Text = RealTimeTransactionType.X12_999_Response_005010X231A1.ToString(), Color = ConsoleColor.Cyan }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "ProcessingMode"}, Definition = new BoxItem { Text = (ProcessingModeType.Batch).ToString(), Color = ConsoleColor.Cyan }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "PayloadID"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, Color = ConsoleColor.Yellow }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "PayloadLength"}, Definition = new BoxItem { Text = AckResponse.PayloadLength.ToString(), Color = ConsoleColor.Cyan }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "TimeStamp"}, Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "SenderID"}, Definition = new BoxItem { Text = Common.Models.RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "ReceiverID"}, Definition = new BoxItem { Text = message.COREEnvelopeBatchSubmissionAckRetrievalRequest.SenderID, Color = ConsoleColor.Cyan }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "CORERuleV"}, Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "CheckSum"}, Definition = new BoxItem { Text = GetHashString(responseAck), Color = ConsoleColor.Cyan }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "ErrorCode"}, Definition = new BoxItem { Text = !string.IsNullOrEmpty(errorCode) ? errorCode : "Success", Color = string.IsNullOrEmpty(errorCode) || errorCode.ToUpper()== "SUCCESS"? ConsoleColor.Green : ConsoleColor.Red }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "ErrorMessage"}, Definition = new BoxItem { Text = errorMessage, Color = string.IsNullOrEmpty(errorCode) || errorCode.ToUpper()== "SUCCESS"? ConsoleColor.Green : ConsoleColor.Red }},
                                                new BoxDefinition() {Word =new BoxItem { Text = "Payload"}, Definition = new BoxItem { Text = payloadMessage, Color = ConsoleColor.Cyan }},
                                            }, debugMode: Common.Models.RTConfig.Instance.DebugMode));

                    // Matches the exact placeholder string set above, so editing that text means
                    // editing this comparison too. Only then is the full decoded payload written,
                    // as a warning box as wide as largestWindowWidth.
                    if (payloadMessage == "See payload below...")
                    {
                        // Decodes the bytes just built instead of logging responseAck directly.
                        // The null-coalescing guard means a missing Payload logs an empty box.
                        _rtLogger.SaveToRealTimeLog(AckResponse.PayloadID, "S",
                        ConsoleTextBox.WarningBox(Encoding.UTF8.GetString(AckResponse.Payload ?? new byte[0]), debugMode: Common.Models.RTConfig.Instance.DebugMode, statusString: "Warning", borderLineLength: largestWindowWidth));
                    }
                }
                // Reached for both matching and non-matching payload types.
                return new BatchSubmitAckRetrievalTransactionResponse(AckResponse);
            }
            catch (Exception exception)
            {
                // The exception message is logged to both real-time logs before the transaction
                // log entry.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                    ConsoleTextBox.ErrorBox($"Batch ack retrieval returned error message: {exception.Message}", debugMode: Common.Models.RTConfig.Instance.DebugMode));
                _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                ConsoleTextBox.ErrorBox($"Batch ack retrieval returned error message: {exception.Message}", debugMode: Common.Models.RTConfig.Instance.DebugMode));
                // Only the failure path writes to the transaction log here; statusCode 1 with
                // errorCode "SERVER" marks the server-side error, and the timing fields are
                // left null because they are not known at this point.
                SaveToTransLog(tranType: string.Empty, realtimepayloadID:
                                       message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID,
                                       tradingPartnerId: _TradingPartnerID,
                                       tranStatus: "", payloadType: "",
                                       requestTime: null,
                                       requestDuration: null,
                                       responsePayloadType: "",
                                       responsePayloadId: "",
                                       responseTime: null,
                                       responseDuration: null,
                                       applicationServer: null, payloadSize: null,
                                       statusCode: 1,
                                       errorCode: "SERVER", errorMessage: exception.Message);
                // Besides the NLog error, records a CPU and available-RAM snapshot to help relate
                // failures to server load.
                _logger.Error(exception);
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                // A bare throw rethrows with the original stack trace, so the caller sees the
                // failure after all logging above has run.
                throw;
            }
            finally
            {
                // Runs after the return value is built or after the rethrow, so the timing covers
                // the whole call, including the logging done in the catch block.
                stopWatch.Stop();
                // Elapsed time in fractional seconds, for example 0.2534, written into both
                // closing log lines.
                double timeTaken = stopWatch.Elapsed.TotalSeconds;
                // The detailed log uses a 12-hour clock with AM/PM, while the summary line uses
                // DateTime.Now's default format.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                               ConsoleTextBox.SuccessBox($"{DateTime.Now.ToString("hh:mm:ss tt")}: Response sent and Time taken {timeTaken} seconds", debugMode: Common.Models.RTConfig.Instance.DebugMode));

                _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeBatchSubmissionAckRetrievalRequest.PayloadID, "S",
                       ConsoleTextBox.InformationBox($"Acknowledgment Retrieved at {DateTime.Now} and Time taken {timeTaken} seconds", debugMode: Common.Models.RTConfig.Instance.DebugMode));
                // Called last so the two closing entries written just above are included in the
                // same bulk write as everything logged earlier in the call.
                _rtLogger.BulkWrite();
            }
        }
        #endregion 
    }
}
