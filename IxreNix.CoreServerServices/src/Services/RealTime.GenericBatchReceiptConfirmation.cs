/*
 * Accepts a batch results acknowledgement, logs it, stores its payload in an inbox file and
 * answers the sender with a receipt envelope. GenericBatchReceiptConfirmation first records the
 * request in the transaction log and the real-time log. It then writes the decoded payload to the
 * inbox and uses the returned file path to choose between an EmptyPayload error envelope and
 * further processing. For the X12 999 payload type it builds a receipt confirmation and looks up
 * the PayloadID's TRANSACTION_TYPE in TRANS_LOG. It hands the inbox file to the claim-status
 * responder for 276 or the eligibility responder for 270. Failures are written to the transaction
 * log and rethrown, and BatchResultsAckSubmit simply delegates to the same method.
 */
#region "usings"

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using IxreNix.BLL.Logger;
using IxreNix.Common;
using IxreNix.Common.Models;
using IxreNix.Common.Utils;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.Logger.ConsoleLog;
using NLog;

#endregion

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        /// <summary>
        /// For ASC XI Reponses 
        /// </summary>
        /// <param name="message"></param>
        /// <returns>999</returns>
        public BatchResultsAckSubmitTransactionResponse GenericBatchReceiptConfirmation(BatchResultsAckSubmitTransactionRequest message)
        {
            // Every path through this try, whether early return, normal return or rethrow, passes
            // through the finally block that calls BulkWrite on the real-time logger.
            try
            {
                // Holds the text shown in the request log box. It is never the payload itself once
                // the decoded text reaches 48 characters.
                string payloadPreview = "";
                COREEnvelopeBatchResultsAckSubmissionResponse cEBatchAck;

                // Filled only by WritePayloadToInbox through its out parameter; its emptiness
                // afterwards decides whether an error envelope is returned.
                string inboxFile = "";

            // Records the incoming PayloadID in the transaction log before any payload handling,
            // passing it for both of the first two arguments and leaving the rest empty or null.
            SaveToTransLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID,
                message.COREEnvelopeBatchResultsAckSubmission.PayloadID,
                "",
                "",
                "",
                null,
                null,
                "",
                "",
                null,
                null,
                null,
                null);

            // A null Payload is treated as an empty byte array throughout, so it logs "There is no
            // payload." instead of throwing. The length test counts whitespace, but the truncated
            // preview drops it. For example, a 200-character payload with ShowPayLoad off logs its
            // first 48 non-whitespace characters plus "...", while a payload of exactly 48
            // characters falls to the else branch.
            if (string.IsNullOrWhiteSpace(Encoding.UTF8.GetString(message.COREEnvelopeBatchResultsAckSubmission.Payload ?? new byte[] {})))
                payloadPreview = "There is no payload.";
            else if (Encoding.UTF8.GetString(message.COREEnvelopeBatchResultsAckSubmission.Payload ?? new byte[] {}).Length < 48)
                payloadPreview = Encoding.UTF8.GetString(message.COREEnvelopeBatchResultsAckSubmission.Payload ?? new byte[] {});
            else
            {
                // When ShowPayLoad is set, payloadPreview becomes a marker string that triggers the
                // full-payload warning box further down; otherwise only the first 48
                // non-whitespace characters are logged, followed by "...".
                payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : $"{new string(Encoding.UTF8.GetString(message.COREEnvelopeBatchResultsAckSubmission.Payload ?? new byte[] {}).RemoveWhitespace().Take(48).ToArray())}...";
            }
                // The PayloadID given as the first argument of every SaveToRealTimeLog call ties
                // each entry to this request.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.InformationBox($"Processing {message.COREEnvelopeBatchResultsAckSubmission.PayloadID} as batch results ACK submission.", false, "Information", 100, RTConfig.Instance.DebugMode));
            // Logs each envelope field of the request as a labelled row. PayloadLength is the
            // sender's declared value, not the measured byte count. Payload shows the preview
            // chosen above rather than the payload.
            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.List("REQUEST", new List<BoxDefinition>
            {
                 new BoxDefinition
                    {
                        // Each BoxDefinition pairs a plain label with a coloured value. The
                        // identifiers, PayloadID and Payload, are highlighted in yellow.
                        Word = new BoxItem
                        {
                            Text = "PayloadType",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.PayloadType,
                            Color = ConsoleColor.Cyan
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "ProcessingMode",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.ProcessingMode,
                            Color = ConsoleColor.Cyan
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "PayloadID",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.PayloadID,
                            Color = ConsoleColor.Yellow
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "PayloadLength",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.PayloadLength.ToString(),
                            Color = ConsoleColor.Cyan
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "TimeStamp",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.TimeStamp,
                            Color = ConsoleColor.Cyan
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "SenderID",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.SenderID,
                            Color = ConsoleColor.Cyan
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "ReceiverID",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.ReceiverID,
                            Color = ConsoleColor.Cyan
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "CORERuleV",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.CORERuleVersion,
                            Color = ConsoleColor.Cyan
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "CheckSum",
                        },
                        Definition = new BoxItem
                        {
                            Text = message.COREEnvelopeBatchResultsAckSubmission.CheckSum,
                            Color = ConsoleColor.Cyan
                        }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem
                        {
                            Text = "Payload",
                        },
                        Definition = new BoxItem
                        {
                            Text = payloadPreview,
                            Color = ConsoleColor.Yellow
                        }
                    }
                }));
                // Compares against the exact marker string set above, so the two literals must
                // stay identical or the full payload is never logged.
                if (payloadPreview == "See payload below...")
                {
                    // The full decoded payload goes into a warning box sized by largestWindowWidth
                    // instead of the fixed width of 100 used by the other boxes.
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.WarningBox(Encoding.UTF8.GetString(message.COREEnvelopeBatchResultsAckSubmission.Payload ?? new byte[] {}), false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                }

                // The same response object serves both the error branch and the receipt branch.
                // For any payload type other than the 999 type checked below, it is returned with
                // none of its fields set here.
                cEBatchAck = new COREEnvelopeBatchResultsAckSubmissionResponse();
                // errorCode and errorMessage are not reassigned anywhere in this method, so the
                // receipt always carries empty error fields.
                string errorCode = "";
                string errorMessage = "";

                // An empty inboxFile is taken to mean nothing was written, and is
                // reported to the sender as an empty payload. A whitespace-only payload reaches
                // this call too, since the emptiness check above only chooses what to log.
                WritePayloadToInbox(message.COREEnvelopeBatchResultsAckSubmission.SenderID, message.COREEnvelopeBatchResultsAckSubmission.PayloadID, message.COREEnvelopeBatchResultsAckSubmission.TimeStamp, Encoding.UTF8.GetString(message.COREEnvelopeBatchResultsAckSubmission.Payload ?? new byte[] {}), out inboxFile);
                // Returns at once without logging a response box. The finally block still runs
                // BulkWrite.
                if (string.IsNullOrWhiteSpace(inboxFile))
                {
                    // Error envelope fields: the roles are swapped, so this server's configured
                    // SenderID becomes the sender and the request's SenderID becomes the receiver.
                    cEBatchAck.PayloadType = "COREEnvelopeError";
                    cEBatchAck.ProcessingMode = "Batch";
                    cEBatchAck.PayloadID = message.COREEnvelopeBatchResultsAckSubmission.PayloadID;
                    // The "s" format gives a sortable local time such as 2000-01-01T13:05:00, with
                    // no time-zone offset.
                    cEBatchAck.TimeStamp = DateTime.Now.ToString("s");
                    cEBatchAck.SenderID = RTConfig.Instance.SenderID;
                    cEBatchAck.ReceiverID = message.COREEnvelopeBatchResultsAckSubmission.SenderID;
                    cEBatchAck.CORERuleVersion = "2.2.0";
                    cEBatchAck.ErrorCode = "EmptyPayload";
                    cEBatchAck.ErrorMessage = "Request can't process because payload is empty.";
                            return new BatchResultsAckSubmitTransactionResponse(cEBatchAck);
                        }
                        
                // Reached only when the inbox write produced a path. That path is later handed to
                // the batch responder.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.InformationBox($"File written to: {inboxFile}", false, "Information", 100, RTConfig.Instance.DebugMode));
                
                // An exact, case-sensitive match. Any other PayloadType skips the receipt, the
                // TRANS_LOG lookup and the responder call.
                if (message.COREEnvelopeBatchResultsAckSubmission.PayloadType == "X12_999_SubmissionRequest_005010X231A1")
                {
                    // Mirrors the error envelope's addressing and rule version but uses the
                    // receipt payload type.
                    cEBatchAck.PayloadType = "X12_Response_ConfirmReceiptReceived";
                    cEBatchAck.ProcessingMode = "Batch";
                    cEBatchAck.PayloadID = message.COREEnvelopeBatchResultsAckSubmission.PayloadID;
                    cEBatchAck.TimeStamp = DateTime.Now.ToString("s");
                    cEBatchAck.SenderID = RTConfig.Instance.SenderID;
                    cEBatchAck.ReceiverID = message.COREEnvelopeBatchResultsAckSubmission.SenderID;
                    cEBatchAck.CORERuleVersion = "2.2.0";
                    cEBatchAck.ErrorCode = errorCode;
                    cEBatchAck.ErrorMessage = errorMessage;

                        
                    // Logs the response as sent. Its TimeStamp row reads the clock again in the
                    // default format, so it can differ from the "s" value in the envelope. Because
                    // errorCode is empty, the error rows show "Success" in green.
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.List("RESPONSE", new List<BoxDefinition>
                    {
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "PayloadType",

                                },
                                Definition = new BoxItem
                                {
                                    Text = "X12_Response_ConfirmReceiptReceived",
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "ProcessingMode",
                                },
                                Definition = new BoxItem
                                {
                                    Text = "Batch",
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "PayloadID",
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchResultsAckSubmission.PayloadID,
                                    Color = ConsoleColor.Yellow
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "TimeStamp",
                                },
                                Definition = new BoxItem
                                {
                                    Text = DateTime.Now.ToString(),
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "SenderID",
                                },
                                Definition = new BoxItem
                                {
                                    Text = RTConfig.Instance.SenderID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "ReceiverID",
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchResultsAckSubmission.SenderID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "CORERuleV",
                                },
                                Definition = new BoxItem
                                {
                                    Text = "2.2.0",
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "ErrorCode",
                                },
                                Definition = new BoxItem
                                {
                                    Text = string.IsNullOrEmpty(errorCode) ? "Success" : errorCode,
                                    Color = (string.IsNullOrEmpty(errorCode) || errorCode.ToUpper() == "SUCCESS") ? ConsoleColor.Green : ConsoleColor.Red
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "ErrorMessage",
                                },
                                Definition = new BoxItem
                                {
                                    Text = errorMessage,
                                    Color = (string.IsNullOrEmpty(errorCode) || errorCode.ToUpper() == "SUCCESS") ? ConsoleColor.Green : ConsoleColor.Red
                                }
                            }
                    }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));
                            
                    // Stays empty when no row is found or the query fails. The switch below then
                    // does nothing and the receipt is still returned.
                    string transactionType = "";
                    // The outer handler only covers failures outside the query itself, such as
                    // building DBManager. It logs them only in DebugMode and otherwise swallows
                    // them.
                    try
                    {
                        DBManager dbMan = new DBManager(_dbSettings);
                        // Single quotes in the PayloadID are doubled inside the SQL literal, and a
                        // null PayloadID becomes an empty string. For example, A'B becomes 'A''B'.
                        string query = "SELECT * from TRANS_LOG WHERE PayloadID = '" +
                                   (message.COREEnvelopeBatchResultsAckSubmission.PayloadID ?? "").Replace("'", "''") + "'";
                        try
                        {
                            // GetDataReader returns the connection through an out parameter. The
                            // second using disposes it along with the reader.
                            using (IDataReader rdr = dbMan.GetDataReader(query, CommandType.Text, null, out IDbConnection cn))
                            using (cn)
                            {
                                // Only the first matching row is read. Any further rows with the
                                // same PayloadID are ignored.
                                if (rdr.Read())
                                {
                                    transactionType = rdr["TRANSACTION_TYPE"].ToString();
                                }
                                else
                                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.ErrorBox($"{DateTime.Now.ToString()}{$"Query for PayloadID: {message.COREEnvelopeBatchResultsAckSubmission.PayloadID} yielded no results."}", false, "Error", 100, RTConfig.Instance.DebugMode));
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed query is logged to the real-time log, the error logger and
                            // with CPU and RAM figures. It is not rethrown, so the receipt still
                            // goes out.
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.ErrorList(new List<string>
                            {
                                $"{DateTime.Now.ToString()}: {$"Query for PayloadID: {message.COREEnvelopeBatchResultsAckSubmission.PayloadID} failed"}",
                                $"{e.Message}"
                            }, false, "Error", RTConfig.Instance.DebugMode));

                            _logger.Error(e);
                            _logger.Info($"CurrentCpuUsage: {getCurrentCpuUsage()}, AvailableRAM: {getAvailableRAM()}");
                        }
                    }
                    catch (Exception e)
                    {
                        // Outside DebugMode this failure leaves no trace in this method.
                        if (RTConfig.Instance.DebugMode)
                        {
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.ErrorList(new List<string>
                            {
                                $"{DateTime.Now.ToString()}: { "Unable to open DB connection"}",
                                $"{e.Message}"
                            }, false, "Error", RTConfig.Instance.DebugMode));
                        }
                    }
                            
                    // TRANSACTION_TYPE comes back as text, so only the exact strings "276" and
                    // "270" reach a responder. Any other value, including empty, falls through
                    // with no default case.
                    switch (transactionType)
                    {
                        case "276":
                            // Passes the inbox file, PayloadID and "999" to the responder
                            // configured for 276 transactions.
                            CallIxreNixBatch(RTConfig.Instance.ClaimStatusResponder, inboxFile, message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "999");
                            break;
                        case "270":
                            // Same call as for 276, but with the responder configured for 270
                            // transactions.
                            CallIxreNixBatch(RTConfig.Instance.EligibilityResponder, inboxFile, message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "999");
                            break;
                    }
                }

                // Logged for every path that reaches this point, whether or not a responder was
                // called or any envelope field was set.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchResultsAckSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now.ToString("hh:mm:ss tt")}: Response sent.", false, "Success", 100, RTConfig.Instance.DebugMode));
                return new BatchResultsAckSubmitTransactionResponse(cEBatchAck);
            }
            catch (Exception ex)
            {
                // This failure record carries more than the opening call: the trading-partner ID,
                // the value 1, "SERVER" and the text taken from the exception.
                SaveToTransLog(
                    message.COREEnvelopeBatchResultsAckSubmission.PayloadID,
                    message.COREEnvelopeBatchResultsAckSubmission.PayloadID,
                    _TradingPartnerID,
                    "",
                    "",
                    null,
                    null,
                    "",
                    "",
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    1,
                    "SERVER",
                    LogUtil.MessageFromException(ex));
                _logger.Error(ex);
                _logger.Info($"CurrentCpuUsage: {getCurrentCpuUsage()}, AvailableRAM: {getAvailableRAM()}");
                // Rethrows the original exception after logging, so the caller sees the failure
                // and no response envelope is built.
                throw;
            }
            finally//please leave finally to ensure logging gets handled correctly if logging structure is restructured
            {
                // Runs after both returns and after the rethrow, so real-time entries saved during
                // the request are handed to BulkWrite on every exit.
                _rtLogger.BulkWrite();
            }
        }

        /// <summary>
        /// The BatchResultsAckSubmitTransaction action carries the same messages as
        /// GenericBatchReceiptConfirmation, which serves it.
        /// </summary>
        public BatchResultsAckSubmitTransactionResponse BatchResultsAckSubmit(BatchResultsAckSubmitTransactionRequest message)
        {
            // Passes the request through unchanged. Logging, inbox writing and dispatch all happen
            // in GenericBatchReceiptConfirmation.
            return GenericBatchReceiptConfirmation(message);
        }
    }
}
