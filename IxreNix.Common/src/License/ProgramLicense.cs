/*
 * Wraps license validators for one product and an optional EDI Exchange add-on, and turns their
 * state into status-bar icons, key strings, feature gates and console messages. The constructor
 * builds LicenseDetails and validates the main license at startup. It then starts a single
 * process-wide midnight timer and hooks power-resume events so the server check runs again, and
 * validates the EDI Exchange license only when the feature set asks for it. Validator events are
 * passed on as MainLicenseValidated and EdiLicenseValidated, and most feature gates combine a
 * license bit from a validator with a settings switch. ProgramLicenseCreator has one factory per
 * product, each passing fixed identifiers, keys and a feature set to the constructor.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Forms;
using HIPAABase;
using HIPAABase.License;
using IxreNix.Common.Utils;
using IxreNix.Logger.Interfaces;
using Microsoft.Win32;

namespace IxreNix.Common.License
{
    public class ProgramLicense
    {
        /// <summary>
        /// Points at the most recently constructed instance, because every constructor overwrites
        /// it before any validation runs.
        /// </summary>
        public static ProgramLicense CurrentLicense;
        /// <summary>
        /// Validator for the main product; it is created in ValidateMainLicense and read by nearly
        /// every property, so it is set once the constructor returns.
        /// </summary>
        internal LicenseValidator Lv;
        /// <summary>
        /// Stays null unless the features passed to the constructor include EDIExchange; members
        /// that read it either check it for null or check Features.EDIExchange first.
        /// </summary>
        internal LicenseValidator LvEdiExchange;
        public event EventHandler MainLicenseValidated;
        public event EventHandler EdiLicenseValidated;
        /// <summary>
        /// Logger kept from construction; CheckIncorrectLicenseInCmd writes to the logger passed to
        /// it instead.
        /// </summary>
        internal INLogUtil Log { get; }

        public bool MainKeyIsRevoked => Lv.KeyIsRevoked;

        public Task MainLicenseValidationTask => Lv.ValidationTask;

        public ProgramLicense(int productID, string productName, string productCode,
            int majorVersion, int minorVersion,
            string encriptionKey, string persistenceKey, string publicKey, string trialKey,
            ProgramFeatures features, INLogUtil logUtil, ILicenseSettingsProvider settingsProvider)
        {
            Features = features;
            Log = logUtil;
            CurrentLicense = this;
            // Details must exist before ValidateMainLicense, which builds the validator from it.
            Details = new LicenseDetails(productID, productName, productCode, majorVersion, minorVersion,
                encriptionKey, persistenceKey, publicKey, trialKey, features, settingsProvider);

            ValidateMainLicense();

            WarningsIfNeeded(Lv, productName);

            // The add-on license is validated after the main one, and only for products whose
            // feature set includes EDI Exchange.
            if (features.EDIExchange)
            {
                ValidateEdiExchangeLicense(settingsProvider);
                WarningsIfNeeded(LvEdiExchange, "EDI Exchange");
            }
        }

        private void WarningsIfNeeded(LicenseValidator lv, string productName)
        {
            if (lv.LicenseValid)
            {
                if (lv.IsEvaluation && !lv.IsTrial)
                {
                    _ = lv.DaysRemain;
                }
            }

            _ = lv.MessageAfterBlockedValidation;

            if (!lv.LicenseValidatedOnServer && lv.IsEvaluation)
            {
                _ = TOTAL_DAYS_WITHOUT_VALIDATION - lv.DaysWithoutValidation;
            }
        }

        /// <summary>
        /// Shows the main license state on a status-bar label, using the image stored in
        /// imgLstVerif under the key ShowValidationImage picks ("trial", "yes", "yes_notActivated"
        /// or "no"), so the image list needs images under those keys.
        /// </summary>
        public void LicenseValidation(ToolStripStatusLabel tsbImgValidation, ImageList imgLstVerif)
        {
            if (!ShowValidationImage(Lv, out string imageName, out string toolTipText, out string textNearImage))
            {
                tsbImgValidation.Visible = false;
                return;
            }

            tsbImgValidation.Visible = true;
            tsbImgValidation.Image = imgLstVerif.Images[imageName];
            tsbImgValidation.ToolTipText = toolTipText;

            tsbImgValidation.Text = textNearImage;

            // With no side text only the icon is shown; otherwise the text, such as a maintenance
            // expiry warning, is placed before the icon.
            if (string.IsNullOrEmpty(textNearImage))
                tsbImgValidation.DisplayStyle = ToolStripItemDisplayStyle.Image;
            else
            {
                tsbImgValidation.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                tsbImgValidation.TextImageRelation = TextImageRelation.TextBeforeImage;
            }
        }

        /// <summary>
        /// Picks an image key, tooltip and optional side text from the validator's state by
        /// checking these cases in order: no computer key, trial, validated on the server, then the
        /// offline cases.
        /// </summary>
        internal static bool ShowValidationImage(LicenseValidator lv, out string imageName, out string toolTipText,
            out string textNearImage)
        {
            textNearImage = "";
            // Without a computer key, both the image key and the tooltip are empty.
            if (string.IsNullOrEmpty(lv.ComputerKey))
            {
                imageName = "";
                toolTipText = "";
            }

            else if (lv.DefaultTrialKey || lv.IsTrial)
            {
                // A default trial key or a trial license takes priority over any server validation
                // state.
                imageName = "trial";
                toolTipText = "Trial License";
            }
            else if (lv.LicenseValidatedOnServer)
            {
                imageName = "yes";
                toolTipText = "License validated";
                // Only non-evaluation licenses get support and maintenance agreement warnings.
                if (!lv.IsEvaluation)
                {
                    if (lv.MaintenanceRenewalDate != null)
                    {
                        // Adding 1 counts today: a renewal date 10 days ahead gives 11, a date of
                        // today gives 1, and yesterday gives 0.
                        int daysRemain = (lv.MaintenanceRenewalDate.Value - DateTime.Now.Date).Days + 1;
                        // Within 30 days the icon stays "yes" and a countdown is added; a renewal
                        // date more than 30 days ahead leaves no side text.
                        if (daysRemain <= 30 && daysRemain > 0)
                        {
                            imageName = "yes";
                            string s = daysRemain > 1 ? "s" : "";
                            textNearImage = String.Format("Your support and maintenance agreement is expiring in {0} day{1}", daysRemain, s);
                        }
                        else if (daysRemain <= 0)
                        {
                            imageName = "yes_notActivated";
                            // Turns daysRemain into days lapsed: yesterday gives 0, so 1 day; five
                            // days ago gives -4, so 5 days.
                            int days = -daysRemain + 1;
                            string s = days > 1 ? "s" : "";
                            textNearImage = String.Format("Your support and maintenance agreement has lapsed for {0} day{1}", days, s);

                        }
                    }
                }
            }
            else
            {
                // Offline case: evaluation licenses default to "no" and others to
                // "yes_notActivated", unless a later branch overrides the value.
                imageName = lv.IsEvaluation ? "no" : "yes_notActivated";
                // A missing activation key only matters for non-evaluation licenses; evaluation
                // licenses fall through to the checks below.
                if (!lv.IsEvaluation && string.IsNullOrEmpty(lv.ActivationKey))
                    toolTipText = "No activation key";
                else if (!lv.LicenseValid)
                {
                    imageName = "no";
                    toolTipText = "Invalid key";
                }
                else if (lv.DaysWithoutValidation <= 0)
                {
                    // Zero or fewer days without validation counts as validated even though the
                    // server check has not succeeded.
                    imageName = "yes";
                    toolTipText = "License validated";
                }
                else
                {
                    // For example, 3 unvalidated days on a non-trial evaluation gives "License is
                    // not validated for 3 days. Subscription will be canceled after 5 days of
                    // non-verification".
                    string s = "License is not validated for " + lv.DaysWithoutValidation
                               + " day" + (lv.DaysWithoutValidation > 1 ? "s" : "");

                    if (lv.IsEvaluation && !lv.IsTrial)
                        s += $". Subscription will be canceled after {TOTAL_DAYS_WITHOUT_VALIDATION} days of non-verification";

                    toolTipText = s;
                }
            }

            return true;
        }

        /// <summary>
        /// Shared across all instances: only the first instance to run SetTimer creates it, and its
        /// handler stays bound to that instance's validator.
        /// </summary>
        private static IMidnightTimer _midnightTimer = null;

        /// <summary>
        /// Builds fixed LicenseDetails for the add-on with no feature set, then validates at
        /// startup and, if that returns false, falls back to trial validation.
        /// </summary>
        private void ValidateEdiExchangeLicense(ILicenseSettingsProvider provider)
        {
            _detailsEdiExchange = new LicenseDetails(11, "EDI Exchange", "", 1, 0,
                "", "{77B90801-AE22-4270-A69D-BFB38CC75472}", "Jf/GPrY973GRZw==", "EKPV1-Q0C00-MNFAI-38Q4J-1A1RHFDP5",
                null, provider);

            LvEdiExchange = new LicenseValidator(_detailsEdiExchange);
            // Subscribed before any validation call so that no LicenseValidated raised by those
            // calls is missed.
            LvEdiExchange.LicenseValidated += LvEdiExchange_LicenseValidated;
            if (LvEdiExchange.ValidateLicenseAtStartup(false) == false)
            {
                bool b = false;
                string message = string.Empty;
                LvEdiExchange.ValidateTrialLicense(ref b, ref message);
            }
        }

        private void LvEdiExchange_LicenseValidated(object sender, EventArgs e)
        {
            OnEdiLicenseValidated();
        }

        /// <summary>
        /// Creates the main validator, hooks its event before the startup check, then arranges
        /// daily and on-resume server checks.
        /// </summary>
        private void ValidateMainLicense()
        {
            Lv = new LicenseValidator(Details);
            Lv.LicenseValidated += Lv_LicenseValidated;
            Lv.ValidateLicenseAtStartup(false);
            SetTimer();
            // Each instance adds its own handler to this static event.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        private void SetTimer()
        {
            // Returns early once a timer exists, so later instances share the first one.
            if (_midnightTimer != null)
                return;
            _midnightTimer = new MidnightTimer();
            _midnightTimer.TimeReached += MidnightTimer_TimeReached;
            _midnightTimer.Start();
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // The server check is repeated only on resume from sleep, and only when today has not
            // been validated yet; the midnight timer covers the daily case.
            if (e.Mode != PowerModes.Resume)
                return;
            if (Lv.CurrentDayIsNotValidated)
                Lv.ValidateLicenseOnServer();
        }

        private void MidnightTimer_TimeReached(DateTime time)
        {
            // Runs a server check each time the timer fires, without the CurrentDayIsNotValidated
            // guard used on resume.
            Lv.ValidateLicenseOnServer();
        }

        private void Lv_LicenseValidated(object sender, EventArgs e)
        {
            OnMainLicenseValidated();
        }

        public LicenseDetails Details { get; }
        public ProgramFeatures Features { get; set; }
        private LicenseDetails _detailsEdiExchange;
        public int DaysRemain => Lv.DaysRemain;

        /// <summary>
        /// Threshold CheckIncorrectLicenseInCmd uses for the expiry warning on valid non-trial
        /// evaluation licenses.
        /// </summary>
        public const int DAYS_REMAIN_TO_SHOW_MESSAGE = 15;
        /// <summary>
        /// Offline grace period shown in tooltips: a non-trial evaluation license is warned that it
        /// will be canceled after this many unvalidated days.
        /// </summary>
        public const int TOTAL_DAYS_WITHOUT_VALIDATION = 5;


        public bool NeedToShowFormLicense => Lv.NeedToShowFormLicense;

        /// <summary>
        /// Needs a valid add-on license, the settings switch on, and the database feature both
        /// licensed and switched on.
        /// </summary>
        public bool EdiExchangeIsLicensed => EdiExchangeIsValid && EdiExchangeIsOn && DatabaseIsLicensed ;

        /// <summary>
        /// False when the add-on validator was never created.
        /// </summary>
        internal bool EdiExchangeIsValid => LvEdiExchange != null && LvEdiExchange.LicenseValid;

        internal bool IsTrial => Lv.IsTrial;

        /// <summary>
        /// Asks the validator for the machine ID on every read; the same value is reported as the
        /// registration ID in console messages.
        /// </summary>
        public static string VolumeID => LicenseValidator.GetMachineID();


        public bool EdiExchangeIsEvaluation
        {
            get
            {
                if (LvEdiExchange == null)
                    return false;
                // Also needs the settings switch on, so turning the feature off hides the
                // evaluation state.
                return LvEdiExchange.IsEvaluation && EdiExchangeIsOn;
            }
        }

        internal bool EdiExchangeIsOn
        {
            get
            {
                // Only the exact string "0" turns the feature off; any other value, null included,
                // leaves it on. Every *IsOn switch below follows the same rule.
                bool b1 = Details.SettingsProvider.StringValue("EdiExchangeFeature") != "0";
                return b1;
            }
        }

        /// <summary>
        /// Shares its license bit and switch with RealTimeClientIsUsed but requires the product not
        /// to be a real-time client, so at most one of the two is true.
        /// </summary>
        public bool CreateFilesIsLicensed => Lv.Feature_0_1_IsLicensed 
            && Feature_0_1_IsOn
            && !Details.Features.RealTimeClient;

        /// <summary>
        /// Also needs EdiExchangeIsLicensed, which in turn needs the database feature.
        /// </summary>
        public bool RealTimeClientIsUsed => Lv.Feature_0_1_IsLicensed && Feature_0_1_IsOn && Details.Features.RealTimeClient 
            && EdiExchangeIsLicensed;

        internal bool Feature_0_1_IsOn => Details.SettingsProvider.StringValue("CreateFilesFeature") != "0";

        public bool CreateImagesIsLicensed => Lv.CreateImagesIsLicensed 
            && CreateImagesIsOn;

        internal bool CreateImagesIsOn => Details.SettingsProvider.StringValue("CreateImagesFeature") != "0";

        public string ComputerKey => Lv.ComputerKey;

        public string ActivationKey => Lv.ActivationKey;
        public bool IsEvaluation => Lv.IsEvaluation;

        public bool ClaimEntryIsLicensed => Lv.ClaimEntryIsLicensed 
            && ClaimEntryIsOn;

        internal bool ClaimEntryIsOn => Details.SettingsProvider.StringValue("ClaimEntryFeature") != "0";

        public bool Feature1_001IsLicensed => Lv.Feature1_001_IsLicensed 
            && Feature1_001IsOn;

        internal bool Feature1_001IsOn => Details.SettingsProvider.StringValue("Feature1_001") != "0";

        public bool Feature1_002IsLicensed => Lv.Feature1_002_IsLicensed 
            && Feature1_002IsOn;

        internal bool Feature1_002IsOn => Details.SettingsProvider.StringValue("Feature1_002") != "0";

        public bool Feature1_004IsLicensed => Lv.Feature1_004_IsLicensed
            && Feature1_004IsOn;
        internal bool Feature1_004IsOn => Details.SettingsProvider.StringValue("Feature1_004") != "0";

        public bool Feature1_008IsLicensed => Lv.Feature1_008_IsLicensed 
            && Feature1_008IsOn;
        internal bool Feature1_008IsOn => Details.SettingsProvider.StringValue("Feature1_008") != "0";

        /// <summary>
        /// Also gates EdiExchangeIsLicensed, and through it RealTimeClientIsUsed.
        /// </summary>
        public bool DatabaseIsLicensed => Lv.DatabaseIsLicensed 
            && DatabaseIsOn;

        internal bool DatabaseIsOn => Details.SettingsProvider.StringValue("DatabaseFeature") != "0";


        /// <summary>
        /// Under evaluation, a default trial key reads "Evaluation version"; otherwise the key gets
        /// a "Trial " or "Subscription " prefix, as in "Subscription Key: K" for a non-trial
        /// evaluation; a null computer key gives an empty string.
        /// </summary>
        public string GetKey()
        {
            if (IsEvaluation && Lv.DefaultTrialKey)
                return "Evaluation version";

            else if (ComputerKey != null)
                return (Lv.IsTrial ? "Trial " : Lv.IsEvaluation ? "Subscription " : "") + "Key: " + ComputerKey;

            return "";
        }

        public string GetEdiExchangeKey()
        {
            // Checked first because the add-on validator is null when the feature is absent.
            if (!Features.EDIExchange)
                return "";

            else if (LvEdiExchange.IsEvaluation && LvEdiExchange.DefaultTrialKey)
                return "Evaluation version";

            else if (LvEdiExchange.ComputerKey != null)
                return (LvEdiExchange.IsTrial ? "Trial " : LvEdiExchange.IsEvaluation ? "Subscription " : "") + "Key: " +
                       LvEdiExchange.ComputerKey;
            return "";
        }


        /// <summary>
        /// Opens a mail draft requesting an add-on license through the system's mailto handler,
        /// with the volume ID, current key and activation key in the body.
        /// </summary>
        public void RequestEDILicense(string subjectAdd ="")
        {
            if(!Features.EDIExchange)
            {
                ShowMassageEdiExchangeIsNotAvailable();
                return;
            }
            try
            {
                Process p = new Process();
                // Evaluation licenses ask for a trial extension or a subscription renewal; other
                // licenses ask for a license.
                string text = LvEdiExchange.IsEvaluation ? LvEdiExchange.IsTrial ? "Request for Trial License Extension" : "Request for Subscription Renewal" : "Request for License";
                string machineID = LicenseValidator.GetMachineID();
                // "%0A" is passed as {0}; it is the URL-encoded line break that separates body
                // lines in the mailto link.
                string messageBody = string.Format("{3}{0}{0}Product: {1}{0}Volume ID: {2}{0}{0}Current Key:{0}{4}{0}{0}Activation Key:{0}{5}",
                    "%0A",
                    _detailsEdiExchange.ProductName,
                    machineID,
                    text,
                    GetEdiExchangeKey(),
                    LvEdiExchange.ActivationKey);

                // The subject becomes "[product][volume ID]: request text".
                string link = string.Format("mailto:{0}?subject={1}{3}: {4}&body={2}",
                    "info@IxreNix.example", /*recipient address*/
                    $"[{_detailsEdiExchange.ProductName}]",
                    messageBody,
                    $"[{machineID}]",
                    text
                );


                p.StartInfo.FileName = link;
                // Starting a mailto link hands it to the default mail client; any failure is shown
                // in a message box instead of being thrown to the caller.
                p.Start();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, exception.GetType().ToString());
            }
        }


        private void ShowMassageEdiExchangeIsNotAvailable()
        {
            MessageBox.Show("EDI Exchange is not available for " + Details.ProductName, "EDI Exchange");
        }

        /// <summary>
        /// Console-mode license check: returns true when the caller should abort, after logging why
        /// and closing the log; otherwise it logs expiry warnings and returns false.
        /// </summary>
        public bool CheckIncorrectLicenseInCmd(INLogUtil log)
        {
            // Blocking case: the license form would be needed and no days remain.
            if (NeedToShowFormLicense && DaysRemain == 0)
            {
                // An unactivated activation key is reported in preference to an invalid
                // registration key; the validator's status is logged in either case.
                if (!string.IsNullOrEmpty(Lv.ActivationKey) && Lv.NeedsActivation)
                {
                    log.ErrorMessage("Activation key: " + Lv.ActivationKey + " is not activated.");
                }
                else if (!string.IsNullOrEmpty(Lv.ComputerKey))
                {
                    log.ErrorMessage("Registration key: " + Lv.ComputerKey + " is not valid for registration ID: " +
                                     VolumeID + " .");
                }
                string status = Lv.Status();
                log.ErrorMessage(status + Environment.NewLine + "Aborting at " + DateTime.Now);
                log.CloseLogFile();
                return true;
            }
            else if (Lv.LicenseValid && Lv.IsEvaluation && !Lv.IsTrial && Lv.DaysRemain <= DAYS_REMAIN_TO_SHOW_MESSAGE)
            {
                // Reached for valid non-trial evaluation licenses with 15 or fewer days left; for
                // example, 12 days left logs the payment reminder.
                log.LogEvent($"Your license is about to expire in {DaysRemain} days. " +
                                          "Please contact IxreNix at 800-555-0100 or Make a payment at www.IxreNix.example/MakeaPayment");
            }
            else if (Lv.IsEvaluation)
            {
                // Only evaluations not caught above get here, such as trial licenses: 7 days left
                // logs a warning, while 0 or 11 and above log nothing.
                if (DaysRemain > 0 && DaysRemain < 11)
                    log.LogEvent($"You only have {DaysRemain} days before product stops working");
            }
            return false;
        }


        protected virtual void OnMainLicenseValidated()
        {
            // Passes the validator's event on with this instance as the sender.
            MainLicenseValidated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnEdiLicenseValidated()
        {
            EdiLicenseValidated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Each factory builds one product's feature set and passes a fixed product ID, name, code,
    /// major and minor version and keys to the ProgramLicense constructor, which also makes the
    /// result the CurrentLicense.
    /// </summary>
    public static class ProgramLicenseCreator
    {
        //000
        public static ProgramLicense License000(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramFeatures users = new ProgramFeatures
            {
                CreateImages = true,
                Database = true
            }; 
            ProgramLicense result = new ProgramLicense(
                18, "Client Context Switcher", "000", 1, 0,
                "", "{efd34d4a-adae-4dbb-a6f7-524175a19053}", "FOJZVllrmxfy9w==", "E1QN1-10F00-GHFJ1-K8M5P-8E1DX-FGJHK-M6PB89B",
                users, log, provider);
            return result;
        }

        //999
        public static ProgramLicense License999(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramFeatures users = new ProgramFeatures
            {
                CreateImages = true,
                Database = true
            }; ;
            ProgramLicense result = new ProgramLicense(
                16, "HIPAA 999 Master", "999", 1, 0,
                "", "{854A0ED9-88F6-4003-9758-34BA7DFAD991}", "Mct6z0gnWLQ94Q==", "EMSP1-R0200-GHFJ7-K8N5Q-6M1DB-PBVBA-FWR5EWK",
                users, log, provider);
            return result;
        }

        //275
        public static ProgramLicense License275(INLogUtil log, ILicenseSettingsProvider provider)
        {
            // EDIExchange here makes the constructor validate the add-on license as well.
            ProgramFeatures users = new ProgramFeatures
            {
                EDIExchange = true,
                Database = true,
                CreateFiles = true,
                CreateImages = true
            }; ;
            ProgramLicense result = new ProgramLicense(
                17, "HIPAA 275 Master", "275", 1, 0,
                "", "{35d49fbe-7774-4239-ba05-cb108eb106c4}", "iTd2ISk9iNwJxQ==", "EMSP1-R0V00-GHFJ4-K8N5Q-7D1B7-VBGYC-7YFSFAB",
                users, log, provider);
            return result;
        }

        //278
        public static ProgramLicense License278(INLogUtil log, ILicenseSettingsProvider provider)
        {
            // RealTimeClient routes the create-files license bit to RealTimeClientIsUsed instead
            // of CreateFilesIsLicensed.
            ProgramFeatures users = new ProgramFeatures
            {
                EDIExchange = true,
                CreateImages = true,
                Database = true,
                RealTimeClient = true
            }; 
            ProgramLicense result = new ProgramLicense(
                4, "HIPAA Authorizer", "278", 2, 0,
                "", "{66DBD22E-C1CD-4079-81A4-39E6FC82C2D4}", "Cc4Ue8IWusKeuQ==", "EHPK0-N0400-XYEZ7-G8J5M-4S233-EWCTK-B3EUIPK",
                users, log, provider);
            return result;
        }

        //837
        public static ProgramLicense License837(INLogUtil log, ILicenseSettingsProvider provider)
        {
            // Of these flags, ProgramLicense reads only EDIExchange and RealTimeClient itself; the
            // rest go to LicenseDetails with the other arguments.
            ProgramFeatures users = new ProgramFeatures
            {
                HIPAAClaimEntry = true,
                CreateFiles = true,
                CreateImages = true,
                Database = true,
                EDIExchange = true,
                Create277CA = true,
                ExcelImport = true,
                ExcelExport = true
            };
            ProgramLicense result = new ProgramLicense(
                5, "HIPAA Claim Master", "837", 4, 2,
                "", "{5C362DA9-5BA2-40C9-A86C-553181FAD1B6}", "QURlBfSA0MZZVA==", "E7RN0-Q0T00-GHFJF-K8M5P-5G47C-EH9AD-DGZBVD8",
                users, log, provider);
            return result;
        }

        //835
        public static ProgramLicense License835(INLogUtil log, ILicenseSettingsProvider provider)
        {
            // Adjudication and the Excel flags travel only inside the feature set; ProgramLicense
            // reads neither.
            ProgramFeatures users = new ProgramFeatures
            {
                EDIExchange = true,
                CreateFiles = true,
                CreateImages = true,
                Database = true,
                Adjudication = true,
                ExcelImport = true,
                ExcelExport = true
            };
            ProgramLicense result = new ProgramLicense(
                7, "HIPAA Claim Payment Master", "835", 2, 0,
                "", "{1DD9410E-7249-4066-B6DF-4E45532739B2}", "T+vvC5R0bwQBlQ==", "E1HY0-G0R00-TUFV7-W8X5Z-7H236-RERGK-YCVAJ5C",
                users, log, provider);
            return result;
        }

        //277
        public static ProgramLicense License277(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramFeatures users = new ProgramFeatures
            {
                EDIExchange = true,
                CreateImages = true,
                Database = true,
                RealTimeClient = true,
                CreateRequestsFrom837 = true
            }; 
            ProgramLicense result = new ProgramLicense(
                13, "HIPAA Claim Status Checker", "277", 1, 0,
                "", "{0522B179-399D-4299-BA08-1A171D2E5765}", "Z8TmjHF8kGEZ0w==", "E1RN1-Q0X00-GHFJ7-K8M5P-3Q1K8-6RF5P-4FRXJI5",
                users, log, provider);
            return result;
        }

        //276
        public static ProgramLicense License276(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramFeatures users = new ProgramFeatures
            {
                EDIExchange = true,
                Database = true,
            }; ;
            ProgramLicense result = new ProgramLicense(
                9, "HIPAA Claim Status Responder", "276", 2, 0,
                "", "{33B8C3FE-53CF-441F-81A3-3CB6F1A1CE2C}", "d694tNQzSdAOkQ==", "EXJZ0-H0500-TUEV4-W8Y5G-9N2NK-6RHHP-2WM25SK",
                users, log, provider);
            return result;
        }

        //271
        public static ProgramLicense License271(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramFeatures users = new ProgramFeatures
            {
                EDIExchange = true,
                CreateImages = true,
                Database = true,
                RealTimeClient = true,
                CreateRequestsFrom837 = true
            }; 
            ProgramLicense result = new ProgramLicense(
                12, "HIPAA Eligibility Checker", "271", 2, 0,
                "", "{9A74144A-D0AE-406A-91F9-BB30C6F545F1}", "hpWNPC4GoE5GJQ==", "E1RN1-Q0P00-GHFJ7-K8M5P-2N2A5-RJT5R-MTSV9I4",
                users, log, provider);
            return result;
        }

        //270
        public static ProgramLicense License270(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramFeatures users = new ProgramFeatures
            {
                EDIExchange = true,
                Database = true
            }; ;
            ProgramLicense result = new ProgramLicense(
                8, "HIPAA Eligibility Responder", "270", 2, 0,
                "", "{05871981-0BE2-465D-85A9-6CDA73E11920}", "fPuXApF4e8OSLA==", "EWHY0-G0H00-STFU7-V8X5Z-8M2K7-5RV6R-HXH6NUN",
                users, log, provider);
            return result;
        }

        //834
        public static ProgramLicense License834(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramFeatures users = new ProgramFeatures
            {
                CreateFiles = true,
                CreateImages = true,
                Database = true,
                EDIExchange = true
            }; 
            ProgramLicense result = new ProgramLicense(
                6, "HIPAA Enrollment Master", "834", 3, 0,
                "", "{87E783DC-1F37-4C4C-B8AF-47160076BD31}", "e6OAdGQCb5d/gw==", "EKRN0-Q0D00-ZGFH7-J8M5P-6H3VR-INH8M-Y3ZSXJ7",
                users, log, provider);
            return result;
        }

        //820
        public static ProgramLicense License820(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramFeatures users = new ProgramFeatures
            {
                CreateFiles = true,
                CreateImages = true,
                Database = true,
                EDIExchange = true
            };
            ProgramLicense result = new ProgramLicense(
                10, "HIPAA Premium Payment Master", "820", 2, 0,
                "", "{A172DBE2-18FA-4B1D-AEB2-266898282A79}", "NKycP16G452ceA==", "EVGX1-Z0S00-RSFT7-U8W5Y-0K2JX-UN46B-EIPWBPV",
                users, log, provider);
            return result;
        }

        public static ProgramLicense LicenseEDI(INLogUtil log, ILicenseSettingsProvider provider)
        {
            // An empty feature set means no add-on validator is built, so the EDI members return
            // false, an empty key or the not-available message.
            ProgramLicense result = new ProgramLicense(
                14,"HIPAA EDI Editor", "EDI", 1, 0,
                "", "{04B89BE9-5804-4D02-8E1C-A727E0E3957F}", "YtjgWpSAbI2E/g==", "EMNW1-S0P00-KMECR-8824C-4J15R3UVW", 
                new ProgramFeatures(), log, provider);
            return result;
        }
        public static ProgramLicense LicenseComplianceEditor(INLogUtil log, ILicenseSettingsProvider provider)
        {
            ProgramLicense result = new ProgramLicense(
                19, "HIPAA Compliance Editor", "Compliance Editor", 1, 0,
                "", "{7b86f535-6484-433b-9541-9eec908a6aae}", "ixvgbTl3zGjG3Q==", "ETJV1-F0Q00-GHFAQ-J834U-9M1XXDCDV", 
                new ProgramFeatures(), log, provider);
            return result;
        }
    }
}
