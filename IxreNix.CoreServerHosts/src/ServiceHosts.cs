/*
 * Runs a real-time host as a Windows service, with a licence check that first fires at the next
 * midnight. OnStart starts the host and then the timer, and OnStop stops both. On each timer tick,
 * OnTimedEvent builds a database-backed logger and a ProgramLicense and waits for its validation.
 * If the key is revoked, or any step throws, the handler calls OnStop to shut down the host and
 * timer.
 */
using IxreNix.Common.License;
using IxreNix.CoreServerServices;
using IxreNix.DAL.ADONET.Utils;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Forms;
using IxreNix.Common.Models;
using System.ServiceProcess;
using System.Timers;
using IxreNix.CoreServerAdmin.Models;
using ProgramFeatures = HIPAABase.License.ProgramFeatures;

namespace ZalmeTor.CoreServerHosts
{
    internal class ServiceHosts : ServiceBase
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static and shared by start, stop and the handler; StopLicenceTimer assumes
        /// StartLicenceTimer has already set it.
        /// </summary>
        static System.Timers.Timer _licenceTimer = null;
        private System.ComponentModel.IContainer components;
        public ServiceHosts()
        {
            // InitializeComponent sets ServiceName to "ServiceHosts", so the assignment below must
            // come after it to take effect.
            InitializeComponent();

            this.ServiceName = "RealTime Services";
        }

        protected override void OnStart(string[] args)
        {
            _logger.Info("Service Starting...");
            RealTimeServiceHost.Start();
            StartLicenceTimer();
            _logger.Info("Service Started...");
        }

        protected override void OnStop()
        {
            _logger.Info("Service Stopping...");
            RealTimeServiceHost.Stop();
            StopLicenceTimer();
            _logger.Info("Service Stopped...");
        }

        private void StartLicenceTimer()
        {
            DateTime now = DateTime.Now;
            // Midnight at the start of today; since now is almost always past it, the first check
            // moves to the next midnight. Example: started at 22:30, the first interval is 1.5 h =
            // 5,400,000 ms.
            DateTime nextEvent = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 000);
            if (now > nextEvent)
            {
                nextEvent = nextEvent.AddDays(1);
            }
            // AutoReset is left at its default, so after the first tick the timer keeps firing
            // every same span, not at each midnight.
            _licenceTimer = new System.Timers.Timer((nextEvent - now).TotalMilliseconds);
            _licenceTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            _licenceTimer.Enabled = true;
        }

        private void StopLicenceTimer()
        {
            _licenceTimer.Stop();
            // The timer is disposed here, so a later start relies on StartLicenceTimer creating a
            // new one.
            _licenceTimer.Dispose();
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                _logger.Info("Licence checking...");
                var logger = IxreNix.BLL.Logger.NLogRTS.GetLog(new DatabaseSettings(RTConfig.Instance.DatabaseType, RTConfig.Instance.ServerIP, RTConfig.Instance.DSN, RTConfig.Instance.User, RTConfig.Instance.Password, RTConfig.Instance.Direct, RTConfig.Instance.PortOracle, false));
                ProgramFeatures programFeatures = new ProgramFeatures();
                var programLicense = new ProgramLicense(15, "HIPAA RealTime Server", "", 1, 0, "",
                   "{00000000-0000-0000-0000-000000000000}",
                   "LICENSE_SECRET_PLACEHOLDER",
                   "PRODUCT_KEY_PLACEHOLDER", programFeatures, logger, new ConfigSettingsProvider());
                if (!programLicense.MainLicenseValidationTask.IsCompleted)
                {
                    // Blocks until validation finishes so that MainKeyIsRevoked below is read only
                    // after it is settled.
                    programLicense.MainLicenseValidationTask.Wait();
                }
                if(programLicense.MainKeyIsRevoked)
                {
                    OnStop();
                    _logger.Info("Your license has been revoked. Please call 1-800-555-0100 to resolve");
                }

            } catch (Exception ex)
            {
                // Any failure, including building the database logger, shuts the service down just
                // as a revoked key does.
                OnStop();
                _logger.Error(ex, "Error with License generation.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "ServiceHosts";
        }
    }
}
