/*
 * Checks that the service log viewer shows a line just written to today's log, and shows nothing
 * once its date picker is moved to yesterday.
 */
using System;
using IxreNix.CoreServerAdmin.Forms;
using IxreNix.CoreServerAdmin.Models;
using Xunit;

namespace IxreNix.Tests.Admin
{
    public class FrmViewLogTests
    {
        [Fact]
        public void ShowsTheDaysLogAndClearsOnADateChange()
        {
            var line = "Service log line " + Guid.NewGuid();
            LogRTS.GetLog().WriteTextInLog(line);
            using (var frm = new FrmViewLog())
            {
                frm.Show();
                Assert.Contains(line, frm.RichTextBox1.Text);

                frm.dpLogDate.Value = DateTime.Now.AddDays(-1);
                Assert.Equal("", frm.RichTextBox1.Text);
            }
        }
    }
}
