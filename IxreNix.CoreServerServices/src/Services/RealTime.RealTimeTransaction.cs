/*
 * Handles one real-time request on the partial RealTime class, turning a
 * COREEnvelopeRealTimeRequest into a COREEnvelopeRealTimeResponse. It logs receipt, builds a log
 * copy of the raw envelope with password and payload text masked, then returns an error envelope
 * early if service mode is on or the sender does not match the authenticated trading partner.
 * Otherwise the payload goes to an inbox file through WritePayloadToInbox, ExecuteRealTimeResponse
 * runs on that file, and FetchResult supplies the reply payload when execution reports success or
 * no code. Entries go to _rtLogger under the request's PayloadID, and BulkWrite is called last, in
 * the finally block, on every path.
 */
using IxreNix.BLL.Logger;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Policy;
using System.ServiceModel;
using System.ServiceModel.Web;
using IxreNix.Logger.ConsoleLog;
using NLog;
using System.Xml.Linq;
using System.Linq;
using IxreNix.Common.Models;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.Common.Utils;

namespace IxreNix.CoreServerServices.Services
{

    public partial class RealTime : ISOAP, IMTOM, IMIME
    {

        /// <summary>
        /// Every return wraps the same kind of envelope: ProcessingMode, PayloadID and
        /// CORERuleVersion are copied from the request, and the configured SenderID is sent back as
        /// sender. The request envelope is read without a null check, so a null message or envelope
        /// throws at the first log call.
        /// </summary>
        public RealTimeTransactionResponse RealTimeTransaction(RealTimeTransactionRequest message)
        {
            // The stopwatch is created outside the try so the finally block can stop it and report
            // elapsed time even when the exception is rethrown.
            var sw = new Stopwatch();
            // The same variable holds the request preview first and is reassigned later for the
            // response box.
            string payloadPreview;
            string requestMessage;
            try
            {
                // Timing starts before any logging, so the reported time covers masking, the inbox
                // write, execution and fetching.
                sw.Start();

                // The first transaction-log row uses PayloadID in both of its first two positions
                // and is stamped with the current date and time of day. Later rows put a
                // partner-prefixed file name first instead.
                SaveToTransLog(message.COREEnvelopeRealTimeRequest.PayloadID,
                    message.COREEnvelopeRealTimeRequest.PayloadID,
                    "",
                    "",
                    "",
                    DateTime.Now,
                    DateTime.Now.TimeOfDay,
                    "",
                    "",
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null);

                // The detail entry and the summary entry are both filed under PayloadID with the
                // "S" marker used by every log call in this method.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID,
                    "S",
                    ConsoleBox.InformationBox($"Processing {message.COREEnvelopeRealTimeRequest.PayloadID} in RealTime.", false, "Information", 100, RTConfig.Instance.DebugMode));

                // Only the summary line names the payload type and the trading partner name.
                _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S",
                    ConsoleBox.InformationBox($"Real-time message of {message.COREEnvelopeRealTimeRequest.PayloadType} with payloadID {message.COREEnvelopeRealTimeRequest.PayloadID} from {_TradingPartnerName} received at {DateTime.Now}", false, "Information", 100, RTConfig.Instance.DebugMode));

                //process the payload

                if (string.IsNullOrWhiteSpace(message.COREEnvelopeRealTimeRequest.Payload))
                {
                    // Null, empty and whitespace-only payloads all show this fixed text instead of
                    // an empty field.
                    payloadPreview = "There is no payload.";
                }
                else if (message.COREEnvelopeRealTimeRequest.Payload.Length < 48)
                {
                    // Payloads under 48 characters are shown as they are, whitespace included, and
                    // are never replaced by the ShowPayLoad marker.
                    payloadPreview = message.COREEnvelopeRealTimeRequest.Payload;
                }
                else
                {
                    // Payloads of 48 characters or more are shortened for the box. Whitespace is
                    // removed before the cut, and at most 48 characters are kept: a 60-character
                    // payload holding 20 spaces shows its 40 others. When ShowPayLoad is on, the
                    // marker text is set instead, and the full payload is logged afterwards.
                    payloadPreview = RTConfig.Instance.ShowPayLoad
                        ? "See payload below..."
                        : new string(message.COREEnvelopeRealTimeRequest.Payload.RemoveWhitespace().Take(48).ToArray()) + "...";
                }

                // The null-conditional chain yields null when there is no current operation or
                // request context. XDocument.Parse then throws on null, which lands in the catch
                // block, is logged and rethrown.
                var asString = OperationContext.Current?.RequestContext?.RequestMessage?.ToString();
                var xml = XDocument.Parse(asString);

                // XName.ToString includes a namespace in braces, so the Contains test matches on
                // the namespace text as well as the local name. Only the first matching element is
                // masked; any later one keeps its value in the logged copy.
                if (xml.Root.Descendants().FirstOrDefault(n => n.Name.ToString().Contains("Password")) != null)
                    xml.Root.Descendants().FirstOrDefault(n => n.Name.ToString().Contains("Password")).Value = "***RETRACTED***";
                // Comparing an XName with the string "Payload" matches only an element with that
                // local name and no namespace. This is stricter than the Password test, which
                // accepts any name containing the text.
                if (xml.Root.Descendants().FirstOrDefault(n => n.Name == "Payload") != null)
                    xml.Root.Descendants().FirstOrDefault(n => n.Name == "Payload").Value = "***PAYLOAD***";

                // The masked text comes from a document parsed from a string, so the edits change
                // only what is logged, never the message being processed.
                requestMessage = xml.ToString();

                // Rows of the request box show the envelope fields, the preview chosen above and
                // the masked raw envelope.
                var asBoxDef = ConsoleBox.List(
                    "REQUEST",
                    new List<BoxDefinition>() {
                        new BoxDefinition(){ Word = new BoxItem(){Text = "PayloadType"}, Definition = new BoxItem(){ Text = message.COREEnvelopeRealTimeRequest.PayloadType, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ProcessingMode"}, Definition = new BoxItem(){ Text = message.COREEnvelopeRealTimeRequest.ProcessingMode, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "PayloadID"}, Definition = new BoxItem(){ Text = message.COREEnvelopeRealTimeRequest.PayloadID, Color = ConsoleColor.Yellow } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "TimeStamp"}, Definition = new BoxItem(){ Text = message.COREEnvelopeRealTimeRequest.TimeStamp, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "SenderID"}, Definition = new BoxItem(){ Text = message.COREEnvelopeRealTimeRequest.SenderID, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ReceiverID"}, Definition = new BoxItem(){ Text = message.COREEnvelopeRealTimeRequest.ReceiverID, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "CORERuleVersion"}, Definition = new BoxItem(){ Text = message.COREEnvelopeRealTimeRequest.CORERuleVersion, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "Payload"}, Definition = new BoxItem(){ Text = payloadPreview, Color = ConsoleColor.Yellow } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "Raw Envelop"}, Definition = new BoxItem(){ Text = requestMessage, Color = ConsoleColor.Red } }
                    }
                    , ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode);

                // The box is logged before the full payload so the marker row points to the entry
                // that follows it.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", asBoxDef);
                // The test compares the preview text with the marker, so it holds after the
                // ShowPayLoad branch. It would also hold for a short payload whose whole text is
                // exactly the 20-character marker.
                if (payloadPreview == "See payload below...")
                {
                    // The full payload box is sized by largestWindowWidth rather than the width
                    // 100 used by the other boxes.
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.WarningBox(message.COREEnvelopeRealTimeRequest.Payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                }

                // One response object is filled differently on each exit path below.
                var response = new COREEnvelopeRealTimeResponse();
            
                // Service mode is checked before the sender check and before the payload is
                // written, so while it is on no inbox file is created and nothing is executed.
                // Trim is called on ServiceModeServiceMessage, so that setting must not be null.
                if (RTConfig.Instance.ServiceModeStatus)
                {
                    response.PayloadType = "COREEnvelopeError";
                    response.ProcessingMode = message.COREEnvelopeRealTimeRequest.ProcessingMode;
                    response.PayloadID = message.COREEnvelopeRealTimeRequest.PayloadID;
                    // The "s" format gives local time as year-month-day, a T, then hours, minutes
                    // and seconds, with no offset.
                    response.TimeStamp = DateTime.Now.ToString("s");
                    response.SenderID = RTConfig.Instance.SenderID;
                    // Sender and receiver are swapped: the caller's SenderID becomes the receiver
                    // of the reply.
                    response.ReceiverID = message.COREEnvelopeRealTimeRequest.SenderID;
                    response.CORERuleVersion = message.COREEnvelopeRealTimeRequest.CORERuleVersion;
                    response.ErrorCode = "503";
                    response.ErrorMessage = "Service intentionally disabled: " + RTConfig.Instance.ServiceModeServiceMessage.Trim() + " " + RTConfig.Instance.ServiceModeBackInServiceDate;

                    var serviceModeResponse = new RealTimeTransactionResponse(response);

                    // This box has no PayloadType row. Its ErrorCode and ErrorMessage rows are
                    // green only for the exact text "Success", so "503" shows red.
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", 
                        ConsoleBox.List(
                            "RESPONSE", 
                            new List<BoxDefinition>() {
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ProcessingMode"}, Definition = new BoxItem(){ Text = response.ProcessingMode, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "PayloadID"}, Definition = new BoxItem(){ Text = response.PayloadID, Color = ConsoleColor.Yellow } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "TimeStamp"}, Definition = new BoxItem(){ Text = response.TimeStamp, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "SenderID"}, Definition = new BoxItem(){ Text = response.SenderID, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ReceiverID"}, Definition = new BoxItem(){ Text = response.ReceiverID, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "CORERuleVersion"}, Definition = new BoxItem(){ Text = response.CORERuleVersion, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ErrorCode"}, Definition = new BoxItem(){ Text = response.ErrorCode, Color = response.ErrorCode == "Success" ? ConsoleColor.Green : ConsoleColor.Red } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ErrorMessage"}, Definition = new BoxItem(){ Text = response.ErrorMessage, Color = response.ErrorCode == "Success" ? ConsoleColor.Green : ConsoleColor.Red, MaxContentWidth = 50 } }
                            }
                    , ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));
                    // This "Response sent" box is logged before returning, and the finally block
                    // still adds its own elapsed-time box, so early exits log two sent messages.
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now:hh:mm:ss tt}: Response sent.", false, "Success", 100, RTConfig.Instance.DebugMode));
                    return serviceModeResponse;
                }

                // Both start empty and are later filled through out parameters of
                // ExecuteRealTimeResponse and FetchResult.
                var errorCode = "";
                var errorMessage = "";

                // The sender passes if it equals either the authenticated ID or the name, ignoring
                // case under the current culture; with ID "abc", a SenderID of "ABC" passes.
                // string.Equals returns true for two nulls, so a null SenderID passes when either
                // stored value is also null.
                if (!string.Equals(_TradingPartnerID, message.COREEnvelopeRealTimeRequest.SenderID, StringComparison.CurrentCultureIgnoreCase)
                    && !string.Equals(_TradingPartnerName, message.COREEnvelopeRealTimeRequest.SenderID, StringComparison.CurrentCultureIgnoreCase))
                {
                    response.PayloadType = "COREEnvelopeError";
                    response.ProcessingMode = message.COREEnvelopeRealTimeRequest.ProcessingMode;
                    response.PayloadID = message.COREEnvelopeRealTimeRequest.PayloadID;
                    response.TimeStamp = DateTime.Now.ToString("s");
                    response.SenderID = RTConfig.Instance.SenderID;
                    response.ReceiverID = message.COREEnvelopeRealTimeRequest.SenderID;
                    response.CORERuleVersion = message.COREEnvelopeRealTimeRequest.CORERuleVersion;
                    response.ErrorCode = "UnAuthorized";
                    // The message echoes both authenticated values and the received SenderID.
                    response.ErrorMessage = "Authenticated trading partner ID: '" + _TradingPartnerID + "' or name: '" + _TradingPartnerName + "' does not match SenderID: '" + message.COREEnvelopeRealTimeRequest.SenderID + "'.  No further action. Sending UnAuthorized Error.";

                    // The wrapper is built before logging so the box below reads the finished
                    // response fields.
                    var unauthorizedResponse = new RealTimeTransactionResponse(response);

                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S",
                        ConsoleBox.List(
                            "RESPONSE",
                            new List<BoxDefinition>() {
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ProcessingMode"}, Definition = new BoxItem(){ Text = response.ProcessingMode, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "PayloadID"}, Definition = new BoxItem(){ Text = response.PayloadID, Color = ConsoleColor.Yellow } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "TimeStamp"}, Definition = new BoxItem(){ Text = response.TimeStamp, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "SenderID"}, Definition = new BoxItem(){ Text = response.SenderID, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ReceiverID"}, Definition = new BoxItem(){ Text = response.ReceiverID, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "CORERuleVersion"}, Definition = new BoxItem(){ Text = response.CORERuleVersion, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ErrorCode"}, Definition = new BoxItem(){ Text = response.ErrorCode, Color = response.ErrorCode == "Success" ? ConsoleColor.Green : ConsoleColor.Red } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ErrorMessage"}, Definition = new BoxItem(){ Text = response.ErrorMessage, Color = response.ErrorCode == "Success" ? ConsoleColor.Green : ConsoleColor.Red, MaxContentWidth = 50 } }
                            }
                    , ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now:hh:mm:ss tt}: Response sent.", false, "Success", 100, RTConfig.Instance.DebugMode));
                    return unauthorizedResponse;
                }
                // Save the payload to the inbox
                string outputFileFullName;
                // The request's timestamp and payload go to WritePayloadToInbox, which reports the
                // written path through its out parameter.
                WritePayloadToInbox(
                    message.COREEnvelopeRealTimeRequest.SenderID,
                    message.COREEnvelopeRealTimeRequest.PayloadID,
                    message.COREEnvelopeRealTimeRequest.TimeStamp,
                    message.COREEnvelopeRealTimeRequest.Payload,
                    out outputFileFullName);

                // A blank path is treated as an empty payload. This exit writes a transaction row
                // with the value 1 and the "EmptyPayload" code, and returns without a RESPONSE box
                // or "Response sent" box; only the finally block logs after it.
                if (string.IsNullOrWhiteSpace(outputFileFullName))
                {
                    SaveToTransLog(
                        message.COREEnvelopeRealTimeRequest.PayloadID,
                        message.COREEnvelopeRealTimeRequest.PayloadID,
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
                        "EmptyPayload",
                        "Request can not process because payload is empty."
                        );

                    response.PayloadType = "COREEnvelopeError";
                    response.ProcessingMode = message.COREEnvelopeRealTimeRequest.ProcessingMode;
                    response.PayloadID = message.COREEnvelopeRealTimeRequest.PayloadID;
                    response.TimeStamp = DateTime.Now.ToString("s");
                    response.SenderID = RTConfig.Instance.SenderID;
                    response.ReceiverID = message.COREEnvelopeRealTimeRequest.SenderID;
                    response.CORERuleVersion = message.COREEnvelopeRealTimeRequest.CORERuleVersion;
                    response.ErrorCode = "EmptyPayload";
                    response.ErrorMessage = "Request can't process because payload is empty.";

                    return new RealTimeTransactionResponse(response);
                }

                // The box shows the full path, wrapped at 50 characters.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S",
                    ConsoleBox.Single(new BoxDefinition() { Word = new BoxItem { Text = "File written to" }, Definition = new BoxItem { Color = ConsoleColor.Cyan, Text = outputFileFullName, MaxContentWidth = 50 } }, ConsoleColor.DarkGray, 2, RTConfig.Instance.DebugMode));
                // The name is the partner ID, an asterisk, and the last segment of the path split
                // on either slash kind; ID "P1" and path "C:\in\req.txt" give "P1*req.txt".
                var COREEnvelopeRealTimeRequestPayload_FileName = _TradingPartnerID + "*" + outputFileFullName.Split( new[] { '\\', '/' }).Last();
                // This row records the inbox file under the prefixed name with no error fields
                // set.
                SaveToTransLog(
                    COREEnvelopeRealTimeRequestPayload_FileName,
                    message.COREEnvelopeRealTimeRequest.PayloadID,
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
                    null,
                    null,
                    null
                    );

                // payloadType, errorCode and errorMessage are all filled by this call; the
                // request's payload type is passed in, but the response takes the type it returns.
                var payloadType = "";
                ExecuteRealTimeResponse(message.COREEnvelopeRealTimeRequest.PayloadType, outputFileFullName, message.COREEnvelopeRealTimeRequest.PayloadID, out payloadType, out errorCode, out errorMessage);

                // PayloadType is set here from execution, so the type later returned by
                // FetchResult is never copied into the response.
                response.PayloadType = payloadType;
                response.ProcessingMode = message.COREEnvelopeRealTimeRequest.ProcessingMode;
                response.PayloadID = message.COREEnvelopeRealTimeRequest.PayloadID;
                response.TimeStamp = DateTime.Now.ToString("s");
                response.SenderID = RTConfig.Instance.SenderID;
                response.ReceiverID = message.COREEnvelopeRealTimeRequest.SenderID;
                response.CORERuleVersion = message.COREEnvelopeRealTimeRequest.CORERuleVersion;

                // A blank code counts as success, like "Success" in any letter case. Any other
                // code and its message go into the response as they are, no fetch happens and
                // response.Payload stays unset.
                if (string.IsNullOrWhiteSpace(errorCode) || errorCode.Equals("Success", StringComparison.CurrentCultureIgnoreCase))
                {
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.InformationBox("Fetching payload.", false, "Information", 100, RTConfig.Instance.DebugMode));
                    // FetchResult overwrites all three out values. errorCode is replaced again in
                    // both branches below, while errorMessage from FetchResult survives on
                    // success.
                    string payload = FetchResult(
                        message.COREEnvelopeRealTimeRequest.PayloadID,
                        out payloadType,
                        out errorCode,
                        out errorMessage);

                    // A blank result is treated as a missing response file and turned into a
                    // "Receiver" error.
                    if (string.IsNullOrWhiteSpace(payload))
                    {
                        // The rejected row uses the same prefixed file name as the inbox row, so
                        // both rows carry the same name.
                        var COREEnvelopeRealTimeRequest_reject_filename = _TradingPartnerID + "*" + outputFileFullName.Split(new[] { '\\', '/' }).Last();
                        SaveToTransLog(
                            COREEnvelopeRealTimeRequest_reject_filename,
                            message.COREEnvelopeRealTimeRequest.PayloadID,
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
                            null,
                        "Receiver",
                        "The response file could not be found."
                        );

                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.ErrorBox("Payload not found.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        errorCode = "Receiver";
                        errorMessage = "The response file could not be found.";
                    }
                    else
                    {
                        // "Success" is set whatever code FetchResult returned, since a non-blank
                        // payload is taken as enough.
                        errorCode = "Success";
                        response.Payload = payload;
                    }
                }

                // Assigned after both branches, so the execution failure path and the fetch
                // outcome are reported the same way.
                response.ErrorCode = errorCode;
                response.ErrorMessage = errorMessage;

                
                // The response preview follows the request rules, but an empty payload shows
                // "Payload not found." and a cut payload ends with "... " including a trailing
                // space.
                if (string.IsNullOrWhiteSpace(response.Payload))
                {
                    payloadPreview = "Payload not found.";
                }
                else if (response.Payload.Length < 48)
                {
                    payloadPreview = response.Payload;
                }
                else
                {
                    payloadPreview = RTConfig.Instance.ShowPayLoad
                        ? "See payload below..."
                        : new string(response.Payload.RemoveWhitespace().Take(48).ToArray()) + "... ";
                }

                // The ErrorCode row is colored from the local errorCode and the ErrorMessage row
                // from response.ErrorCode; both hold the same value at this point.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S",
                    ConsoleBox.List(
                        "RESPONSE",
                        new List<BoxDefinition>() {
                        new BoxDefinition(){ Word = new BoxItem(){Text = "PayloadType"}, Definition = new BoxItem(){ Text = response.PayloadType, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ProcessingMode"}, Definition = new BoxItem(){ Text = response.ProcessingMode, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "PayloadID"}, Definition = new BoxItem(){ Text = response.PayloadID, Color = ConsoleColor.Yellow } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "TimeStamp"}, Definition = new BoxItem(){ Text = response.TimeStamp, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "SenderID"}, Definition = new BoxItem(){ Text = response.SenderID, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ReceiverID"}, Definition = new BoxItem(){ Text = response.ReceiverID, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "CORERuleVersion"}, Definition = new BoxItem(){ Text = response.CORERuleVersion, Color = ConsoleColor.Cyan } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ErrorCode"}, Definition = new BoxItem(){ Text = errorCode, Color = errorCode == "Success" ? ConsoleColor.Green : ConsoleColor.Red } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "ErrorMessage"}, Definition = new BoxItem(){ Text = response.ErrorMessage, Color = response.ErrorCode == "Success" ? ConsoleColor.Green : ConsoleColor.Red, MaxContentWidth = 50 } },
                        new BoxDefinition(){ Word = new BoxItem(){Text = "Payload"}, Definition = new BoxItem(){ Text = payloadPreview, Color = ConsoleColor.Yellow } }
                        }
                  , ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                // Same marker test as for the request; the full response payload is logged after
                // the box.
                if (payloadPreview == "See payload below...")
                {
                    _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.WarningBox(response.Payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                }

                // The finally block still runs after this return and writes the elapsed-time
                // boxes.
                return new RealTimeTransactionResponse(response);
            }
            catch (Exception ex)
            {
                // The exception text goes to both the detail and summary logs so the failure
                // appears in either.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.ErrorBox("Responder returned error or timed out Error Message: " + ex.Message, false, "Error", 100, RTConfig.Instance.DebugMode));
                _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.ErrorBox("Responder returned error or timed out Error Message: " + ex.Message, false, "Error", 100, RTConfig.Instance.DebugMode));
                

                // The failure row has an empty file name, the value 1 and the "SERVER" code with
                // the exception message.
                SaveToTransLog(string.Empty,
                    message.COREEnvelopeRealTimeRequest.PayloadID,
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
                    ex.Message);

                // The exception is logged along with a snapshot of CPU usage and available RAM
                // taken at the time of failure.
                _logger.Error(ex);
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                // A bare throw keeps the original stack, and the exception reaches the service
                // host instead of a response envelope.
                throw;
            }
            finally
            {
                // This block runs on every exit: normal, early return and rethrow.
                sw.Stop();
                // Elapsed time is reported in fractional seconds from the stopwatch.
                var elapsedSeconds = sw.Elapsed.TotalSeconds;
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now:hh:mm:ss tt}: Response sent and Time taken {elapsedSeconds} seconds", false, "Success", 100, RTConfig.Instance.DebugMode));
                _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeRealTimeRequest.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now:hh:mm:ss tt}: Response sent and Time taken {elapsedSeconds} seconds", false, "Success", 100, RTConfig.Instance.DebugMode));
                // BulkWrite is called after the final boxes are added, so it comes last on every
                // path.
                _rtLogger.BulkWrite();
            }
        }
    }
}
