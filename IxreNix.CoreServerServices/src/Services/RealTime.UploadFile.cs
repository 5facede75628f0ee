/*
 * Handles one multipart upload for a trading-partner exchange and returns a multipart/form-data
 * response stream. UploadFile parses the form, logs the call, and returns a maintenance-mode
 * envelope error at once when service mode is on. Otherwise it checks the caller (username and
 * password against the TradingPartner table, unless certificate auth is in effect) and writes the
 * payload to the inbox. It then rejects senders whose partner ID differs, and answers either by
 * real-time processing with a fetched result or acknowledgement, or by a batch response. The
 * instance fields _TradingPartnerID and _TradingPartnerName carry the authenticated partner from
 * the lookup into the sender check and the transaction log, and every exit flushes the real-time
 * log.
 */
using IxreNix.BLL.Logger;
using IxreNix.Common.Models;
using IxreNix.Common.Utils;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.Logger;
using IxreNix.Logger.ConsoleLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Runtime.Versioning;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using IDbConnection = System.Data.IDbConnection;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        #region IMIME Members
        /// <summary>
        /// Every successful branch returns a MemoryStream rewound to position 0, with the outgoing
        /// Content-Type set to the same boundary used to build the body. The only path that returns
        /// null is a parser failure. Exceptions are recorded in the transaction log and then
        /// rethrown to the host.
        /// </summary>
        public Stream UploadFile(System.IO.Stream request)
        {
            // Set before the try so the outer catch can still log against it if parsing throws
            // before the payloadid field is read; in that case the ID is empty.
            string _PayloadID = string.Empty;
            try
            {
                HttpMultipartParser parser = new HttpMultipartParser(request, "payload");

                // When the multipart body cannot be parsed, nothing is logged per payload; control
                // falls through to the error log and null return at the end.
                if (parser.Success)
                {
                    string _username = null;
                    string _password = null;

                    // Under certificate auth the credential fields are never read and both stay
                    // null, which also skips the null-credential check and the database login
                    // below.
                    if (!IsCertificateAuth())
                    {
                        _username = parser.Parameters["username"];
                        _password = parser.Parameters["password"];
                    }

                    string _payloadtype = parser.Parameters["payloadtype"];
                    string _processingmode = parser.Parameters["processingmode"];
                    string _timeStamp = parser.Parameters["timestamp"];
                    _PayloadID = parser.Parameters["payloadid"];
                    string _senderId = parser.Parameters["senderid"];
                    string _receiverId = parser.Parameters["receiverid"];
                    string _CORERuleVersion = parser.Parameters["coreruleversion"];
                    string _payload = "";

                    // An initial transaction-log row is written as soon as a file part exists,
                    // using the payload ID as both file name and ID, before any authentication has
                    // happened.
                    if (parser.FileContents != null)
                    {
                        SaveToTransLog(_PayloadID, _PayloadID, "", "", "", DateTime.Now, DateTime.Now.TimeOfDay, "", "", null, null, null, null);
                    }

                    _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.InformationList(new List<string>() { DateTime.Now.ToString(), "Incoming MIME Request..." }, RTConfig.Instance.DebugMode));

                    try
                    {
                        // A missing file part becomes an empty byte array, so _payload is ""
                        // rather than null and the preview logic below reports "There is no
                        // payload."
                        _payload = Encoding.UTF8.GetString(parser.FileContents ?? new byte[0]);
                    }
                    catch (Exception ex)
                    {
                        // The decode error is logged only when processing mode is exactly
                        // "RealTime"; in every case processing continues with _payload left as "".
                        if (_processingmode == "RealTime")
                        {
                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.ErrorList(new List<string>() { DateTime.Now + ": Payload in unrecognizable format.", ex.Message }, RTConfig.Instance.DebugMode));
                        }
                    }



                    _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.InformationList(new List<string>() { DateTime.Now.ToString("HH:mm:ss;fff") + " Call received", "Validating incoming MIME message.", string.Format("User identified as: {0}.", _username) }, RTConfig.Instance.DebugMode));

                    // Maintenance mode short-circuits before credentials are checked or anything
                    // is written to the inbox. The console box and the wire response use different
                    // text: the response message adds the prefix "Service intentionally disabled:
                    // " before the configured message and back-in-service date.
                    if (RTConfig.Instance.ServiceModeStatus)
                    {
                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                        {
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadType" },
                                Definition = new BoxItem { Text = "COREEnvelopeError", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ProcessingMode" },
                                Definition = new BoxItem { Text = "RealTime", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadID" },
                                Definition = new BoxItem { Text = _PayloadID, Color = ConsoleColor.Yellow }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "TimeStamp" },
                                Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "SenderID" },
                                Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ReceiverID" },
                                Definition = new BoxItem { Text = _senderId, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "CORERuleV" },
                                Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ErrorCode" },
                                Definition = new BoxItem { Text = "503", Color = ConsoleColor.Red }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ErrorMessage" },
                                Definition = new BoxItem { Text = string.Concat(RTConfig.Instance.ServiceModeServiceMessage.Trim(), " ", RTConfig.Instance.ServiceModeBackInServiceDate), Color = ConsoleColor.Red
                                }
                            }
                        }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2,
                        RTConfig.Instance.DebugMode));

                        // The boundary passed here must match the one written into the
                        // Content-Type header below character for character, or the client cannot
                        // split the parts. Part names are given with their own quotes so they
                        // appear quoted in each Content-Disposition header.
                        MultipartFormDataContent responseContent = new MultipartFormDataContent("---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m") //boundary
                    {
                        { StringContentWithoutContentType("COREEnvelopeError"), "\"PayloadType\"" },
                        { StringContentWithoutContentType("RealTime"), "\"ProcessingMode\"" },
                        { StringContentWithoutContentType(_PayloadID), "\"PayloadID\"" },
                        { StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"" },
                        { StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"" },
                        { StringContentWithoutContentType(_senderId), "\"ReceiverID\"" },
                        { StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"" },
                        { StringContentWithoutContentType("503"), "\"ErrorCode\"" },
                        { StringContentWithoutContentType(string.Concat("Service intentionally disabled: ", RTConfig.Instance.ServiceModeServiceMessage.Trim(), " ", RTConfig.Instance.ServiceModeBackInServiceDate)), "\"ErrorMessage\"" }
                    };
                        // WebOperationContext.Current is the ambient WCF web context, so this
                        // header is set on the response for the current call.
                        WebOperationContext.Current.OutgoingResponse.ContentType = "multipart/form-data; boundary=---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m"; //boundary

                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        // The async copy is blocked on with Wait, so serialization finishes before
                        // the stream is returned to the host.
                        responseContent.CopyToAsync(ms).Wait();
                        // Rewinding is required because CopyToAsync leaves the position at the
                        // end; without it the host would read an empty body.
                        ms.Position = 0;

                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox(DateTime.Now + " Sending Response", false, "Success", 100, RTConfig.Instance.DebugMode));
                        return ms;
                    }

                    // Missing credentials raise a FaultException, which the outer catch writes to
                    // the transaction log with status 1 before rethrowing.
                    if (!IsCertificateAuth())
                    {
                        if (_username == null || _password == null)
                        {
                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.ErrorBox("Validation failed. NULL Username or Password", false, "Error", 100, RTConfig.Instance.DebugMode));
                            throw new FaultException("NULL Username or Password");
                        }
                    }

                    _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.InformationBox("Opening connection to DB.", false, "Information", 100, RTConfig.Instance.DebugMode));

                    try
                    {
                        // The lookup runs only for username and password callers; on the
                        // certificate path _TradingPartnerID and _TradingPartnerName are not
                        // assigned in this method and keep whatever values the instance already
                        // holds.
                        if (!IsCertificateAuth())
                        {
                            DBManager _dbHelper = new DBManager(_dbSettings);
                            string coreUserQuery = "SELECT * from TradingPartner WHERE CoreUser = @CoreUser";
                            // A null username is sent as DBNull so the parameter is always bound.
                            IDbDataParameter[] coreUserParameters = new IDbDataParameter[] { new SqlParameter("@CoreUser", (object)_username ?? DBNull.Value) };
                            {
                                // GetDataReader hands back the connection through its out
                                // parameter, and the second using disposes that connection
                                // together with the reader.
                                using (var reader = _dbHelper.GetDataReader(coreUserQuery, System.Data.CommandType.Text, coreUserParameters, out IDbConnection conn))
                                using (conn)
                                {
                                    // Only the first matching row is examined; an empty result is
                                    // treated the same as a wrong password.
                                    if (reader.Read())
                                    {
                                        // Both values are compared with the string operator, which
                                        // is ordinal and case-sensitive, so the username must
                                        // match the stored CoreUser exactly as well as the
                                        // password.
                                        if (reader["CoreUser"].ToString() != _username ||
                                            reader["CorePassword"].ToString() != _password)
                                        {
                                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.ErrorBox("Login failed. Incorrect Username/Password.", false, "Error", 100, RTConfig.Instance.DebugMode));
                                            throw new FaultException("Username/Password not found.");
                                        }

                                        // These instance fields feed the sender check and the
                                        // "partner*file" names written to the transaction log
                                        // later in this call.
                                        _TradingPartnerID = reader["TradingPartnerID"].ToString();
                                        _TradingPartnerName = reader["NAME"].ToString();
                                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox("User Authenticated.", false, "Success", 100, RTConfig.Instance.DebugMode));
                                    }
                                    else
                                    {
                                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.ErrorBox("Login failed. Incorrect Username/Password.", false, "Error", 100, RTConfig.Instance.DebugMode));
                                        throw new FaultException("Username/Password not found.");
                                    }
                                }
                            }
                        }
                    }
                    catch (FaultException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Non-fault database errors are logged with current CPU and RAM figures
                        // and rethrown; the outer catch then logs them a second time into the
                        // transaction log.
                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.ErrorList(new List<string>() { "Connection to DB failed.", ex.Message }, RTConfig.Instance.DebugMode));
                        _logger.Error(ex);
                        _logger.Info(string.Concat("CurrentCpuUsage: ", getCurrentCpuUsage(), ", AvailableRAM: ", getAvailableRAM()));
                        throw;
                    }

                    // The payload is written to the inbox before the sender check and processing
                    // mode are applied, so even a request later refused as UnAuthorized leaves a
                    // file and a log row.
                    WritePayloadToInbox(_senderId, _PayloadID, _timeStamp, _payload, out string outFilePath);
                    if (!string.IsNullOrWhiteSpace(outFilePath))
                    {
                        // The log file name joins the partner ID and the last path segment,
                        // splitting on either slash. For example partner "TP1" and path
                        // "C:\in\abc.txt" give "TP1*abc.txt".
                        string _OriginalFileName = string.Concat(_TradingPartnerID, "*", outFilePath.Split('\\', '/').Last());
                        SaveToTransLog(_OriginalFileName, _PayloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null);
                    }

                    // These defaults hold for the batch path; the real-time path overwrites them
                    // through out parameters.
                    string responseType = "";

                    string _strErrCd = "";
                    string _strErrMsg = "";
                    string payloadPreview = "";
                    if (string.IsNullOrWhiteSpace(_payload))
                    {
                        payloadPreview = "There is no payload.";
                    }
                    else
                    {
                        // Payloads under 48 characters are shown whole, whitespace included.
                        if (_payload.Length < 48)
                        {
                            payloadPreview = _payload;
                        }
                        else
                        {
                            // For longer payloads either the marker text is used, so the full body
                            // is dumped separately, or whitespace is removed and the first 48
                            // remaining characters are kept. For example, a 60-character payload
                            // containing 20 spaces becomes its 40 non-space characters plus "...".
                            payloadPreview = RTConfig.Instance.ShowPayLoad ? "See payload below..." : string.Concat(new string(_payload.RemoveWhitespace().Take(48).ToArray()), "...");
                        }
                    }

                    _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.List("REQUEST", new List<BoxDefinition>() {
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadType" },
                                Definition = new BoxItem { Text = _payloadtype, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ProcessingMode" },
                                Definition = new BoxItem { Text = _processingmode, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadID" },
                                Definition = new BoxItem { Text = _PayloadID, Color = ConsoleColor.Yellow }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "TimeStamp" },
                                Definition = new BoxItem { Text = _timeStamp, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "SenderID" },
                                Definition = new BoxItem { Text = _senderId, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ReceiverID" },
                                Definition = new BoxItem { Text = _receiverId, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "CORERuleV" },
                                Definition = new BoxItem { Text = _CORERuleVersion, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "Payload" },
                                Definition = new BoxItem { Text = payloadPreview, Color = ConsoleColor.Yellow }
                            }
                        }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2,
                        RTConfig.Instance.DebugMode));


                    // The marker string is compared literally here and again for the response
                    // dump, so changing its text in one place breaks the matching check.
                    if (payloadPreview == "See payload below...")
                    {
                        // The full request payload is logged in a warning box sized to
                        // largestWindowWidth rather than the fixed width of 100 used elsewhere.
                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.WarningBox(_payload, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                    }



                    // Authorization requires the authenticated partner ID to equal the senderid
                    // form field exactly; any mismatch, including a null on one side, returns an
                    // UnAuthorized envelope error instead of a fault.
                    if (_TradingPartnerID != _senderId)
                    {
                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                        {
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadType" },
                                Definition = new BoxItem { Text = "COREEnvelopeError", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ProcessingMode" },
                                Definition = new BoxItem { Text = "RealTime", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadID" },
                                Definition = new BoxItem { Text = _PayloadID, Color = ConsoleColor.Yellow }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "TimeStamp" },
                                Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "SenderID" },
                                Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ReceiverID" },
                                Definition = new BoxItem { Text = _senderId, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "CORERuleV" },
                                Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ErrorCode" },
                                Definition = new BoxItem { Text = "UnAuthorized", Color = ConsoleColor.Red }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ErrorMessage" },
                                Definition = new BoxItem { Text = "The username/password or Client certificate could not be verified.", Color = ConsoleColor.Red
                                }
                            }
                        }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2,
                        RTConfig.Instance.DebugMode));

                        MultipartFormDataContent responseContent = new MultipartFormDataContent("---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m") //boundary
                    {
                        { StringContentWithoutContentType("COREEnvelopeError"), "\"PayloadType\"" },
                        { StringContentWithoutContentType("RealTime"), "\"ProcessingMode\"" },
                        { StringContentWithoutContentType(_PayloadID), "\"PayloadID\"" },
                        { StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"" },
                        { StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"" },
                        { StringContentWithoutContentType(_senderId), "\"ReceiverID\"" },
                        { StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"" },
                        { StringContentWithoutContentType("UnAuthorized"), "\"ErrorCode\"" },
                        { StringContentWithoutContentType("The username/password or Client certificate could not be verified."), "\"ErrorMessage\"" }
                    };
                        WebOperationContext.Current.OutgoingResponse.ContentType = "multipart/form-data; boundary=---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m"; //boundary

                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        responseContent.CopyToAsync(ms).Wait();
                        ms.Position = 0;

                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox(DateTime.Now + " Sending Response", false, "Success", 100, RTConfig.Instance.DebugMode));

                        return ms;
                    }

                    

                    // Processing mode is matched case-insensitively here, so "realtime" and
                    // "RealTime" both take the real-time path; any other value falls through to
                    // the batch response.
                    if (_processingmode.ToLower() == "realtime")
                    {
                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.InformationBox(string.Concat("Processing ", _PayloadID, " in RealTime."), false, "Information", 100, RTConfig.Instance.DebugMode));
                        // ExecuteRealTimeResponse processes the inbox file and reports the
                        // response payload type, an error code and an error message through out
                        // parameters.
                        ExecuteRealTimeResponse(_payloadtype, outFilePath, _PayloadID, out responseType, out _strErrCd, out _strErrMsg);

                        // An empty code counts as success, but the comparison is case-sensitive,
                        // so a code such as "SUCCESS" still takes this envelope-error branch.
                        if (!string.IsNullOrWhiteSpace(_strErrCd) && _strErrCd != "Success")
                        {
                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.List("RESPONSE", new List<BoxDefinition>()
                            {
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadType" },
                                Definition = new BoxItem { Text = "COREEnvelopeError", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ProcessingMode" },
                                Definition = new BoxItem { Text = "RealTime", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadID" },
                                Definition = new BoxItem { Text = _PayloadID, Color = ConsoleColor.Yellow }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "TimeStamp" },
                                Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "SenderID" },
                                Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ReceiverID" },
                                Definition = new BoxItem { Text = _senderId, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "CORERuleV" },
                                Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ErrorCode" },
                                Definition = new BoxItem { Text = _strErrCd, Color = ConsoleColor.Red }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ErrorMessage" },
                                Definition = new BoxItem { Text = _strErrMsg, Color = ConsoleColor.Red
                                }
                            }
                            }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2,
                            RTConfig.Instance.DebugMode));

                            // This error envelope carries whatever code and message
                            // ExecuteRealTimeResponse returned, in place of fixed values.
                            MultipartFormDataContent responseContent = new MultipartFormDataContent("---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m") //boundary
                        {
                            { StringContentWithoutContentType("COREEnvelopeError"), "\"PayloadType\"" },
                            { StringContentWithoutContentType("RealTime"), "\"ProcessingMode\"" },
                            { StringContentWithoutContentType(_PayloadID), "\"PayloadID\"" },
                            { StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"" },
                            { StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"" },
                            { StringContentWithoutContentType(_senderId), "\"ReceiverID\"" },
                            { StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"" },
                            { StringContentWithoutContentType(_strErrCd), "\"ErrorCode\"" },
                            { StringContentWithoutContentType(_strErrMsg), "\"ErrorMessage\"" }
                        };
                            WebOperationContext.Current.OutgoingResponse.ContentType = "multipart/form-data; boundary=---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m"; //boundary

                            System.IO.MemoryStream ms = new System.IO.MemoryStream();
                            responseContent.CopyToAsync(ms).Wait();
                            ms.Position = 0;

                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox(DateTime.Now + " Sending Response", false, "Success", 100, RTConfig.Instance.DebugMode));

                            return ms;
                        }

                        // Built part by part because the Payload part is added only when a result
                        // or ack file name is known.
                        MultipartFormDataContent tempcontent = new MultipartFormDataContent("---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m"); //boundary

                        string ackPayload = "";
                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.InformationBox("Fetching Payload.", false, "Information", 100, RTConfig.Instance.DebugMode));
                        // FetchResult returns the response payload text and overwrites the error
                        // code and message set by ExecuteRealTimeResponse.
                        string _strPayloadRes = FetchResult(_PayloadID, out string FetchFileName, out _strErrCd, out _strErrMsg);

                        // The empty-result flag is kept so the same choice between ack and result
                        // is made again when the part is attached and when the payload is dumped
                        // to the log.
                        bool FileEmpty = string.IsNullOrEmpty(_strPayloadRes);

                        // look for the ack file if the response payload is empty
                        if (FileEmpty)
                        {
                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.ErrorBox("File processing unsuccessful. Fetching Ack.", false, "Error", 100, RTConfig.Instance.DebugMode));
                            // The ack fetch replaces FetchFileName and the error code and message
                            // a second time, so the response reports the ack's status.
                            ackPayload = FetchAck(_PayloadID, out FetchFileName, out _strErrCd, out _strErrMsg);
                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox(string.Concat("Payload ", FetchFileName, " found."), false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        else
                        {
                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox(string.Concat("Payload ", FetchFileName, " found"), false, "Success", 100, RTConfig.Instance.DebugMode));
                        }
                        // The PayloadType comes from ExecuteRealTimeResponse and not from the
                        // request's payloadtype.
                        tempcontent.Add(StringContentWithoutContentType(responseType), "\"PayloadType\"");
                        tempcontent.Add(StringContentWithoutContentType("RealTime"), "\"ProcessingMode\"");
                        tempcontent.Add(StringContentWithoutContentType(_PayloadID), "\"PayloadID\"");
                        tempcontent.Add(StringContentWithoutContentType(DateTime.Now.ToString("s")), "\"TimeStamp\"");
                        tempcontent.Add(StringContentWithoutContentType(RTConfig.Instance.SenderID), "\"SenderID\"");
                        tempcontent.Add(StringContentWithoutContentType(_senderId), "\"ReceiverID\"");
                        tempcontent.Add(StringContentWithoutContentType("2.2.0"), "\"CORERuleVersion\"");
                        // _strErrCd is serialized as it stands; the empty-to-"Success"
                        // normalization happens only after the body has been written, so an empty
                        // code goes out as an empty part.
                        tempcontent.Add(StringContentWithoutContentType(_strErrCd), "\"ErrorCode\"");

                        tempcontent.Add(StringContentWithoutContentType(_strErrMsg), "\"ErrorMessage\"");

                        // With no file name from either fetch, the response carries metadata parts
                        // only and no Payload part.
                        if (!string.IsNullOrEmpty(FetchFileName))
                        {
                            // The third argument sets the part's filename in its
                            // Content-Disposition header.
                            tempcontent.Add(Utf8ByteArrayContent(FileEmpty ? ackPayload : _strPayloadRes), "\"Payload\"", FetchFileName);
                        }


                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.List("RESPONSE", new List<BoxDefinition>() {
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadType" },
                                Definition = new BoxItem { Text = responseType, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ProcessingMode" },
                                Definition = new BoxItem { Text = "RealTime", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "PayloadID" },
                                Definition = new BoxItem { Text = _PayloadID, Color = ConsoleColor.Yellow }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "TimeStamp" },
                                Definition = new BoxItem { Text = DateTime.Now.ToString(), Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "SenderID" },
                                Definition = new BoxItem { Text = RTConfig.Instance.SenderID, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ReceiverID" },
                                Definition = new BoxItem { Text = _senderId, Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "CORERuleV" },
                                Definition = new BoxItem { Text = "2.2.0", Color = ConsoleColor.Cyan }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ErrorCode" },
                                Definition = new BoxItem { Text = string.IsNullOrEmpty(_strErrCd) ? "Success" : _strErrCd, Color = (string.IsNullOrEmpty(_strErrCd) || _strErrCd.ToUpper() == "SUCCESS") ? ConsoleColor.Green : ConsoleColor.Red }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "ErrorMessage" },
                                Definition = new BoxItem { Text = _strErrMsg, Color = (string.IsNullOrEmpty(_strErrCd) || _strErrCd.ToUpper() == "SUCCESS") ? ConsoleColor.Green : ConsoleColor.Red }
                            },
                            new BoxDefinition()
                            {
                                Word = new BoxItem { Text = "Payload" },
                                Definition = new BoxItem { Text = payloadPreview, Color = ConsoleColor.Yellow }
                            }
                        }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2,
                        RTConfig.Instance.DebugMode));

                        // Whether the response body is dumped depends on the request's preview
                        // marker, so the response is shown in full only when the request payload
                        // was also long and ShowPayLoad is on.
                        if (payloadPreview == "See payload below...")
                        {
                            _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.WarningBox(FileEmpty ? ackPayload : _strPayloadRes, false, "Warning", largestWindowWidth, RTConfig.Instance.DebugMode));
                        }


                        WebOperationContext.Current.OutgoingResponse.ContentType = "multipart/form-data; boundary=---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m"; //boundary

                        // Serialized and rewound the same way as the error responses so the host
                        // reads from the start.
                        System.IO.MemoryStream tempms = new System.IO.MemoryStream();
                        tempcontent.CopyToAsync(tempms).Wait();
                        tempms.Position = 0;

                        _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox(DateTime.Now + " Sending Response", false, "Success", 100, RTConfig.Instance.DebugMode));
                        // An empty code is treated as success from here on, for the partner status
                        // only.
                        if (string.IsNullOrWhiteSpace(_strErrCd))
                        {
                            _strErrCd = "Success";
                        }
                        // The partner status is 0 for a case-insensitive "Success" and 1 for
                        // anything else, and it is passed to the transaction log together with the
                        // code.
                        int _tpStatus = _strErrCd.Equals("Success", StringComparison.CurrentCultureIgnoreCase) ? 0 : 1;
                        // No row is written when the inbox write gave no path.
                        if (!string.IsNullOrWhiteSpace(outFilePath))
                        {
                            string _OriginalFileName = string.Concat(_TradingPartnerID, "*", outFilePath.Split('\\', '/').Last());
                            SaveToTransLog(_OriginalFileName, _PayloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, _tpStatus, _strErrCd);
                        }

                        return tempms;
                    }

                    // On the batch path "Response sent" is logged before the response body is
                    // built.
                    _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox("Response sent", false, "Success", 100, RTConfig.Instance.DebugMode));

                    WebOperationContext.Current.OutgoingResponse.ContentType = "multipart/form-data; boundary=---------------------------1wptsybwsw6d7-1aif3ghfom0wd1bdepe4e2zz8m"; //boundary

                    // ExecuteBatchResponse builds the full multipart content; its boundary has to
                    // match the Content-Type header set just above.
                    var myContent = ExecuteBatchResponse(_payloadtype, _PayloadID, _senderId, _receiverId, outFilePath);

                    System.IO.MemoryStream myms = new System.IO.MemoryStream();
                    myContent.CopyToAsync(myms).Wait();
                    myms.Position = 0;

                    _rtLogger.SaveToRealTimeLog(_PayloadID, "S", ConsoleBox.SuccessBox(DateTime.Now.ToString("hh:mm:ss tt") + ": Response Sent.", false, "Success", 100, RTConfig.Instance.DebugMode));
                    // The batch path always records status 0 and "Success" for a written file,
                    // whatever the batch response contains.
                    if (!string.IsNullOrWhiteSpace(outFilePath))
                    {
                        string _OriginalFileName = string.Concat(_TradingPartnerID, "*", outFilePath.Split('\\', '/').Last());
                        SaveToTransLog(_OriginalFileName, _PayloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, 0, "Success");
                    }

                    return myms;
                }

                // Reached only when the parser reports failure; the caller receives null and no
                // transaction-log row is written.
                _logger.Error("Parser failed. No further action.");
                return null;
            }
            catch (Exception ex)
            {
                // The payload ID is used as the file name here because the inbox name may not
                // exist yet. Status 1 and "SERVER" mark the failure, and the exception text comes
                // from LogUtil.MessageFromException.
                SaveToTransLog(_PayloadID, _PayloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, 1, "SERVER", LogUtil.MessageFromException(ex));
                _logger.Error(ex);
                // CPU and RAM figures are logged with each failure, matching the database error
                // path.
                _logger.Info(string.Concat("CurrentCpuUsage: ", getCurrentCpuUsage(), ", AvailableRAM: ", getAvailableRAM()));
                throw;
            }
            finally
            {
                // Runs on every exit, including returns and rethrown exceptions, so the real-time
                // log entries gathered during the call are written out in one batch.
                _rtLogger.BulkWrite();
            }
        }
        #endregion
    }
}
