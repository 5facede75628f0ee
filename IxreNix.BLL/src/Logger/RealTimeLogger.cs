/*
 * Queues log messages in memory, writes them to a RealTime_Log table, and renders stored log data
 * as HTML tables for a viewer page. The Save methods check a debug setting, the payload and the
 * location, wrap plain text in a JSON envelope that names a Method, and add items to the shared
 * bag RealTimeLogItems. BulkWrite later empties that bag into one multi-row INSERT, so queued
 * items exist only in memory until it runs. The search methods read SEND_LOG, RealTime_Log and
 * TRANS_LOG_ERRORS through DBManager and build HTML strings, with LogTextJsonToHtml turning each
 * stored envelope back into styled markup. GetTransLogDataTable returns filtered, paged TRANS_LOG
 * rows as a DataTable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Net;
using IxreNix.Common.Models;
using IxreNix.Common.Utils;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.BLL.Logger.Models;
using ConsoleLog = IxreNix.Logger.ConsoleLog;
using Newtonsoft.Json;
using BoxDefinition = IxreNix.Logger.ConsoleLog.BoxDefinition;
using BoxItem = IxreNix.Logger.ConsoleLog.BoxItem;

namespace IxreNix.BLL.Logger
{
    /// <summary>
    /// Holds the queue of pending log rows and the database settings that every query method uses
    /// to build its own DBManager.
    /// </summary>
    public class RealTimeLogger
    {
        /// <summary>
        /// Only stores the settings; no connection is opened until a query or BulkWrite runs.
        /// </summary>
        public RealTimeLogger(DatabaseSettings dbSettings)
        {
            DBSettings = dbSettings;
        }

        /// <summary>
        /// ServerType on these settings picks the SQL dialect: IsMySql and the paging branch in
        /// GetTransLogDataTable both test it with substring matches.
        /// </summary>
        public DatabaseSettings DBSettings { get; set; }

        /// <summary>
        /// Shared queue between the Save methods, which add to it, and BulkWrite, which drains it
        /// with TryTake; a ConcurrentBag gives no ordering, so rows are inserted in no set order
        /// and the WrittenOn text carries the real sequence.
        /// </summary>
        public ConcurrentBag<RealTimeLogItem> RealTimeLogItems = new ConcurrentBag<RealTimeLogItem>();

        /// <summary>
        /// Encodes any column value for HTML output; a null value goes in as a null string, and
        /// ToString is used so DBNull and numbers are encoded as their text.
        /// </summary>
        private static string HtmlEncode(object value)
        {
            return WebUtility.HtmlEncode(value?.ToString());
        }

        /// <summary>
        /// MySQL/MariaDB: rows are limited with LIMIT, not TOP.
        /// </summary>
        private bool IsMySql => DBSettings.ServerType.Contains("MySQL");

        public DataTable GetTransLogDataTable(
            string payloadId,
            string tradingPartner,
            string transactionType,
            string errorCode,
            Nullable<DateTime> startProcessDate,
            Nullable<DateTime> endProcessDate,
            Nullable<int> skip,
            Nullable<int> take)
        {
            // Parameters must be created by this same manager so they match the provider it will
            // run the query on.
            var dbManager = new DBManager(DBSettings);
            var parameters = new List<IDbDataParameter>();
            string query;
            // Tracks whether a WHERE has been written yet; each filter appends WHERE when it is
            // the first one present and AND after that, so the order of these blocks does not
            // change which rows match.
            bool first = true;

            query = "SELECT * FROM TRANS_LOG";

            // The wildcards are added to the parameter value, not the SQL text, so a value of "AB"
            // becomes "%AB%".
            if (!string.IsNullOrEmpty(payloadId))
            {
                parameters.Add(dbManager.CreateParameter("payloadId", "%" + payloadId + "%", DbType.String));
                query += " WHERE PayloadID LIKE @payloadId";
                first = false;
            }

            if (!string.IsNullOrEmpty(tradingPartner))
            {
                parameters.Add(dbManager.CreateParameter("tradingPartner", "%" + tradingPartner + "%", DbType.String));
                if (first)
                {
                    query += " WHERE TRADING_PARTNER LIKE @tradingPartner";
                    first = false;
                }
                else
                {
                    query += " AND TRADING_PARTNER LIKE @tradingPartner";
                }
            }

            if (!string.IsNullOrEmpty(transactionType))
            {
                parameters.Add(dbManager.CreateParameter("transactionType", "%" + transactionType + "%", DbType.String));
                if (first)
                {
                    query += " WHERE TRANSACTION_TYPE LIKE @transactionType";
                    first = false;
                }
                else
                {
                    query += " AND TRANSACTION_TYPE LIKE @transactionType";
                }
            }

            // The value "Blank" is a keyword here: it selects rows whose ErrorCode IS NULL instead
            // of running a LIKE match.
            if (!string.IsNullOrEmpty(errorCode))
            {
                parameters.Add(dbManager.CreateParameter("errorCode", "%" + errorCode + "%", DbType.String));
                if (first)
                {
                    if (errorCode == "Blank")
                    {
                        query += " WHERE ErrorCode IS NULL";
                    }
                    else
                    {
                        query += " WHERE ErrorCode LIKE @errorCode";
                    }

                    first = false;
                }
                else
                {
                    if (errorCode == "Blank")
                    {
                        query += " AND ErrorCode IS NULL";
                    }
                    else
                    {
                        query += " AND ErrorCode LIKE @errorCode";
                    }
                }
            }

            // Dates are written as yyyy-MM-dd literals, so any time of day on startProcessDate or
            // endProcessDate is dropped and the range works on whole days.
            if (startProcessDate != null)
            {
                if (first)
                {
                    query += " WHERE PROCESS_DATE >= '" + startProcessDate.Value.ToString("yyyy-MM-dd") + "'";
                    first = false;
                }
                else
                {
                    query += " AND  PROCESS_DATE >= '" + startProcessDate.Value.ToString("yyyy-MM-dd") + "'";
                }
            }

            // This is the last filter, so the flag is not updated here.
            if (endProcessDate != null)
            {
                if (first)
                {
                    query += " WHERE PROCESS_DATE <= '" + endProcessDate.Value.ToString("yyyy-MM-dd") + "'";
                }
                else
                {
                    query += " AND PROCESS_DATE <= '" + endProcessDate.Value.ToString("yyyy-MM-dd") + "'";
                }
            }

            // Newest rows first: by date, then time within the same date; paging below depends on
            // this order being fixed.
            query += " order by PROCESS_DATE desc, Process_Time desc";

            // Paging is applied only when both skip and take are given; with either missing every
            // matching row is returned. Any ServerType that names neither SQL Server nor Oracle
            // gets MySQL-style "LIMIT skip, take".
            if (skip != null &&
                take != null &&
                !DBSettings.ServerType.Contains("SQL Server") &&
                !DBSettings.ServerType.Contains("Oracle"))
            {
                query += " LIMIT " + skip + ", " + take + ";";
            }
            else if (skip != null && take != null)
            {
                // SQL Server and Oracle use OFFSET ... FETCH NEXT, which needs the ORDER BY added
                // just above; skip 20 and take 10 give "OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY".
                query += " OFFSET " + skip + " ROWS FETCH NEXT " + take + " ROWS ONLY" ;
            }

            // The parameter list may be empty when no text filter was given.
            return dbManager.GetDataTable(query, CommandType.Text, parameters.ToArray());
        }

        /// <summary>
        /// Searches SEND_LOG with the same filter building as GetTransLogDataTable, but on
        /// SENT_DATE, and returns an HTML table with one row per sent record. Each row whose
        /// PayloadID is not blank gets a "View log" button that calls the page's viewLog function
        /// with that id. With IncludeOrphanRecords an extra first row calls viewLog with "ALL",
        /// which SearchRealTimeLogHtml treats as a request for recent rows from every payload.
        /// </summary>
        public string SearchSendLogHtml(string payloadId,
                                    string tradingPartner,
                                    string transactionType,
                                    Nullable<DateTime> startProcessDate,
                                    Nullable<DateTime> endProcessDate,bool IncludeOrphanRecords = false)
        {
            // The header has nine columns, and every data row below must also write nine cells in
            // the same order.
            string html = "<table><tr><th>Action</th><th>Payload Id</th><th>Trading Partner</th><th>Type</th><th>Date</th><th>Time</th><th>File Name</th><th>Interchange ID</th><th>Group Ctrl NO</th></tr>";

            var manager = new DBManager(DBSettings);
            var parameters = new List<IDbDataParameter>();
            string query;
            bool first = true;

            query = "SELECT * FROM SEND_LOG";

            if (!string.IsNullOrEmpty(payloadId))
            {
                parameters.Add(manager.CreateParameter("payloadId", "%" + payloadId + "%", DbType.String));
                query += " WHERE PayloadID LIKE @payloadId";
                first = false;
            }

            if (!string.IsNullOrEmpty(tradingPartner))
            {
                parameters.Add(manager.CreateParameter("tradingPartner", "%" + tradingPartner + "%", DbType.String));
                if (first)
                {
                    query += " WHERE TRADING_PARTNER LIKE @tradingPartner";
                    first = false;
                }
                else
                {
                    query += " AND TRADING_PARTNER LIKE @tradingPartner";
                }
            }

            if (!string.IsNullOrEmpty(transactionType))
            {
                parameters.Add(manager.CreateParameter("transactionType", "%" + transactionType + "%", DbType.String));
                if (first)
                {
                    query += " WHERE TRANSACTION_TYPE LIKE @transactionType";
                    first = false;
                }
                else
                {
                    query += " AND TRANSACTION_TYPE LIKE @transactionType";
                }
            }

            if (startProcessDate != null)
            {
                if (first)
                {
                    query += " WHERE SENT_DATE >= '" + startProcessDate.Value.ToString("yyyy-MM-dd") + "'";
                    first = false;
                }
                else
                {
                    query += " AND  SENT_DATE >= '" + startProcessDate.Value.ToString("yyyy-MM-dd") + "'";
                }
            }

            if (endProcessDate != null)
            {
                if (first)
                {
                    query += " WHERE SENT_DATE <= '" + endProcessDate.Value.ToString("yyyy-MM-dd") + "'";
                    first = false;
                }
                else
                {
                    query += " AND SENT_DATE <= '" + endProcessDate.Value.ToString("yyyy-MM-dd") + "'";
                }
            }

            query += " order by SENT_DATE desc, SENT_TIME desc";

            // This row comes before the database rows, so the "All payloads" entry is always at
            // the top of the table.
            if (IncludeOrphanRecords)
            {
                html += "<tr>" +
                             "<td>" + "<button onclick='viewLog(\"ALL\")' style='color:white;background-color:blue;'>View log</button>" + "</td>" +
                             "<td>" + "" + "</td>" +
                             "<td>" + "All payloads" + "</td>" +
                             "<td>" + "" + "</td>" +
                             "<td>" + "" + "</td>" +
                             "<td>" + "" + "</td>" +
                             "<td>" + "" + "</td>" +
                             "<td>" + "" + "</td>" +
                             "<td>" + "" + "</td>";
            }

            // GetDataReader hands back the open connection through the out parameter; the using
            // block disposes it once the rows are read.
            var rdr = manager.GetDataReader(query, CommandType.Text, parameters.ToArray(), out IDbConnection connection);
            using (connection)
            {
                while (rdr.Read())
                {
                    // An empty SENT_DATE stays empty; otherwise it is parsed and shown as a short
                    // date in the current culture, and text that does not parse becomes empty.
                    // SENT_TIME below is treated the same way but formatted as 24-hour HH:mm:ss.
                    string sentDate = string.IsNullOrEmpty(rdr["SENT_DATE"].ToString()) ? rdr["SENT_DATE"].ToString() : DateTime.TryParse(rdr["SENT_DATE"].ToString(), out DateTime dt) ? dt.ToShortDateString() : string.Empty;
                    string sentTime = string.IsNullOrEmpty(rdr["SENT_TIME"].ToString()) ? rdr["SENT_TIME"].ToString() : DateTime.TryParse(rdr["SENT_TIME"].ToString(), out DateTime dtTime) ? dtTime.ToString("HH:mm:ss") : string.Empty;
                    // The button argument is quoted twice: JsonConvert.ToString makes a JavaScript
                    // string literal, then HtmlEncode makes it fit inside the single-quoted
                    // onclick attribute. For PayloadID P1 this writes viewLog(&quot;P1&quot;),
                    // which the browser decodes and runs as viewLog("P1").
                    html += "<tr>" +
                               "<td>" + (string.IsNullOrWhiteSpace(rdr["PayloadID"].ToString()) ? "" : "<button onclick='viewLog(" + HtmlEncode(JsonConvert.ToString(rdr["PayloadID"]?.ToString())) + ")' style='color:white;background-color:blue;'>View log</button>") + "</td>" +
                               "<td>" + HtmlEncode(rdr["PayloadID"]) + "</td>" +
                               "<td>" + HtmlEncode(rdr["TRADING_PARTNER"]) + "</td>" +
                               "<td>" + HtmlEncode(rdr["TRANSACTION_TYPE"]) + "</td>" +
                               "<td>" + HtmlEncode(sentDate) + "</td>" +
                               "<td>" + HtmlEncode(sentTime) + "</td>" +
                               "<td>" + HtmlEncode(rdr["FILENAME"]) + "</td>" +
                               "<td>" + HtmlEncode(rdr["INTERCHANGEID"]) + "</td>" +
                               "<td>" + HtmlEncode(rdr["GROUP_CTRL_NO"]) + "</td>" +
                            "</tr>";
                }
            }

            html += "</table>";
            return html;
        }

        /// <summary>
        /// Renders the RealTime_Log entries for one payload as an HTML table, or up to 200 entries
        /// of any payload when payloadId is "all" in any letter case. payloadId must not be null,
        /// because ToLower is called on it before any null test. Each LogText is passed through
        /// LogTextJsonToHtml, and rows whose text renders as empty are left out.
        /// </summary>
        public string SearchRealTimeLogHtml(string payloadId)
        {
            string html = "<div><label style='font-family: Arial, Helvetica, sans-serif'>  PayloadID: " + HtmlEncode(payloadId) + "</label></div><table><tr><th>ID</th><th>Content</th><th>Written At</th><th>Written On</th></tr>";
            var manager = new DBManager(DBSettings);

            // For "all", row limiting needs TOP(200) at the front on servers that are not MySQL,
            // while MySQL gets LIMIT 200 at the end after the ORDER BY below.
            var query = (payloadId.ToLower() == "all" && !IsMySql)
                ? "SELECT TOP(200) * FROM RealTime_Log "
                : "SELECT * FROM RealTime_Log ";

            IDbDataParameter[] parameters = null;
            // An exact match on PayloadID, unlike the LIKE searches elsewhere; an empty payloadId
            // adds no WHERE at all and returns every row.
            if (!string.IsNullOrEmpty(payloadId) && payloadId.ToLower() != "all")
            {
                parameters = new[] { manager.CreateParameter("payloadId", payloadId, DbType.String) };
                query += " WHERE PayloadID = @payloadId ";
            }

            // The leading space comes from the earlier fragments, which each end in a space.
            query += "order by WrittenOn asc, Id desc";
            if (payloadId.ToLower() == "all" && IsMySql)
            {
                query += " LIMIT 200";
            }

            // parameters stays null when there is no WHERE clause; the connection returned through
            // the out parameter is disposed by the using block.
            var rdr = manager.GetDataReader(query, CommandType.Text, parameters, out IDbConnection connection);
            using (connection)
            {
                while (rdr.Read())
                {
                    // Each LogText is expected to be a JSON envelope written by one of the Save
                    // methods; the result is already HTML, so it is not encoded again.
                    string logTextHtml = LogTextJsonToHtml(rdr["LogText"].ToString());

                    // Rows are dropped when the envelope cannot be parsed or names a Method that
                    // LogTextJsonToHtml does not handle, since both cases return an empty string.
                    if (!string.IsNullOrEmpty(logTextHtml))
                    {
                        html += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                                                    HtmlEncode(rdr["ID"]),
                                                   logTextHtml,
                                                   HtmlEncode(rdr["WrittenAt"]),
                                                   HtmlEncode(rdr["WrittenOn"])
                                             );
                    }
                }

                html += "</table>";
            }

            return html;
        }

        /// <summary>
        /// Renders the TRANS_LOG_ERRORS rows for one payload as an HTML table of ID and message, or
        /// the 200 newest rows for "all" in any letter case. It follows the same null rule and TOP
        /// or LIMIT split as SearchRealTimeLogHtml, and rows with an empty ERROR_MESSAGE are
        /// skipped.
        /// </summary>
        public string SearchTransLogErrorsHtml(string payloadId)
        {
            string html = "<div><label style='font-family: Arial, Helvetica, sans-serif'> PayloadID: " + HtmlEncode(payloadId) + "</label></div><table><tr><th>ID</th><th>ErrorMessage</th></tr>";
            var manager = new DBManager(DBSettings);

            // TOP(200) goes at the front for servers that are not MySQL; MySQL gets LIMIT 200
            // after the ORDER BY.
            var query = (payloadId.ToLower() == "all" && !IsMySql)
                ? "SELECT TOP(200) * FROM TRANS_LOG_ERRORS "
                : "SELECT * FROM TRANS_LOG_ERRORS ";

            IDbDataParameter[] parameters = null;
            if (!string.IsNullOrEmpty(payloadId) && payloadId.ToLower() != "all")
            {
                // In LIKE, each _ matches exactly one character, so "%_P1_%" finds TRANS_LOG_ID
                // values that contain P1 with at least one character before it and one after it.
                parameters = new[] { manager.CreateParameter("payloadId", "%_" + payloadId + "_%", DbType.String) };
                query += " WHERE TRANS_LOG_ID like @payloadId ";
            }

            // ID descending puts the newest errors first, which decides which 200 rows the limit
            // keeps.
            query += "order by ID desc";
            if (payloadId.ToLower() == "all" && IsMySql)
            {
                query += " LIMIT 200";
            }

            var rdr = manager.GetDataReader(query, CommandType.Text, parameters, out IDbConnection connection);
            using (connection)
            {
                while (rdr.Read())
                {
                    // Unlike the RealTime_Log viewer, the message is plain text and is
                    // HTML-encoded as it is written into the cell.
                    string errorMessage = rdr["ERROR_MESSAGE"].ToString();

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        html += string.Format("<tr><td>{0}</td><td>{1}</td></tr>",
                                                    HtmlEncode(rdr["ID"]),
                                                   HtmlEncode(errorMessage)
                                             );
                    }
                }

                html += "</table>";
            }

            return html;
        }

        /// <summary>
        /// Parses one stored log envelope and builds the HTML for its Method: Box methods become
        /// one coloured span, List methods become a dark table of rows, and the Title variants add
        /// an h2 header row. ConsoleColor values are written out by their enum names, such as
        /// DarkRed, as CSS colour words. Returns an empty string when the Method is not listed or
        /// when any step throws.
        /// </summary>
        string LogTextJsonToHtml(string logTextJson)
        {
            string jsonRowHtml = "";
            // This anonymous object is only a template for DeserializeAnonymousType; it sets the
            // expected property names and types, and its values are never read.
            var paramsDefinition = new
            {
                Method = "",
                LogText = "",
                Text = "",
                BoxDefinition = new BoxDefinition(),
                BoxDefinitions = new List<BoxDefinition>(),
                BoxItems = new List<BoxItem>(),
                ShowTitle = false,
                Title = "",
                TitleColor = ConsoleColor.Black,
                BorderColor = ConsoleColor.Black,
                Strings = new List<string>(),
                BoxItem = new BoxItem()
            };

            try
            {
                // Any parse failure or a null nested object used by a case below throws, and the
                // catch at the end turns every such failure into an empty result.
                var logRow = JsonConvert.DeserializeAnonymousType(logTextJson, paramsDefinition);

                // The Method names match those written by the Save methods and by ConsoleLog; a
                // name not listed leaves jsonRowHtml empty, so the caller skips the row.
                switch (logRow.Method)
                {
                    case "SaveToRealTimeLog":
                        jsonRowHtml = "<span style='color:blue;'>" + HtmlEncode(logRow.LogText) + "</span>";
                        break;
                    case "ErrorBox":
                        jsonRowHtml = "<span style='color:red;'>" + HtmlEncode(logRow.Text) + "</span>";
                        break;
                    case "ErrorListBoxDefinitions":
                        // The Error, Information, Success and Warning list cases all share this
                        // layout and differ only in fixed colours; the title row appears only when
                        // ShowTitle is true.
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkred;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=red;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var boxDefinition in logRow.BoxDefinitions)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Word.Color) + ";'>" + HtmlEncode(boxDefinition.Word.Text) + "</td>" + 
                                                "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Definition.Color) + ";'>" + HtmlEncode(boxDefinition.Definition.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "ErrorListBoxItems":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkred;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=red;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var boxItem in logRow.BoxItems)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxItem.Color) + ";'>" + HtmlEncode(boxItem.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "ErrorListStrings":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkred;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=red;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var line in logRow.Strings)
                        {
                            jsonRowHtml += "<tr><td style ='color=red;'>" + HtmlEncode(line) + "</td></tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "InformationBox":
                        jsonRowHtml = "<span style='color:darkcyan;'>" + HtmlEncode(logRow.Text) + "</span>";
                        break;
                    case "InformationListBoxDefinitions":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkcyan;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=cyan;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var boxDefinition in logRow.BoxDefinitions)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Word.Color) + ";'>" + HtmlEncode(boxDefinition.Word.Text) + "</td>" + 
                                                "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Definition.Color) + ";'>" + HtmlEncode(boxDefinition.Definition.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "InformationListBoxItems":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkcyan;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=cyan;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var boxItem in logRow.BoxItems)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxItem.Color) + ";'>" + HtmlEncode(boxItem.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "InformationListStrings":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkcyan;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=cyan;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var line in logRow.Strings)
                        {
                            jsonRowHtml += "<tr><td style ='color=cyan;'>" + HtmlEncode(line) + "</td></tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "ListBoxDefinitions":
                        // The plain List and Single cases take their border colour from the
                        // envelope's BorderColor instead of a fixed colour.
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=" + Enum.GetName(typeof(ConsoleColor), logRow.BorderColor) + ";'>";
                        foreach (var boxDefinition in logRow.BoxDefinitions)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Word.Color) + ";'>" + HtmlEncode(boxDefinition.Word.Text) + "</td>" + 
                                                "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Definition.Color) + ";'>" + HtmlEncode(boxDefinition.Definition.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "ListBoxItems":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=" + Enum.GetName(typeof(ConsoleColor), logRow.BorderColor) + ";'>";
                        foreach (var boxItem in logRow.BoxItems)
                        {
                            jsonRowHtml += "<tr><td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxItem.Color) + ";'>" + HtmlEncode(boxItem.Text) + "</td></tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "ListBoxItemsTitle":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=" + Enum.GetName(typeof(ConsoleColor), logRow.BorderColor) + ";'>";
                        jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.TitleColor) + ";'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        foreach (var boxItem in logRow.BoxItems)
                        {
                            jsonRowHtml += "<tr><td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxItem.Color) + ";'>" + HtmlEncode(boxItem.Text) + "</td></tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "ListDefinitionsTitle":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=" + Enum.GetName(typeof(ConsoleColor), logRow.BorderColor) + ";'>";
                        jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.TitleColor) + ";'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        foreach (var boxDefinition in logRow.BoxDefinitions)
                        {
                            // A definition whose word is "Raw Envelop" is wrapped in pre and run
                            // through EscapeXml, so its line breaks become br tags; every other
                            // definition is HTML-encoded as one line.
                            string definitionHtml = boxDefinition.Word.Text == "Raw Envelop"
                                ? "<pre>" + EscapeXml(boxDefinition.Definition.Text) + "</pre>"
                                : HtmlEncode(boxDefinition.Definition.Text);
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Word.Color) + ";'>" + HtmlEncode(boxDefinition.Word.Text) + "</td>" + 
                                                "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Definition.Color) + ";'>" + definitionHtml + "</td>";
                            jsonRowHtml += "</tr>";

                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "SingleBoxDefinition":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=" + Enum.GetName(typeof(ConsoleColor), logRow.BorderColor) + ";'>";
                        jsonRowHtml += "<tr>";
                        jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.BoxDefinition.Word.Color) + ";'>" + HtmlEncode(logRow.BoxDefinition.Word.Text) + "</td>" + 
                                            "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.BoxDefinition.Definition.Color) + ";'>" + HtmlEncode(logRow.BoxDefinition.Definition.Text) + "</td>";
                        jsonRowHtml += "</tr>";

                        jsonRowHtml += "</table>";
                        break;
                    case "SingleBoxDefinitionTitle":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=" + Enum.GetName(typeof(ConsoleColor), logRow.BorderColor) + ";'>";
                        jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.TitleColor) + ";'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        jsonRowHtml += "<tr>";
                        jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.BoxDefinition.Word.Color) + ";'>" + HtmlEncode(logRow.BoxDefinition.Word.Text) + "</td>" + 
                                        "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.BoxDefinition.Definition.Color) + ";'>" + HtmlEncode(logRow.BoxDefinition.Definition.Text) + "</td>";
                        jsonRowHtml += "</tr>";

                        jsonRowHtml += "</table>";
                        break;
                    case "SingleBoxItem":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=" + Enum.GetName(typeof(ConsoleColor), logRow.BorderColor) + ";'>";
                        jsonRowHtml += "<tr>";
                        jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.BoxItem.Color) + ";'>" + HtmlEncode(logRow.BoxItem.Text) + "</td>" + 
                                            "</td>";
                        jsonRowHtml += "</tr>";

                        jsonRowHtml += "</table>";
                        break;
                    case "SingleBoxItemTitle":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=" + Enum.GetName(typeof(ConsoleColor), logRow.BorderColor) + ";'>";
                        jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.TitleColor) + ";'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        jsonRowHtml += "<tr>";
                        jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), logRow.BoxItem.Color) + ";'>" + HtmlEncode(logRow.BoxItem.Text) + "</td>" + 
                                            "</td>";
                        jsonRowHtml += "</tr>";

                        jsonRowHtml += "</table>";
                        break;
                    case "SuccessBox":
                        jsonRowHtml = "<span style='color:darkgreen;'>" + HtmlEncode(logRow.Text) + "</span>";
                        break;
                    case "SuccessListBoxDefinitions":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkgreen;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=green;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var boxDefinition in logRow.BoxDefinitions)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Word.Color) + ";'>" + HtmlEncode(boxDefinition.Word.Text) + "</td>" + 
                                                "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Definition.Color) + ";'>" + HtmlEncode(boxDefinition.Definition.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "SuccessListBoxItems":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkgreen;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=green;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var boxItem in logRow.BoxItems)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxItem.Color) + ";'>" + HtmlEncode(boxItem.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "SuccessListStrings":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=darkgreen;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=green;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var line in logRow.Strings)
                        {
                            jsonRowHtml += "<tr><td style ='color=green;'>" + HtmlEncode(line) + "</td></tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "WarningBox":
                        jsonRowHtml = "<span style='color:DarkGoldenRod;'>" + HtmlEncode(logRow.Text) + "</span>";
                        break;
                    case "WarningListBoxDefinitions":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=DarkGoldenRod;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=yellow;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var boxDefinition in logRow.BoxDefinitions)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Word.Color) + ";'>" + HtmlEncode(boxDefinition.Word.Text) + "</td>" + 
                                                "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxDefinition.Definition.Color) + ";'>" + HtmlEncode(boxDefinition.Definition.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "WarningListBoxItems":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=DarkGoldenRod;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=yellow;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var boxItem in logRow.BoxItems)
                        {
                            jsonRowHtml += "<tr>";
                            jsonRowHtml += "<td style ='color=" + Enum.GetName(typeof(ConsoleColor), boxItem.Color) + ";'>" + HtmlEncode(boxItem.Text) + "</td>";
                            jsonRowHtml += "</tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                    case "WarningListStrings":
                        jsonRowHtml = "<table style ='background-color:#111;border:solid;border-color=DarkGoldenRod;'>";
                        if (logRow.ShowTitle == true)
                        {
                            jsonRowHtml += "<tr><td colspan='2'><h2 style ='color=yellow;'>" + HtmlEncode(logRow.Title) + "</h2></td></tr>";
                        }
                        foreach (var line in logRow.Strings)
                        {
                            jsonRowHtml += "<tr><td style ='color=yellow;'>" + HtmlEncode(line) + "</td></tr>";
                        }

                        jsonRowHtml += "</table>";
                        break;
                }
            }
            catch
            {
                //nothing to do here 
            }
            // Empty when Method is unknown or an exception was caught.
            return jsonRowHtml;
        }

        /// <summary>
        /// Escapes the five XML special characters and turns each CRLF into a br tag. The ampersand
        /// is replaced first so the entities added by the later steps are not escaped a second
        /// time, and the br is added last so its angle brackets stay markup. For example
        /// "a&lt;b\r\nc" becomes "a&amp;lt;b&lt;br&gt;c". A null argument throws.
        /// </summary>
        public static string EscapeXml(string s)
        {
            return s.Replace("&", "&amp;")
            .Replace("'", "&apos;")
            .Replace("\"", "&quot;")
            .Replace(">", "&gt;")
            .Replace("<", "&lt;")
            .Replace("\r\n", "<br>");
        }


        /// <summary>
        /// Queues a plain log line for a payload, but only while RTConfig.Instance.DebugMode is on;
        /// it returns true only when an item was added to RealTimeLogItems. Nothing reaches the
        /// database until BulkWrite runs. logText must not be null, because Replace runs before the
        /// try block.
        /// </summary>
        public bool SaveToRealTimeLog(
            string payloadId,
            string writtenAt,
            string logText)
        {
            if (!RTConfig.Instance.DebugMode)
            {
                return false;
            }

            // Apostrophes are doubled here, before the length check and before JSON wrapping,
            // because BulkWrite writes LogText inside single-quoted SQL literals; the doubled
            // characters count toward the 4000 limit.
            logText = logText.Replace("'", "''");

            // Rows whose payload or location fails the IsSQLInjection check, or that have no
            // payloadId, are not queued, and false is returned.
            if (writtenAt.IsSQLInjection() ||
                payloadId.IsSQLInjection() ||
                string.IsNullOrEmpty(payloadId)
                )
            {
                return false;
            }

            try
            {

                // Text that already starts with "{" is taken as a finished envelope and is stored
                // as it is, without trimming.
                if (!logText.StartsWith("{"))
                {
                    // Only the last 4000 characters are kept; a 5000-character text becomes
                    // Substring(1000, 4000), so the start is lost and the end survives.
                    if (logText.Length > 4000)
                    {
                        logText = logText.Substring(logText.Length - 4000, 4000);
                    }

                    // Wraps the text so LogTextJsonToHtml will render it through its
                    // SaveToRealTimeLog case as a blue span.
                    logText = Newtonsoft.Json.JsonConvert.SerializeObject(new
                    {
                        Method ="SaveToRealTimeLog",
                        LogText = logText
                    });
                }
                // WrittenOn is local time to the millisecond in a fixed sortable format, so
                // SearchRealTimeLogHtml's ORDER BY WrittenOn keeps queue order even though the bag
                // itself is unordered.
                RealTimeLogItems.Add(new RealTimeLogItem
                {
                    PayloadId = payloadId,
                    LogText = logText,
                    WrittenAt = writtenAt,
                    WrittenOn = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
                });
                return true;
            }
            catch (Exception)
            {
                //ignore realtime log errors
                return false;
            }
        }




        /// <summary>
        /// Queues a log line in the same way as SaveToRealTimeLog, with the same escaping, checks,
        /// trimming and JSON wrapping, but under the opposite condition: it adds an item only when
        /// DebugMode is off and returns false when it is on.
        /// </summary>
        public bool SaveSummaryToRealTimeLog(
            string payloadId,
            string writtenAt,
            string logText)
        {
            // This is the only difference from SaveToRealTimeLog; the stored envelope still uses
            // the SaveToRealTimeLog Method name, so the viewer shows both kinds of entry alike.
            if (RTConfig.Instance.DebugMode)
            {
                return false;
            }

            logText = logText.Replace("'", "''");

            if (writtenAt.IsSQLInjection() ||
                payloadId.IsSQLInjection() ||
                string.IsNullOrEmpty(payloadId)
                )
            {
                return false;
            }

            try
            {

                if (!logText.StartsWith("{"))
                {
                    if (logText.Length > 4000)
                    {
                        logText = logText.Substring(logText.Length - 4000, 4000);
                    }

                    logText = Newtonsoft.Json.JsonConvert.SerializeObject(new
                    {
                        Method ="SaveToRealTimeLog",
                        LogText = logText
                    });
                }
                RealTimeLogItems.Add(new RealTimeLogItem
                {
                    PayloadId = payloadId,
                    LogText = logText,
                    WrittenAt = writtenAt,
                    WrittenOn = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
                });
                return true;
            }
            catch (Exception)
            {
                //ignore realtime log errors
                return false;
            }
        }

        /// <summary>
        /// Queues the text returned by ConsoleLog.ConsoleBox.WarningBox for a payload, with no
        /// DebugMode check, so it adds an item in any mode as long as the payload and location pass
        /// the checks. showWarning is passed on as WarningBox's debugMode argument.
        /// </summary>
        public bool SaveWarningRealTimeLog(
            string payloadId,
            string writtenAt,
            string warningText, bool showWarning = false)
        {
            // The returned text is stored as it is, without the SaveToRealTimeLog wrapper, after
            // its apostrophes are doubled for BulkWrite's quoted SQL literals.
            var logText = ConsoleLog.ConsoleBox.WarningBox(warningText, debugMode: showWarning).Replace("'", "''");

            if (writtenAt.IsSQLInjection() ||
                payloadId.IsSQLInjection() ||
                string.IsNullOrEmpty(payloadId)
                )
            {
                return false;
            }

            try
            {

                // The same tail-keeping trim as the other Save methods, but applied to the
                // returned text whatever its first character is.
                if (logText.Length > 4000)
                {
                    logText = logText.Substring(logText.Length - 4000, 4000);
                }
                RealTimeLogItems.Add(new RealTimeLogItem
                {
                    PayloadId = payloadId,
                    LogText = logText,
                    WrittenAt = writtenAt,
                    WrittenOn = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
                });
                return true;
            }
            catch
            {
                //ignore realtime log errors
                return false;
            }
        }

        /// <summary>
        /// Empties RealTimeLogItems into one INSERT on RealTime_Log and returns true on success or
        /// when there was nothing to write. Items are removed from the bag as the SQL is built, so
        /// if the insert throws they are already gone and the method returns false without
        /// re-queuing them.
        /// </summary>
        public bool BulkWrite()
        {
            // The field is public and can be set to null from outside, so it is replaced with an
            // empty bag before it is read.
            if (RealTimeLogItems == null)
                RealTimeLogItems = new ConcurrentBag<RealTimeLogItem>();


            // An empty bag would leave "VALUES " with no rows, so the method returns before any
            // SQL is built.
            if (RealTimeLogItems.Count == 0)
            {
                return true;
            }

            var manager = new DBManager(DBSettings);

            try
            {
                string query = "INSERT INTO RealTime_Log(PayloadId,LogText,WrittenAt,WrittenOn) VALUES ";

                // Items added by other threads while this loop runs are also taken; any added
                // after the last TryTake wait for the next call.
                while (RealTimeLogItems.TryTake(out RealTimeLogItem logItem))
                {
                    // Values go in as single-quoted literals; LogText relies on the apostrophe
                    // doubling done by the Save methods. For one item the SQL becomes "... VALUES
                    // ('P1','Step','{...}','2000-01-01 00:00:00.000'),".
                    query += "('" + logItem.PayloadId + "','" + logItem.LogText + "','" + logItem.WrittenAt + "','" + logItem.WrittenOn + "'),";
                }

                // Drops the comma left after the last row tuple so the statement ends with a
                // closing parenthesis.
                query = query.TrimEnd(',');

                // The whole batch goes in one command, so it succeeds or fails as a unit.
                manager.Insert(query, CommandType.Text);
                return true;
            }
            catch (Exception)
            {
                //ignore realtime log errors
                return false;
            }
        }
    }
}
