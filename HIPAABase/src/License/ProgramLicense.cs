/*
 * Wraps one main license validator and up to two add-on validators, for EDI exchange and the
 * dashboard. It turns their state, together with on/off settings, into feature flags, status-bar
 * images, dialogs and license request emails. The constructor registers the instance as
 * CurrentLicense and validates the main license first, then each add-on only when the passed
 * features enable it, warning after each validation. Each validator's LicenseValidated event is
 * re-raised as this class's own event. A shared timer and a power-resume handler re-validate the
 * main license on the server. Most IsLicensed properties need both the validator's flag and a
 * setting other than "0".
 */
using HIPAABase.Messages;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;


namespace HIPAABase.License
{
    /// <summary>
    /// Simple enum that stores the now so-called known products of the IxreNix.
    /// It's used to evaluate licensing
    /// </summary>
    public enum IxreNixProductEnum
    {
        ClientContextSwitcher,
        HIPAA999Master,
        HIPAA275Master,
        HIPAAAuthorizer,
        HIPAAClaimMaster,
        HIPAAClaimPaymentMaster,
        HIPAAClaimStatusChecker,
        HIPAAClaimStatusResponder,
        HIPAAEligibilityChecker,
        HIPAAEligibilityResponder,
        HIPAAEnrollmentMaster,
        HIPAAPremiumPaymentMaster,
        HIPAAEDIEditor,
        HIPAAComplianceEditor,
        EDIEditorComplianceEdition,
        EDIEditor,
        EDIExchange,
        HIPAADashboard,
    }

    /// <summary>
    /// The add-on validators stay null unless their feature flag was set at construction, which is
    /// why the add-on checks test for null first.
    /// </summary>
    public class ProgramLicense
    {
        /// <summary>
        /// Points to the most recently constructed instance; each constructor call overwrites it
        /// before any validation runs.
        /// </summary>
        public static ProgramLicense CurrentLicense;

        internal ILogUtil Log { get; }
        /// <summary>
        /// Validators for the main product and the two add-ons; the add-on ones remain null when
        /// their feature is off.
        /// </summary>
        internal LicenseValidator Lv;
        internal LicenseValidator LvEdiExchange;
        internal LicenseValidator LvDashboard;
        private LicenseDetails _detailsEdiExchange;
        private LicenseDetails _detailsDashboard;

        /// <summary>
        /// Expiry warnings appear once a subscription has this many days or fewer left, e.g. at 15
        /// days but not at 16.
        /// </summary>
        public const int DAYS_REMAIN_TO_SHOW_MESSAGE = 15;
        /// <summary>
        /// Day limit used by the unvalidated-days warning and by the cancellation note in the
        /// status tooltip.
        /// </summary>
        public const int TOTAL_DAYS_WITHOUT_VALIDATION = 5;

        public event EventHandler MainLicenseValidated;
        public event EventHandler EdiLicenseValidated;
        public event EventHandler DashboardLicenseValidated;

        /// <summary>
        /// Static and created only once, so only the first instance's handler receives the timer's
        /// event.
        /// </summary>
        private static IMidnightTimer _midnightTimer;

        public bool MainKeyIsRevoked
        {
            get { return Lv.KeyIsRevoked; }
        }

        /// <summary>
        /// Exposes the main validator's validation task so callers can await or observe it.
        /// </summary>
        public System.Threading.Tasks.Task MainLicenseValidationTask
        {
            get { return this.Lv.ValidationTask; }
        }

        /// <summary>
        /// Order matters: Details must exist before the main validator is built from it, and each
        /// warning runs right after its own validation so it reads fresh state. Add-on validation
        /// depends on the features passed here, not on later changes to Features.
        /// </summary>
        public ProgramLicense(
            int productID,
            string productName,
            string productCode,
            int majorVersion,
            int minorVersion,
            string encriptionKey,
            string persistenceKey,
            string publicKey,
            string trialKey,
            ProgramFeatures features,
            ILogUtil logUtil,
            ILicenseSettingsProvider settingsProvider)
        {
            Features = features;
            Log = logUtil;
            CurrentLicense = this;

            this.Details = new LicenseDetails(
                productID,
                productName,
                productCode,
                majorVersion,
                minorVersion,
                encriptionKey,
                persistenceKey,
                publicKey,
                trialKey,
                features,
                settingsProvider);

            this.ValidateMainLicense(logUtil);
            this.WarningsIfNeeded(this.Lv, productName);

            if (features.EDIExchange)
            {
                this.ValidateEdiExchangeLicense(settingsProvider, logUtil);
                this.WarningsIfNeeded(this.LvEdiExchange, "EDI Exchange");
            }
            if (features.Dashboard)
            {
                this.ValidateDashboardLicense(settingsProvider, logUtil);
                this.WarningsIfNeeded(this.LvDashboard, "HIPAA Dashboard");
            }
        }

        /// <summary>
        /// Raises up to two warnings for one validator: an expiry notice for paid subscriptions in
        /// UI mode, and a blocked-validation message that is shown or logged in either mode.
        /// </summary>
        private void WarningsIfNeeded(LicenseValidator lv, string productName)
        {
            // The expiry notice needs a UI and a valid, non-trial evaluation license inside the
            // warning window; command-line runs skip it here.
            if (this.Log.UIMode
                && lv.LicenseValid
                && lv.IsEvaluation
                && !lv.IsTrial
                && lv.DaysRemain <= DAYS_REMAIN_TO_SHOW_MESSAGE)
            {
                MessageBoxWithLink.ShowDialog(string.Format(
                    "Your license is about to expire in {0} days. Please contact IxreNix at 800-555-0100 or Make a payment at www.IxreNix.example/MakeaPayment",
                    lv.DaysRemain),
                    productName + ": Your license is about to expire",
                    "www.IxreNix.example/MakeaPayment");
            }
            string messageAfterBlockedValidation = lv.MessageAfterBlockedValidation;
            // Fires when the server has not validated an evaluation license and at most one grace
            // day is left: DaysWithoutValidation 4 gives 5 - 4 = 1, so the message shows; 3 gives
            // 2, so it does not.
            if (!lv.LicenseValidatedOnServer
                && lv.IsEvaluation
                && (TOTAL_DAYS_WITHOUT_VALIDATION - lv.DaysWithoutValidation) <= 1)
            {
                // The same message goes to a dialog in UI mode and to the log otherwise.
                if (this.Log.UIMode)
                {
                    HIPAAMessageBox.Show(messageAfterBlockedValidation, productName, HIPAAMessageIcons.None);
                }
                else
                {
                    this.Log.LogEvent(messageAfterBlockedValidation);
                }
            }
        }

        /// <summary>
        /// Updates a status-bar label with the image, tooltip and optional text chosen for the main
        /// validator; imgLstVerif must hold images keyed by the names ShowValidationImage returns.
        /// </summary>
        public void LicenseValidation(ToolStripStatusLabel tsbImgValidation, ImageList imgLstVerif)
        {
            string imageName;
            string toolTipText;
            string textNearImage;
            if (!ShowValidationImage(this.Lv, out imageName, out toolTipText, out textNearImage))
            {
                tsbImgValidation.Visible = false;
                return;
            }
            tsbImgValidation.Visible = true;
            tsbImgValidation.Image = imgLstVerif.Images[imageName];
            tsbImgValidation.ToolTipText = toolTipText;
            tsbImgValidation.Text = textNearImage;
            // With no extra text the label shows only the image; with maintenance text it shows
            // the text before the image.
            if (string.IsNullOrEmpty(textNearImage))
            {
                tsbImgValidation.DisplayStyle = ToolStripItemDisplayStyle.Image;
            }
            else
            {
                tsbImgValidation.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                tsbImgValidation.TextImageRelation = TextImageRelation.TextBeforeImage;
            }
        }

        /// <summary>
        /// Chooses the image key, tooltip and side text by the first case that matches: no computer
        /// key, trial, validated on the server, then the offline checks. Returns true in every
        /// branch.
        /// </summary>
        internal static bool ShowValidationImage(LicenseValidator lv, out string imageName, out string toolTipText, out string textNearImage)
        {
            // Side text is set only in the maintenance-agreement cases below.
            textNearImage = "";
            // An empty computer key means nothing is registered, so all outputs stay empty.
            if (string.IsNullOrEmpty(lv.ComputerKey))
            {
                imageName = "";
                toolTipText = "";
            }
            else if (lv.DefaultTrialKey || lv.IsTrial)
            {
                imageName = "trial";
                toolTipText = "Trial License";
            }
            else if (lv.LicenseValidatedOnServer)
            {
                imageName = "yes";
                toolTipText = "License validated";
                // Maintenance text applies only to non-evaluation licenses that carry a renewal
                // date.
                if (!lv.IsEvaluation)
                {
                    if (lv.MaintenanceRenewalDate.HasValue)
                    {
                        // Counts the renewal day itself: renewal today gives 0 + 1 = 1 day, and
                        // renewal 29 days ahead gives 30.
                        int daysToExpire = (lv.MaintenanceRenewalDate.Value - DateTime.Now.Date).Days + 1;
                        // From 1 to 30 days left shows an expiring notice; more than 30 keeps the
                        // plain validated status.
                        if (daysToExpire <= 30 && daysToExpire > 0)
                        {
                            imageName = "yes";
                            textNearImage = string.Format("Your support and maintenance agreement is expiring in {0} day{1}", daysToExpire, daysToExpire > 1 ? "s" : "");
                        }
                        else if (daysToExpire <= 0)
                        {
                            imageName = "yes_notActivated";
                            // Zero or fewer days means lapsed: renewal yesterday gives
                            // daysToExpire 0 and daysExpired 1, and renewal three days ago gives
                            // -2 and 3.
                            int daysExpired = -daysToExpire + 1;
                            textNearImage = string.Format("Your support and maintenance agreement has lapsed for {0} day{1}", daysExpired, daysExpired > 1 ? "s" : "");
                        }
                    }
                }
            }
            else
            {
                // Not validated on the server: evaluation licenses start from the "no" image and
                // others from "yes_notActivated"; the checks below may override it.
                imageName = lv.IsEvaluation ? "no" : "yes_notActivated";
                // A non-evaluation license without an activation key is reported first and keeps
                // the not-activated image.
                if (!lv.IsEvaluation && string.IsNullOrEmpty(lv.ActivationKey))
                {
                    toolTipText = "No activation key";
                }
                else if (!lv.LicenseValid)
                {
                    imageName = "no";
                    toolTipText = "Invalid key";
                }
                else if (lv.DaysWithoutValidation > 0)
                {
                    // The license is valid but unvalidated for some days: 2 days gives "for 2
                    // days", and subscriptions also get the cancellation limit.
                    string toolTipTextAddition = "License is not validated for " + lv.DaysWithoutValidation
                        + " day" + (lv.DaysWithoutValidation > 1 ? "s" : "");
                    if (lv.IsEvaluation && !lv.IsTrial)
                    {
                        toolTipTextAddition += string.Format(
                            ". Subscription will be canceled after {0} days of non-verification", TOTAL_DAYS_WITHOUT_VALIDATION);
                    }
                    toolTipText = toolTipTextAddition;
                }
                else
                {
                    // Valid and not yet overdue, so it shows as validated even without a server
                    // check.
                    imageName = "yes";
                    toolTipText = "License validated";
                }
            }
            return true;
        }


        /// <summary>
        /// Builds the EDI add-on details from fixed product values and the shared settings
        /// provider, then validates them with their own validator.
        /// </summary>
        private void ValidateEdiExchangeLicense(ILicenseSettingsProvider provider, ILogUtil logUtil)
        {
            this._detailsEdiExchange = new LicenseDetails(11, "EDI Exchange", "", 1, 0, "", "{77B90801-AE22-4270-A69D-BFB38CC75472}", "Jf/GPrY973GRZw==",
                "EKPV1-Q0C00-MNFAI-38Q4J-1A1RHFDP5", null, provider);

            this.LvEdiExchange = new LicenseValidator(this._detailsEdiExchange, logUtil);

            // Subscribed before validation starts, so the validator's LicenseValidated event is
            // not missed.
            this.LvEdiExchange.LicenseValidated += this.LvEdiExchange_LicenseValidated;

            // If startup validation fails, falls back to trial-license validation; its ref outputs
            // are discarded.
            if (!this.LvEdiExchange.ValidateLicenseAtStartup(false))
            {
                bool nothingToDo = false;
                string addInformation = string.Empty;
                this.LvEdiExchange.ValidateTrialLicense(ref nothingToDo, ref addInformation);
            }
        }

        /// <summary>
        /// Same flow as the EDI add-on, with its own fixed product values and all four dashboard
        /// features enabled in its feature set.
        /// </summary>
        private void ValidateDashboardLicense(ILicenseSettingsProvider provider, ILogUtil logUtil)
        {
            this._detailsDashboard = new LicenseDetails(20, "HIPAA Dashboard", "", 1, 0, "", "{c8c974c3-121b-42c6-9fbc-a0b834c7ce6e}", "igNzXbyMfY7VFA==",
                "E2RN2-Q0X00-GHEJF-K8M5P-0P1AN-V5RYK-63WPFPC",
                new ProgramFeatures() { ClaimMasterDashboard = true, ClaimPaymentMasterDashboard = true, ClaimStatusCheckerDashboard = true, EnrollmentMasterDashboard = true },
                provider);

            this.LvDashboard = new LicenseValidator(this._detailsDashboard, logUtil);

            this.LvDashboard.LicenseValidated += this.LvDashboard_LicenseValidated;

            if (!this.LvDashboard.ValidateLicenseAtStartup(false))
            {
                bool nothingToDo = false;
                string addInformation = string.Empty;
                this.LvDashboard.ValidateTrialLicense(ref nothingToDo, ref addInformation);
            }
        }

        /// <summary>
        /// Relays the add-on validator's event as this class's own event.
        /// </summary>
        private void LvEdiExchange_LicenseValidated(object sender, EventArgs e)
        {
            this.OnEdiLicenseValidated();
        }

        private void LvDashboard_LicenseValidated(object sender, EventArgs e)
        {
            this.OnDashboardLicenseValidated();
        }

        /// <summary>
        /// The return of ValidateLicenseAtStartup is ignored here, unlike for the add-ons, so no
        /// trial fallback runs for the main license.
        /// </summary>
        private void ValidateMainLicense(ILogUtil logUtil)
        {
            this.Lv = new LicenseValidator(this.Details, logUtil);
            this.Lv.LicenseValidated += this.Lv_LicenseValidated;
            this.Lv.ValidateLicenseAtStartup(false);
            this.SetTimer();

            // SystemEvents is static, so this subscription keeps the instance referenced while it
            // stays attached.
            SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
        }

        private void SetTimer()
        {
            // Keeps one timer for the process; later instances reuse it without adding their own
            // handler.
            if (_midnightTimer != null) return;

            _midnightTimer = new MidnightTimer();
            _midnightTimer.TimeReached += this.MidnightTimer_TimeReached;
            _midnightTimer.Start();
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only resuming from sleep matters; other power mode changes are ignored.
            if (e.Mode != PowerModes.Resume) return;

            // A day that has already been validated causes no server call on wake-up.
            if (this.Lv.CurrentDayIsNotValidated)
            {
                this.Lv.ValidateLicenseOnServer();
            }
        }

        private void MidnightTimer_TimeReached(DateTime time)
        {
            // Validates on the server each time the timer fires, with no current-day check, unlike
            // the resume path.
            this.Lv.ValidateLicenseOnServer();
        }

        private void Lv_LicenseValidated(object sender, EventArgs e)
        {
            this.OnMainLicenseValidated();
        }

        public LicenseDetails Details { get; }
        /// <summary>
        /// Settable, but the add-on validators are created only from the features given at
        /// construction.
        /// </summary>
        public ProgramFeatures Features { get; set; }

        public int DaysRemain
        {
            get { return Lv.DaysRemain; }
        }

        public bool NeedToShowFormLicense
        {
            get { return Lv.NeedToShowFormLicense; }
        }

        /// <summary>
        /// Needs a valid EDI add-on, its setting switched on, and the main license's database
        /// feature licensed and switched on.
        /// </summary>
        public bool EdiExchangeIsLicensed
        {
            get { return this.EdiExchangeIsValid && this.EdiExchangeIsOn && this.DatabaseIsLicensed; }
        }

        internal bool EdiExchangeIsValid
        {
            get { return this.LvEdiExchange != null && this.LvEdiExchange.LicenseValid; }
        }

        /// <summary>
        /// Unlike the EDI add-on, the dashboard has no settings switch, so validity alone decides.
        /// </summary>
        public bool DashboardIsLicensed
        {
            get { return this.DashboardIsValid; }
        }

        /// <summary>
        /// OwnerLicensesAmount, Claims, Payments, ClaimStatus, Enrollments
        /// </summary>
        public (int, bool, bool, bool, bool) DashboardLicensingInformation
        {
            get {
                // The owner count comes from the first licensed tier: Feature1_002 gives 2,
                // otherwise Feature1_004 gives 5, otherwise Feature1_008 gives 10, otherwise 1.
                // The four flags follow in the order given in the summary.
                return (
                    this.LvDashboard.Feature1_002_IsLicensed
                        ? 2
                        : this.LvDashboard.Feature1_004_IsLicensed
                            ? 5
                            : this.LvDashboard.Feature1_008_IsLicensed
                                ? 10
                                : 1,
                    this.LvDashboard.Feature0_001_IsLicensed,
                    this.LvDashboard.Feature0_002_IsLicensed,
                    this.LvDashboard.Feature0_004_IsLicensed,
                    this.LvDashboard.Feature0_008_IsLicensed
                );
            }
        }

        internal bool DashboardIsValid
        {
            get { return this.LvDashboard != null && this.LvDashboard.LicenseValid; }
        }

        internal bool IsTrial
        {
            get { return Lv.IsTrial; }
        }

        /// <summary>
        /// Static; it reads the machine ID directly, so it needs no instance.
        /// </summary>
        public static string VolumeID
        {
            get { return LicenseValidator.GetMachineID(); }
        }

        public bool EdiExchangeIsEvaluation
        {
            get
            {
                // False when the add-on was never created; otherwise it also requires the EDI
                // switch to be on.
                if (this.LvEdiExchange == null) return false;

                return this.LvEdiExchange.IsEvaluation && this.EdiExchangeIsOn;
            }
        }

        internal bool EdiExchangeIsOn
        {
            // Any setting value other than "0", including an empty string, counts as on.
            get { return this.Details.SettingsProvider.StringValue("EdiExchangeFeature") != "0"; }
        }

        public bool DashboardIsEvaluation
        {
            get
            {
                if (this.LvDashboard == null) return false;

                return this.LvDashboard.IsEvaluation;
            }
        }

        public bool CreateFilesIsLicensed
        {
            // File creation and real-time client use exclude each other: the RealTimeClient
            // feature flag decides which of the two can be true.
            get { return this.Lv.Feature_0_1_IsLicensed && this.Feature_0_1_IsOn && !this.Details.Features.RealTimeClient; }
        }

        public bool RealTimeClientIsUsed
        {
            get
            {
                // Real-time use also needs the EDI add-on licensed, which in turn needs the
                // database feature.
                return this.Lv.Feature_0_1_IsLicensed
                    && this.Feature_0_1_IsOn
                    && this.Details.Features.RealTimeClient
                    && this.EdiExchangeIsLicensed;
            }
        }

        internal bool Feature_0_1_IsOn
        {
            get
            {
                return this.Details.SettingsProvider.StringValue("CreateFilesFeature") != "0";
            }
        }

        public bool CreateImagesIsLicensed
        {
            get { return this.Lv.CreateImagesIsLicensed && this.CreateImagesIsOn; }
        }

        internal bool CreateImagesIsOn
        {
            get
            {
                return this.Details.SettingsProvider.StringValue("CreateImagesFeature") != "0";
            }
        }

        public string ComputerKey
        {
            get { return this.Lv.ComputerKey; }
        }

        public string ActivationKey
        {
            get { return this.Lv.ActivationKey; }
        }

        public bool IsEvaluation
        {
            get { return this.Lv.IsEvaluation; }
        }

        public bool ClaimEntryIsLicensed
        {
            get { return Lv.ClaimEntryIsLicensed && ClaimEntryIsOn; }
        }

        internal bool ClaimEntryIsOn
        {
            get
            {
                return this.Details.SettingsProvider.StringValue("ClaimEntryFeature") != "0";
            }
        }

        /// <summary>
        /// Each feature property needs both the validator's flag and a settings switch that is not
        /// "0".
        /// </summary>
        public bool Feature1_001IsLicensed
        {
            get
            {
                return this.Lv.Feature1_001_IsLicensed && this.Feature1_001IsOn;
            }
        }

        internal bool Feature1_001IsOn
        {
            get
            {
                return this.Details.SettingsProvider.StringValue("Feature1_001") != "0";
            }
        }

        public bool Feature1_002IsLicensed
        {
            get
            {
                return this.Lv.Feature1_002_IsLicensed && this.Feature1_002IsOn;
            }
        }

        internal bool Feature1_002IsOn
        {
            get
            {
                return this.Details.SettingsProvider.StringValue("Feature1_002") != "0";
            }
        }

        public bool Feature1_004IsLicensed
        {
            get
            {
                return this.Lv.Feature1_004_IsLicensed && this.Feature1_004IsOn;
            }
        }

        internal bool Feature1_004IsOn
        {
            get
            {
                return this.Details.SettingsProvider.StringValue("Feature1_004") != "0";
            }
        }

        public bool Feature1_008IsLicensed
        {
            get
            {
                return this.Lv.Feature1_008_IsLicensed && this.Feature1_008IsOn;
            }
        }

        internal bool Feature1_008IsOn
        {
            get { return this.Details.SettingsProvider.StringValue("Feature1_008") != "0"; }
        }

        /// <summary>
        ///     Returns true if database is tuned on and feature database is licensed
        /// </summary>
        /// <returns>Returns true if database is tuned on and feature database is licensed</returns>
        public bool DatabaseIsLicensed
        {
            get { return Lv.DatabaseIsLicensed && DatabaseIsOn; }
        }

        internal bool DatabaseIsOn
        {
            get
            {
                return Details.SettingsProvider.StringValue("DatabaseFeature") != "0";
            }
        }


        /// <summary>
        /// Opens the registration form modally; the using block disposes it once it closes, and the
        /// dialog result is returned.
        /// </summary>
        public DialogResult ShowFrmLicense()
        {
            using (FrmLicenseRegistration frmLicenseRegistration = new FrmLicenseRegistration(Lv, Details))
            {
                return frmLicenseRegistration.ShowDialog(); //Use modal window
            }
        }

        public DialogResult ShowFrmLicenseCE()
        {
            using (FrmLicenseRegistrationCE frmLicenseRegistration = new FrmLicenseRegistrationCE(Lv, Details))
            {
                return frmLicenseRegistration.ShowDialog(); //Use modal window
            }
        }

        /// <summary>
        /// TopMost is set only while the modal form is open and is cleared before disposal.
        /// </summary>
        public DialogResult ShowFrmLicenseWithoutTrial()
        {
            using (FrmLicenseRegistrationNoTrial frmLicenseRegistration = new FrmLicenseRegistrationNoTrial(Lv, Details))
            {
                frmLicenseRegistration.TopMost = true;
                DialogResult dlgResult = frmLicenseRegistration.ShowDialog(); //Use modal window
                frmLicenseRegistration.TopMost = false;

                return dlgResult;
            }
        }

        /// <summary>
        /// When the product has no EDI feature, shows a notice and returns DialogResult.None;
        /// otherwise opens the standard registration form on the add-on's validator and details.
        /// </summary>
        public DialogResult ShowFrmLicenseEdiExchangeRegistration(string helpPath = "")
        {
            if(!this.Features.EDIExchange)
            {
                this.ShowMassageEdiExchangeIsNotAvailable();
                return DialogResult.None;
            }

            using (FrmLicenseRegistration frmLicenseRegistration = new FrmLicenseRegistration(LvEdiExchange, this._detailsEdiExchange))
            {
                return frmLicenseRegistration.ShowDialog(); //Use modal window
            }
        }
        /// <summary>
        /// Dashboard counterpart of the EDI registration method, with the same None result when the
        /// feature is absent.
        /// </summary>
        public DialogResult ShowFrmLicenseDashboardRegistration(string helpPath = "")
        {
            if (!this.Features.Dashboard)
            {
                this.ShowMassageDashboardIsNotAvailable();
                return DialogResult.None;
            }

            using (FrmLicenseRegistration frmLicenseRegistration = new FrmLicenseRegistration(LvDashboard, this._detailsDashboard))
            {
                return frmLicenseRegistration.ShowDialog(); //Use modal window
            }
        }
        /// <summary>
        /// Modal feature-control dialog bound to this instance, kept on top while it is shown.
        /// </summary>
        public void ShowControlFeatures(string helpPath = "")
        {
            using (FrmControlFeatures frmControlFeatures = new FrmControlFeatures(this, helpPath))
            {
                frmControlFeatures.TopMost = true;
                frmControlFeatures.ShowDialog(); //Use modal window
                frmControlFeatures.TopMost = false;
            }
        }

        /// <summary>
        /// Default-trial evaluations give "Evaluation version"; otherwise the key is prefixed by
        /// type, e.g. subscription key ABC gives "Subscription Key: ABC". A null key gives an empty
        /// string.
        /// </summary>
        public string GetKey()
        {
            if (IsEvaluation && Lv.DefaultTrialKey)
                return "Evaluation version";
            
            if (ComputerKey != null)
                return (Lv.IsTrial ? "Trial " : Lv.IsEvaluation ? "Subscription " : "") + "Key: " + ComputerKey;
            
            return "";
        }
        /// <summary>
        /// Same format for the add-on key, with an empty string when the product lacks the feature.
        /// </summary>
        public string GetEdiExchangeKey()
        {
            if (!this.Features.EDIExchange)
                return "";

            if (this.LvEdiExchange.IsEvaluation && this.LvEdiExchange.DefaultTrialKey)
                return "Evaluation version";

            if (this.LvEdiExchange.ComputerKey != null)
                return (this.LvEdiExchange.IsTrial ? "Trial " : this.LvEdiExchange.IsEvaluation ? "Subscription " : "") + "Key: " + this.LvEdiExchange.ComputerKey;
            return "";
        }
        public string GetDashboardKey()
        {
            if (!this.Features.Dashboard)
                return "";

            if (this.LvDashboard.IsEvaluation && this.LvDashboard.DefaultTrialKey)
                return "Evaluation version";

            if (this.LvDashboard.ComputerKey != null)
                return (this.LvDashboard.IsTrial ? "Trial " : this.LvDashboard.IsEvaluation ? "Subscription " : "") + "Key: " + this.LvDashboard.ComputerKey;

            return "";
        }

        /// <summary>
        /// Builds a license request mail for the EDI add-on, choosing the subject by license type,
        /// and opens it in the system's default mail handler.
        /// </summary>
        public void RequestEDILicense(string subjectAdd = "")
        {
            if(!this.Features.EDIExchange)
            {
                this.ShowMassageEdiExchangeIsNotAvailable();
                return;
            }
            try
            {
                //To request a license for these value after subject
                string subject = LvEdiExchange.IsEvaluation
                    ? LvEdiExchange.IsTrial
                        ? "Request for Trial License Extension"
                        : "Request for Subscription Renewal"
                    : "Request for License";
                // Extra subject text is appended after " - " only when it has visible characters,
                // e.g. "Request for License - Upgrade".
                if (!string.IsNullOrWhiteSpace(subjectAdd))
                {
                    subject = subject + " - " + subjectAdd;
                }

                string machineId = LicenseValidator.GetMachineID();

                StringBuilder body = new StringBuilder();
                body.AppendLine(subject);
                body.AppendLine();

                body.AppendLine("Product: " + this._detailsEdiExchange.ProductName);
                body.AppendLine("Volume ID: " + machineId);
                body.AppendLine();

                body.AppendLine("Current Key:");
                body.AppendLine(this.GetEdiExchangeKey());
                body.AppendLine();

                body.AppendLine("Activation Key:");
                body.AppendLine(LvEdiExchange.ActivationKey);

                // Percent-encodes subject and body so spaces, line breaks and ampersands survive
                // inside the mailto query.
                string escapedSubject = Uri.EscapeDataString(this._detailsEdiExchange.ProductName + ": " + subject);


                string escapedBody = Uri.EscapeDataString(body.ToString());

                // UseShellExecute lets the OS resolve the mailto scheme to its registered handler.
                Process.Start(new ProcessStartInfo("mailto:info@IxreNix.example?subject=" + escapedSubject + "&body=" + escapedBody) { UseShellExecute = true }); //OS default program used
            }
            catch (Exception ex)
            {
                // Any failure is reported in a message box captioned with the exception type, not
                // rethrown.
                MessageBox.Show(ex.Message, ex.GetType().ToString());
            }
        }
        /// <summary>
        /// Dashboard counterpart of RequestEDILicense, using the dashboard validator and details.
        /// </summary>
        public void RequestDashboardLicense(string subjectAdd = "")
        {
            if (!this.Features.Dashboard)
            {
                this.ShowMassageDashboardIsNotAvailable();
                return;
            }
            try
            {
                //To request a license for these value after subject
                string subject = this.LvDashboard.IsEvaluation
                    ? this.LvDashboard.IsTrial
                        ? "Request for Trial License Extension"
                        : "Request for Subscription Renewal"
                    : "Request for License";
                if (!string.IsNullOrWhiteSpace(subjectAdd))
                {
                    subject = subject + " - " + subjectAdd;
                }

                string machineId = LicenseValidator.GetMachineID();

                StringBuilder body = new StringBuilder();
                body.AppendLine(subject);
                body.AppendLine();

                body.AppendLine("Product: " + _detailsDashboard.ProductName);
                body.AppendLine("Volume ID: " + machineId);
                body.AppendLine();

                body.AppendLine("Current Key:");
                body.AppendLine(this.GetDashboardKey());
                body.AppendLine();

                body.AppendLine("Activation Key:");
                body.AppendLine(LvDashboard.ActivationKey);

                string escapedSubject = Uri.EscapeDataString(_detailsDashboard.ProductName + ": " + subject);

                string escapedBody = Uri.EscapeDataString(body.ToString());

                Process.Start(new ProcessStartInfo("mailto:info@IxreNix.example?subject=" + escapedSubject + "&body=" + escapedBody) { UseShellExecute = true }); //OS default program used
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.GetType().ToString());
            }
        }

        /// <summary>
        /// Shown when a registration or request method targets an add-on the product's features
        /// lack.
        /// </summary>
        private void ShowMassageEdiExchangeIsNotAvailable()
        {
            MessageBox.Show("EDI Exchange is not available for " + this.Details.ProductName, "EDI Exchange");
        }

        private void ShowMassageDashboardIsNotAvailable()
        {
            MessageBox.Show("Dashboard is not available for " + this.Details.ProductName, "Dashboard");
        }

        /// <summary>
        /// For command lines to check if it is possible to use 
        /// </summary>
        /// <returns>true = Stop product. false = continue</returns>
        public bool CheckIncorrectLicenseInCmd(ILogUtil log)
        {
            // Stops only when the license form is needed and no days remain. The error names the
            // activation key if it is pending activation, otherwise the computer key, then logs
            // the status and abort time.
            if (NeedToShowFormLicense && DaysRemain == 0)
            {
                if (!string.IsNullOrEmpty(Lv.ActivationKey) && Lv.NeedsActivation)
                {
                    log.ErrorMessage("Activation key: " + Lv.ActivationKey + " is not activated.");
                }
                else if (!string.IsNullOrEmpty(Lv.ComputerKey))
                {
                    log.ErrorMessage("Registration key: " + Lv.ComputerKey + " is not valid for registration ID: " + VolumeID + " .");
                }
                string mes = Lv.Status();

                log.ErrorMessage(mes + Environment.NewLine + "Aborting at " + DateTime.Now);

                // The log is closed before true is returned, so a caller that stops here must not
                // log through it again.
                log.CloseLogFile();
                return true; //Stop operations;
            }

            // A paid subscription within the warning window gets the expiry notice, e.g. 12 days
            // left; at 20 days neither message is logged.
            if (Lv.LicenseValid && Lv.IsEvaluation && !Lv.IsTrial && Lv.DaysRemain <= DAYS_REMAIN_TO_SHOW_MESSAGE)
            {
                log.LogEvent("Your license is about to expire in " + DaysRemain +
                                        " days. Please contact IxreNix at 800-555-0100 or Make a payment at www.IxreNix.example/MakeaPayment");
            }

            else if (Lv.IsEvaluation && DaysRemain > 0 && DaysRemain < 11)
            {
                // Otherwise any evaluation license with 1 to 10 days left gets a countdown,
                // including trials excluded above.
                log.LogEvent("You only have " + DaysRemain + " days before product stops working");
            }
            return false;
        }

        /// <summary>
        /// Raises the event only when it has subscribers; being virtual lets subclasses extend it.
        /// </summary>
        protected virtual void OnMainLicenseValidated()
        {
            this.MainLicenseValidated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnEdiLicenseValidated()
        {
            this.EdiLicenseValidated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDashboardLicenseValidated()
        {
            this.DashboardLicenseValidated?.Invoke(this, EventArgs.Empty);
        }
    }
}
