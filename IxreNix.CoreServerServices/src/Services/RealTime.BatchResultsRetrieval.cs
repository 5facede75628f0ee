/*
 * Answers a batch results retrieval SOAP request on the RealTime service by looking up a stored
 * result payload by the request's PayloadID and returning it in a response envelope. The request
 * envelope is logged first, then FetchResult supplies the payload text, a file name and error
 * fields, and these fill a COREEnvelopeBatchResultsRetrievalResponse whose PayloadType is mapped
 * from the request's. Settings come from the shared RTConfig.Instance (sender ID, debug mode,
 * whether to show full payloads), and entries go through the shared _rtLogger to both a detailed
 * and a summary real-time log. Failures are logged, recorded in the transaction log and rethrown.
 * The finally block always logs the elapsed time and calls BulkWrite last, after every other entry
 * this method adds.
 */
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using IxreNix.Logger.ConsoleLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxreNix.Common.Utils;
using IxreNix.BLL.Logger;
using IxreNix.Common.Models;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        #region SOAP methods

        /// <summary>
        /// Each call runs in a fixed order: log the request, fetch the result, build the envelope,
        /// log the response, and on the success path return it. The finally block runs after either
        /// the return or the rethrow.
        /// </summary>
        public BatchResultsRetrievalTransactionResponse BatchResultsRetrieval(BatchResultsRetrievalTransactionRequest message)
        {
            // Declared outside the try so the finally block can stop it and read the elapsed time
            // whether the body returns or throws.
            Stopwatch stopwatch = new Stopwatch();
            try
            {
                // Timing starts before any logging, so the reported time covers the log writes as
                // well as the fetch and envelope building.
                stopwatch.Start();

                // The same message goes to the detailed log here and to the summary log below. The
                // "S" tag is passed unchanged to every log call in this method.
                _rtLogger.SaveToRealTimeLog(
                message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                "S",
                ConsoleBox.InformationBox(
                    $"Processing {message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID} as batch results retrieval at {DateTime.Now}",
                    false, "Information", 100, RTConfig.Instance.DebugMode
                ));

                _rtLogger.SaveSummaryToRealTimeLog(
                    message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                    "S",
                    ConsoleBox.InformationBox(
                        $"Processing {message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID} as batch results retrieval at {DateTime.Now}",
                        false, "Information", 100, RTConfig.Instance.DebugMode
                    ));

                // Builds a REQUEST box that lists the seven incoming envelope fields as label and
                // value pairs. PayloadID is shown in yellow and the rest in cyan, so the ID stands
                // out when requests are read side by side.
                _rtLogger.SaveToRealTimeLog(
            message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
            "S",
            ConsoleBox.List(
                "REQUEST",
                new List<BoxDefinition>()
                {
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "PayloadType"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.PayloadType,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "ProcessingMode"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.ProcessingMode,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "PayloadID"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                                    Color = ConsoleColor.Yellow
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "TimeStamp"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.TimeStamp,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "SenderID"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.SenderID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "ReceiverID"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.ReceiverID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "CORERuleV"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.CORERuleVersion,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                },
                ConsoleColor.DarkGray,
                ConsoleColor.White,
                2,
                2,
                RTConfig.Instance.DebugMode
                ));

                // Framing the Response Envelope
                COREEnvelopeBatchResultsRetrievalResponse responseMessage = new COREEnvelopeBatchResultsRetrievalResponse();
                // The empty start value is always replaced by FetchResult's return value on the
                // next call.
                string payLoad = "";
                _rtLogger.SaveToRealTimeLog(
                    message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                    "S",
                    ConsoleBox.InformationBox("Fetching response.", false, "Information", 100, RTConfig.Instance.DebugMode)
                );

                // The lookup key is only the request's PayloadID. The three out values feed the
                // response: resultFileName is used only in the success log, and ErrorCode and
                // ErrorMessage are copied into the envelope and the RESPONSE box.
                payLoad = FetchResult(
                    message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                    out string resultFileName,
                    out string ErrorCode,
                    out string ErrorMessage);

                // A null or empty payload counts as a failed fetch, but this test only picks which
                // log entries are written. The response envelope is still built and returned, with
                // an empty payload and whatever error fields FetchResult set.
                if (!string.IsNullOrEmpty(payLoad))
                {
                    // The success entry names the source file so a logged retrieval can be traced
                    // to the stored result it came from.
                    _rtLogger.SaveToRealTimeLog(
                        message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                        "S",
                        ConsoleBox.SuccessBox("Fetched results Payload from " + resultFileName, false, "Success", 100, RTConfig.Instance.DebugMode)
                    );

                    _rtLogger.SaveSummaryToRealTimeLog(
                        message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                        "S",
                        ConsoleBox.SuccessBox("Fetched results Payload from " + resultFileName, false, "Success", 100, RTConfig.Instance.DebugMode)
                    );
                }
                else
                {
                    // The failure entry has no file name or error code; those appear later in the
                    // RESPONSE box as ErrorCode and ErrorMessage.
                    _rtLogger.SaveToRealTimeLog(
                        message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                        "S",
                        ConsoleBox.ErrorBox("Fetch results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode)
                    );

                    _rtLogger.SaveSummaryToRealTimeLog(
                        message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                        "S",
                        ConsoleBox.ErrorBox("Fetch results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode)
                    );
                }

                // Maps the request's PayloadType to the response's with exact, case-sensitive
                // string matches. Four request types get a distinct response type,
                // "X12_278_Request_005010X215E1" and "X12_278_005010X216E1_2" are echoed
                // unchanged, and anything else becomes "Unknown". For example,
                // "X12_005010_Request_Batch_Results_277" yields "X12_277_Response_005010X212". No
                // case throws, so an unrecognised type still gets a response.
                switch(message.COREEnvelopeBatchResultsRetrievalRequest.PayloadType)
                {
                    case "X12_005010_Request_Batch_Results_271":
                        responseMessage.PayloadType = "X12_271_Response_005010X279A1";
                        break;
                    case "X12_005010_Request_Batch_Results_277":
                        responseMessage.PayloadType = "X12_277_Response_005010X212";
                        break;
                    case "X12_278_Request_Batch_Results_005010X217E1":
                        responseMessage.PayloadType = "X12_278_Response_005010X217E1";
                        break;
                    case "X12_278_Request_005010X215E1":
                        responseMessage.PayloadType = "X12_278_Request_005010X215E1";
                        break;
                    case "X12_278_005010X216E1_2":
                        responseMessage.PayloadType = "X12_278_005010X216E1_2";
                        break;
                    case "X12_835_Request_005010X221A1":
		                responseMessage.PayloadType = "X12_835_Response_005010X221A1";
		                break;
                    default:
                        responseMessage.PayloadType = "Unknown";
                        break;
                }

                // The response mode is fixed at "Batch", whatever ProcessingMode the request
                // carried.
                responseMessage.ProcessingMode = "Batch";
                // The request's PayloadID is echoed back so the caller can match this response to
                // its request.
                responseMessage.PayloadID = message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID;
                // The length in bytes of the UTF-8 Payload below. For example, "é" is one
                // character but 2 bytes.
                responseMessage.PayloadLength = System.Text.Encoding.UTF8.GetByteCount(payLoad);
                // The "s" format gives a sortable local time in yyyy-MM-ddTHH:mm:ss form, with no
                // fraction or offset.
                responseMessage.TimeStamp = System.DateTime.Now.ToString("s");
                responseMessage.SenderID = RTConfig.Instance.SenderID;
                // Sender and receiver swap roles: this server's configured SenderID becomes the
                // sender, and the requester's SenderID becomes the receiver.
                responseMessage.ReceiverID = message.COREEnvelopeBatchResultsRetrievalRequest.SenderID;
                // The rule version is a fixed literal; the RESPONSE box repeats the same literal,
                // so the two must be kept equal by hand.
                responseMessage.CORERuleVersion = "2.2.0";
                // The checksum is computed from the payload string by GetHashString. The same call
                // is made again for the RESPONSE box, so both show the value for the same input.
                responseMessage.CheckSum = GetHashString(payLoad);
                // Encoded with UTF-8, like the byte count above, so PayloadLength always equals
                // the length of this byte array.
                responseMessage.Payload = System.Text.Encoding.UTF8.GetBytes(payLoad);
                responseMessage.ErrorCode = ErrorCode;
                responseMessage.ErrorMessage = ErrorMessage;

                // The preview is chosen in three steps. A null, empty or whitespace-only payload
                // gets a fixed notice. A payload under 48 characters is shown whole. A longer one
                // is shown in full later when ShowPayLoad is on, or otherwise cut to its first 48
                // non-whitespace characters plus "...".
                string payloadPreview;

                if (string.IsNullOrWhiteSpace(payLoad))
                {
                    payloadPreview = "There is no payload.";
                }
                else
                if (payLoad.Length < 48)
                {
                    payloadPreview = payLoad;
                }
                else
                {
                    // The text "See payload below..." is also a marker that the check after the
                    // RESPONSE box compares against. If this wording changes, that comparison must
                    // change with it, or the full payload will not be logged.
                    payloadPreview = RTConfig.Instance.ShowPayLoad
                        ? "See payload below..."
                        : new string(payLoad.RemoveWhitespace().Take(48).ToArray()) + "...";
                }
                _rtLogger.SaveToRealTimeLog(
                message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                "S",
                ConsoleBox.List(
                    "RESPONSE",
                    new List<BoxDefinition>()
                    {
                            new BoxDefinition()
                            {
                                // The RESPONSE box mostly repeats the envelope fields, but
                                // TimeStamp is DateTime.Now.ToString() taken at logging time. It
                                // can differ from the envelope's "s" timestamp in both format and
                                // value. ErrorCode is shown as "Success" when empty. It and
                                // ErrorMessage are green when ErrorCode is empty or equals
                                // "SUCCESS" ignoring case, and red otherwise.
                                Word = new BoxItem()
                                {
                                    Text = "ProcessingMode"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = "Batch",
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "PayloadID"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                                    Color = ConsoleColor.Yellow
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "PayloadLength"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = responseMessage.PayloadLength.ToString(),
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "TimeStamp"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = DateTime.Now.ToString(),
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "SenderID"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = RTConfig.Instance.SenderID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "ReceiverID"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = message.COREEnvelopeBatchResultsRetrievalRequest.SenderID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "CORERuleV"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = "2.2.0",
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "CheckSum"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = GetHashString(payLoad),
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "ErrorCode"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode,
                                    Color = string.IsNullOrEmpty(ErrorCode) || ErrorCode.ToUpper() == "SUCCESS" ? ConsoleColor.Green : ConsoleColor.Red
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "ErrorMessage"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = ErrorMessage,
                                    Color = string.IsNullOrEmpty(ErrorCode) || ErrorCode.ToUpper() == "SUCCESS" ? ConsoleColor.Green : ConsoleColor.Red
                                }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem()
                                {
                                    Text = "Payload"
                                },
                                Definition = new BoxItem()
                                {
                                    Text = payloadPreview,
                                    Color = ConsoleColor.Yellow
                                }
                            },

                    },
                    ConsoleColor.DarkGray,
                    ConsoleColor.White,
                    2,
                    2,
                    RTConfig.Instance.DebugMode
                ));

                // True only when ShowPayLoad is on and the payload has at least 48 characters. The
                // whole payload is then written as its own box, sized by largestWindowWidth
                // instead of the fixed 100 used elsewhere.
                if (payloadPreview == "See payload below...")
                {
                    // WE NEED TO SAVE PAYLOAD TO REALTIME LOG
                    _rtLogger.SaveToRealTimeLog(
                        message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                        "S",
                        ConsoleBox.WarningBox(payLoad, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode)
                    );
                }

                // Reaching this return still runs the finally block, so the timing entries and
                // BulkWrite come after the response is built but before the method exits.
                return new BatchResultsRetrievalTransactionResponse(responseMessage);
            }
            catch (Exception e)
            {
                // A failure at any step after the try opens ends here: both logs record the
                // exception message, then the transaction log and the general logger are written,
                // in that order.
                _rtLogger.SaveToRealTimeLog(
             message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
             "S",
             ConsoleBox.ErrorBox($"Batch results retrieval returned error message: {e.Message}", false, "Error", 100, RTConfig.Instance.DebugMode));

                _rtLogger.SaveSummaryToRealTimeLog(
                     message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                     "S",
                     ConsoleBox.ErrorBox($"Batch results retrieval returned error message: {e.Message}", false, "Error", 100, RTConfig.Instance.DebugMode));

                #region Transaction Log

                // Records a server-side failure with empty or null values for fields this path has
                // no data for. Only the PayloadID, _TradingPartnerID, the 1, "SERVER" and the
                // exception message carry information.
                SaveToTransLog(
                    string.Empty,
                    message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                    _TradingPartnerID,
                    "", "", null, null, "", "", null, null, null, null, null, null,
                    1, "SERVER", e.Message);
                #endregion

                _logger.Error(e);
                // CPU and memory figures are logged next to the error so the failure can be judged
                // against machine load at that moment.
                _logger.Info($"CurrentCpuUsage: {getCurrentCpuUsage()}, AvailableRAM: {getAvailableRAM()}");
                // A bare throw rethrows the caught exception with its original stack trace, so the
                // caller sees the real failure. The finally block still runs first.
                throw;
            }
            finally
            {
                // The elapsed time is read here so it is logged on both the success and the
                // failure path.
                stopwatch.Stop();
                var totalProcessTime = stopwatch.Elapsed.TotalSeconds;

                // This entry reads "Response sent" even when the body threw and no response was
                // returned, so the matching error entries above must be checked to tell the two
                // apart.
                _rtLogger.SaveToRealTimeLog(
                    message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                    "S",
                    ConsoleBox.SuccessBox($"{System.DateTime.Now.ToString("hh:mm:ss tt")}: Response sent and Time taken {totalProcessTime} seconds", false, "Success", 100, RTConfig.Instance.DebugMode));

                _rtLogger.SaveSummaryToRealTimeLog(
                         message.COREEnvelopeBatchResultsRetrievalRequest.PayloadID,
                         "S",
                         ConsoleBox.InformationBox($"Response Fetched at {DateTime.Now} and Time taken {totalProcessTime} seconds", false, "Information", 100, RTConfig.Instance.DebugMode));

                // BulkWrite is the last call, after every log entry this method adds, including
                // the timing entries just above.
                _rtLogger.BulkWrite();
            }
        }

        #endregion
    }
}
