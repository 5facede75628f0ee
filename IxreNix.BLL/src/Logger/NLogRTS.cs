/*
 * Implements INLogUtil by sending every message to one static NLog logger for this class. UIMode
 * is always false and CloseLogFile only flushes. DBSettings just holds what GetLog was given.
 */
using System;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.Logger.Interfaces;

namespace IxreNix.BLL.Logger
{
    /// <summary>
    /// The server's licence log: writes through NLog (the service's log file), never to a UI.
    /// </summary>
    public class NLogRTS : INLogUtil
    {
        /// <summary>
        /// One logger is shared by every instance, and GetLog builds a new NLogRTS on each call.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private NLogRTS(DatabaseSettings dbSettings)
        {
            DBSettings = dbSettings;
        }

        public static NLogRTS GetLog(DatabaseSettings dbSettings)
        {
            return new NLogRTS(dbSettings);
        }

        public DatabaseSettings DBSettings { get; }

        public bool UIMode => false;

        public void CloseLogFile()
        {
            NLog.LogManager.Flush();
        }

        public void ErrorMessage(string text)
        {
            _logger.Error(text);
        }

        public void ErrorMessage(string text, string caption)
        {
            // The caption becomes a "caption: text" prefix inside a single error entry.
            _logger.Error(caption + ": " + text);
        }

        public void ErrorMessage(Exception ex)
        {
            _logger.Error(ex);
        }

        public void LogEvent(string message)
        {
            _logger.Info(message);
        }
    }
}
