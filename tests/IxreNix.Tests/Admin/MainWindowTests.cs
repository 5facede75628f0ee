/*
 * Seeds the transaction, real-time and error log tables with rows for a fresh payload id, then
 * drives the admin main window. A search by that id must list only its own row. The details view
 * and the log view must each open an HTML window owned by the main window, and that HTML must
 * include the seeded real-time text and error message. A finally block closes the owned windows
 * and deletes the seeded rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using IxreNix.CoreServerAdmin;
using IxreNix.CoreServerAdmin.Forms;
using IxreNix.CoreServerAdmin.Models;
using IxreNix.DAL.ADONET.Utils;
using Xunit;

namespace IxreNix.Tests.Admin
{
    public class MainWindowTests
    {
        [Fact]
        public void ListsTheTransactionLogAndShowsThePayloadDetails()
        {
            var payloadId = Guid.NewGuid().ToString("N");
            var otherId = Guid.NewGuid().ToString("N");
            var db = new DBManager(LogRTS.GetLog().DBSettings);
            // Builds a new parameter array on every call, so each command gets its own parameter
            // objects instead of sharing one set.
            Func<IDbDataParameter[]> id = () => new[] { db.CreateParameter("@id", payloadId, DbType.String), db.CreateParameter("@other", otherId, DbType.String) };
            // The second row, for another id and partner, must be left out by the payload search
            // below.
            db.Insert("INSERT INTO TRANS_LOG (PayloadID, TRADING_PARTNER, TRANSACTION_TYPE, PROCESS_DATE, Process_Time) VALUES (@id, 'TP1', '270', CURDATE(), CURTIME()), (@other, 'TP2', '276', CURDATE(), CURTIME())", CommandType.Text, id());
            db.Insert("INSERT INTO RealTime_Log (PayloadId, LogText, WrittenAt, WrittenOn) VALUES (@id, '{\"Method\":\"InformationBox\",\"Text\":\"request received\"}', 'RT', NOW())", CommandType.Text, id());
            db.Insert("INSERT INTO TRANS_LOG_ERRORS (TRANS_LOG_ID, ERROR_MESSAGE) VALUES (CONCAT('1_', @id, '_1'), 'bad envelope')", CommandType.Text, id());
            var window = new MainWindow();
            try
            {
                window.Show();
                window.txtPayloadId.Text = payloadId;
                window.Search();
                var row = Assert.Single(window.gridTransLog.Rows.Cast<DataGridViewRow>());
                Assert.Equal("TP1", row.Cells["TRADING_PARTNER"].Value);

                window.gridTransLog.CurrentCell = row.Cells[0];
                window.ShowSelectedDetails();
                // The send log's "View log" buttons reach the window through viewLog.
                window.viewLog(payloadId);
                // One window comes from ShowSelectedDetails and one from viewLog, and both are
                // owned by the main window.
                Assert.Equal(2, Application.OpenForms.OfType<FrmViewHTML>().Count(f => f.Owner == window && f.Visible));
                var html = window.DetailsHtml(payloadId);
                Assert.Contains("request received", html);
                Assert.Contains("bad envelope", html);
            }
            finally
            {
                // Mono does not always close owned windows with their owner; one left visible
                // would make later tests' error messages modal.
                foreach (var owned in window.OwnedForms)
                    owned.Close();
                window.Close();
                // Cleanup runs even when an assertion fails. It removes both TRANS_LOG rows and
                // the linked real-time and error rows.
                db.Update("DELETE FROM TRANS_LOG WHERE PayloadID IN (@id, @other)", CommandType.Text, id());
                db.Update("DELETE FROM RealTime_Log WHERE PayloadId = @id", CommandType.Text, id());
                db.Update("DELETE FROM TRANS_LOG_ERRORS WHERE TRANS_LOG_ID = CONCAT('1_', @id, '_1')", CommandType.Text, id());
            }
        }
    }
}
