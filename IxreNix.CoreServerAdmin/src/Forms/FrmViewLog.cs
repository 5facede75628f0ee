/*
 * Shows a service's daily plain-text log for a date the user picks. On load, the form reads
 * today's log at once. The Get Log button reads the log for the date the picker holds, and
 * changing the date clears the shown text until it is read again. The Help button and a help
 * request both open the same help topic.
 */
namespace IxreNix.CoreServerAdmin.Forms {
    using System;
    using System.IO;
    using System.Windows.Forms;
    using HIPAABase;
    using HIPAABase.Messages;

    /// <summary>Log viewer for Core Server Admin</summary>
    /// <seealso cref="System.Windows.Forms.Form" />
    public class FrmViewLog : Form {
        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components;

        /// <summary>The dp log date</summary>
        internal DateTimePicker dpLogDate;

        /// <summary>The command help</summary>
        public Button cmdHelp;

        /// <summary>The tool tip1</summary>
        public ToolTip ToolTip1;

        /// <summary>The command log read</summary>
        public Button cmdLogRead;

        /// <summary>The rich text box1</summary>
        public RichTextBox RichTextBox1;

        /// <summary>The panel1</summary>
        private Panel panel1;

        public FrmViewLog() {
            this.InitializeComponent();
            // Setting the picker to now before Load runs makes the first automatic read target
            // today's log.
            this.dpLogDate.Value = DateTime.Now;
        }

        private void CmdLogRead_Click(System.Object sender, EventArgs e) {
            // The file name is Log. plus the picked date in year-month-day form plus .log, inside
            // a fixed Logs folder under the common application data folder.
            string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\IxreNix\HIPAA RealTime Server Admin\Logs\";
            var logFile = logFolder + "Log." + this.dpLogDate.Value.ToString("yyyy-MM-dd") + ".log";
            if (File.Exists(logFile)) {
                try {
                    // Sharing ReadWrite lets the file be read while another process still has it
                    // open for writing.
                    using (FileStream fs = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                        this.RichTextBox1.LoadFile(fs, RichTextBoxStreamType.PlainText);
                    }
                } catch (Exception ex) {
                    HIPAAMessageBox.ShowError(
                        "Error " + ex.GetType() + ": " + ex.Message + " in trying to open Log File",
                        "Error");
                }
            } else {
                // Calls passing EventArgs.Empty, as the Load handler does, return silently on a
                // missing file instead of warning.
                if (e == EventArgs.Empty) {
                    return;
                }

                HIPAAMessageBox.ShowWarning(
                    "No Log File for this date available",
                    "File not found");
            }
        }

        private void DpLogDate_ValueChanged(System.Object sender, EventArgs e) {
            // Clearing keeps the box from showing one date's log under another date.
            this.RichTextBox1.Text = "";
        }

        private void ShowHelp() {
            HelpBase.ShowHelp(this, "service-logs.htm");
        }

        private void CmdHelp_Click(System.Object sender, EventArgs e) {
            this.ShowHelp();
        }

        private void FrmViewLog_HelpRequested(System.Object sender, HelpEventArgs hlpevent) {
            this.ShowHelp();
        }

        private void FrmViewLog_Load(System.Object sender, EventArgs e) {
            // Passing EventArgs.Empty here makes a missing log for today show no warning when the
            // form opens.
            this.CmdLogRead_Click(null, EventArgs.Empty);
        }

        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.dpLogDate = new DateTimePicker();
            this.cmdHelp = new Button();
            this.ToolTip1 = new ToolTip(this.components);
            this.cmdLogRead = new Button();
            this.RichTextBox1 = new RichTextBox();
            this.panel1 = new Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            this.dpLogDate.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            this.dpLogDate.Location = new System.Drawing.Point(12, 12);
            this.dpLogDate.Name = "dpLogDate";
            this.dpLogDate.Size = new System.Drawing.Size(232, 22);
            this.dpLogDate.TabIndex = 8;
            this.dpLogDate.ValueChanged += DpLogDate_ValueChanged;

            this.cmdHelp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cmdHelp.BackColor = System.Drawing.SystemColors.Control;
            this.cmdHelp.Cursor = Cursors.Default;
            this.cmdHelp.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            this.cmdHelp.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdHelp.Location = new System.Drawing.Point(864, 8);
            this.cmdHelp.Name = "cmdHelp";
            this.cmdHelp.RightToLeft = RightToLeft.No;
            this.cmdHelp.Size = new System.Drawing.Size(100, 30);
            this.cmdHelp.TabIndex = 7;
            this.cmdHelp.Text = "&Help";
            this.cmdHelp.UseVisualStyleBackColor = false;
            this.cmdHelp.Click += CmdHelp_Click;

            this.cmdLogRead.BackColor = System.Drawing.SystemColors.Control;
            this.cmdLogRead.Cursor = Cursors.Default;
            this.cmdLogRead.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            this.cmdLogRead.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdLogRead.Location = new System.Drawing.Point(250, 8);
            this.cmdLogRead.Name = "cmdLogRead";
            this.cmdLogRead.RightToLeft = RightToLeft.No;
            this.cmdLogRead.Size = new System.Drawing.Size(100, 30);
            this.cmdLogRead.TabIndex = 6;
            this.cmdLogRead.Text = "Get Log";
            this.cmdLogRead.UseVisualStyleBackColor = false;
            this.cmdLogRead.Click += CmdLogRead_Click;

            this.RichTextBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.RichTextBox1.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            this.RichTextBox1.Location = new System.Drawing.Point(10, 56);
            this.RichTextBox1.Name = "RichTextBox1";
            this.RichTextBox1.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.RichTextBox1.Size = new System.Drawing.Size(973, 593);
            this.RichTextBox1.TabIndex = 5;
            this.RichTextBox1.Text = "";

            this.panel1.Controls.Add(this.cmdHelp);
            this.panel1.Controls.Add(this.dpLogDate);
            this.panel1.Controls.Add(this.cmdLogRead);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(10, 10);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(973, 46);
            this.panel1.TabIndex = 9;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(993, 658);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.RichTextBox1);
            this.Name = "FrmViewLog";
            this.Padding = new Padding(10);
            this.ShowIcon = false;
            this.Text = "Service Log";
            this.Load += FrmViewLog_Load;
            this.HelpRequested += FrmViewLog_HelpRequested;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
