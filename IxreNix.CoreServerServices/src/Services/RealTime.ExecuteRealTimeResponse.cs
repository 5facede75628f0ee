/*
 * Routes a real-time X12 request by its payload type to a configured responder program and turns
 * that program's return code into a response type plus an error code and message. Only the
 * eligibility (270) and claim status (276) branches read or write the transaction log. Every
 * branch also writes a success or error box to the real-time log under the payload ID. A separate
 * helper starts a batch program in the background without waiting, and two small helpers build
 * HTTP request bodies.
 */
using IxreNix.BLL;
using IxreNix.BLL.Logger;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.Logger.ConsoleLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Net.Http;
using System.Net.Http.Headers;
using NLog;

namespace IxreNix.CoreServerServices.Services
{
    // Inside the namespace, so Models names IxreNix.Common.Models rather than this project's
    // IxreNix.CoreServerServices.Models.
    using Models = IxreNix.Common.Models;

    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        /// <summary>
        /// Builds a body with no Content-Type header, because StringContent adds a text/plain UTF-8
        /// type by default and the header removal strips it, leaving the caller to set one or send
        /// none.
        /// </summary>
        private static StringContent StringContentWithoutContentType(string content)
        {
            var HTTPstringContent = new StringContent(content);
            HTTPstringContent.Headers.Remove("Content-Type");
            return HTTPstringContent;
        }

        /// <summary>
        /// Encodes the text as UTF-8 bytes; ByteArrayContent sets no Content-Type of its own,
        /// unlike StringContent.
        /// </summary>
        private static ByteArrayContent Utf8ByteArrayContent(string data)
        {
            return new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Starts the batch program in the background and returns at once; it neither waits for the
        /// program nor reads its exit code, so the caller learns nothing about the batch outcome.
        /// </summary>
        private void CallIxreNixBatch(string programPath, string filePath, string payloadID, string type)
        {
            ProcessStartInfo ps = new ProcessStartInfo(programPath);

            // UseShellExecute must be false for the redirect flags below to be allowed; the window
            // settings keep the child invisible on the server.
            ps.UseShellExecute = false;
            ps.RedirectStandardError = true;
            ps.RedirectStandardInput = true;
            ps.RedirectStandardOutput = true;
            ps.CreateNoWindow = true;
            ps.ErrorDialog = false;
            ps.WindowStyle = ProcessWindowStyle.Hidden;

            // Wraps the path in quotes so a path with spaces stays inside the single comma-joined
            // argument instead of splitting it on the command line.
            filePath = "\"" + filePath + "\"";

            var args = "";
            // All values go out as one comma-separated argument; for example, path C:\in\a.x12, ID
            // P1 and type T give soap,"C:\in\a.x12",P1,T,DebugMode: followed by the config value.
            args = "soap" + "," + filePath + "," + payloadID + "," + type + "," + string.Format("DebugMode:{0}", Models.RTConfig.Instance.DebugMode);

            ps.Arguments = args;
            // Logs the exact argument string under the payload ID before the start, so it is
            // recorded even if the start then fails.
            _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox($"Call arguments: {args}", false, "Information", debugMode: Models.RTConfig.Instance.DebugMode));

            try 
            { 
                // A start failure is logged, not thrown, so the caller carries on as if the batch
                // started. The program's output and error are read and dropped, so it never blocks
                // on a full pipe, and its Process object is released when it exits.
                var process = Process.Start(ps);
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) => process.Dispose();
            } 
            catch (Exception ex) 
            {
                _logger.Error(ex);
                // Records machine load next to the failure to help tell resource exhaustion apart
                // from a bad program path.
                _logger.Info("CurrentCpuUsage: " + getCurrentCpuUsage() + ", AvailableRAM: " + getAvailableRAM());
                _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.InformationBox($"Error Start Process: {ex.Message}", false, "Information", debugMode: Models.RTConfig.Instance.DebugMode));
            }
        }

        /// <summary>
        /// Sets the three outputs to empty strings first, so every path returns defined values,
        /// including the default branch, which changes nothing.
        /// </summary>
        private void ExecuteRealTimeResponse(string payloadType, string filePath, string payloadID, out string responseType, out string errorCode, out string errorMessage)
        {
            errorCode = "";
            errorMessage = "";
            responseType = "";

            // Matching is by exact, case-sensitive string, so any payload type not listed falls to
            // the default branch.
            switch (payloadType)
            {
                case "X12_270_Request_005010X279A1":
                    // The returnCode variable declared here is in scope for the whole switch
                    // block, which is why later cases pass out returnCode without declaring it;
                    // removing or moving this case would stop them compiling.
                    CallIxreNixRealTime(Models.RTConfig.Instance.EligibilityResponder, filePath, payloadID, out int returnCode);
                    if (returnCode == 0)
                    { 
                        errorCode = "Success";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Successful call to Eligibility Responder", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                        // The log key is the trading partner ID, an asterisk and the bare file
                        // name; splitting on both slash kinds handles either path style, so
                        // partner TP1 and path C:\in\req.x12 give TP1*req.x12.
                        SaveToTransLog(_TradingPartnerID + "*" + filePath.Split('\\', '/').Last(), payloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, returnCode, errorCode, null);
                    }
                    else
                    {
                        // The transaction-log lookup overwrites both outputs; the generic Receiver
                        // error replaces them if the lookup fails or returns a blank code, and
                        // only that fallback writes a new log entry. Otherwise the logged code and
                        // message are returned unchanged.
                        if (!GetErrorsFromTransLog(payloadID, out errorCode, out errorMessage) || string.IsNullOrWhiteSpace(errorCode))
                        {
                            errorCode = "Receiver";
                            errorMessage = "The message could not be processed for reasons attributable to the Receiver.";
                            SaveToTransLog(_TradingPartnerID + "*" + filePath.Split('\\', '/').Last(), payloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, returnCode, errorCode, errorMessage);
                        }
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("Eligibility Responder returned error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    // The response type is set whether the call succeeded or failed, so the caller
                    // always gets a type to answer with.
                    responseType = "X12_271_Response_005010X279A1";
                    break;
                case "X12_276_Request_005010X212":
                    // Follows the same pattern as the 270 case, including the transaction-log
                    // lookup and fallback, with the claim status responder and the 277 response
                    // type.
                    CallIxreNixRealTime(Models.RTConfig.Instance.ClaimStatusResponder, filePath, payloadID, out returnCode);
                    if (returnCode == 0)
                    {
                        errorCode = "Success";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Successful call to HIPAA Claim Status Responder", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                        SaveToTransLog(_TradingPartnerID + "*" + filePath.Split('\\', '/').Last(), payloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, returnCode, errorCode, null);
                    }
                    else
                    {
                        if (!GetErrorsFromTransLog(payloadID, out errorCode, out errorMessage) || string.IsNullOrWhiteSpace(errorCode))
                        {
                            errorCode = "Receiver";
                            errorMessage = "The message could not be processed for reasons attributable to the Receiver.";
                            SaveToTransLog(_TradingPartnerID + "*" + filePath.Split('\\', '/').Last(), payloadID, _TradingPartnerID, "", "", null, null, "", "", null, null, null, null, null, null, returnCode, errorCode, errorMessage);
                        }
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("HIPAA Claim Status Responder returned error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    responseType = "X12_277_Response_005010X212";
                    break;
                // The three 278 variants below all go to the same authorizer program and write
                // nothing to the transaction log. A nonzero code always becomes PayloadError with
                // an empty message.
                case "X12_278_Request_005010X217E1_2":
                    CallIxreNixRealTime(Models.RTConfig.Instance.Authorizer, filePath, payloadID, out returnCode);
                    if (returnCode == 0)
                    {
                        errorCode = "Success";
                        // Unlike every other success branch, this one also returns a non-empty
                        // message.
                        errorMessage = "Successful call to HIPAA Authorizer";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Successful call to HIPAA Authorizer", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    else
                    {
                        errorCode = "PayloadError";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("HIPAA Authorizer returned Error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    responseType = "X12_278_Response_005010X217E1_2";
                    break;
                case "X12_278_Request_005010X215":
                    CallIxreNixRealTime(Models.RTConfig.Instance.Authorizer, filePath, payloadID, out returnCode);
                    if (returnCode == 0)
                    {
                        errorCode = "Success";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Successful call to HIPAA Authorizer", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    else
                    {
                        errorCode = "PayloadError";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("HIPAA Authorizer returned error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    responseType = "X12_278_Response_005010X215";
                    break;
                case "X12_278_Request_005010X216E2":
                    CallIxreNixRealTime(Models.RTConfig.Instance.Authorizer, filePath, payloadID, out returnCode);
                    if (returnCode == 0)
                    {
                        errorCode = "Success";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Sucessful call to HIPAA Authorizer", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    else
                    {
                        errorCode = "PayloadError";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("HIPAA Authorizer returned error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    responseType = "X12_278_Response_005010X216E2";
                    break;
                // The three 837 variants (institutional, professional, dental) all go to the claim
                // master program and report the same response type. Like the 278 cases, they skip
                // the transaction log and report failure as PayloadError.
                case "X12_837_Request_005010X223A1_2": //INST
                    CallIxreNixRealTime(Models.RTConfig.Instance.ClaimMaster, filePath, payloadID, out returnCode);
                    if (returnCode == 0)
                    {
                        errorCode = "Success";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Successful call to HIPAA Claim Master", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    else
                    {
                        errorCode = "PayloadError";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("HIPAA Claim Master returned error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    responseType = "X12_837_Response_005010X221A1";
                    break;
                case "X12_837_Request_005010X222A1": //PROF
                    CallIxreNixRealTime(Models.RTConfig.Instance.ClaimMaster, filePath, payloadID, out returnCode);
                    if (returnCode == 0)
                    {
                        errorCode = "Success";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Successful call to HIPAA Claim Master", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    else
                    {
                        errorCode = "PayloadError";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("HIPAA Claim Master returned error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    responseType = "X12_837_Response_005010X221A1";
                    break;
                case "X12_837_Request_005010X224A1_2": //DENT
                    CallIxreNixRealTime(Models.RTConfig.Instance.ClaimMaster, filePath, payloadID, out returnCode);
                    if (returnCode == 0)
                    {
                        errorCode = "Success";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Successful call to HIPAA Claim Master", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    else
                    {
                        errorCode = "PayloadError";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("HIPAA Claim Master returned error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    responseType = "X12_837_Response_005010X221A1";
                    break;
                // Routes to the payment master program and returns the same response type string
                // as the 837 cases.
                case "X12_835_Response_005010X221A1": //PaymentMaster
                    CallIxreNixRealTime(Models.RTConfig.Instance.ClaimPaymentMaster, filePath, payloadID, out returnCode);
                    if (returnCode == 0)
                    {
                        errorCode = "Success";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.SuccessBox("Successful call to HIPAA Claim PaymentMaster", false, "Success", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    else
                    {
                        errorCode = "PayloadError";
                        errorMessage = "";
                        _rtLogger.SaveToRealTimeLog(payloadID, "S", ConsoleBox.ErrorBox("HIPAA Claim Payment Master returned error", false, "Error", debugMode: Models.RTConfig.Instance.DebugMode));
                    }
                    responseType = "X12_837_Response_005010X221A1";
                    break;
                // Leaves the outputs as empty strings and calls no program, so the caller sees an
                // empty response type and error code.
                default:
                    break;
            }
        }
    }
}
