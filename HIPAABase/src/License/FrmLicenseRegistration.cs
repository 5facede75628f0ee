/*
 * Builds the registration dialog in code: a two-column table of captions and inputs, a status
 * line, and Register, Trial and Close buttons. Both action buttons ask the LicenseValidator and
 * then call ShowResult. ShowResult rereads the current key, shows the message, and sets
 * DialogResult to OK only on success, which closes a modal dialog. The two subclasses change only
 * the title or hide the Trial button.
 */
using System;
using System.Windows.Forms;

namespace HIPAABase.License
{
    /// <summary>
    /// Shows the product, Volume ID and current key, and registers a computer key and activation
    /// key through the validator; the trial button validates the trial license.
    /// </summary>
    public class FrmLicenseRegistration : Form
    {
        /// <summary>
        /// Kept for the button handlers; every registration and trial check goes through this
        /// validator.
        /// </summary>
        private readonly LicenseValidator _lv;
        /// <summary>
        /// Shows lv.ComputerKey. ShowResult reads it again after each attempt, so a changed key
        /// appears at once.
        /// </summary>
        private readonly Label _lblCurrentKey = new Label { Name = "lblCurrentKey", AutoSize = true };
        private readonly TextBox _txtComputerKey = new TextBox { Name = "txtComputerKey", Width = 300 };
        private readonly TextBox _txtActivationKey = new TextBox { Name = "txtActivationKey", Width = 300 };
        /// <summary>
        /// A maximum width of 420 with height 0 makes long status messages wrap instead of widening
        /// the dialog.
        /// </summary>
        private readonly Label _lblStatus = new Label { Name = "lblStatus", AutoSize = true, MaximumSize = new System.Drawing.Size(420, 0) };
        /// <summary>
        /// Protected so that a subclass can hide it, as FrmLicenseRegistrationNoTrial does; its
        /// Click handler stays attached but cannot be reached while it is hidden.
        /// </summary>
        protected readonly Button _btnTrial = new Button { Name = "btnTrial", Text = "Trial", AutoSize = true };

        public FrmLicenseRegistration(LicenseValidator lv, LicenseDetails details)
        {
            this._lv = lv;
            this.Text = details.ProductName + " Registration";
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.StartPosition = FormStartPosition.CenterScreen;
            // Before any attempt, Current Key shows the validator's ComputerKey as it stands when
            // the dialog opens.
            this._lblCurrentKey.Text = lv.ComputerKey;

            Button btnRegister = new Button { Name = "btnRegister", Text = "Register", AutoSize = true };
            Button btnClose = new Button { Name = "btnClose", Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
            btnRegister.Click += this.BtnRegister_Click;
            this._btnTrial.Click += this.BtnTrial_Click;

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };
            // With two columns the table fills row by row in pairs, so each caption label lands to
            // the left of its value.
            table.Controls.AddRange(new Control[]
            {
                new Label { Text = "Product:", AutoSize = true }, new Label { Text = details.ProductName, AutoSize = true },
                new Label { Text = "Volume ID:", AutoSize = true }, new Label { Text = LicenseValidator.GetMachineID(), AutoSize = true },
                new Label { Text = "Current Key:", AutoSize = true }, this._lblCurrentKey,
                new Label { Text = "Computer Key:", AutoSize = true }, this._txtComputerKey,
                new Label { Text = "Activation Key:", AutoSize = true }, this._txtActivationKey,
            });
            // The status label and the button row each span both columns, so each sits on its own
            // row below the pairs.
            table.Controls.Add(this._lblStatus);
            table.SetColumnSpan(this._lblStatus, 2);
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnRegister, this._btnTrial, btnClose });
            table.Controls.Add(buttons);
            table.SetColumnSpan(buttons, 2);
            this.Controls.Add(table);
            // Enter triggers Register. Esc triggers Close, whose Cancel DialogResult ends a modal
            // dialog without any check.
            this.AcceptButton = btnRegister;
            this.CancelButton = btnClose;
        }

        private void BtnRegister_Click(object sender, EventArgs e)
        {
            // Both keys are trimmed so that leading or trailing spaces from pasting do not reach
            // the validator.
            bool valid = this._lv.RegisterLicense(this._txtComputerKey.Text.Trim(), this._txtActivationKey.Text.Trim());
            // The message shown is lv.Status(), read after the attempt, not a value returned by
            // RegisterLicense.
            this.ShowResult(valid, this._lv.Status());
        }

        private void BtnTrial_Click(object sender, EventArgs e)
        {
            // Both variables are initialised because they are passed by ref; the validator fills
            // them with the outcome and the text to show.
            bool valid = false;
            string message = string.Empty;
            this._lv.ValidateTrialLicense(ref valid, ref message);
            this.ShowResult(valid, message);
        }

        private void ShowResult(bool valid, string message)
        {
            // Refreshed after both success and failure, since either may have changed the key.
            this._lblCurrentKey.Text = this._lv.ComputerKey;
            this._lblStatus.Text = message;
            if (valid)
            {
                // On failure DialogResult is left alone, so the form stays open and shows the
                // message.
                this.DialogResult = DialogResult.OK;
            }
        }
    }

    /// <summary>
    /// The registration dialog for the Compliance Edition.
    /// </summary>
    public class FrmLicenseRegistrationCE : FrmLicenseRegistration
    {
        public FrmLicenseRegistrationCE(LicenseValidator lv, LicenseDetails details) : base(lv, details)
        {
            // The base constructor sets a title first; this assignment replaces it.
            this.Text = details.ProductName + " Compliance Edition Registration";
        }
    }

    /// <summary>
    /// The registration dialog without the trial button.
    /// </summary>
    public class FrmLicenseRegistrationNoTrial : FrmLicenseRegistration
    {
        public FrmLicenseRegistrationNoTrial(LicenseValidator lv, LicenseDetails details) : base(lv, details)
        {
            // Hidden after the base constructor has added it to the button row, so the row keeps
            // only Register and Close visible.
            this._btnTrial.Visible = false;
        }
    }
}
