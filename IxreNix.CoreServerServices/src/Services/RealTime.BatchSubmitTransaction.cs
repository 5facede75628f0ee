/*
 * Handles one batch submission of a CORE envelope: it logs the request, writes the UTF-8 decoded
 * payload to an inbox file, and picks a batch application by payload type to run on that file. It
 * returns either an X12_BatchReceiptConfirmation envelope or an EmptyPayload error envelope. The
 * inbox write must come first, because the path it produces is the only input passed to
 * CallIxreNixBatch and is also used to build the transaction-log key. Every real-time log entry is
 * keyed by PayloadID with "S", and _rtLogger.BulkWrite is called in the finally block on both the
 * return and the rethrow paths. Settings come from the shared RTConfig.Instance, and partner
 * identity comes from the _TradingPartnerID and _TradingPartnerName fields.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using IxreNix.BLL.Logger;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using IxreNix.Logger.ConsoleLog;
using sys = System;
using System.Web;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.Common.Utils;
using IxreNix.Common.Models;
using System.Diagnostics;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        /// <summary>
        /// Returns normally only with a built envelope, and only on one of two paths: a blank inbox
        /// path gives an EmptyPayload error envelope, and anything else gives a receipt
        /// confirmation. Any exception is logged and rethrown to the service caller rather than
        /// turned into an envelope.
        /// </summary>
        public BatchSubmitTransactionResponse BatchSubmitTransaction(BatchSubmitTransactionRequest message)
        {
            // Declared outside the try block so the finally block can still stop it and report the
            // elapsed time after an exception.
            var sw = new Stopwatch();

            try
            {
                string payloadPreview;

                // Timing starts before any logging, so the reported seconds include log building,
                // the inbox write and the external batch call.
                sw.Start();

                //saves request to the log
                SaveToTransLog(
                       message.COREEnvelopeBatchSubmission.PayloadID
                       , message.COREEnvelopeBatchSubmission.PayloadID
                       , string.Empty
                       , string.Empty
                       , string.Empty
                       , null, null, string.Empty
                       , string.Empty
                       , null, null, null
                       , null, null, null, null, null, null
                       );
                // The first real-time entry for this PayloadID. Later entries from this method
                // append under the same ID and "S" tag until BulkWrite runs in the finally block.
                _rtLogger.SaveToRealTimeLog(
                    message.COREEnvelopeBatchSubmission.PayloadID
                    , "S"
                    , ConsoleBox.InformationBox($"Processing {message.COREEnvelopeBatchSubmission.PayloadID} in Batch Mode.", false, "Information", RTConfig.Instance.DebugMode)
                    );
                // The summary log gets a single line with the receipt time, while the detailed
                // boxes go to the regular real-time log.
                _rtLogger.SaveSummaryToRealTimeLog(
                    message.COREEnvelopeBatchSubmission.PayloadID
                    , "S"
                    , ConsoleBox.InformationBox($"Batch of {message.COREEnvelopeBatchSubmission.PayloadType} with payloadID {message.COREEnvelopeBatchSubmission.PayloadID} from {_TradingPartnerName} received at {sys.DateTime.Now}", false, "Information", RTConfig.Instance.DebugMode)
                );
                // A null Payload is decoded as an empty byte array, so a missing payload and one
                // that is blank or all whitespace both produce "There is no payload." The same
                // decode is repeated in each branch below.
                if (string.IsNullOrWhiteSpace(System.Text.Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[] { })))
                    payloadPreview = "There is no payload.";
                else if (System.Text.Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[] { }).Length < 48)
                    payloadPreview = System.Text.Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[] { });
                else
                {
                    // The 48-character limit is tested on the raw text, but the preview is cut
                    // from the compacted text. For example, 60 characters holding 20 whitespace
                    // characters pass the test, compact to 40, Math.Min keeps all 40, and "..." is
                    // appended. With 200 non-space characters, the preview is the first 48 plus
                    // "...".
                    var compactPayload = System.Text.Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[] { }).RemoveWhitespace();
                    // When ShowPayLoad is set, the preview becomes a fixed placeholder, and the
                    // full payload is printed afterwards in its own box. Payloads under 48
                    // characters never reach this branch and are always shown in full inline.
                    payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." :
                        compactPayload.Substring(0, Math.Min(48, compactPayload.Length)) + "...";
                }
                
                // Echoes the envelope fields exactly as received, with no validation. PayloadID
                // and the payload preview are highlighted in yellow, and the other fields are in
                // cyan.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", IxreNix.Logger.ConsoleLog.ConsoleBox.List("Request", new System.Collections.Generic.List<IxreNix.Logger.ConsoleLog.BoxDefinition>()
                {
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        // Each BoxDefinition pairs a label (Word) with its value (Definition). The
                        // Word text is only a display label, not the property name used elsewhere.
                        Word = new BoxItem() {Text = "PayloadType" },
                        Definition =  new BoxItem() {
                            Text = message.COREEnvelopeBatchSubmission.PayloadType, Color =
                    System.ConsoleColor.Cyan
                        }
 
                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "ProcessingMode" },
                        Definition =  new BoxItem() {
                            Text = message.COREEnvelopeBatchSubmission.ProcessingMode, Color =
                    System.ConsoleColor.Cyan
                        }
 
                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "PayloadID" },
                        Definition =  new BoxItem() {  
                    Text = message.COREEnvelopeBatchSubmission.PayloadID, Color =
                    System.ConsoleColor.Yellow }
 
                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "TimeStamp" },
                        Definition =  new BoxItem() {  
                    Text = message.COREEnvelopeBatchSubmission.TimeStamp, Color =
                    System.ConsoleColor.Cyan }
 
                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "SenderID" },
                        Definition =  new BoxItem() {  
                    Text = message.COREEnvelopeBatchSubmission.SenderID, Color =
                    System.ConsoleColor.Cyan }
 
                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "ReceiverID" },
                        Definition =  new BoxItem() {  
                    Text = message.COREEnvelopeBatchSubmission.ReceiverID, Color =
                    System.ConsoleColor.Cyan }
 
                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "CORERuleV" },
                        Definition =  new BoxItem() {  
                    Text = message.COREEnvelopeBatchSubmission.CORERuleVersion, Color =
                    System.ConsoleColor.Cyan }
 
                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "Payload" },
                        Definition =  new BoxItem() {  
                    Text = payloadPreview, Color =
                    System.ConsoleColor.Yellow }
 
                    }
                }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode
                ));
                // The decision rests on exact text equality with the placeholder. A payload under
                // 48 characters whose whole text is that placeholder string also takes this path.
                if(payloadPreview == "See payload below...")
                {
                    // Prints the whole decoded payload in a warning box sized by
                    // largestWindowWidth, and does so only when ShowPayLoad chose the placeholder
                    // above.
                    _rtLogger.SaveToRealTimeLog(
                        message.COREEnvelopeBatchSubmission.PayloadID
                        , "S"
                        , ConsoleBox.WarningBox(System.Text.Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[] { }), false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode)
                    );
                }

                // Created here but filled in only just before one of the two returns, so each
                // return path sets every envelope field itself.
                var COREEnvelopeBatchSubmissionResponse = new COREEnvelopeBatchSubmissionResponse();

                _rtLogger.SaveToRealTimeLog(
                    message.COREEnvelopeBatchSubmission.PayloadID, "S"
                    , ConsoleBox.InformationBox($"Processing {message.COREEnvelopeBatchSubmission.PayloadID} as batch submission.", false
                    , "Information", RTConfig.Instance.DebugMode));

                // Both start empty and are always overwritten after the switch. The EmptyPayload
                // early return never reads them.
                string responseCode = "",
                        responseMessage = "";
                // Starts as true, and only a CallIxreNixBatch call can change it. Any path that
                // makes no call therefore ends up reporting Success.
                var runResult = true;
                
                // The payload is written to the inbox before any payload-type check, so unknown
                // types and types without a configured address still leave a file behind.
                _rtLogger.SaveToRealTimeLog(
                    message.COREEnvelopeBatchSubmission.PayloadID, "S"
                    , ConsoleBox.InformationBox($"Writing Payload to Inbox...", false
                    , "Information", RTConfig.Instance.DebugMode));

                // The payload is decoded again here. destinationFile is the only result used
                // afterwards, both as the batch input and in the transaction-log key.
                WritePayloadToInbox(message.COREEnvelopeBatchSubmission.SenderID,
                                                  message.COREEnvelopeBatchSubmission.PayloadID,
                                                  message.COREEnvelopeBatchSubmission.TimeStamp,
                                                  System.Text.Encoding.UTF8.GetString(message.COREEnvelopeBatchSubmission.Payload ?? new byte[] { }),
                                                  out var destinationFile);

                // A blank destinationFile is the only signal treated as an empty payload. No batch
                // application is called on this path.
                if(string.IsNullOrWhiteSpace(destinationFile))
                {

                    // Passes 1 and "EmptyPayload" in the trailing arguments, where the success
                    // path passes 0 and the response code. The partner ID is filled in here,
                    // unlike the first log call.
                    SaveToTransLog(
                       message.COREEnvelopeBatchSubmission.PayloadID
                       , message.COREEnvelopeBatchSubmission.PayloadID
                       , _TradingPartnerID
                       , string.Empty
                       , string.Empty
                       , null, null, string.Empty
                       , string.Empty
                       , null, null, null
                       , null, null, null, 1, "EmptyPayload", "Request can not process because payload is empty."
                       );

                    // The error envelope has the same layout as the success envelope. Only
                    // PayloadType and the error fields differ.
                    COREEnvelopeBatchSubmissionResponse.PayloadType = "COREEnvelopeError";
                    COREEnvelopeBatchSubmissionResponse.ProcessingMode = "Batch";
                    COREEnvelopeBatchSubmissionResponse.PayloadID = message.COREEnvelopeBatchSubmission.PayloadID;
                    // The "s" format gives local time as yyyy-MM-ddTHH:mm:ss without an offset,
                    // for example 2000-01-02T03:04:05.
                    COREEnvelopeBatchSubmissionResponse.TimeStamp = DateTime.Now.ToString("s");
                    // Sender and receiver are swapped for the reply: this service's configured
                    // SenderID sends, and the caller's SenderID becomes the receiver.
                    COREEnvelopeBatchSubmissionResponse.SenderID = RTConfig.Instance.SenderID;
                    COREEnvelopeBatchSubmissionResponse.ReceiverID = message.COREEnvelopeBatchSubmission.SenderID;
                    // The rule version is a literal repeated on the success path and in the
                    // response box, so all three places must be changed together.
                    COREEnvelopeBatchSubmissionResponse.CORERuleVersion = "2.2.0";
                    COREEnvelopeBatchSubmissionResponse.ErrorCode = "EmptyPayload";
                    COREEnvelopeBatchSubmissionResponse.ErrorMessage = "Request can't process because payload is empty.";
                    // Returns before the finally block's timing entries, but finally still runs,
                    // so they are logged for this path too.
                    return new BatchSubmitTransactionResponse(COREEnvelopeBatchSubmissionResponse);
                }

                // Logs the inbox path in a single-line box, with the value capped at a content
                // width of 50.
                _rtLogger.SaveToRealTimeLog(
                    message.COREEnvelopeBatchSubmission.PayloadID
                    , "S"
                    , ConsoleBox.Single(
                        new IxreNix.Logger.ConsoleLog.BoxDefinition()
                {
                        Word = new BoxItem() { Text = "File written to" },
                        Definition = new BoxItem() { Color = ConsoleColor.Cyan, Text = destinationFile, MaxContentWidth = 50 }
                }, ConsoleColor.DarkGray, 2, RTConfig.Instance.DebugMode
                    ));
                // The match is an exact, case-sensitive string comparison against fixed X12 type
                // names. A type that differs in any character falls to default.
                switch (message.COREEnvelopeBatchSubmission.PayloadType)
                {
                    #region 270/271
                    // The branch's own type name is interpolated from a literal rather than read
                    // from the message. It prints the same text that the case matched on.
                    case "X12_270_Request_005010X279A1":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{"X12_270_Request_005010X279A1"}, calling Eligibility Responder", false, "Information", RTConfig.Instance.DebugMode));
                        // Unlike the 835, 837 and 834 branches, this address is passed with no
                        // blank check first.
                        runResult = CallIxreNixBatch(
                            RTConfig.Instance.EligibilityResponder, destinationFile,
                            message.COREEnvelopeBatchSubmission.PayloadID);
                        // Written right after the call whatever runResult came back as. The
                        // outcome reaches the caller only through runResult.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"Successful call to Eligibility Responder", false, "Success", RTConfig.Instance.DebugMode));
                        break;
                    #endregion
                    #region 276/277
                    // 276 claim-status requests go to ClaimStatusResponder, again without a
                    // blank-address check.
                    case "X12_276_Request_005010X212":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{"X12_276_Request_005010X212"}, calling Claim Status Responder", false, "Information", RTConfig.Instance.DebugMode));
                        //Claim Status Request and Response
                        runResult = CallIxreNixBatch(
                                RTConfig.Instance.ClaimStatusResponder, destinationFile,
                                message.COREEnvelopeBatchSubmission.PayloadID);
                        // Logged whether the call above returned true or false.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"Successful call to Claim Status Responder", false, "Success", RTConfig.Instance.DebugMode));
                        break;
                    #endregion

                    #region 278
                    // Three 278 variants, each written as its own case, all call the same
                    // Authorizer address with identical arguments.
                    case "X12_278_Request_005010X217E1":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{"X12_278_Request_005010X217E1"}, calling Authorizer", false, "Information", RTConfig.Instance.DebugMode));

                        // This call, and the Authorizer calls in the next two cases, are the only
                        // place these 278 types set runResult.
                        runResult = CallIxreNixBatch(
                               RTConfig.Instance.Authorizer, destinationFile,
                               message.COREEnvelopeBatchSubmission.PayloadID);
                        // Logged whether the Authorizer call returned true or false.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"Successful call to Authorizer", false, "Success", RTConfig.Instance.DebugMode));
                        break;
                    // Same handling as the case above, with a different implementation guide name.
                    case "X12_278_Request_005010X215E1":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{"X12_278_Request_005010X215E1"}, calling Authorizer", false, "Information", RTConfig.Instance.DebugMode));

                        // Same Authorizer call as above.
                        runResult = CallIxreNixBatch(
                               RTConfig.Instance.Authorizer, destinationFile,
                               message.COREEnvelopeBatchSubmission.PayloadID);
                        // Logged whether the Authorizer call returned true or false.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"Successful call to Authorizer", false, "Success", RTConfig.Instance.DebugMode));
                        break;
                    // This label has no "Request" segment, unlike the other two 278 names, and it
                    // must match exactly as written.
                    case "X12_278_005010X216E1_2":
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{"X12_278_005010X216E1_2"}, calling Authorizer", false, "Information", RTConfig.Instance.DebugMode));

                        // Same Authorizer call as the other 278 cases.
                        runResult = CallIxreNixBatch(
                               RTConfig.Instance.Authorizer, destinationFile,
                               message.COREEnvelopeBatchSubmission.PayloadID);
                        // Logged whether the Authorizer call returned true or false.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"Successful call to Authorizer", false, "Success", RTConfig.Instance.DebugMode));
                        // Each case ends with break, so the three 278 variants never run into one
                        // another.
                        break;
                    #endregion

                    #region 835
                    // The 835 type is routed to ClaimPaymentMaster.
                    case "X12_835_Request_005010X221A1":
                        // Logged before the address check, so it appears even when no call
                        // follows.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{"X12_835_Request_005010X221A1"}, calling Claim Payment Master", false, "Information", RTConfig.Instance.DebugMode));
                        // A blank address only adds an error box and skips the call, which leaves
                        // runResult at true.
                        if(string.IsNullOrWhiteSpace(RTConfig.Instance.ClaimPaymentMaster))
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.ErrorBox($"Claim Payment Master application address not found.", false, "Error", RTConfig.Instance.DebugMode));
                        else {
                            // Called only when the address is non-blank. Its boolean result
                            // replaces runResult.
                            runResult = CallIxreNixBatch(RTConfig.Instance.ClaimPaymentMaster, destinationFile, message.COREEnvelopeBatchSubmission.PayloadID);
                            // Logged whether the call returned true or false.
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"Successful call to Claim Payment Master", false, "Success", RTConfig.Instance.DebugMode));
                        }
                        // Leaves the switch after either the error box or the call.
                        break;
                    #endregion

                    #region 837
                    // Three 837 variants share one body through stacked labels, and the log text
                    // takes its type name from the message.
                    case "X12_837_005010X222A2":
                    // Shares the body below with the labels around it.
                    case "X12_837_005010X223A2":
                    // The last of the three stacked 837 labels.
                    case "X12_837_005010X224A1":
                        // The type name in this message comes from the envelope, so it shows which
                        // of the three labels matched.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{message.COREEnvelopeBatchSubmission.PayloadType}, calling Claim Master", false, "Information", RTConfig.Instance.DebugMode));
                        // Same blank-address rule as the 835 branch, here checking ClaimMaster.
                        if (string.IsNullOrWhiteSpace(RTConfig.Instance.ClaimMaster))
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.ErrorBox($"Claim Master application address not found.", false, "Error", RTConfig.Instance.DebugMode));
                        else
                        {
                            // Called only when ClaimMaster is non-blank.
                            runResult = CallIxreNixBatch(RTConfig.Instance.ClaimMaster, destinationFile, 
                                message.COREEnvelopeBatchSubmission.PayloadID);
                            // Logged whether the ClaimMaster call returned true or false.
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"Successful call to Claim Master", false, "Success", RTConfig.Instance.DebugMode));
                        }
                        // Leaves the switch after either the error box or the call.
                        break;
                    #endregion

                    #region 834
                    // Two 834 variants share a body and route to EnrollmentMaster.
                    case "X12_834_005010X220A1":
                    // Shares the body below with the label above.
                    case "X12_834_005010X318":
                        // The type name in this message comes from the envelope.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{message.COREEnvelopeBatchSubmission.PayloadType}, calling Enrollment Master", false, "Information", RTConfig.Instance.DebugMode));
                        // Same blank-address rule as the 835 and 837 branches.
                        if (string.IsNullOrWhiteSpace(RTConfig.Instance.EnrollmentMaster))
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.ErrorBox($"Enrollment Master application address not found.", false, "Error", RTConfig.Instance.DebugMode));
                        else
                        {
                            // Called only when EnrollmentMaster is non-blank.
                            runResult = CallIxreNixBatch(RTConfig.Instance.EnrollmentMaster, destinationFile, 
                                message.COREEnvelopeBatchSubmission.PayloadID);
                            // Logged whether the EnrollmentMaster call returned true or false.
                            _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"Successful call to Enrollment Master", false, "Success", RTConfig.Instance.DebugMode));
                        }
                        // Leaves the switch after either the error box or the call.
                        break;
                    #endregion
                    // Reached for any type not listed above, including a null PayloadType.
                    default:
                        // Only an information box is written: no call is made, and the inbox file
                        // written earlier stays in place.
                        _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.InformationBox($"{message.COREEnvelopeBatchSubmission.PayloadType}, unknown PayLoadType", false, "Information", RTConfig.Instance.DebugMode));
                        // Leaves the switch with runResult unchanged.
                        break;
                }

                // The result is reduced to exactly "Success" or "Error", so responseCode is never
                // empty from here on.
                responseCode = runResult ? "Success" : "Error";
                // Success carries an empty message. Failure carries one fixed text for every
                // branch.
                responseMessage = runResult ? string.Empty : "Error on running IxreNix application";


                // The log key is the partner ID, an asterisk, and the file name after the last
                // backslash or slash. For example, partner TP1 and "inbox/abc.txt" split into
                // ["inbox", "abc.txt"], giving "TP1*abc.txt".
                SaveToTransLog(
                   _TradingPartnerID + "*" + destinationFile.Split(new char[] { '\\', '/' })[destinationFile.Split(new char[] { '\\', '/' }).Length - 1]
                   , message.COREEnvelopeBatchSubmission.PayloadID
                   , _TradingPartnerID
                   , string.Empty
                   , string.Empty
                   , null, null, string.Empty
                   , string.Empty
                   , null, null, null
                   , null, null, null, 0, responseCode, null
                   );

                //Response
                COREEnvelopeBatchSubmissionResponse.PayloadType = "X12_BatchReceiptConfirmation";
                // The receipt reuses the error envelope's layout. Success or failure is carried
                // only in ErrorCode and ErrorMessage.
                COREEnvelopeBatchSubmissionResponse.ProcessingMode = "Batch";
                // The request's PayloadID is echoed back so the caller can match the receipt.
                COREEnvelopeBatchSubmissionResponse.PayloadID = message.COREEnvelopeBatchSubmission.PayloadID;
                // Again local time in the "s" format, read separately from the timestamp shown in
                // the response box below.
                COREEnvelopeBatchSubmissionResponse.TimeStamp = DateTime.Now.ToString("s");
                // As on the error path, this service sends and the caller's SenderID receives.
                COREEnvelopeBatchSubmissionResponse.SenderID = RTConfig.Instance.SenderID;
                // The caller's SenderID becomes the receiver of the reply.
                COREEnvelopeBatchSubmissionResponse.ReceiverID = message.COREEnvelopeBatchSubmission.SenderID;
                // Must match the literal used on the error path and in the response box.
                COREEnvelopeBatchSubmissionResponse.CORERuleVersion = "2.2.0";
                // ErrorCode holds "Success" on success rather than being left empty.
                COREEnvelopeBatchSubmissionResponse.ErrorCode = responseCode;
                // Empty on success, and the fixed failure text otherwise.
                COREEnvelopeBatchSubmissionResponse.ErrorMessage = responseMessage;

                // Mirrors the envelope but is built from literals and locals rather than read back
                // from the envelope object, so a change to one needs the same change to the other.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", IxreNix.Logger.ConsoleLog.ConsoleBox.List("RESPONSE", new System.Collections.Generic.List<IxreNix.Logger.ConsoleLog.BoxDefinition>()
                {
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        // Each BoxDefinition pairs a label with its value, as in the request box.
                        Word = new BoxItem() {Text = "PayloadType" },
                        Definition =  new BoxItem() {
                            Text = "X12_BatchReceiptConfirmation", Color =
                    System.ConsoleColor.Cyan
                        }

                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "ProcessingMode" },
                        Definition =  new BoxItem() {
                            Text = "Batch", Color =
                    System.ConsoleColor.Cyan
                        }

                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "PayloadID" },
                        Definition =  new BoxItem() {
                    Text = message.COREEnvelopeBatchSubmission.PayloadID, Color =
                    System.ConsoleColor.Yellow }

                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "TimeStamp" },
                        Definition =  new BoxItem() {
                    Text = DateTime.Now.ToString(), Color =
                    System.ConsoleColor.Cyan }

                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "ReceiverID" },
                        Definition =  new BoxItem() {
                    Text = message.COREEnvelopeBatchSubmission.SenderID, Color =
                    System.ConsoleColor.Cyan }

                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "CORERuleV" },
                        Definition =  new BoxItem() {
                    Text = "2.2.0", Color =
                    System.ConsoleColor.Cyan }

                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "ErrorCode" },
                        Definition =  new BoxItem() {
                    Text = string.IsNullOrEmpty(responseCode) ? "Success" : responseCode, Color =
                    string.IsNullOrEmpty(responseCode) || responseCode.ToUpper() == "SUCCESS" ? ConsoleColor.Green : ConsoleColor.Red }

                    },
                    new IxreNix.Logger.ConsoleLog.BoxDefinition () {
                        Word = new BoxItem() {Text = "ErrorMessage" },
                        Definition =  new BoxItem() {
                    Text = responseMessage, Color =
                    string.IsNullOrEmpty(responseCode) || responseCode.ToUpper() == "SUCCESS" ? ConsoleColor.Green : ConsoleColor.Red }

                    }
                }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode
                ));

                // "hh:mm:ss tt" is a 12-hour clock with an AM/PM marker, for example 03:04:05 PM.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now.ToString("hh:mm:ss tt")}: Response sent.", false, "Success", RTConfig.Instance.DebugMode));

                // The finally block still runs after this return and adds the timing entries.
                return new BatchSubmitTransactionResponse(COREEnvelopeBatchSubmissionResponse);
            }
            catch (Exception ex)
            {
                // Only ex.Message goes to the real-time logs. The transaction log gets the text
                // built by LogUtil.MessageFromException.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.ErrorBox($"Responder returned error message: {ex.Message}", false, "Error", RTConfig.Instance.DebugMode));
                // The same error box goes to the summary log, so the summary shows the failure
                // next to its receipt line.
                _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.ErrorBox($"Responder returned error message: {ex.Message}", false, "Error", RTConfig.Instance.DebugMode));
                // The key is empty here, unlike the file-based key on success, with flag 1 and
                // code "SERVER".
                SaveToTransLog(
                  string.Empty
                  , message.COREEnvelopeBatchSubmission.PayloadID
                  , _TradingPartnerID
                  , string.Empty
                  , string.Empty
                  , null, null, string.Empty
                  , string.Empty
                  , null, null, null
                  , null, null, null, 1, "SERVER", LogUtil.MessageFromException(ex)
                  );
                // The full exception goes to the general logger, apart from the real-time logs.
                _logger.Error(ex);
                // CPU usage and available RAM are captured at the moment of failure, next to the
                // exception.
                _logger.Info($"CurrentCpuUsage: {getCurrentCpuUsage()}, AvailableRAM: {getAvailableRAM()}");
                // The bare throw keeps the original stack trace, and the finally block runs before
                // the exception leaves this method.
                throw;
            }
            finally
            {
                // Runs after a normal return, after the EmptyPayload return, and after the
                // rethrow.
                sw.Stop();
                // Total seconds as a double, so fractions show, for example 1.25.
                var elapsed = sw.Elapsed.TotalSeconds;
                // The text says the response was sent even when the method is leaving by rethrow.
                _rtLogger.SaveToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now.ToString("hh:mm:ss tt")} " +
                    $"Response sent and Time taken {elapsed} seconds "
                    , false, "Success", RTConfig.Instance.DebugMode));
                // The same timing line goes to the summary log.
                _rtLogger.SaveSummaryToRealTimeLog(message.COREEnvelopeBatchSubmission.PayloadID, "S", ConsoleBox.SuccessBox($"{DateTime.Now.ToString("hh:mm:ss tt")} " +
                    $"Response sent and Time taken {elapsed} seconds "
                    , false, "Success", RTConfig.Instance.DebugMode));
                // Called last, after every SaveToRealTimeLog and SaveSummaryToRealTimeLog entry of
                // this request, including the timing lines just above.
                _rtLogger.BulkWrite();
            }
        }
    }
}
