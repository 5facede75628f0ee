/*
 * Handles the file side of real-time payload exchange. It builds an error envelope back to a
 * sender as multipart form fields. It reads a stored response or acknowledgement by looking up the
 * payload's TRANS_LOG row and opening the file path stored there. It also writes incoming payload
 * text into the configured Inbox folder. The methods share RTConfig.Instance for settings,
 * _rtLogger for per-payload logs and _logger for exceptions, and the fetch methods use
 * _dbSettings; failures are logged and turned into empty results, an empty filePath, or errorCode
 * and errorMessage out values rather than thrown.
 */
using IxreNix.Common.Models;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.Logger;
using IxreNix.Logger.ConsoleLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using NLog;
using System.Text.RegularExpressions;
using IxreNix.BLL.Logger;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {

        /// <summary>
        /// Call this method when authentication fails or when the batch payload fails
        /// The failure failure needs to be sent back to the original sender so they know not to expect a transaction response
        /// This takes the incoming sender and receiver and swaps them when sending the error back to the sender
        /// </summary>
        /// <param name="response"></param>
        /// <param name="payloadID"></param>
        /// <param name="senderID"></param>
        /// <param name="receiverID"></param>
        /// <param name="showOutput"></param>
        private void BuildReceiverErrorResponse(MultipartFormDataContent response, string payloadID,
            string senderID, string receiverID, bool showOutput = false)
        {
            // Records a transaction log entry keyed only by the payload ID, with every other
            // argument empty or null, before the envelope is built.
            SaveToTransLog(payloadID, payloadID, "", "", "", null, null, "", "", null, null,
                null, null, null, null, null, null, null);

            // Each part name carries literal double quotes; the value CoreEnvelopeError marks the
            // whole reply as an error envelope.
            response.Add(StringContentWithoutContentType("CoreEnvelopeError"), "\"PayloadType\"");
            response.Add(StringContentWithoutContentType("Batch"), "\"ProcessingMode\"");
            response.Add(StringContentWithoutContentType(payloadID), "\"PayloadID\"");
            // PayloadLength 0, an empty CheckSum and an empty Payload are consistent with each
            // other, since no payload travels with this error.
            response.Add(StringContentWithoutContentType("0"), "\"PayloadLength\"");
            // The "s" format gives sortable local time as yyyy-MM-ddTHH:mm:ss with no offset.
            response.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
            // Sender and receiver are swapped: this service's configured SenderID goes out as
            // sender and the incoming senderID becomes ReceiverID, so the error returns to whoever
            // sent the message.
            response.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
            response.Add(StringContentWithoutContentType(senderID), "\"ReceiverID\"");
            response.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
            response.Add(StringContentWithoutContentType(""), "\"CheckSum\"");
            response.Add(StringContentWithoutContentType(""), "\"Payload\"");
            // The error code and message are fixed, so every caller sends the same text whatever
            // actually failed.
            response.Add(StringContentWithoutContentType("Sender"), "\"ErrorCode\"");
            response.Add(StringContentWithoutContentType("Failed to connect to backend system IxreNix to process this message"), "\"ErrorMessage\"");

            // Only logs a boxed copy of the reply under the payload ID; the response itself is
            // fully built by the Add calls above.
            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.List(
               "RESPONSE", new List<BoxDefinition>
                {
                    new BoxDefinition() { Word = new BoxItem{ Text = "PayloadType" }, Definition = new BoxItem{ Text = "X12_999_Response_005010X231A1", Color = ConsoleColor.Cyan}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "ProcessingMode" }, Definition = new BoxItem{ Text = "Batch", Color = ConsoleColor.Cyan}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "PayloadID" }, Definition = new BoxItem{ Text = payloadID, Color = ConsoleColor.Yellow}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "PayloadLength" }, Definition = new BoxItem{ Text = "0", Color = ConsoleColor.Cyan}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "TimeStamp" }, Definition = new BoxItem{ Text = $"{DateTime.Now.ToString()}", Color = ConsoleColor.Cyan}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "SenderID" }, Definition = new BoxItem{ Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "ReceiverID" }, Definition = new BoxItem{ Text = senderID, Color = ConsoleColor.Cyan}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "CORERuleV" }, Definition = new BoxItem{ Text = "2.2.0", Color = ConsoleColor.Cyan}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "CheckSum" }, Definition = new BoxItem{ Text = GetHashString(""), Color = ConsoleColor.Cyan}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "ErrorCode" }, Definition = new BoxItem{ Text = "Sender", Color = ConsoleColor.Red}},
                    new BoxDefinition() { Word = new BoxItem{ Text = "ErrorMessage" }, Definition =
                        new BoxItem{ Text = "Failed to connect to backend system IxreNix to process this message", Color = ConsoleColor.Red}},
                    new BoxDefinition{ Word = new BoxItem{ Text = "Payload" }, Definition = new BoxItem { Text = "", Color = ConsoleColor.Yellow}}
                }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));
        }

        /// <summary>
        /// Pull an ack or response from database
        /// </summary>
        /// <param name="payloadID"></param>
        /// <returns></returns>
        private string FetchResult(string payloadID, out string fileName, out string errorCode, out string errorMessage)
        {
            // All three out values start empty, so paths that set only some of them, such as a row
            // with neither file nor error, still return defined strings.
            errorCode = "";
            errorMessage = "";
            fileName = "";
            DBManager dbManager;

            try
            {
                // Creating the DBManager has its own try, so a failure here gets its own log text
                // before returning the generic Receiver error.
                dbManager = new DBManager(_dbSettings);
            }
            catch (Exception e)
            {
                errorCode = "Receiver";
                errorMessage = "The message could not be processed for reasons attributable to the Receiver.";

                _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorList(new List<string>()
                {
                    DateTime.Now.ToString() + ": Unable to open DB connection",
                    e.Message
                }, false, "Error", RTConfig.Instance.DebugMode));

                _logger.Error(e);
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                return "";
            }

            // Single quotes in the ID are doubled so the value stays inside the SQL literal, for
            // example AB'12 becomes AB''12; a null ID is treated as empty.
            string query = "SELECT * from TRANS_LOG WHERE PayloadID = '" + (payloadID ?? "").Replace("'", "''") + "'";

            try
            {
                // GetDataReader hands back the connection through conn; the nested using disposes
                // it along with the reader on every return or exception.
                using (var reader = dbManager.GetDataReader(query, CommandType.Text, null, out var conn))
                {
                    using (conn)
                    {
                        // Only the first matching row is read; any others with the same PayloadID
                        // are ignored.
                        if (reader.Read() == true)
                        {
                            var uri = reader["ResponseFile"].ToString();
                            // The file name is the text after the last backslash, so
                            // C:\Out\R42.edi gives R42.edi; with no backslash LastIndexOf returns
                            // -1 and the whole string is kept, and an empty path gives an empty
                            // name.
                            fileName = uri.Substring(uri.LastIndexOf('\\') + 1);
                            // A row with a ResponseFile path returns that file's text with
                            // errorCode Success; a missing or unreadable file throws into the
                            // catch below and becomes a Receiver error.
                            if (string.IsNullOrEmpty(uri) == false)
                            {
                                string payload;
                                using (var sr = File.OpenText(uri))
                                {
                                    payload = sr.ReadToEnd();
                                }

                                errorCode = "Success";
                                errorMessage = "";
                                return payload;
                            }

                            // A row without a response file may hold its own error; that code and
                            // message are passed on unless the code is blank or equals Success in
                            // any case, which leaves both empty.
                            var error = reader["ErrorCode"].ToString();
                            if (string.IsNullOrWhiteSpace(error) == false && error.Equals("Success", StringComparison.CurrentCultureIgnoreCase) == false)
                            {
                                errorCode = error;
                                errorMessage = reader["ErrorMessage"].ToString();
                            }

                            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox(
                                $"Query for PayloadID: " + payloadID + " yielded no results.", false, "Error", 100, RTConfig.Instance.DebugMode));

                            return "";
                        }

                        // No matching row at all is reported as NotFound, unlike a row that exists
                        // without a response.
                        errorCode = "NotFound";
                        errorMessage = "Response not found.";

                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox(
                            $"{DateTime.Now.ToString()} Query for PayloadID: " + payloadID + " yielded no results.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        return "";
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while querying or reading the file ends here with the generic
                // Receiver error and an empty result.
                errorCode = "Receiver";
                errorMessage = "The message could not be processed for reasons attributable to the Receiver.";

                _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorList(new List<string>()
                {
                    DateTime.Now.ToString() + ": Query for PayloadID: " + payloadID + " failed.",
                    e.Message
                }, false, "Error", RTConfig.Instance.DebugMode));

                _logger.Error(e);
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                return "";
            }
        }

        /// <summary>
        /// Pull an ack or response from database
        /// </summary>
        /// <param name="payloadID"></param>
        /// <returns></returns>
        private string FetchAck(string payloadID, out string fileName, out string errorCode, out string errorMessage)
        {
            // errorCode and errorMessage are not preset here; every exit path below assigns both,
            // as C# requires for out parameters.
            fileName = "";
            DBManager dbManager;

            try
            {
                dbManager = new DBManager(_dbSettings);
            }
            catch (Exception e)
            {
                errorCode = "Receiver";
                errorMessage = "The message could not be processed for reasons attributable to the Receiver.";

                _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorList(new List<string>()
                {
                    DateTime.Now.ToString() + ": Cannot connect to Database.",
                    e.Message
                }, false, "Error", RTConfig.Instance.DebugMode));

                _logger.Error(e);
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                return "";
            }

            string query = "SELECT * FROM TRANS_LOG WHERE PayloadID = '" + (payloadID ?? "").Replace("'", "''") + "'";

            try
            {
                using (var reader = dbManager.GetDataReader(query, CommandType.Text, null, out var conn))
                {
                    using (conn)
                    {
                        if (reader.Read() == true)
                        {
                            var uri = reader["AcknowledgementFile"].ToString();
                            // A whitespace-only path counts as no acknowledgement, and fileName is
                            // only set when a path exists, so it stays empty on every other exit.
                            if (string.IsNullOrWhiteSpace(uri) == false)
                            {
                                fileName = uri.Substring(uri.LastIndexOf('\\') + 1);
                                string payload;
                                using (var sr = File.OpenText(uri))
                                {
                                    payload = sr.ReadToEnd();
                                }

                                errorCode = "Success";
                                errorMessage = "";
                                return payload;
                            }
                        }

                        // Reached both when no row matches and when the row lacks an
                        // acknowledgement file; any ErrorCode stored on the row is not used, so
                        // both cases report NotFound.
                        errorCode = "NotFound";
                        errorMessage = "Ack not found.";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox(
                            $"{DateTime.Now.ToString()} Query for Ack: " + payloadID + " yielded no results.", false, "Error", 100, RTConfig.Instance.DebugMode));
                        return "";
                    }
                }
            }
            catch (Exception e)
            {
                // Errors opening or reading the acknowledgement file also end here as a Receiver
                // error.
                errorCode = "Receiver";
                errorMessage = "The message could not be processed for reasons attributable to the Receiver.";

                _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorList(new List<string>()
                {
                    DateTime.Now.ToString() + ": Query for Ack: " + payloadID + " failed.",
                    e.Message
                }, false, "Error", RTConfig.Instance.DebugMode));

                _logger.Error(e);
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                return "";
            }
        }

        /// <summary>
        /// Write the Payload to a an Inbox folder so that the Real Time Server can pick it up
        /// </summary>
        /// <param name="senderID"></param>
        /// <param name="payloadID"></param>
        /// <param name="timeStamp"></param>
        /// <param name="payload"></param>
        private void WritePayloadToInbox(string senderID, string payloadID, string timeStamp, string payload, out string filePath)
        {
            try
            {
                // Parsing uses the current culture; text that cannot be parsed throws here and is
                // caught below, leaving filePath empty and nothing written.
                DateTime parsedTimeStamp = Convert.ToDateTime(timeStamp);

                // Without a configured Inbox no path can be built, so filePath is cleared and the
                // method returns before touching the disk.
                if (string.IsNullOrWhiteSpace(RTConfig.Instance.Inbox))
                {
                    filePath = string.Empty;
                    _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Inbox has not been specified. File will not be written to disc.", false, "Error", 100, RTConfig.Instance.DebugMode));
                    _rtLogger.SaveSummaryToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Inbox has not been specified. File will not be written to disc.", false, "Error", 100, RTConfig.Instance.DebugMode));
                    return;
                }
                // Joins sender ID, payload ID and a 14-digit yyyyMMddHHmmss stamp, so Inbox C:\In,
                // sender S1 and payload P9 give C:\In\S1_P9_ plus the digits and .edi. Payloads
                // with the same sender, ID and second map to one file, and the later write
                // replaces the earlier.
                filePath = RTConfig.Instance.Inbox + "\\" + senderID + "_" + payloadID + "_" + parsedTimeStamp.ToString("yyyyMMddHHmmss") + ".edi";
                // Every character outside ASCII 0 to 127 is removed from the whole path, so the
                // name can differ from the IDs passed in.
                filePath = Regex.Replace(filePath, @"[^\u0000-\u007F]", string.Empty);

                // The Inbox is stripped the same way so both sides compare alike. IDs with
                // separators or dot segments can move the resolved file, for example a sender ID
                // of ..\x lands it in the Inbox's parent, and such paths raise an IOException that
                // the catch below logs.
                if (!IsDirectlyInFolder(filePath, Regex.Replace(RTConfig.Instance.Inbox, @"[^\u0000-\u007F]", string.Empty)))
                {
                    throw new IOException("The payload file name does not resolve to a file inside the Inbox folder.");
                }

                // An empty or whitespace payload writes no file, and filePath is cleared, so it is
                // non-empty only when a file was written.
                if (!string.IsNullOrWhiteSpace(payload))
                {
                    // Writes the text as UTF-8, creating the file or overwriting one with the same
                    // name.
                    File.WriteAllText(filePath, payload);
                    _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox(
                       "File written to: " + filePath, false, "Information", 100, RTConfig.Instance.DebugMode));
                }
                else
                {
                    filePath = string.Empty;

                    _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox(
                   $"File can not be written, payload is empty", false, "Information", 100, RTConfig.Instance.DebugMode));
                    _rtLogger.SaveSummaryToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox(
                  $"File can not be written, payload is empty", false, "Information", 100, RTConfig.Instance.DebugMode));
                }

            }
            catch (Exception e)
            {
                // Any failure here, from parsing, the folder check or the write, clears filePath
                // and is logged to both the detailed and summary real-time logs.
                filePath = string.Empty;

                _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorList(new List<string>()
                {
                    string.Format("{0}: Could not write Payload with ID: {1} to Inbox.", DateTime.Now, payloadID),
                    e.Message
                }, false, "Error", RTConfig.Instance.DebugMode));

                _rtLogger.SaveSummaryToRealTimeLog(payloadID, "S", ConsoleBox.ErrorList(new List<string>()
                {
                    string.Format("{0}: Could not write Payload with ID: {1} to Inbox.", DateTime.Now, payloadID),
                    e.Message
                }, false, "Error", RTConfig.Instance.DebugMode));
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Returns true only when the file's parent directory, after both paths are made absolute,
        /// is the folder itself; files in a subfolder or elsewhere fail. GetFullPath resolves
        /// relative paths against the current directory and collapses dot segments before the
        /// comparison.
        /// </summary>
        private static bool IsDirectlyInFolder(string filePath, string folder)
        {
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // GetDirectoryName returns null for a root path, which becomes an empty string and so
            // never matches the folder.
            var fileDir = (Path.GetDirectoryName(Path.GetFullPath(filePath)) ?? string.Empty).TrimEnd(separators);
            // Trailing separators are trimmed on both sides so C:\In\ and C:\In compare equal.
            var baseDir = Path.GetFullPath(folder).TrimEnd(separators);
            // The ordinal comparison ignores case, so C:\INBOX equals C:\Inbox.
            return string.Equals(fileDir, baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
