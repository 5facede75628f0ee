/*
 * Loads the server's runtime settings from an XML file under the machine-wide application data
 * folder into a single shared instance, created the first time it is needed. The first read of
 * Instance runs the private constructor, which calls Initialize. Initialize copies each element's
 * inner text into a property, and most booleans become true only on an exact lowercase "true". If
 * the file is missing or any exception occurs, the paths, ports and extensions are set to empty
 * strings instead. The properties stay settable afterwards, and this code never reads the file
 * again.
 */
using IxreNix.Logger;
using System;
using System.Configuration;
using System.IO;
using System.Xml;

namespace IxreNix.Common.Models
{
    public sealed class RTConfig
    {
        /// <summary>
        /// Null until the first read of Instance, and only ever assigned while lockObject is held.
        /// </summary>
        private static RTConfig instance = null;
        /// <summary>
        /// Guards creation so that two threads reaching Instance together cannot both run
        /// Initialize and read the file twice.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Private, so Instance is the only way to get an object, and the file read happens as part
        /// of that first creation.
        /// </summary>
        private RTConfig()
        {
            this.Initialize();
        }

        public String SenderID { get; set; }
        public String RtMimeExt { get; set; }
        public String BatchMimeExt { get; set; }
        public String RtSoapExt { get; set; }
        public String BatchSoapExt { get; set; }
        public String Inbox { get; set; }
        public String Processed { get; set; }
        public String Outbox { get; set; }
        public String BaseAddress { get; set; }
        public Boolean AllowUnsecured { get; set; }
        public String Port { get; set; }
        public String MTLSPort { get; set; }
        public String TestPort { get; set; }
        public Boolean NeverCheckForUpdate { get; set; }
        public Boolean ShowPayLoad { get; set; }
        public Boolean DebugMode { get; set; }
        public String DatabaseType { get; set; }
        public String DSN { get; set; }
        public String ServerIP { get; set; }
        public String User { get; set; }
        public String Password { get; set; }
        public String IntegratedSecurity { get; set; }
        public String Tested { get; set; }
        public Boolean Direct { get; set; }
        public String PortOracle { get; set; }
        public String EligibilityResponder { get; set; }
        public String ClaimStatusResponder { get; set; }
        public String Authorizer { get; set; }
        public String ClaimMaster { get; set; }
        public String ClaimPaymentMaster { get; set; }
        public String EnrollmentMaster { get; set; }
        public String PremiumPaymentMaster { get; set; }
        public bool ServiceModeStatus { get; set; }
        public String ServiceModeBackInServiceDate { get; set; }
        public String ServiceModeServiceMessage { get; set; }
        /// <summary>
        /// Kept at 30 when the file is missing or an exception occurs, because Initialize then
        /// never touches it.
        /// </summary>
        public Int32 ProcessWaitTimeout { get; set; } = 30;
        public static RTConfig Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check is
                // needed because another thread may have created the instance while this one
                // waited for the lock.
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new RTConfig();
                        }
                    }
                }
                return instance;
            }
        }

        private void Initialize()
        {
            // The path is joined with literal backslashes, and the trailing one lets the file name
            // be appended directly.
            String configPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\IxreNix\\HIPAA RealTime Server Admin\\Configuration\\";

            try
            {
                // A missing file is not treated as an error: the else branch fills in empty
                // defaults and nothing is logged.
                if (File.Exists(configPath + "RTConfig.xml"))
                {
                    // FileShare.ReadWrite lets the file open even while another process holds it
                    // open for writing.
                    using (FileStream fs = new FileStream(configPath + "RTConfig.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(fs);
                        XmlNode root = doc.DocumentElement;

                        // Each ?. gives null when an element is absent, so a property whose
                        // element is missing stays null rather than empty.
                        this.SenderID = root.SelectSingleNode("ReceiverID")?.InnerText;
                        // The comparison is exact and case-sensitive, so "True", "TRUE" or "1" all
                        // give false.
                        this.DebugMode = root.SelectSingleNode("Mode")?.InnerText == "true";
                        this.BaseAddress = root.SelectSingleNode("Address")?.InnerText;
                        this.Port = root.SelectSingleNode("Port")?.InnerText;
                        this.MTLSPort = root.SelectSingleNode("MTLSPort")?.InnerText;
                        this.RtMimeExt = root.SelectSingleNode("BaseAddressExtensions/RTMIME")?.InnerText;
                        this.BatchMimeExt = root.SelectSingleNode("BaseAddressExtensions/BatchMIME")?.InnerText;
                        this.RtSoapExt = root.SelectSingleNode("BaseAddressExtensions/RTSOAP")?.InnerText;
                        this.BatchSoapExt = root.SelectSingleNode("BaseAddressExtensions/BatchSOAP")?.InnerText;

                        this.AllowUnsecured = root.SelectSingleNode("AllowUnsecured")?.InnerText == "true";
                        this.TestPort = root.SelectSingleNode("TestPort")?.InnerText;
                        this.Inbox = root.SelectSingleNode("Inbox")?.InnerText;
                        this.Processed = root.SelectSingleNode("Processed")?.InnerText;
                        this.Outbox = root.SelectSingleNode("Outbox")?.InnerText;
                        this.NeverCheckForUpdate = root.SelectSingleNode("NeverCheckForUpdate")?.InnerText == "true";
                        this.ShowPayLoad = root.SelectSingleNode("ShowPayload")?.InnerText == "true";

                        this.DatabaseType = root.SelectSingleNode("ConnectionData/DatabaseType")?.InnerText;
                        this.DSN = root.SelectSingleNode("ConnectionData/DSN")?.InnerText;
                        this.ServerIP = root.SelectSingleNode("ConnectionData/ServerIP")?.InnerText;
                        this.User = root.SelectSingleNode("ConnectionData/User")?.InnerText;
                        this.Password = root.SelectSingleNode("ConnectionData/Password")?.InnerText;
                        this.IntegratedSecurity = root.SelectSingleNode("ConnectionData/IntegratedSecurity")?.InnerText;
                        this.Tested = root.SelectSingleNode("ConnectionData/Tested")?.InnerText;
                        this.Direct = root.SelectSingleNode("ConnectionData/Direct")?.InnerText == "true";
                        this.PortOracle = root.SelectSingleNode("ConnectionData/PortOracle")?.InnerText;

                        this.EligibilityResponder = root.SelectSingleNode("ApplicationInfo/HIPAAEligibilityResponder")?.InnerText;
                        this.ClaimStatusResponder = root.SelectSingleNode("ApplicationInfo/HIPAAClaimStatusResponder")?.InnerText;
                        this.Authorizer = root.SelectSingleNode("ApplicationInfo/HIPAAAuthorizer")?.InnerText;
                        this.ClaimMaster = root.SelectSingleNode("ApplicationInfo/HIPAAClaimMaster")?.InnerText;
                        this.ClaimPaymentMaster = root.SelectSingleNode("ApplicationInfo/HIPAAClaimPaymentMaster")?.InnerText;
                        this.EnrollmentMaster = root.SelectSingleNode("ApplicationInfo/HIPAAEnrollmentMaster")?.InnerText;
                        this.PremiumPaymentMaster = root.SelectSingleNode("ApplicationInfo/HIPAAPremiumPaymentMaster")?.InnerText;

                        // Unlike the other flags, this uses Convert.ToBoolean. A missing element
                        // gives false and "True" is accepted regardless of case, but text such as
                        // "yes" throws FormatException, which sends control to the catch block.
                        this.ServiceModeStatus = Convert.ToBoolean(root.SelectSingleNode("ServiceMode/Status")?.InnerText);
                        this.ServiceModeBackInServiceDate = root.SelectSingleNode("ServiceMode/BackInServiceDate")?.InnerText;
                        this.ServiceModeServiceMessage = root.SelectSingleNode("ServiceMode/ServiceMessage")?.InnerText;

                        String processWaitTimeout = root.SelectSingleNode("ProcessWaitTimeout")?.InnerText;
                        // For example, "45" gives 45, while an absent element, blank text or "abc"
                        // falls through to 30.
                        if (!String.IsNullOrWhiteSpace(processWaitTimeout) && Int32.TryParse(processWaitTimeout, out Int32 processWaitTimeoutSeconds))
                        {
                            this.ProcessWaitTimeout = processWaitTimeoutSeconds;
                        }
                        else
                        {
                            this.ProcessWaitTimeout = 30;
                        }
                    }
                }
                else
                {
                    // Only these eight are set to empty strings. Outbox, Processed, the connection
                    // data and the application names stay null.
                    this.RtMimeExt = this.BatchMimeExt = this.RtSoapExt = this.BatchSoapExt = this.Inbox = this.TestPort = this.Port = this.BaseAddress = "";
                    this.AllowUnsecured = false;
                }
            }
            catch (Exception ex)
            {
                // Properties assigned before the failure keep their values, and only the fields
                // listed below are reset.
                NLog.LogManager.GetCurrentClassLogger().Error(ex, "RTConfig.xml could not be read.");
                this.RtMimeExt = this.BatchMimeExt = this.RtSoapExt = this.BatchSoapExt = this.Inbox = this.TestPort = this.Port = this.BaseAddress = "";
                // NeverCheckForUpdate is reset here as well, which the missing-file branch does
                // not do.
                this.AllowUnsecured = NeverCheckForUpdate = false;
            }
        }
    }
}
