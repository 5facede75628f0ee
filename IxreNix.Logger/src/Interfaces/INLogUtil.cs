using System;

namespace IxreNix.Logger.Interfaces
{
    /// <summary>
    /// Represents the api for the NLogUtil class.
    /// </summary>
    public interface INLogUtil
    {
        /// <summary>
        /// Returns True if the NLogUtil is initialized to use a UI for feedback or False if
        /// console logging is to be used.
        /// </summary>
        bool UIMode { get; }

        /// <summary>
        /// Closes all of the open log files.
        /// </summary>
        void CloseLogFile();

        /// <summary>
        /// Displays a message box to the user in UI mode or a console log message in console mode.
        /// </summary>
        /// <param name="text">Text value to log as an error message.</param>
        void ErrorMessage(string text);

        /// <summary>
        /// Displays a message box to the user in UI mode or a console log message in console mode.
        /// </summary>
        /// <param name="text">Text value to log as an error message.</param>
        /// <param name="caption">(UI only) Text value to display as the captions or title for an
        /// error message window/dialog, or (console mode) ignored.</param>
        void ErrorMessage(string text, string caption);

        /// <summary>
        /// Displays a message to the user indicating there was an exception.
        /// </summary>
        /// <param name="ex">Exception that should be handled/evaluated.</param>
        void ErrorMessage(Exception ex);

        /// <summary>
        /// Logs an event message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogEvent(string message);
    }
}
