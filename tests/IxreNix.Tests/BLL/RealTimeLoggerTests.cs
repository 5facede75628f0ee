/*
 * Tests the real-time logger against the database. The first test covers saving to the real-time
 * log (allowed only in debug mode), bulk writing, and HTML rendering. The second covers filtering
 * and paging of the transaction log. Each instance uses its own id as both payload id and trading
 * partner, and Dispose restores the debug flag and deletes the rows with that id.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using IxreNix.BLL.Logger;
using IxreNix.Common.Models;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.Logger.ConsoleLog;
using Xunit;

namespace IxreNix.Tests.BLL
{
    /// <summary>
    /// RealTimeLogger on the local MariaDB; rows carry the test's own id and are deleted after it.
    /// </summary>
    public class RealTimeLoggerTests : IDisposable
    {
        private readonly DBManager _manager = new DBManager(TradingPartnerServiceTests.Settings);
        private readonly RealTimeLogger _logger = new RealTimeLogger(TradingPartnerServiceTests.Settings);
        /// <summary>
        /// The random 21-character id, R followed by 20 hex digits, keeps this instance's rows
        /// apart from other rows in the shared tables.
        /// </summary>
        private readonly string _id = "R" + Guid.NewGuid().ToString("N").Substring(0, 20);
        /// <summary>
        /// DebugMode lives on a shared singleton, so its starting value is kept here and put back
        /// in Dispose.
        /// </summary>
        private readonly bool _debugMode = RTConfig.Instance.DebugMode;

        public void Dispose()
        {
            RTConfig.Instance.DebugMode = _debugMode;
            var id = new[] { _manager.CreateParameter("Id", _id, DbType.String) };
            _manager.Update("DELETE FROM RealTime_Log WHERE PayloadId = @Id", CommandType.Text, id);
            _manager.Update("DELETE FROM TRANS_LOG WHERE TRADING_PARTNER = @Id", CommandType.Text, id);
        }

        [Fact]
        public void BoxesSavedInDebugModeAndBulkWrittenComeBack()
        {
            // The quotes and backslash check that such characters come back intact and
            // HTML-encoded in the output.
            const string boxText = "Bad \"envelope\" in C:\\Inbox";
            RTConfig.Instance.DebugMode = false;
            // With debug mode off the save returns false, and the text must not appear in the HTML
            // below.
            Assert.False(_logger.SaveToRealTimeLog(_id, "S", "not in debug mode"));

            RTConfig.Instance.DebugMode = true;
            Assert.True(_logger.SaveToRealTimeLog(_id, "S", ConsoleBox.ErrorBox(boxText)));
            Assert.True(_logger.SaveToRealTimeLog(_id, "CV", "it's plain text"));
            Assert.True(_logger.BulkWrite());

            string html = _logger.SearchRealTimeLogHtml(_id);
            // Error-box entries are expected in red and plain text entries in blue.
            Assert.Contains("<span style='color:red;'>" + WebUtility.HtmlEncode(boxText) + "</span>", html);
            Assert.Contains("<span style='color:blue;'>" + WebUtility.HtmlEncode("it's plain text") + "</span>", html);
            Assert.DoesNotContain("not in debug mode", html);
            Assert.Contains("</table>", _logger.SearchRealTimeLogHtml("ALL"));
            Assert.Contains("</table>", _logger.SearchTransLogErrorsHtml("ALL"));
        }

        [Fact]
        public void TransLogFiltersAndPages()
        {
            // Three rows dated 1 to 3 January 2026, where only the 276 row has an error code.
            foreach (var row in new[] { ("270", "2026-01-01", null), ("276", "2026-01-02", "E1"), ("270", "2026-01-03", null) })
            {
                _manager.Insert("INSERT INTO TRANS_LOG (TRANSACTION_TYPE, PayloadID, TRADING_PARTNER, PROCESS_DATE, Process_Time, ErrorCode) VALUES (@Type, @Id, @Id, @Date, '10:00:00', @Error)",
                    CommandType.Text, new[] { _manager.CreateParameter("Type", row.Item1, DbType.String), _manager.CreateParameter("Id", _id, DbType.String),
                        _manager.CreateParameter("Date", row.Item2, DbType.String), _manager.CreateParameter("Error", row.Item3, DbType.String) });
            }

            Assert.Equal(3, _logger.GetTransLogDataTable(_id, null, null, null, null, null, null, null).Rows.Count);
            Assert.Equal(1, _logger.GetTransLogDataTable(null, _id, "276", null, null, null, null, null).Rows.Count);
            // Blank matches the two rows whose ErrorCode is null.
            Assert.Equal(2, _logger.GetTransLogDataTable(null, _id, null, "Blank", null, null, null, null).Rows.Count);
            // Both ends of the range are included: 2 and 3 January give two rows.
            Assert.Equal(2, _logger.GetTransLogDataTable(null, _id, null, null, new DateTime(2026, 1, 2), new DateTime(2026, 1, 3), null, null).Rows.Count);

            // Paging values 1 and 1 are expected to return a single row, the one dated 2 January.
            var page = _logger.GetTransLogDataTable(null, _id, null, null, null, null, 1, 1);
            Assert.Equal(new DateTime(2026, 1, 2), Assert.Single(page.Rows.Cast<DataRow>())["PROCESS_DATE"]);
        }
    }
}
