/*
 * Authenticates a caller by the X509 certificate it presents. It first rejects a missing
 * certificate, a blank thumbprint or an expired certificate, and only then opens the database. It
 * accepts the certificate when a TradingPartner row stores its thumbprint in SoapSSLCertificate
 * with a non-blank TradingPartnerID. Every rejection is a thrown FaultException, logged first
 * through RealTimeLogger.
 */
using IxreNix.BLL.Logger;
using IxreNix.Common.Models;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.Logger.ConsoleLog;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IdentityModel.Selectors;
using System.ServiceModel;

namespace IxreNix.CoreServerServices.Validators
{
    /// <summary>
    /// Validate returns normally to accept the certificate, and any exception rejects it.
    /// </summary>
    public class ClientCertificateCustomValidator : X509CertificateValidator
    {
        /// <summary>
        /// This class-wide NLog logger is shared by all calls and records only exceptions from the
        /// database stage.
        /// </summary>
        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        public override void Validate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            // Each call builds its own database settings from RTConfig, and the same settings feed
            // both the real-time logger and the DBManager below.
            var dbSettings = new DatabaseSettings(RTConfig.Instance.DatabaseType, RTConfig.Instance.ServerIP, RTConfig.Instance.DSN, RTConfig.Instance.User, RTConfig.Instance.Password, RTConfig.Instance.Direct, RTConfig.Instance.PortOracle);
            RealTimeLogger rTLog = new RealTimeLogger(dbSettings);
            ConsoleBox.HorizontalRuler(RTConfig.Instance.DebugMode,HorizontalRulerStyle.BoldLine, ConsoleColor.Green );
            // The call timestamp is formatted to millisecond precision with a semicolon before the
            // milliseconds, for example 2024-01-31 14:05:09;123.
            rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List("Validating incoming message.", 
                new List<BoxDefinition>
                {
                    new BoxDefinition
                    {
                        Word = new BoxItem { Text = "Call received" }, Definition = new  BoxItem { Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss;fff"), Color = ConsoleColor.Cyan }
                    }
                },ConsoleColor.DarkGray,ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));
            // These checks run before any database work, so they throw without reaching the
            // finally block and its BulkWrite.
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.Thumbprint))
            {
                rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.ErrorBox("Certificate validation failed.", false, "Error", debugMode: RTConfig.Instance.DebugMode));
                throw new FaultException("Certificate validation failed!");
            }
            else if (certificate.NotAfter < DateTime.Now)
            {
                // NotAfter is compared with local DateTime.Now, so a certificate is still accepted
                // during the last instant of its validity.
                rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.ErrorBox("Certificate validation failed: certificate has expired.", false, "Error", debugMode: RTConfig.Instance.DebugMode));
                throw new FaultException("Certificate validation failed: certificate has expired.");
            }

            var dbManager = new DBManager(dbSettings);
            var boxItems = new List<BoxItem>();


            try
            {
                // The thumbprint is placed straight into the quoted SQL literal, and only the
                // first returned row is read.
                var sqlQuery = $"SELECT TradingPartnerID from TradingPartner WHERE SoapSSLCertificate = '{certificate.Thumbprint}'";
                // The out connection gets its own using, so it is disposed after the reader, in
                // reverse order, whether validation passes or throws.
                using (var reader = dbManager.GetDataReader(sqlQuery, CommandType.Text, null, out var connection))
                using (connection)
                {
                    try
                    {
                        if (reader.Read())
                        {
                            // A DBNull TradingPartnerID turns into an empty string through
                            // ToString, so a matching row with a null ID is rejected like a
                            // missing row.
                            if (string.IsNullOrWhiteSpace(reader["TradingPartnerID"].ToString()))
                            {
                                if (RTConfig.Instance.DebugMode)
                                {
                                    boxItems.Add(new BoxItem() { Text = "Certificate validation failed.", Color = ConsoleColor.Red });
                                    rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List(boxItems, ConsoleColor.DarkRed, 2));
                                }
                                throw new FaultException("Certificate validation failed!");
                            }
                        }
                        else
                        {
                            if (RTConfig.Instance.DebugMode)
                            {
                                boxItems.Add(new BoxItem() { Text = "Certificate validation failed.", Color = ConsoleColor.Red });
                                rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List(boxItems, ConsoleColor.DarkRed, 2));
                            }
                            throw new FaultException("Certificate validation failed!");
                        }
                    }
                    catch (Exception verifyEx)
                    {
                        // This catch also traps the FaultExceptions thrown just above, so in debug
                        // mode a rejection is logged a second time as a verification error.
                        if (RTConfig.Instance.DebugMode)
                        {
                            boxItems.Add(new BoxItem() { Text = "An error has occurred while attempt to verify trading partner.", Color = ConsoleColor.Red });
                            boxItems.Add(new BoxItem() { Text = verifyEx.Message, Color = ConsoleColor.Red, Padding = 2 });
                            rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List(boxItems, ConsoleColor.DarkRed, 2, true));
                        }
                        // The rethrow sends the exception to the outer catch, which records it in
                        // NLog before it reaches the caller.
                        throw verifyEx;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                boxItems.Add(new BoxItem() { Text = "An error has occurred while reading data from database", Color = ConsoleColor.Red });
                throw ex;
            }
            finally
            {
                // BulkWrite runs after the database stage whether the lookup succeeds or throws.
                rTLog.BulkWrite();
            }
        }
    }
}
