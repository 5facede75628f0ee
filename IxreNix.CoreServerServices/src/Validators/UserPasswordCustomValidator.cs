/*
 * Authenticates a caller by user name and password against the TradingPartner table. It rejects
 * null credentials at once, then reads the first row whose CoreUser matches the user name. It
 * compares that row's CorePassword with the supplied password as exact, case-sensitive text. A
 * missing user or a mismatch throws FaultException, and in debug mode a successful login is logged
 * together with the partner ID.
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
    public class UserPasswordCustomValidator : UserNamePasswordValidator
    {
        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Validate returns normally to accept the credentials, and any exception rejects them.
        /// </summary>
        public override void Validate(string userName, string password)
        {

            // The same RTConfig-built settings serve the real-time logger and the user lookup, and
            // a new set is built on every call.
            var dbSettings = new DatabaseSettings(RTConfig.Instance.DatabaseType, RTConfig.Instance.ServerIP, RTConfig.Instance.DSN, RTConfig.Instance.User, RTConfig.Instance.Password, RTConfig.Instance.Direct, RTConfig.Instance.PortOracle);
            RealTimeLogger rTLog = new RealTimeLogger(dbSettings);
            ConsoleBox.HorizontalRuler(RTConfig.Instance.DebugMode,HorizontalRulerStyle.BoldLine, ConsoleColor.Green );
            // The user name is echoed into the log before it has been checked, so a null name
            // shows as an empty definition.
            rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List("Validating incoming SOAP message.",
                new List<BoxDefinition>
                {
                    new BoxDefinition
                    {
                        Word = new BoxItem { Text = "Call received" }, Definition = new  BoxItem { Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss;fff"), Color = ConsoleColor.Cyan }
                    },
                    new BoxDefinition
                    {
                        Word = new BoxItem { Text = "User identified as" }, Definition = new  BoxItem { Text = userName, Color = ConsoleColor.Cyan }
                    }
                }, ConsoleColor.DarkGray, ConsoleColor.White, 2, 2, RTConfig.Instance.DebugMode));
            // An empty string passes this check and goes on to the database lookup. Only null
            // values are rejected here, before the finally block, so no BulkWrite follows.
            if (userName == null || password == null)
            {
                rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.ErrorBox("Validation failed. Null username or password.", false, "Error", debugMode: RTConfig.Instance.DebugMode));
                throw new FaultException("NULL Username or Password");
            }


            var dbManager = new DBManager(dbSettings);
            var boxItems = new List<BoxItem>();
            try
            {
                // Each single quote in the name is doubled so it stays inside the SQL string
                // literal. For example, O'Brien becomes CoreUser = 'O''Brien'.
                var sqlQuery = $"SELECT * from TradingPartner WHERE CoreUser = '{userName.Replace("'", "''")}'";
                using (var reader = dbManager.GetDataReader(sqlQuery, CommandType.Text, null, out var connection))
                using (connection)
                {
                    try
                    {
                        if (reader.Read())
                        {
                            // A DBNull CorePassword becomes an empty string through ToString, so
                            // it matches only an empty supplied password.
                            if (reader["CorePassword"].ToString() != password)
                            {
                                if (RTConfig.Instance.DebugMode)
                                {
                                    boxItems.Add(new BoxItem() { Text = "Validation failed. Incorrect Password.", Color = ConsoleColor.Red });
                                    rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List(boxItems, ConsoleColor.DarkRed, 2));
                                }
                                throw new FaultException("Password is incorrect!");
                            }
                            else if (RTConfig.Instance.DebugMode)
                            {
                                // TradingPartnerID is read from the same row only for this debug
                                // message and plays no part in the decision.
                                boxItems.Add(new BoxItem() { Text = $"User '{userName}' authenticated from Trading Partner '{reader["TradingPartnerID"].ToString()}'", Color = ConsoleColor.Green });
                                rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List(boxItems, ConsoleColor.DarkGreen, 2, true));
                            }
                        }
                        else
                        {
                            if (RTConfig.Instance.DebugMode)
                            {
                                boxItems.Add(new BoxItem() { Text = "Validation failed: Incorrect Username.", Color = ConsoleColor.Red });
                                rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List(boxItems, ConsoleColor.DarkRed, 2));
                            }
                            throw new FaultException("Username not found.");
                        }
                    }
                    catch (Exception verifyEx)
                    {
                        // Both FaultExceptions thrown above also pass through here, so in debug
                        // mode they are logged again as verification errors before they are
                        // rethrown.
                        if (RTConfig.Instance.DebugMode)
                        {
                            boxItems.Add(new BoxItem() { Text = "An error has occurred while attempt to verify trading partner.", Color = ConsoleColor.Red });
                            boxItems.Add(new BoxItem() { Text = verifyEx.Message, Color = ConsoleColor.Red, Padding = 2 });
                            rTLog.SaveToRealTimeLog("NoPayloadId", "CV", ConsoleBox.List(boxItems, ConsoleColor.DarkRed, 2, true));
                        }
                        throw verifyEx;
                    }
                }

                // Reaching this point means the user exists and the password matched, and the
                // finally block still runs BulkWrite before the method returns.
                return;

            }
            catch (Exception ex)
            {
                // Every rejection and every database error reaches this catch, so NLog records
                // failed logins as errors too.
                _logger.Error(ex);
                boxItems.Add(new BoxItem() { Text = "An error has occurred while reading data from database", Color = ConsoleColor.Red });
                throw ex;
            }
            finally
            {
                // BulkWrite runs once per validation after the lookup, whether the credentials
                // were accepted or not.
                rTLog.BulkWrite();
            }
        }
    }
}
