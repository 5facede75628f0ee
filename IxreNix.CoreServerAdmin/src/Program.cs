#region Using Directives
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using HIPAABase.Messages;
#endregion

namespace IxreNix.CoreServerAdmin
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            //Eliminate running several copies of the application
            Mutex mtx = new Mutex(true, "HIPAARealTimeServerAdmin", out bool createdNew);
            // Mono keeps a named mutex inside its process, so a lock on a file of the same name tells
            // a second launch there too.
            FileStream lockFile = new FileStream(Path.Combine(Path.GetTempPath(), "HIPAARealTimeServerAdmin.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // The mutex is held for the whole run, so a second launch sees it as already owned
            // until this process disposes it.
            try
            {
                try { lockFile.Lock(0, 1); } catch (IOException) { createdNew = false; }
                // False means another process created the named mutex first, so this copy only
                // warns and exits.
                if (!createdNew)
                {
                    HIPAAMessageBox.ShowWarning(String.Format("Another instance of HIPAA RealTime Server Admin is already running."));
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainWindow());
            }
            finally
            {
                // Releasing the handle in finally frees the name even if the main window throws.
                mtx?.Dispose();
                lockFile.Dispose();
            }
        }
    }
}
