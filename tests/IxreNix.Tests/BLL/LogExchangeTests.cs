/*
 * Writes an event and a nested exception through the exchange logger. It then reads today's dated
 * log file to check that the event text and both exception messages are in it.
 */
using System;
using System.IO;
using IxreNix.BLL.Logger;
using Xunit;

namespace IxreNix.Tests.BLL
{
    public class LogExchangeTests
    {
        [Fact]
        public void WritesEventsAndErrorsInTheDaysLogFile()
        {
            string text = "exchange " + Guid.NewGuid();
            LogExchange.Instance.LogEvent(text);
            LogExchange.Instance.ErrorMessage(new Exception("outer " + text, new Exception("inner " + text)));

            // The folder and name the admin's Service Log (FrmViewLog) reads.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "IxreNix", "HIPAA RealTime Server Admin", "Logs", "Log." + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            string log;
            // FileShare.ReadWrite lets the read open the file even while another handle still has
            // it open for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                log = reader.ReadToEnd();
            }
            Assert.Contains(": " + text, log);
            // The outer and inner exception messages are expected on consecutive lines.
            Assert.Contains("outer " + text + Environment.NewLine + "inner " + text, log);
        }
    }
}
