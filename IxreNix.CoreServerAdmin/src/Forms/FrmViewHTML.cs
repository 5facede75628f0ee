namespace IxreNix.CoreServerAdmin.Forms {
    using System.Windows.Forms;

    /// <summary>Core Server Admin HTML viewer.</summary>
    /// <seealso cref="System.Windows.Forms.Form" />
    public class FrmViewHTML : Form {
        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components;

        /// <summary>The view database log details wb.</summary>
        private WebBrowser viewDatabaseLogDetailsWB;

        public FrmViewHTML() {
            this.InitializeComponent();
        }

        /// <summary>The page's scripts reach <paramref name="scriptingObject"/> as window.external (the send log's viewLog).</summary>
        public FrmViewHTML(object scriptingObject) : this() {
            this.viewDatabaseLogDetailsWB.ObjectForScripting = scriptingObject;
        }

        public void SetHtmlText(string htmlText) {
            // Replaces the whole page on each call, and the string is rendered as HTML, so callers
            // pass complete markup.
            viewDatabaseLogDetailsWB.DocumentText = htmlText;
        }

        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // The null check keeps disposal from throwing when no container was ever created.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
        private void InitializeComponent() {
            this.viewDatabaseLogDetailsWB = new WebBrowser();
            this.SuspendLayout();

            viewDatabaseLogDetailsWB.Dock = DockStyle.Fill;
            viewDatabaseLogDetailsWB.Location = new System.Drawing.Point(0, 0);
            viewDatabaseLogDetailsWB.MinimumSize = new System.Drawing.Size(20, 20);
            viewDatabaseLogDetailsWB.Name = "viewDatabaseLogDetailsWB";
            viewDatabaseLogDetailsWB.Size = new System.Drawing.Size(1104, 595);
            viewDatabaseLogDetailsWB.TabIndex = 0;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1104, 595);
            this.Controls.Add(this.viewDatabaseLogDetailsWB);
            this.Name = "FrmViewDatabaseLogDetails";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "View Database Log Details";
            this.ResumeLayout(false);
        }
    }
}
