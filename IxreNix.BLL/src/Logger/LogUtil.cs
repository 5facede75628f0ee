using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HIPAABase;
using HIPAABase.Messages;
using IxreNix.DAL.ADONET.Utils;

namespace IxreNix.BLL.Logger
{
    /// <summary>
    /// Writes a program's day log, Log.yyyy-MM-dd.log in CommonApplicationData\IxreNix\&lt;program&gt;\Logs\,
    /// and shows errors in a message box while a form is visible.
    /// </summary>
    public class LogUtil : ILogUtil
    {
        /// <summary>
        /// Program folder used when no application name is given: the admin's, whose Service Log reads it.
        /// </summary>
        private const string DefaultAppName = "HIPAA RealTime Server Admin";

        private readonly object _fileLock = new object();
        private readonly string _appName;

        public LogUtil(DatabaseSettings dbSettings, string appName)
        {
            DBSettings = dbSettings;
            _appName = string.IsNullOrEmpty(appName) ? DefaultAppName : appName;
        }

        public DatabaseSettings DBSettings { get; }

        /// <summary>
        /// Shared switch for processing entries; errors are written whatever it holds.
        /// </summary>
        public static bool WriteLog { get; set; }

        public bool FileIsOpen { get; set; }

        /// <summary>
        /// True writes errors to the log only, without a message box.
        /// </summary>
        public bool WithoutMessage { get; set; }

        public bool FormIsVisible => Application.OpenForms.Cast<Form>().Any(f => f.Visible);

        public bool UIMode => FormIsVisible;

        /// <summary>
        /// The open log writer, or null while the file is closed.
        /// </summary>
        public StreamWriter LogFile { get; private set; }

        private string LogFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "IxreNix", _appName, "Logs", "Log." + DateTime.Now.ToString("yyyy-MM-dd") + ".log");

        public void OpenLogFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
            LogFile = new StreamWriter(new FileStream(LogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            FileIsOpen = true;
        }

        public void CloseLogFile()
        {
            LogFile?.Close();
            LogFile = null;
            FileIsOpen = false;
        }

        public static string MessageFromException(Exception ex)
        {
            string message = ex.Message;
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                message += Environment.NewLine + inner.Message;
            }
            return message;
        }

        public void WriteErrorInLogFile(string text)
        {
            WriteInLogFile("ERROR " + DateTime.Now + ": " + text);
        }

        public void WriteProcessingInLogFile(string text)
        {
            if (WriteLog || !FormIsVisible)
            {
                WriteInLogFile(DateTime.Now + ": " + text);
            }
        }

        private void WriteInLogFile(string line)
        {
            lock (_fileLock)
            {
                try
                {
                    if (LogFile == null)
                        OpenLogFile();
                    LogFile.WriteLine(line);
                }
                finally
                {
                    CloseLogFile();
                }
            }
        }

        public DialogResult ErrorMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            WriteErrorInLogFile(text);
            if (!WithoutMessage && FormIsVisible)
                return MessageBox.Show(text, caption, buttons, icon);
            return DialogResult.None;
        }

        public void ErrorMessage(string text)
        {
            WriteErrorInLogFile(text);
            if (!WithoutMessage && FormIsVisible)
                HIPAAMessageBox.ShowError(text);
        }

        public void ErrorMessage(string text, string caption)
        {
            ErrorMessage(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ErrorMessage(Exception ex)
        {
            ErrorMessage(MessageFromException(ex));
        }

        public void LogEvent(string message)
        {
            WriteProcessingInLogFile(message);
        }

        /// <summary>
        /// Keeps nothing in memory: closes the log writer.
        /// </summary>
        public void Wipe()
        {
            CloseLogFile();
        }
    }
}
