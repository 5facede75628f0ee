using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Threading.Tasks;
using Stubs.LicenseServer;

namespace HIPAABase.License
{
    /// <summary>
    /// Validates one product's key on the license server and keeps the license state in the
    /// details' settings provider (the "QLM" names; the EDI Exchange add-on's carry the "Exchange"
    /// prefix). Only the server's answer makes the license valid.
    /// </summary>
    public class LicenseValidator
    {
        private readonly LicenseDetails _details;
        private readonly ILogUtil _log;
        private readonly string _prefix;
        private int _features0;
        private int _features1;
        private string _status = "The license has not been validated.";

        /// <summary>
        /// Raised when a validation on the server ends.
        /// </summary>
        public event EventHandler LicenseValidated;

        public LicenseValidator(LicenseDetails details, ILogUtil log = null)
        {
            this._details = details;
            this._log = log;
            this._prefix = details.ProductName == "EDI Exchange" ? "Exchange" : details.ProductName == "HIPAA Dashboard" ? "Dashboard" : "";

            // The stored keys are "computer key|activation key"; without them the trial key is used.
            string[] keys = details.SettingsProvider.GetEncryptedValue(this._prefix + "LicenseModel").Split('|');
            this.ComputerKey = keys[0] != "" ? keys[0] : details.TrialKey;
            this.ActivationKey = keys.Length > 1 ? keys[1] : "";
            this.IsEvaluation = true;
        }

        public string ComputerKey { get; private set; }
        public string ActivationKey { get; private set; }
        public bool DefaultTrialKey => this.ComputerKey == this._details.TrialKey;

        public bool LicenseValid { get; private set; }
        public bool LicenseValidatedOnServer { get; private set; }
        public bool IsEvaluation { get; private set; }
        public bool IsTrial { get; private set; }
        public int DaysRemain { get; private set; }
        public bool NeedToShowFormLicense => !this.LicenseValid;
        public bool NeedsActivation => !this.LicenseValidatedOnServer;

        /// <summary>
        /// The last server round trip; already complete when none has been started.
        /// </summary>
        public Task ValidationTask { get; private set; } = Task.FromResult(0);

        public bool KeyIsRevoked => this._details.SettingsProvider.BooleanValue(this._prefix + "Rev");
        public DateTime? MaintenanceRenewalDate => this.DateValue("Maintenance");
        public int DaysWithoutValidation => (DateTime.Today - (this.DateValue("LastV") ?? DateTime.Today)).Days;
        public bool CurrentDayIsNotValidated => this.DateValue("LastV") != DateTime.Today;

        public string MessageAfterBlockedValidation => string.Format(
            "{0} could not validate its license on the license server for {1} day(s). After {2} days without validation the license is blocked until it is validated again.",
            this._details.ProductName, this.DaysWithoutValidation, ProgramLicense.TOTAL_DAYS_WITHOUT_VALIDATION);

        /// <summary>
        /// Feature set 0: 0x1 creating files (or the real-time client), 0x2 creating images, 0x4
        /// the database, 0x8 claim entry; the Dashboard reads the same bits as its four dashboards.
        /// </summary>
        public bool Feature0_001_IsLicensed => (this._features0 & 0x1) != 0;
        public bool Feature0_002_IsLicensed => (this._features0 & 0x2) != 0;
        public bool Feature0_004_IsLicensed => (this._features0 & 0x4) != 0;
        public bool Feature0_008_IsLicensed => (this._features0 & 0x8) != 0;
        public bool Feature_0_1_IsLicensed => this.Feature0_001_IsLicensed;
        public bool CreateImagesIsLicensed => this.Feature0_002_IsLicensed;
        public bool DatabaseIsLicensed => this.Feature0_004_IsLicensed;
        public bool ClaimEntryIsLicensed => this.Feature0_008_IsLicensed;
        public bool Feature1_001_IsLicensed => (this._features1 & 0x1) != 0;
        public bool Feature1_002_IsLicensed => (this._features1 & 0x2) != 0;
        public bool Feature1_004_IsLicensed => (this._features1 & 0x4) != 0;
        public bool Feature1_008_IsLicensed => (this._features1 & 0x8) != 0;

        /// <summary>
        /// Validates the key in use on the server; unless inBackground, waits for the answer.
        /// </summary>
        /// <returns>True if the license is valid.</returns>
        public bool ValidateLicenseAtStartup(bool inBackground)
        {
            this.ValidateLicenseOnServer();
            if (!inBackground)
            {
                this.ValidationTask.Wait();
            }
            return this.LicenseValid;
        }

        /// <summary>
        /// Starts a server round trip (ValidationTask).
        /// </summary>
        public void ValidateLicenseOnServer()
        {
            this.ValidationTask = Task.Run(() => this.AskServer());
        }

        /// <summary>
        /// Switches to the product's trial key and validates it on the server.
        /// </summary>
        public void ValidateTrialLicense(ref bool licenseValid, ref string message)
        {
            this.ComputerKey = this._details.TrialKey;
            this.ActivationKey = "";
            licenseValid = this.ValidateLicenseAtStartup(false);
            message = this.Status();
        }

        /// <summary>
        /// Stores the keys and validates them on the server.
        /// </summary>
        /// <returns>True if the license is valid.</returns>
        public bool RegisterLicense(string computerKey, string activationKey)
        {
            this._details.SettingsProvider.SetEncryptedValue(this._prefix + "LicenseModel", computerKey + "|" + activationKey);
            this.ComputerKey = computerKey;
            this.ActivationKey = activationKey;
            return this.ValidateLicenseAtStartup(false);
        }

        /// <summary>
        /// Says why the license is not valid.
        /// </summary>
        public string Status()
        {
            return this.LicenseValid ? "The license is valid." : this._status;
        }

        /// <summary>
        /// A stable ID of this machine: the system volume's serial number, or where WMI is missing
        /// (Mono) the machine-id, or the machine name.
        /// </summary>
        public static string GetMachineID()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID = 'C:'"))
                {
                    foreach (ManagementBaseObject disk in searcher.Get())
                    {
                        return disk["VolumeSerialNumber"].ToString();
                    }
                }
            }
            catch (Exception)
            {
                if (File.Exists("/etc/machine-id"))
                {
                    return File.ReadAllText("/etc/machine-id").Trim();
                }
            }
            return Environment.MachineName;
        }

        private void AskServer()
        {
            try
            {
                LicenseReply reply = new LicenseService().Validate(
                    this._details.ProductID, this._details.MajorVersion, this._details.MinorVersion, this.ComputerKey, this.ActivationKey, GetMachineID());
                this.LicenseValid = reply.Valid;
                this.LicenseValidatedOnServer = reply.Valid;
                this.IsEvaluation = !reply.Valid || reply.Evaluation;
                this.IsTrial = reply.Valid && reply.Trial;
                this.DaysRemain = reply.Valid ? reply.DaysRemain : 0;
                this._features0 = reply.Valid ? reply.Features0 : 0;
                this._features1 = reply.Valid ? reply.Features1 : 0;
                this._status = reply.Message;
                this._details.SettingsProvider[this._prefix + "Rev"] = reply.Revoked.ToString();
                if (reply.Valid)
                {
                    this._details.SettingsProvider[this._prefix + "LastV"] = DateTime.Today.ToString("yyyy-MM-dd");
                    if (reply.MaintenanceRenewalDate.HasValue)
                    {
                        this._details.SettingsProvider[this._prefix + "Maintenance"] = reply.MaintenanceRenewalDate.Value.ToString("yyyy-MM-dd");
                    }
                }
            }
            catch (Exception ex)
            {
                // Unreachable server: a license validated earlier in this run stays valid until it
                // has gone too long without validation.
                this.LicenseValidatedOnServer = false;
                this.LicenseValid = this.LicenseValid && this.DaysWithoutValidation < ProgramLicense.TOTAL_DAYS_WITHOUT_VALIDATION;
                this._status = "The license server could not be reached: " + ex.Message;
            }
            this._log?.LogEvent(this._details.ProductName + ": " + this.Status());
            this.LicenseValidated?.Invoke(this, EventArgs.Empty);
        }

        private DateTime? DateValue(string name)
        {
            return DateTime.TryParse(this._details.SettingsProvider.StringValue(this._prefix + name), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date
                : (DateTime?)null;
        }
    }
}
