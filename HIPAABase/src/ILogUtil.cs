using System;
using System.Windows.Forms;

namespace HIPAABase
{
    /// <summary>
    /// Intreface for logging interface during a validation process. This will make it store nothing in memory.
    /// It will save the message in a log file forever.
    /// </summary>
    public interface ILogUtil
    {
        /// <summary>
        /// True  if program is in Graphical User Interface mode (GUI). 
        /// False if program is in Commmand line mode (cmd).
        /// </summary>
        bool UIMode { get; }

        /// <summary>
        /// Close log file used of progress and others.
        /// </summary>
        void CloseLogFile();

        /// <summary>
        /// Display a message when an error happens. It will display a pink color text in UI mode.
        /// </summary>
        /// <param name="text">Message that occurred.</param>
        /// <param name="caption">Display a message with a caption</param>
        /// <param name="buttons">Display buttons</param>
        /// <param name="icon">Display an icon based on</param>
        /// <returns></returns>
        DialogResult ErrorMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        /// <summary>
        /// Display only an error message in a log file custom for this validation library.
        /// </summary>
        /// <param name="text">Display a message with some text</param>
        void ErrorMessage(string text);

        /// <summary>
        /// Display an error message with a caption too, then a log file custom for this validation library.
        /// </summary>
        /// <param name="text">Message that can contain 1 to x number of characters</param>
        /// <param name="caption">Title text</param>
        void ErrorMessage(string text, string caption);

        /// <summary>
        /// Show an exception if it's possible, in Cmd will show the exception message only.
        /// </summary>
        /// <param name="ex">Hold all exception information</param>
        void ErrorMessage(Exception ex);

        /// <summary>
        /// Add a log event in log file and if it's possible on a progress bar.
        /// </summary>
        /// <param name="message">Information about what's happening at the time of the call.</param>
        void LogEvent(string message);

        /// <summary>
        /// Semantics are not documented here; implementations decide what gets cleared.
        /// </summary>
        void Wipe();
    }
}
