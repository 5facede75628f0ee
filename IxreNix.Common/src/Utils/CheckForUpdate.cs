using System;
using System.Windows.Forms;
using Stubs.UpdateService;

namespace IxreNix.Common.Utils
{
    /// <summary>
    /// Asks the update service whether a newer version of a product has been released.
    /// </summary>
    public static class CheckForUpdate
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tells the user when the update service has a version of the product newer than the
        /// running one: in a message box over owner when showResultInMessageBox is set, otherwise
        /// in the log.
        /// </summary>
        public static void CheckForNewVersion(string product, IWin32Window owner, Version version, bool showResultInMessageBox)
        {
            Version newest = UpdateServer.NewestVersion(product);
            if (newest == null || newest <= version)
            {
                return;
            }

            string message = $"A new version of {product} is available: {newest} (running {version}).";
            if (showResultInMessageBox)
            {
                MessageBox.Show(owner, message, "Check for Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                _logger.Info(message);
            }
        }
    }
}
