/*
 * Writes this application's log entries through LogUtil, using database settings read from
 * RTConfig.Instance. The WriteLog flag is set by a static method, so GetLog, the constructor and
 * ProcessingInLogFile each turn it on for every instance at once. Processing entries open the log
 * file when needed and close it after each entry.
 */
using System;
using IxreNix.BLL.Logger;
using IxreNix.Common.Models;
using IxreNix.DAL.ADONET.Utils;

namespace IxreNix.CoreServerAdmin.Models
{
    public class LogRTS : LogUtil
    {
        public LogRTS(string appName = null) : base(new DatabaseSettings(RTConfig.Instance.DatabaseType, RTConfig.Instance.ServerIP, RTConfig.Instance.DSN, RTConfig.Instance.User, RTConfig.Instance.Password, RTConfig.Instance.Direct, RTConfig.Instance.PortOracle, false),
            appName)
        {
            try
            {
                FileIsOpen = false;
                SetWriteLog();
                WithoutMessage = false;
            }
            catch (Exception ex)
            {
                // On failure logging is turned off, and the error is shown in a message box when a
                // form is visible, otherwise written to the error log file.
                WriteLog = false;
                if (FormIsVisible)
                    HIPAABase.Messages.HIPAAMessageBox.ShowError(MessageFromException(ex));
                else
                    WriteErrorInLogFile(MessageFromException(ex));
            }
        }

        public static LogRTS GetLog(string appName = null)
        {
            SetWriteLog();
            return new LogRTS(appName);
        }

        private static void SetWriteLog()
        {
            WriteLog = true;
        }

        public void ProcessingInLogFile(string fileName, string numOfClaims)
        {
            try
            {
                SetWriteLog();
                if (WriteLog || !FormIsVisible)
                {
                    // The file is closed after every entry, so each call normally reopens it; if
                    // LogFile is still null afterwards nothing is written, and any exception is
                    // swallowed below.
                    if (LogFile == null)
                        OpenLogFile();

                    if (LogFile != null)
                    {
                        LogFile.WriteLine($"\tFile '{fileName}' processed at {DateTime.Now}");
                        LogFile.WriteLine("\tNumber of Claims in File: " + numOfClaims);
                        LogFile.WriteLine("");
                        CloseLogFile();
                    }
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

        public void WriteTextInLog(string text)
        {
            WriteProcessingInLogFile(text);
        }
       
    }
}
