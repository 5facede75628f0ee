/*
 * Builds a dialog of check boxes, one for each named feature setting. Each box shows the setting's
 * stored value and is enabled only where the license allows that feature. The constructor reads
 * every setting once through license.Details.SettingsProvider, and the OK click writes "1" or "0"
 * back for each enabled box, so a box's Name is the setting key on both paths.
 */
using System;
using System.Windows.Forms;

namespace HIPAABase.License
{
    /// <summary>
    /// One check box per feature switch ProgramLicense reads ("0" is off), enabled where the
    /// license allows the feature; OK saves the switches through the settings provider.
    /// </summary>
    public class FrmControlFeatures : Form
    {
        /// <summary>
        /// Kept for BtnOk_Click, which reaches the settings provider through it after construction.
        /// </summary>
        private readonly ProgramLicense _license;
        /// <summary>
        /// Every check box and the OK button live in this one panel, and BtnOk_Click walks this
        /// panel to find the boxes.
        /// </summary>
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };

        public FrmControlFeatures(ProgramLicense license, string helpPath)
        {
            this._license = license;
            this.Text = license.Details.ProductName + " Features";
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.StartPosition = FormStartPosition.CenterScreen;
            if (!string.IsNullOrEmpty(helpPath))
            {
                // F1 opens help only when a path is supplied; with a null or empty path no
                // HelpRequested handler is added here.
                this.HelpRequested += (sender, e) => Help.ShowHelp(this, helpPath);
            }

            // The first argument is both the control Name and the setting key that is read and
            // written, so renaming it changes which setting is used.
            this.AddSwitch("CreateFilesFeature", "Create files", license.Lv.Feature_0_1_IsLicensed);
            this.AddSwitch("CreateImagesFeature", "Create images", license.Lv.CreateImagesIsLicensed);
            this.AddSwitch("DatabaseFeature", "Database", license.Lv.DatabaseIsLicensed);
            // EDI Exchange takes its enabled state from license.EdiExchangeIsValid rather than
            // from a Lv flag.
            this.AddSwitch("EdiExchangeFeature", "EDI Exchange", license.EdiExchangeIsValid);
            this.AddSwitch("ClaimEntryFeature", "Claim entry", license.Lv.ClaimEntryIsLicensed);
            this.AddSwitch("Feature1_001", "Feature 1.001", license.Lv.Feature1_001_IsLicensed);
            this.AddSwitch("Feature1_002", "Feature 1.002", license.Lv.Feature1_002_IsLicensed);
            this.AddSwitch("Feature1_004", "Feature 1.004", license.Lv.Feature1_004_IsLicensed);
            this.AddSwitch("Feature1_008", "Feature 1.008", license.Lv.Feature1_008_IsLicensed);

            // DialogResult lets the button close the form when it is shown modally. Closing the
            // form any other way skips BtnOk_Click, so nothing is saved.
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
            btnOk.Click += this.BtnOk_Click;
            this._panel.Controls.Add(btnOk);
            this.Controls.Add(this._panel);
            this.AcceptButton = btnOk;
        }

        private void AddSwitch(string settingName, string text, bool licensed)
        {
            // Only the exact string "0" unchecks a box. Any other value the provider returns, for
            // example "1" or "false", shows it checked.
            this._panel.Controls.Add(new CheckBox
            {
                Name = settingName,
                Text = text,
                AutoSize = true,
                Checked = this._license.Details.SettingsProvider.StringValue(settingName) != "0",
                Enabled = licensed
            });
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            foreach (Control control in this._panel.Controls)
            {
                // Disabled boxes are skipped, so a feature the license does not allow keeps
                // whatever value was already stored.
                if (control is CheckBox checkBox && checkBox.Enabled)
                {
                    // Writing "1" or "0" matches the constructor's != "0" test, so the next
                    // opening reads the state back unchanged.
                    this._license.Details.SettingsProvider[checkBox.Name] = checkBox.Checked ? "1" : "0";
                }
            }
        }
    }
}
