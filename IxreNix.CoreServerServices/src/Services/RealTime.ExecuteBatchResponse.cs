/*
 * Turns one batch request into its multipart/form-data reply by switching on payloadType, and
 * records that reply in the real-time log. The handled cases take three shapes. Receipt
 * confirmations follow a CallIxreNixBatch forward, result and acknowledgment replies are built
 * around the string from FetchResult or FetchAck, and 999 submissions get a bare
 * ConfirmReceiptReceived. Part values come only from the parameters, RTConfig.Instance settings,
 * the fetch out parameters or fixed literals. StringContentWithoutContentType builds every part
 * except the payload, which Utf8ByteArrayContent builds. Exceptions leave through the catch into
 * the transaction log and NLog, and _rtLogger.BulkWrite runs last on every path.
 */
using IxreNix.BLL.Logger;
using IxreNix.Common.Models;
using IxreNix.Common.Utils;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.DAL;
using IxreNix.Logger.ConsoleLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        /// <summary>
        /// Builds the multipart reply for one batch payload. Submission types forward the file at
        /// filePath to a configured processor and answer with a receipt confirmation. Results and
        /// 999 retrieval types fetch a stored payload by payloadID and return it with length,
        /// checksum and error fields. Every branch saves its reply fields to the real-time log
        /// under payloadID.
        /// </summary>
        private MultipartFormDataContent ExecuteBatchResponse(string payloadType, string payloadID, string senderID, string receiverID, string filePath)
        {
            // The whole switch sits in this try, so an exception from any processor call, fetch or
            // part is logged and rethrown, and the real-time log is written in the finally.
            try
            {
                // One fixed boundary separates every part of the reply, and every call uses the
                // same one. It must not occur inside any part's content, including the payload
                // text, or a reader will split the body at that point.
                var multipartContent = new MultipartFormDataContent(
                    "---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m"
                );
                // payload stays "" in branches that do not fetch and is never read there.
                string payload = "";

                // The error fields start empty. Fetch branches overwrite them through out
                // parameters, the 270 and 999 submission branches set ErrorCode themselves, and
                // the other branches send them as they stand.
                string ErrorCode = "";
                // Only the FetchResult and FetchAck out parameters ever give ErrorMessage a value,
                // so every receipt confirmation sends it empty.
                string ErrorMessage = "";
                // Set only by the fetch branches, where it names the source in the success log
                // line and becomes the Payload part's file name. No submission branch reads it.
                string ResultSource = "";
                // payloadPreview holds only the console preview of the payload and is never sent.
                string payloadPreview = "";

                // payloadType is matched by exact, case-sensitive string comparison. A case that
                // only breaks returns the multipart content with no parts and saves no real-time
                // log entry. Only the default branch logs an unsupported type.
                switch (payloadType)
                {
                    /////////////-----------------------Request  -----------------------//////////////////
                    case "X12_270_Request_005010X279A1":

                        // The submitted file at filePath is handed to the EligibilityResponder
                        // before any reply part is built. No value from the call is used in the
                        // reply. If it throws, the catch below logs and rethrows, so no receipt
                        // confirmation is returned for this payload.
                        CallIxreNixBatch(RTConfig.Instance.EligibilityResponder, filePath, payloadID);

                        // Parts go out in the order they are added, so the sequence of Add calls
                        // is the field order the receiver sees. Each name string carries its own
                        // double quotes into the Content-Disposition header, so the quotes belong
                        // to the name as sent.
                        multipartContent.Add(StringContentWithoutContentType("X12_BatchReceiptConfirmation"), "\"PayloadType\"");
                        // ProcessingMode is the fixed literal "Batch" in every reply this method
                        // builds, whatever the request carried.
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        // PayloadID echoes the caller's payloadID unchanged. The same value keys
                        // every real-time log entry and the transaction log entry written on
                        // failure.
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");
                        // Format "s" gives the sortable pattern yyyy-MM-ddTHH:mm:ss in server
                        // local time, with no offset and no fraction. The log box reads the clock
                        // again and uses the default culture format. Its time can therefore differ
                        // slightly from the one sent, and its layout depends on the server
                        // culture.
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        // SenderID is this server's configured ID, and ReceiverID is the senderID
                        // that came with the request. The reply goes back to whoever submitted, so
                        // the two roles are swapped.
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        // The CORERuleVersion constant is repeated in the log box under the
                        // shorter label CORERuleV; both literals must change together.
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        // Nothing in this branch assigns ErrorCode before this point, so the test
                        // always passes and the receipt always carries "Success".
                        if (string.IsNullOrEmpty(ErrorCode))
                        {
                            // Once set, ErrorCode is non-empty, so the log box below shows this
                            // value. Because it equals SUCCESS ignoring case, the ErrorCode and
                            // ErrorMessage rows are colored green.
                            ErrorCode = "Success";
                        }
                        // The 270 receipt therefore sends "Success", while the 276 and 278
                        // receipts send an empty ErrorCode part.
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        // ErrorMessage is always added, even when empty, so every receipt carries
                        // the part.
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        // The console box repeats the reply fields in the real-time log under
                        // payloadID. ErrorCode and ErrorMessage turn red only when the code is
                        // non-empty and differs from "SUCCESS" ignoring case; an empty code is
                        // shown as "Success" in green. The final argument passes the DebugMode
                        // setting through to ConsoleBox.List.
                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    // Rows appear in list order, which puts ReceiverID before
                                    // CORERuleV, although the parts above send CORERuleVersion
                                    // before ReceiverID.
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_BatchReceiptConfirmation", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        // break leads to the return after the switch, and the finally then runs
                        // BulkWrite for the entry this branch saved.
                        break;

                    // Matched exactly, so a 276 type with any other spelling, case or version
                    // suffix falls to the default branch and is logged as unsupported.
                    case "X12_276_Request_005010X212":

                        // 276 submissions go to the ClaimStatusResponder and get the same receipt
                        // confirmation fields as 270, in the same order apart from ReceiverID
                        // preceding CORERuleVersion.
                        CallIxreNixBatch(RTConfig.Instance.ClaimStatusResponder, filePath, payloadID);

                        // The receipt names no submitted type, so only the echoed PayloadID ties
                        // it back to the 276 request.
                        multipartContent.Add(StringContentWithoutContentType("X12_BatchReceiptConfirmation"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");
                        // The time is read after the forward call has returned, so it marks when
                        // the reply was built, not when the request arrived.
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        // ErrorCode and ErrorMessage are still the empty defaults at this point
                        // and are sent that way; the log box shows the empty code as "Success".
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        // Same nine rows in the same order as the 270 box, so the logs of 270 and
                        // 276 receipts differ only in PayloadID, times and the ErrorCode text.
                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_BatchReceiptConfirmation", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        break;

                    // Matched exactly. The X215E1 and X216E1_2 submissions have their own cases
                    // further down with bodies identical to this one, so a change here has to be
                    // repeated in both.
                    case "X12_278_Request_005010X217E1":

                        // All three 278 submission variants handled here, X217E1, X215E1 and
                        // X216E1_2, are forwarded to the same Authorizer.
                        CallIxreNixBatch(RTConfig.Instance.Authorizer, filePath, payloadID);

                        multipartContent.Add(StringContentWithoutContentType("X12_BatchReceiptConfirmation"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        // Unlike the 270 branch, no "Success" default is applied here, so the
                        // receiver gets an empty ErrorCode part.
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_BatchReceiptConfirmation", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        break;

                    // An accepted type with no handling: the caller gets an empty multipart body,
                    // the file at filePath is not forwarded, and nothing is logged.
                    case "X12_277CA_Request_005010X214E1_2":

                        break;


                    // Same forward, parts and log box as the X217E1 case; only the matched type
                    // string differs.
                    case "X12_278_Request_005010X215E1":

                        CallIxreNixBatch(RTConfig.Instance.Authorizer, filePath, payloadID);

                        multipartContent.Add(StringContentWithoutContentType("X12_BatchReceiptConfirmation"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_BatchReceiptConfirmation", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        break;

                    // Listing a type as a case keeps it out of the "not supported" error log that
                    // the default branch writes. The caller gets the same empty body either way.
                    // This holds for every break-only case between here and the 835 case.
                    case "X12_275_Request_005010X210E1":

                        break;

                    case "X12_277_Request_005010X228E1":

                        break;

                    case "X12_824_Response_005010X186":

                        break;

                    case "X12_824_Request_005010X186":

                        break;


                    case "X12_820_Request_005010X218A1":

                        break;

                    case "X12_834_Request_005010X220A1":

                        break;

                    // Never calls CallIxreNixBatch, so filePath is not read; the request is
                    // answered only from a stored result.
                    case "X12_835_Request_005010X221A1":

                        // The first three parts are added before the fetch, so they are present
                        // even when the fetch returns nothing. The rest follow it because they
                        // depend on the payload and on the error fields the fetch fills in.
                        multipartContent.Add(StringContentWithoutContentType("X12_835_Response_005010X221A1"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");

                        // Saved before FetchResult runs, so the log shows the fetch started even
                        // if it throws.
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("Fetching Payload", false, "Information", 100, RTConfig.Instance.DebugMode));

                        // FetchResult is keyed only by payloadID; the case label only decides the
                        // PayloadType string sent. It overwrites ResultSource, ErrorCode and
                        // ErrorMessage through its out parameters, so the error fields sent below
                        // come from the fetch and not from the empty defaults. The success or
                        // error box that follows depends only on whether the payload is empty. A
                        // non-empty payload is logged as fetched even when ErrorCode holds a code.
                        payload = FetchResult(payloadID, out ResultSource, out ErrorCode, out ErrorMessage);

                        // This test uses IsNullOrEmpty, but the preview below uses
                        // IsNullOrWhiteSpace. A payload of only spaces is therefore logged as
                        // fetched and then previewed as "There is no payload.".
                        if (!string.IsNullOrEmpty(payload))
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Fetched results Payload from " + ResultSource, false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        else
                        {
                            // After this box the reply is still built and returned in full, with
                            // PayloadLength "0" and whatever error fields the fetch set.
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Fetched results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        }

                        // payload is dereferenced here, so the fetch has to return a string and
                        // not null. An empty string gives a PayloadLength of "0". It counts the
                        // UTF-8 bytes sent in the Payload part.
                        multipartContent.Add(StringContentWithoutContentType(System.Text.Encoding.UTF8.GetByteCount(payload).ToString()), "\"PayloadLength\"");
                        // The time is read after the fetch, so a slow fetch moves it later.
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        // GetHashString is called once for this part and again for the log box,
                        // both times on the same payload string.
                        multipartContent.Add(StringContentWithoutContentType(GetHashString(payload)), "\"CheckSum\"");
                        // The third argument is the part's file name, so ResultSource is written
                        // into the Payload part's Content-Disposition header. The CheckSum part
                        // just above is computed from the same payload string.
                        multipartContent.Add(Utf8ByteArrayContent(payload), "\"Payload\"", ResultSource);
                        // In result replies ErrorCode and ErrorMessage come after Payload, while
                        // receipts send them straight after CORERuleVersion.
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        // The preview text payloadPreview feeds only the console log; the reply part already
                        // holds the full payload. IsNullOrWhiteSpace treats an all-whitespace
                        // payload as none, even though its nonzero length was sent above.
                        if (string.IsNullOrWhiteSpace(payload))
                        {
                            // An empty payload and a whitespace-only one both show this text,
                            // although their PayloadLength differs: "0" for empty, "3" for three
                            // spaces.
                            payloadPreview = "There is no payload.";
                        }
                        else if (payload.Length < (3 * 16))
                        {
                            // Under 48 characters (3 * 16) the payload is shown unchanged,
                            // including its whitespace and line breaks.
                            payloadPreview = payload;
                        }
                        else
                        {
                            // Payloads of 48 or more characters end up here. With ShowPayLoad on,
                            // the list box shows only the placeholder, and the whole payload
                            // follows in a separate warning box. With it off, all whitespace is
                            // stripped and the first 48 characters are kept with "..." appended.
                            // For a 100-character payload with no whitespace the box shows 48
                            // characters plus the dots, 51 in all.
                            payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : new string(payload.RemoveWhitespace().Take(3 * 16).ToArray()) + "...";
                        }

                        // Twelve rows match the twelve parts. The Payload row comes last, after
                        // the error rows, although the Payload part is sent before ErrorCode. The
                        // row shows payloadPreview, never the full payload.
                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_835_Response_005010X221A1", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadLength" },
                                    Definition = new BoxItem { Text = System.Text.Encoding.UTF8.GetByteCount(payload).ToString(), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CheckSum" },
                                    Definition = new BoxItem { Text = GetHashString(payload), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "Payload" },
                                    Definition = new BoxItem { Text = payloadPreview, Color = ConsoleColor.Yellow },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        // The full payload is printed only when payloadPreview equals this exact
                        // placeholder, and only the ShowPayLoad branch above sets it. The two
                        // literals must stay identical; if one changes without the other, the full
                        // dump silently stops. Short, empty and whitespace-only payloads never
                        // reach this box, because their payloadPreview is the payload itself or the
                        // no-payload text.
                        if (payloadPreview == "See payload below...")
                        {
                            // The whole payload goes into a warning box sized to
                            // largestWindowWidth, not the fixed width of 100 used by the other
                            // boxes.
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.WarningBox(payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                        }

                        break;

                    // The six 837 request variants from here on are accepted, but they build
                    // nothing and forward nothing.
                    case "X12_837_Request_005010X222A1":

                        break;

                    case "X12_837_Request_005010X223A1_2":

                        break;

                    case "X12_837_Request_005010X224A1_2":

                        break;

                    case "X12_837_Request_005010X225A1_2E1":

                        break;

                    case "X12_837_Request_005010X291":

                        break;

                    case "X12_837_Request_005010X292":

                        break;

                    case "X12_269_Request_005010X187":

                        break;

                    // The confirm-receipt request and response types have no handling, so a
                    // confirmation sent to this method gets an empty reply and no log entry.
                    case "X12_Request_ConfirmReceipt":

                        break;

                    case "X12_Response_ConfirmReceiptReceived":

                        break;


                    case "X12_TA1_Response_00501X231A1":
                        break;

                    /////////////-----------------------Batch handling -----------------------//////////////////

                    case "X12_005010_Request_BatchResultsMixed":

                        // Mixed batch results build nothing; only the per-transaction results
                        // cases below fetch a payload.
                        break;

                    case "X12_005010_Response_BatchResultsMixed":
                        break;

                    // A TA1 retrieval gets an empty body; FetchAck is called only by the 999
                    // retrieval case.
                    case "X12_TA1_RetrievalRequest_00501X231A1":

                        break;

                    // Answers with PayloadType X12_271_Response_005010X279A1. Apart from that
                    // string and the absence of a "Fetching Payload" box, the flow is the 835 one.
                    case "X12_005010_Request_Batch_Results_271":

                        multipartContent.Add(StringContentWithoutContentType("X12_271_Response_005010X279A1"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");

                        // The same fetch rules apply as in the 835 branch: keyed only by
                        // payloadID, with the error fields overwritten. Unlike that branch, no
                        // "Fetching Payload" box is saved first.
                        payload = FetchResult(payloadID, out ResultSource, out ErrorCode, out ErrorMessage);

                        // Success again means only a non-empty payload; ErrorCode is not examined.
                        if (!string.IsNullOrEmpty(payload))
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Fetched results Payload from " + ResultSource, false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        else
                        {
                            // Nothing else changes on failure: the parts below are still added and
                            // the reply is returned with the fetch's error fields.
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Fetched results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        }

                        // Dereferences payload as well, so the fetch must return a string.
                        multipartContent.Add(StringContentWithoutContentType(System.Text.Encoding.UTF8.GetByteCount(payload).ToString()), "\"PayloadLength\"");
                        // From here the parts keep the 835 order, so the two result layouts differ
                        // only in PayloadType.
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        multipartContent.Add(StringContentWithoutContentType(GetHashString(payload)), "\"CheckSum\"");
                        multipartContent.Add(Utf8ByteArrayContent(payload), "\"Payload\"", ResultSource);
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        // Same three-way preview as the 835 branch; ShowPayLoad is consulted only
                        // at 48 characters or more.
                        if (string.IsNullOrWhiteSpace(payload))
                        {
                            payloadPreview = "There is no payload.";
                        }
                        else if (payload.Length < (3 * 16))
                        {
                            payloadPreview = payload;
                        }
                        else
                        {
                            // The 48-character test uses the raw length, before whitespace is
                            // removed. A 50-character payload with 5 spaces takes this branch.
                            // With ShowPayLoad off, 45 characters remain, Take keeps all 45, and
                            // "..." is still appended, giving 48 characters with nothing cut.
                            payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : new string(payload.RemoveWhitespace().Take(3 * 16).ToArray()) + "...";
                        }

                        // Twelve rows in the same order as the 835 box, with the last row showing
                        // the preview chosen just above.
                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_271_Response_00510X279A1", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadLength" },
                                    Definition = new BoxItem { Text = System.Text.Encoding.UTF8.GetByteCount(payload).ToString(), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CheckSum" },
                                    Definition = new BoxItem { Text = GetHashString(payload), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "Payload" },
                                    Definition = new BoxItem { Text =payloadPreview, Color = ConsoleColor.Yellow },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        // Reached only with ShowPayLoad on and a payload of 48 characters or more,
                        // as in the 835 branch.
                        if (payloadPreview == "See payload below...")
                        {
                            // The warning box gets the raw payload with its whitespace and line
                            // breaks, unlike the shortened preview.
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.WarningBox(payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                        }

                        break;

                    // Answers with PayloadType X12_277_Response_005010X212. Like 835 but unlike
                    // 271, it logs a "Fetching Payload" box before the fetch.
                    case "X12_005010_Request_Batch_Results_277":

                        multipartContent.Add(StringContentWithoutContentType("X12_277_Response_005010X212"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");

                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("Fetching Payload", false, "Information", 100, RTConfig.Instance.DebugMode));

                        // The result is fetched by payloadID alone; the requested type plays no
                        // part in which payload comes back.
                        payload = FetchResult(payloadID, out ResultSource, out ErrorCode, out ErrorMessage);

                        if (!string.IsNullOrEmpty(payload))
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Fetched results Payload from " + ResultSource, false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        else
                        {
                            // A missing result is reported only through this log box and the
                            // fetch's ErrorCode and ErrorMessage; the method adds no error of its
                            // own.
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Fetched results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        }

                        // PayloadLength counts UTF-8 bytes, not characters. A payload of the three
                        // characters A, B and é sends "4", because é takes two bytes in UTF-8.
                        multipartContent.Add(StringContentWithoutContentType(System.Text.Encoding.UTF8.GetByteCount(payload).ToString()), "\"PayloadLength\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        multipartContent.Add(StringContentWithoutContentType(GetHashString(payload)), "\"CheckSum\"");
                        multipartContent.Add(Utf8ByteArrayContent(payload), "\"Payload\"", ResultSource);
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        // payload.Length counts characters, so the 48 limit here is in characters,
                        // not in the UTF-8 bytes sent as PayloadLength.
                        if (string.IsNullOrWhiteSpace(payload))
                        {
                            payloadPreview = "There is no payload.";
                        }
                        else if (payload.Length < (3 * 16))
                        {
                            payloadPreview = payload;
                        }
                        else
                        {
                            // ShowPayLoad is read once here; the later placeholder test looks only
                            // at the string this line stores.
                            payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : new string(payload.RemoveWhitespace().Take(3 * 16).ToArray()) + "...";
                        }

                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_277_Response_005010X212", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadLength" },
                                    Definition = new BoxItem { Text = System.Text.Encoding.UTF8.GetByteCount(payload).ToString(), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CheckSum" },
                                    Definition = new BoxItem { Text = GetHashString(payload), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "Payload" },
                                    Definition = new BoxItem { Text = payloadPreview, Color = ConsoleColor.Yellow },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        if (payloadPreview == "See payload below...")
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.WarningBox(payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                        }

                        break;

                    // This case and the X215E1 and X216E1_2 results cases share one body. They
                    // differ only in the PayloadType strings they send and log.
                    case "X12_278_Request_Batch_Results_005010X217E1":

                        multipartContent.Add(StringContentWithoutContentType("X12_278_Response_005010X217E1"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");

                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("Fetching Payload", false, "Information", 100, RTConfig.Instance.DebugMode));

                        // Results for 278 requests come from the same FetchResult call, so a
                        // payloadID from any earlier submission type returns whatever is stored
                        // under it.
                        payload = FetchResult(payloadID, out ResultSource, out ErrorCode, out ErrorMessage);

                        if (!string.IsNullOrEmpty(payload))
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Fetched results Payload from " + ResultSource, false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        else
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Fetched results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        }

                        multipartContent.Add(StringContentWithoutContentType(System.Text.Encoding.UTF8.GetByteCount(payload).ToString()), "\"PayloadLength\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        multipartContent.Add(StringContentWithoutContentType(GetHashString(payload)), "\"CheckSum\"");
                        multipartContent.Add(Utf8ByteArrayContent(payload), "\"Payload\"", ResultSource);
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        if (string.IsNullOrWhiteSpace(payload))
                        {
                            payloadPreview = "There is no payload.";
                        }
                        else if (payload.Length < (3 * 16))
                        {
                            payloadPreview = payload;
                        }
                        else
                        {
                            payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : new string(payload.RemoveWhitespace().Take(3 * 16).ToArray()) + "...";
                        }

                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_278_Response_00510X217E1", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadLength" },
                                    Definition = new BoxItem { Text = System.Text.Encoding.UTF8.GetByteCount(payload).ToString(), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CheckSum" },
                                    Definition = new BoxItem { Text = GetHashString(payload), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "Payload" },
                                    Definition = new BoxItem { Text = payloadPreview, Color = ConsoleColor.Yellow },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        if (payloadPreview == "See payload below...")
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.WarningBox(payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                        }

                        break;

                    // Same body as the X217E1 results case, with X215E1 in the PayloadType
                    // strings.
                    case "X12_278_Request_Batch_Results_005010X215E1":

                        multipartContent.Add(StringContentWithoutContentType("X12_278_Response_005010X215E1"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");

                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("Fetching Payload", false, "Information", 100, RTConfig.Instance.DebugMode));

                        // As in the X217E1 results case, the fetch follows the first three parts
                        // and the "Fetching Payload" box.
                        payload = FetchResult(payloadID, out ResultSource, out ErrorCode, out ErrorMessage);

                        if (!string.IsNullOrEmpty(payload))
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Fetched results Payload from " + ResultSource, false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        else
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Fetched results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        }

                        multipartContent.Add(StringContentWithoutContentType(System.Text.Encoding.UTF8.GetByteCount(payload).ToString()), "\"PayloadLength\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        multipartContent.Add(StringContentWithoutContentType(GetHashString(payload)), "\"CheckSum\"");
                        multipartContent.Add(Utf8ByteArrayContent(payload), "\"Payload\"", ResultSource);
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        if (string.IsNullOrWhiteSpace(payload))
                        {
                            payloadPreview = "There is no payload.";
                        }
                        else if (payload.Length < (3 * 16))
                        {
                            payloadPreview = payload;
                        }
                        else
                        {
                            payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : new string(payload.RemoveWhitespace().Take(3 * 16).ToArray()) + "...";
                        }

                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_278_Response_00510X215E1", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadLength" },
                                    Definition = new BoxItem { Text = System.Text.Encoding.UTF8.GetByteCount(payload).ToString(), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CheckSum" },
                                    Definition = new BoxItem { Text = GetHashString(payload), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "Payload" },
                                    Definition = new BoxItem { Text = payloadPreview, Color = ConsoleColor.Yellow },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        if (payloadPreview == "See payload below...")
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.WarningBox(payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                        }

                        break;

                    // Mixed batch submissions and the Acks request and response types below are
                    // accepted but neither forwarded nor logged; each gets an empty body.
                    case "X12_005010_Request_BatchSubmissionMixed":

                        break;

                    case "X12_005010_Response_BatchSubmissionMixed":

                        break;

                    case "X12_005010_Request_Acks":

                        break;

                    case "X12_005010_Response_Acks":
                        break;

                    // Sits among the batch-handling cases, but its body is the same receipt flow
                    // as the other two 278 submissions.
                    case "X12_278_Request_005010X216E1_2":

                        // The file is forwarded before the reply is built, so a throwing
                        // Authorizer call means no receipt is returned.
                        CallIxreNixBatch(RTConfig.Instance.Authorizer, filePath, payloadID);

                        multipartContent.Add(StringContentWithoutContentType("X12_BatchReceiptConfirmation"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        // ReceiverID comes before CORERuleVersion here, as in the 276 receipt and
                        // the other 278 receipts.
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        // ErrorCode is still empty at this point, so this receipt sends an empty
                        // ErrorCode part, like the X217E1 and X215E1 receipts.
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_BatchReceiptConfirmation", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        break;

                    // The X216E1_2 results case: again the shared results body, with its own
                    // PayloadType strings.
                    case "X12_278_Request_Batch_Results_005010X216E1_2":

                        multipartContent.Add(StringContentWithoutContentType("X12_278_Response_005010X216E1_2"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");

                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox("Fetching Payload", false, "Information", 100, RTConfig.Instance.DebugMode));

                        // The same fetch and out-parameter rules as the other results branches.
                        payload = FetchResult(payloadID, out ResultSource, out ErrorCode, out ErrorMessage);

                        if (!string.IsNullOrEmpty(payload))
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Fetched results Payload from " + ResultSource, false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        else
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Fetched results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        }

                        multipartContent.Add(StringContentWithoutContentType(System.Text.Encoding.UTF8.GetByteCount(payload).ToString()), "\"PayloadLength\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        multipartContent.Add(StringContentWithoutContentType(GetHashString(payload)), "\"CheckSum\"");
                        multipartContent.Add(Utf8ByteArrayContent(payload), "\"Payload\"", ResultSource);
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        if (string.IsNullOrWhiteSpace(payload))
                        {
                            payloadPreview = "There is no payload.";
                        }
                        else if (payload.Length < (3 * 16))
                        {
                            payloadPreview = payload;
                        }
                        else
                        {
                            // With ShowPayLoad on, a 200-character payload stores the placeholder
                            // here. The list box then shows "See payload below...", and the
                            // warning box after it prints all 200 characters.
                            payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : new string(payload.RemoveWhitespace().Take(3 * 16).ToArray()) + "...";
                        }

                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_278_Response_005010X216E1_2", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadLength" },
                                    Definition = new BoxItem { Text = System.Text.Encoding.UTF8.GetByteCount(payload).ToString(), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CheckSum" },
                                    Definition = new BoxItem { Text = GetHashString(payload), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "Payload" },
                                    Definition = new BoxItem { Text = payloadPreview, Color = ConsoleColor.Yellow },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        if (payloadPreview == "See payload below...")
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.WarningBox(payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                        }

                        break;

                    // Two 277 request variants and the TA1 submission are accepted with an empty
                    // reply; 277 results are produced only by the Batch_Results_277 case above.
                    case "X12_277_Request_005010X227":

                        break;

                    case "X12_277_Request_005010X213E1_2":

                        break;

                    case "X12_TA1_SubmissionRequest_00501X231A1":

                        break;

                    // The 999 submission gets a ConfirmReceiptReceived reply with no payload,
                    // checksum or length parts.
                    case "X12_999_SubmissionRequest_005010X231A1":

                        // The PayloadType sent, X12_Response_ConfirmReceiptReceived, is also
                        // listed above as a request type that has no handling.
                        multipartContent.Add(StringContentWithoutContentType("X12_Response_ConfirmReceiptReceived"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        // ErrorCode is set to "Success" before the file is forwarded, so this
                        // confirmation carries Success whatever happens in the call below.
                        // ErrorMessage stays empty.
                        ErrorCode = "Success";
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        // ErrorMessage is still empty, so this confirmation always sends an empty
                        // ErrorMessage part.
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");

                        // The ErrorCode row shows "Success" in green here, because the code is
                        // non-empty and equals SUCCESS ignoring case.
                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_Response_ConfirmReceiptReceived", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        // This is the only submission branch that forwards the file after the
                        // reply has been built and logged rather than before. The extra "999"
                        // argument goes to the EligibilityResponder call. If the call throws, the
                        // catch rethrows and the built content is never returned, although its log
                        // entry was already saved.
                        CallIxreNixBatch(RTConfig.Instance.EligibilityResponder, filePath, payloadID, "999");

                        break;


                    // Unlike most results cases, this one saves no "Fetching Payload" box before
                    // the fetch.
                    case "X12_999_RetrievalRequest_005010X231A1":

                        // Acknowledgments come from FetchAck, again keyed by payloadID with the
                        // same out parameters. Here the fetch runs before any part is added, so
                        // every part, PayloadType included, follows it.
                        payload = FetchAck(payloadID, out ResultSource, out ErrorCode, out ErrorMessage);

                        if (!string.IsNullOrEmpty(payload))
                        {
                            // Success here means only that FetchAck returned a non-empty string;
                            // ErrorCode is not checked.
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Fetched results Payload from " + ResultSource, false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        else
                        {
                            // On failure the reply is still built in full, with PayloadLength "0"
                            // and the error fields that FetchAck returned.
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Fetched results Payload failed.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        }

                        // PayloadType is added only after FetchAck, so a throwing fetch leaves no
                        // part at all. In the results cases the first three parts already sit in
                        // the content that the rethrow discards.
                        multipartContent.Add(StringContentWithoutContentType("X12_999_Response_005010X231A1"), "\"PayloadType\"");
                        multipartContent.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
                        multipartContent.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");
                        // As in the results branches, FetchAck has to return a string; an empty
                        // one gives "0".
                        multipartContent.Add(StringContentWithoutContentType(System.Text.Encoding.UTF8.GetByteCount(payload).ToString()), "\"PayloadLength\"");
                        multipartContent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        multipartContent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        multipartContent.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
                        multipartContent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        // CheckSum and PayloadLength describe the acknowledgment text that
                        // FetchAck returned, computed the same way as for results.
                        multipartContent.Add(StringContentWithoutContentType(GetHashString(payload)), "\"CheckSum\"");
                        multipartContent.Add(Utf8ByteArrayContent(payload), "\"Payload\"", ResultSource);
                        multipartContent.Add(StringContentWithoutContentType(ErrorCode), "\"ErrorCode\"");
                        multipartContent.Add(StringContentWithoutContentType(ErrorMessage), "\"ErrorMessage\"");



                        // The preview rules are the same as in the results branches: 48 characters
                        // or more are shortened or dumped in full depending on ShowPayLoad.
                        if (string.IsNullOrWhiteSpace(payload))
                        {
                            payloadPreview = "There is no payload.";
                        }
                        else if (payload.Length < (3 * 16))
                        {
                            payloadPreview = payload;
                        }
                        else
                        {
                            // The 48-character cut and the placeholder apply to acknowledgments
                            // exactly as they do to results.
                            payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : new string(payload.RemoveWhitespace().Take(3 * 16).ToArray()) + "...";
                        }

                        // The same twelve rows as the result boxes, with the 999 response type in
                        // the first row.
                        _rtLogger.SaveToRealTimeLog(payloadID, "S",
                            ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadType" },
                                    Definition = new BoxItem { Text = "X12_999_Response_005010X231A1", Color= ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ProcessingMode" },
                                    Definition = new BoxItem { Text = "Batch", Color= ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadID" },
                                    Definition = new BoxItem { Text = payloadID, Color= ConsoleColor.Yellow },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "PayloadLength" },
                                    Definition = new BoxItem { Text = System.Text.Encoding.UTF8.GetByteCount(payload).ToString(), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "TimeStamp" },
                                    Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "SenderID" },
                                    Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ReceiverID" },
                                    Definition = new BoxItem { Text = senderID, Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CORERuleV" },
                                    Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "CheckSum" },
                                    Definition = new BoxItem { Text = GetHashString(payload), Color = ConsoleColor.Cyan },
                                },
                                new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorCode" },
                                    Definition = new BoxItem { Text = string.IsNullOrEmpty(ErrorCode) ? "Success" : ErrorCode, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "ErrorMessage" },
                                    Definition = new BoxItem { Text = ErrorMessage, Color = !string.IsNullOrEmpty(ErrorCode) && ErrorCode.ToUpper() != "SUCCESS" ? ConsoleColor.Red : ConsoleColor.Green },
                                },
                                 new BoxDefinition
                                {
                                    Word = new BoxItem { Text = "Payload" },
                                    Definition = new BoxItem { Text = payloadPreview, Color = ConsoleColor.Yellow },
                                },
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));

                        if (payloadPreview == "See payload below...")
                        {
                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.WarningBox(payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                        }

                        break;

                    // A request typed as the receipt confirmation itself, or as CoreEnvelopeError,
                    // gets an empty body and no log entry.
                    case "X12_BatchReceiptConfirmation":

                        break;

                    case "CoreEnvelopeError":

                        break;

                    // Unknown payload types are logged as unsupported but not rejected. The method
                    // still returns the empty multipart content, and no exception reaches the
                    // catch.
                    default:

                        // The unsupported type is written into the log text as given, including
                        // any unusual characters in it.
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("PayloadType " + payloadType + " not supported.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        // After this break the empty content is returned, and the finally's
                        // BulkWrite writes the unsupported-type entry.
                        break;
                }

                // The content is returned undisposed and the caller owns it. Disposing
                // MultipartFormDataContent also disposes every part added above.
                return multipartContent;
            }
            catch (Exception ex)
            {
                // Runs for any exception thrown in the switch, including a failing forward call or
                // fetch. The exception message is recorded in the transaction log under payloadID,
                // passed in both of the first two positions, together with the instance's
                // _TradingPartnerID.
                SaveToTransLog(payloadID, payloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, 1,
                    "SERVER", LogUtil.MessageFromException(ex));
                // The full exception, stack included, goes to the NLog logger as an error.
                _logger.Error(ex);

                // A CPU usage and available RAM reading taken at the time of the failure is logged
                // next to the error.
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());

                // throw; keeps the original stack trace. The caller gets the same exception, and
                // the partly built content is not returned.
                throw;
            }
            finally
            {
                // Runs on both the return and the rethrow, so the real-time entries saved in any
                // branch, including the unsupported-type error, go through BulkWrite once per
                // call.
                _rtLogger.BulkWrite();
            }
        }
    }
}
