/*
 * Accepts a CORE batch submission envelope, logs it, stores its payload as a file and starts an
 * external program chosen by payload type to process that file. It then answers at once with a
 * receipt confirmation. GenericBatchSubmission drives the flow: it gets a file path from
 * WritePayloadToInbox, picks the program path from RTConfig.Instance, and passes the path,
 * PayloadID and DebugMode flag to CallIxreNixBatch, which starts the child and returns without
 * waiting. CallIxreNixRealTime builds the same comma-joined command line but waits up to the
 * configured timeout and reports an exit code. Realtime log entries are keyed by PayloadID, and
 * _rtLogger.BulkWrite is called whenever GenericBatchSubmission leaves, by any path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using IxreNix.BLL.Logger;
using IxreNix.Common.Models;
using IxreNix.Common.Utils;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using IxreNix.Logger.ConsoleLog;
using NLog;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        /// <summary>
        /// Handles one batch submission only as far as handing the payload file to a child program;
        /// the reply never waits for that program. It returns an EmptyPayload error envelope when
        /// no inbox file path comes back. Otherwise it returns an X12_BatchReceiptConfirmation,
        /// even for an unknown payload type. Any exception is written to the transaction log and
        /// rethrown.
        /// </summary>
        public BatchSubmitTransactionResponse GenericBatchSubmission(BatchSubmitTransactionRequest message)
        {
            try
            {
                // Records the start of the request in the transaction log, passing PayloadID as
                // both of the first two arguments. The catch block below writes a second entry for
                // the same ID with status 1 and the exception text.
                SaveToTransLog(message.COREEnvelopeBatchSubmission.PayloadID, message.COREEnvelopeBatchSubmission.PayloadID,
                    "", "", "", null, null, "", "", null, null, null, null, null, null, null, null, null);

                // This preview is shown in the REQUEST box. A null payload is decoded as an empty
                // byte array, so it takes the first branch instead of throwing.
                string payloadPreview;
                // An empty or whitespace-only payload reads "There is no payload.", and one under
                // 48 decoded characters is shown whole. A longer payload becomes the marker "See
                // payload below..." when ShowPayLoad is on, or else its first 48 characters after
                // RemoveWhitespace plus "...". Example: a 100-character payload with ShowPayLoad
                // off gives 48 characters and an ellipsis. The length test counts whitespace, but
                // Take counts only what is left after RemoveWhitespace.
                if(string.IsNullOrWhiteSpace(Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[0])))
                    payloadPreview = "There is no payload.";
                else if(Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[0]).Length < 48)
                    payloadPreview = Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[0]);
                else
                    payloadPreview = RTConfig.Instance.ShowPayLoad
                                         ? "See payload below..."
                                         : new string(Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[0]).RemoveWhitespace().Take(48).ToArray()) + "...";

                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                    ConsoleBox.InformationBox("Processing " +
                                              message.COREEnvelopeBatchSubmission.PayloadID + " in Batch Mode.",
                        false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

                // Echoes the incoming envelope fields as a two-column REQUEST box. PayloadID and
                // the payload preview are yellow and the other values are cyan.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                    ConsoleBox.List("REQUEST", new List<BoxDefinition> {
                            new BoxDefinition
                            {
                                Word = new BoxItem { Text = "PayloadType" },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.PayloadType,
                                    Color = ConsoleColor.Cyan,
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem { Text = "ProcessingMode" },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.ProcessingMode,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "PayloadID"
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.PayloadID,
                                    Color = ConsoleColor.Yellow
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "PayloadLength"
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.PayloadLength.ToString(),
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "SenderID"
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.SenderID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "ReceiverID"
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.ReceiverID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "CORERuleV"
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.CORERuleVersion,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition
                            {
                                Word = new BoxItem
                                {
                                    Text = "Payload"
                                },
                                Definition = new BoxItem
                                {
                                    Text = payloadPreview,
                                    Color = ConsoleColor.Yellow
                                }
                            }
                        }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, debugMode: RTConfig.Instance.DebugMode));
                
                // Only the ShowPayLoad branch above sets this marker. In that case the full
                // decoded payload is written to a warning box sized by largestWindowWidth, in
                // place of a truncated preview.
                if(payloadPreview == "See payload below...")
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                        ConsoleBox.WarningBox(Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[0]),
                            false,
                            "Warning",
                            largestWindowWidth, debugMode: RTConfig.Instance.DebugMode));

                // One response object serves both the error envelope and the receipt confirmation;
                // its fields are filled in only on the path taken.
                var response = new COREEnvelopeBatchSubmissionResponse();

                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                        ConsoleBox.InformationBox("Processing " +
                                                  message.COREEnvelopeBatchSubmission.PayloadID + " as batch submission.",
                            false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

                // Nothing in this method changes these two from empty, so the confirmation carries
                // blank error fields and the RESPONSE box shows "Success" in green.
                string errorCode = "";
                string errorMessage = "";

                //Write to inbound folder
                WritePayloadToInbox(message.COREEnvelopeBatchSubmission.SenderID, message.COREEnvelopeBatchSubmission.PayloadID, message.COREEnvelopeBatchSubmission.TimeStamp,
                    Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[0]), out var filePath);

                // A blank path from WritePayloadToInbox is answered as an empty payload. No child
                // is started, and the finally block still runs BulkWrite.
                if(string.IsNullOrWhiteSpace(filePath))
                {
                    // In this error envelope, ReceiverID is the submitter's SenderID and SenderID
                    // is this server's configured ID, the same swap the confirmation uses.
                    response.PayloadType = "COREEnvelopeError";
                    response.ProcessingMode = "Batch";
                    response.PayloadID = message.COREEnvelopeBatchSubmission.PayloadID;
                    // Format "s" gives a sortable local time of the form yyyy-MM-ddTHH:mm:ss, with
                    // no zone offset.
                    response.TimeStamp = DateTime.Now.ToString("s");
                    response.SenderID = RTConfig.Instance.SenderID;
                    response.ReceiverID = message.COREEnvelopeBatchSubmission.SenderID;
                    response.CORERuleVersion = "2.2.0";
                    response.ErrorCode = "EmptyPayload";
                    response.ErrorMessage = "Request can't process because payload is empty.";

                    return new BatchSubmitTransactionResponse(response);
                }

                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                        ConsoleBox.InformationBox("File written to: " + filePath,
                            false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));
                
                //call main app
                //args[1] File Path
                //args[2] Payload ID
                //args[3] Debug Mode
                var payloadType = message.COREEnvelopeBatchSubmission.PayloadType;
                
                // Dispatch uses an exact, case-sensitive match on PayloadType. Each known type
                // picks a program path from RTConfig.Instance and starts it on the inbox file
                // without waiting for it.
                switch(payloadType)
                {
                    case "X12_270_Request_005010X279A1":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                                ConsoleBox.InformationBox("X12_270_Request_005010X279A1, calling Eligibility Responder",
                                    false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

                        CallIxreNixBatch(RTConfig.Instance.EligibilityResponder, filePath, message.COREEnvelopeBatchSubmission.PayloadID);
                        break;
                    case "X12_276_Request_005010X212":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                                ConsoleBox.InformationBox("X12_276_Request_005010X212, calling Claim Status Responder",
                                    false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

                        CallIxreNixBatch(RTConfig.Instance.ClaimStatusResponder, filePath, message.COREEnvelopeBatchSubmission.PayloadID);
                        break;
                    // All three 278 payload types start the same Authorizer program; only the log
                    // text differs.
                    case "X12_278_Request_005010X217E1":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                                ConsoleBox.InformationBox("X12_278_Request_005010X217E1, calling Authorizer",
                                    false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));
                        
                        CallIxreNixBatch(RTConfig.Instance.Authorizer, filePath, message.COREEnvelopeBatchSubmission.PayloadID);
                        break;
                    case "X12_278_Request_005010X215E1":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                                ConsoleBox.InformationBox("X12_278_Request_005010X215E1, calling Authorizer",
                                    false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

                        CallIxreNixBatch(RTConfig.Instance.Authorizer, filePath, message.COREEnvelopeBatchSubmission.PayloadID);
                        break;
                    case "X12_278_005010X216E1_2":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                                ConsoleBox.InformationBox("X12_278_005010X216E1_2, calling Authorizer",
                                    false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

                        CallIxreNixBatch(RTConfig.Instance.Authorizer, filePath, message.COREEnvelopeBatchSubmission.PayloadID);
                        break;
                    case "X12_835_Request_005010X221A1":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                                ConsoleBox.InformationBox("X12_835_Request_005010X221A1, calling Claim Payment Master",
                                    false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

                        // Only the Claim Payment Master path is checked for blank before starting.
                        // When it is blank, an error is logged, nothing is started and the
                        // confirmation below is still returned. For the other types, a blank path
                        // surfaces as a start failure that is logged inside CallIxreNixBatch.
                        if(string.IsNullOrWhiteSpace(RTConfig.Instance.ClaimPaymentMaster))
                        {
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                                    ConsoleBox.ErrorBox("Claim Payment Master application address not found.",
                                        false, "Error", 100, debugMode: RTConfig.Instance.DebugMode));
                        }
                        else
                            CallIxreNixBatch(RTConfig.Instance.ClaimPaymentMaster, filePath, message.COREEnvelopeBatchSubmission.PayloadID);
                        break;
                    // An unrecognized type starts nothing and is logged only as information; the
                    // code then goes on to the receipt confirmation.
                    default:
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                                ConsoleBox.InformationBox(message.COREEnvelopeBatchSubmission.PayloadType + ", unknown PayLoadType",
                                    false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));
                        break;
                }

                // The confirmation says the payload was received and handed off. The bool from
                // CallIxreNixBatch is not part of it, so a failed start still yields this
                // payload type.
                response.PayloadType = "X12_BatchReceiptConfirmation";
                response.ProcessingMode = "Batch";
                response.PayloadID = message.COREEnvelopeBatchSubmission.PayloadID;
                // The RESPONSE box below reads DateTime.Now separately, in the current culture's
                // default format, so its TimeStamp may not match this value exactly.
                response.TimeStamp = DateTime.Now.ToString("s");
                response.SenderID = RTConfig.Instance.SenderID;
                response.ReceiverID = message.COREEnvelopeBatchSubmission.SenderID;
                // CORERuleVersion is fixed at "2.2.0" in both responses, whatever version the
                // request carried.
                response.CORERuleVersion = "2.2.0";
                response.ErrorCode = errorCode;
                response.ErrorMessage = errorMessage;

                // The RESPONSE box uses literals for PayloadType, ProcessingMode and CORERuleV
                // rather than reading the response, so any change to those values above must be
                // repeated here to keep the log accurate. ErrorCode shows "Success" when empty.
                // Both error rows turn red only when the code is non-empty and differs from
                // "SUCCESS" in any letter case.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                    ConsoleBox.List("RESPONSE", new List<BoxDefinition>
                        {
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "PayloadType"
                                },
                                Definition = new BoxItem
                                {
                                    Text = "X12_BatchReceiptConfirmation",
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "ProcessingMode"
                                },
                                Definition = new BoxItem
                                {
                                    Text = "Batch",
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "PayloadID"
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.PayloadID,
                                    Color = ConsoleColor.Yellow
                                }
                            },
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "TimeStamp"
                                },
                                Definition = new BoxItem() {
                                    Text = DateTime.Now.ToString(),
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "SenderID"
                                },
                                Definition = new BoxItem
                                {
                                    Text = RTConfig.Instance.SenderID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "ReceiverID"
                                },
                                Definition = new BoxItem
                                {
                                    Text = message.COREEnvelopeBatchSubmission.SenderID,
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "CORERuleV"
                                },
                                Definition = new BoxItem
                                {
                                    Text = "2.2.0",
                                    Color = ConsoleColor.Cyan
                                }
                            },
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "ErrorCode"
                                },
                                Definition = new BoxItem
                                {
                                    Text = string.IsNullOrEmpty(errorCode) ? "Success" : errorCode,
                                    Color = string.IsNullOrEmpty(errorCode) || errorCode.ToUpper() == "SUCCESS" ? ConsoleColor.Green : ConsoleColor.Red
                                }
                            },
                            new BoxDefinition {
                                Word = new BoxItem
                                {
                                    Text = "ErrorMessage"
                                },
                                Definition = new BoxItem
                                {
                                    Text = errorMessage,
                                    Color = string.IsNullOrEmpty(errorCode) || errorCode.ToUpper() == "SUCCESS" ? ConsoleColor.Green : ConsoleColor.Red
                                }
                            }
                        }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, debugMode: RTConfig.Instance.DebugMode));

                // hh with tt gives a 12-hour clock with an AM/PM marker, for example 03:05:09 PM.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S",
                    ConsoleBox.SuccessBox(DateTime.Now.ToString("hh:mm:ss tt") + ": Response sent.",
                        false, "Success", 100, debugMode: RTConfig.Instance.DebugMode));

                return new BatchSubmitTransactionResponse(response);
            }
            catch(Exception ex)
            {
                // This error entry uses status 1, source "SERVER" and the text from
                // LogUtil.MessageFromException. It passes the _TradingPartnerID field where the
                // opening entry passed a blank.
                SaveToTransLog(message.COREEnvelopeBatchSubmission.PayloadID, message.COREEnvelopeBatchSubmission.PayloadID,
                    _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, 1, "SERVER", LogUtil.MessageFromException(ex));

                _logger.Error(ex);
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                // A bare throw rethrows with the original stack, so the service layer sees the
                // failure instead of a response.
                throw;
            }
            finally
            {
                // Runs after a return or a throw alike, so BulkWrite is reached on the success,
                // empty-payload and error paths.
                _rtLogger.BulkWrite();
            }
        }

        /// <summary>
        /// Computes SHA-1 over the UTF-8 bytes of input, which gives 20 bytes; the algorithm
        /// instance is disposed after this single use.
        /// </summary>
        static byte[] GetHash(string input)
        {
            using(var algorithm = System.Security.Cryptography.SHA1.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// Turns the SHA-1 digest into uppercase hex, two characters per byte, so the result is
        /// always 40 characters long.
        /// </summary>
        static string GetHashString(string input)
        {
            var sb = new StringBuilder();
            foreach(byte b in GetHash(input))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        /// <summary>
        /// Wraps one value in double quotes for the child's command line. Embedded quotes are
        /// stripped, not escaped, and trailing backslashes are doubled so the closing quote is not
        /// read as escaped under Windows argument parsing. Example: ab\ has one trailing backslash
        /// and becomes "ab\\". A null value becomes an empty pair of quotes.
        /// </summary>
        private static string QuoteArgumentPart(string value)
        {
            value = (value ?? "").Replace("\"", "");
            // Counts trailing backslashes as the original length minus the length after trimming
            // them. Example: a\\ has 3 characters, trims to a with 1, and gives 2.
            var trailingBackslashes = value.Length - value.TrimEnd('\\').Length;

            return "\"" + value + new string('\\', trailingBackslashes) + "\"";
        }

        /// <summary>
        /// Runs the program on the file and, unlike CallIxreNixBatch, waits for it. exitCode holds
        /// the child's exit code when it finishes within ProcessWaitTimeout seconds, and 1 on a
        /// timeout. Exceptions other than InvalidOperationException, such as a failed start, leave
        /// the method after the finally block runs.
        /// </summary>
        private void CallIxreNixRealTime(string programPath, string filePath, string payloadID, out int exitCode)
        {
            // Redirecting the standard streams requires UseShellExecute to be false.
            // CreateNoWindow and the hidden window style keep the child off the desktop.
            var start = new ProcessStartInfo(programPath)
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    ErrorDialog = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                }; //hide window

            // The path is quoted as is, without QuoteArgumentPart, so spaces in it stay inside one
            // token.
            filePath = "\"" + filePath + "\"";

            var arguments = "";

            // The child gets one comma-joined string, such as
            // soap,"C:\in\file.txt","ID1",DebugMode:False. With no unquoted spaces, Windows
            // parsing treats it as a single argument whose parts are separated by the commas.
            arguments = "soap," + filePath + "," + QuoteArgumentPart(payloadID) + "," +
                          string.Format("DebugMode:{0}", RTConfig.Instance.DebugMode);

            start.Arguments = arguments;

            // Logs the exact argument string, including the inbox file path.
            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("Call arguments: " + arguments, false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

            Process process = null;
            // Preset to 1 so the out parameter holds the failure value unless ExitCode is read
            // successfully.
            exitCode = 1;

            try
            {
                process = Process.Start(start);
                // The responder's output and error are read and dropped, so it never blocks on a
                // full pipe.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // Converts the configured seconds to milliseconds for WaitForExit; for example, 30
                // gives 30000. A value of 0 checks once without waiting.
                int processWaitTimeout = RTConfig.Instance.ProcessWaitTimeout * 1000;

                // The bool result is ignored; whether the child finished is decided by the
                // ExitCode read that follows.
                process.WaitForExit(processWaitTimeout);
                // Reading ExitCode from a process that has not exited throws
                // InvalidOperationException. That exception is what the catch below reports as a
                // timeout, after stopping the responder.
                exitCode = process.ExitCode;
            }
            catch(InvalidOperationException)
            {
                exitCode = 1;
                // Kill stops the started process itself. process is non-null here unless
                // Process.Start itself threw the InvalidOperationException.
                process?.Kill();
                // A timeout is reported three ways: in the detailed realtime log, in the summary
                // log, and as a transaction-log entry with status 1 and "Time out".
                _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox(string.Format("Responder timed out after {0} seconds", RTConfig.Instance.ProcessWaitTimeout), false, "Error", 100, debugMode: RTConfig.Instance.DebugMode));
                _rtLogger.SaveSummaryToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox(
                    $"Responder timed out {RTConfig.Instance.ProcessWaitTimeout} seconds", false, "Error", 100, debugMode: RTConfig.Instance.DebugMode));

                SaveToTransLog(payloadID, payloadID, "", "", "", null, null, "", "", null, null, null, null, null, null, 1, "Time out",
                    string.Format("Responder timed out after {0} seconds", RTConfig.Instance.ProcessWaitTimeout));
            }
            finally
            {
                // process is null when Process.Start threw before assignment. Disposing releases
                // the handle; a responder that timed out was stopped above.
                if(process != null)
                {
                    process.Dispose();
                    _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("The process was disposed", false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));
                }
            }
        }

        /// <summary>
        /// Starts the program on the file and returns without waiting. It returns true once the
        /// child has started. It returns false when starting throws, after logging the exception
        /// along with CPU and available RAM figures.
        /// </summary>
        private bool CallIxreNixBatch(string programPath, string filePath, string payloadID)
        {
            var start = new ProcessStartInfo(programPath)
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    ErrorDialog = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                }; //hide window

            filePath = "\"" + filePath + "\"";

            var arguments = "";

            // Uses the same argument layout as CallIxreNixRealTime, so the child receives the same
            // soap, path, ID and DebugMode string in batch mode.
            arguments = "soap," + filePath + "," + QuoteArgumentPart(payloadID) + "," +
                          string.Format("DebugMode:{0}", RTConfig.Instance.DebugMode);

            start.Arguments = arguments;

            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("Call arguments: " + arguments, false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

            try
            {
                // The child keeps running independently of this request. Its output and error
                // are read and dropped, so it never blocks on a full pipe, and its Process object
                // is released when it exits.
                var process = Process.Start(start);
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Exited is raised only when EnableRaisingEvents is true, so without this line the
                // handler below would never run.
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) => process.Dispose();

                return true;
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                // Start failures appear in the realtime log only as an information box with the
                // message; _logger gets the full exception.
                _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("Error Start Process: " + ex.Message, false, "Information", 100, debugMode: RTConfig.Instance.DebugMode));

                return false;
            }
        }
    }
}
