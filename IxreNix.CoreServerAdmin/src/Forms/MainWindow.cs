/*
 * Builds the admin window entirely in code: a filter bar, a read-only transaction grid, a menu,
 * and a status strip that shows the license state. Searches and detail views pass the filter
 * values to RealTimeLogger, and detail and send-log HTML opens in FrmViewHTML windows. The license
 * is created on Load, after the constructor, so the license menu actions depend on Load having
 * run. The class is COM-visible and is passed as the scripting object for the send log, whose
 * injected script calls viewLog through window.external.
 */
namespace IxreNix.CoreServerAdmin {
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using HIPAABase;
    using HIPAABase.License;
    using IxreNix.BLL.Logger;
    using IxreNix.CoreServerAdmin.Forms;
    using IxreNix.CoreServerAdmin.Models;

    /// <summary>Main window of the HIPAA RealTime Server Admin: the transaction log, the log viewers, the licence and help.</summary>
    /// <seealso cref="System.Windows.Forms.Form" />
    [ComVisible(true)]
    public class MainWindow : Form {
        /// <summary>
        /// These boxes feed Search and ShowSendLog, and their text is passed exactly as typed, so
        /// an empty box passes an empty string.
        /// </summary>
        internal readonly TextBox txtPayloadId = new TextBox(), txtTradingPartner = new TextBox(), txtTransactionType = new TextBox(), txtErrorCode = new TextBox();
        /// <summary>
        /// Both pickers start unchecked, so DateOf returns null and a search has no date bound
        /// until a box is ticked.
        /// </summary>
        internal readonly DateTimePicker dpStart = new DateTimePicker { ShowCheckBox = true, Checked = false }, dpEnd = new DateTimePicker { ShowCheckBox = true, Checked = false };
        /// <summary>
        /// Skip and Take go to GetTransLogDataTable as paging values. Take starts at 100, and both
        /// cap at int.MaxValue, so the casts to int in Search cannot overflow.
        /// </summary>
        internal readonly NumericUpDown nudSkip = new NumericUpDown { Maximum = int.MaxValue }, nudTake = new NumericUpDown { Maximum = int.MaxValue, Value = 100 };
        /// <summary>
        /// Read-only with full-row selection, so CurrentRow is the row that a double-click or the
        /// Details button acts on.
        /// </summary>
        internal readonly DataGridView gridTransLog = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly ToolStripStatusLabel lblLicense = new ToolStripStatusLabel();
        /// <summary>
        /// Holds the license state images under the four keys that the constructor registers.
        /// </summary>
        private readonly ImageList imgLicense = new ImageList();
        /// <summary>
        /// Supplies the DBSettings that the RealTimeLogger is built from, and is passed to the
        /// ProgramLicense on Load.
        /// </summary>
        private readonly LogRTS log = LogRTS.GetLog();
        private readonly RealTimeLogger logger;
        /// <summary>
        /// Assigned in MainWindow_Load; the License menu handlers and ShowLicenseState rely on Load
        /// having run first.
        /// </summary>
        private ProgramLicense license;

        public MainWindow() {
            HelpRTS.SetHelp();
            this.logger = new RealTimeLogger(this.log.DBSettings);
            // Registers one blank 16x16 image per key, so all four keys exist in the list.
            foreach (var key in new[] { "trial", "yes", "yes_notActivated", "no" }) {
                this.imgLicense.Images.Add(key, new Bitmap(16, 16));
            }

            var filters = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            filters.Controls.AddRange(new Control[] {
                new Label { Text = "Payload ID", AutoSize = true }, this.txtPayloadId,
                new Label { Text = "Trading Partner", AutoSize = true }, this.txtTradingPartner,
                new Label { Text = "Type", AutoSize = true }, this.txtTransactionType,
                new Label { Text = "Error Code", AutoSize = true }, this.txtErrorCode,
                new Label { Text = "From", AutoSize = true }, this.dpStart,
                new Label { Text = "To", AutoSize = true }, this.dpEnd,
                new Label { Text = "Skip", AutoSize = true }, this.nudSkip,
                new Label { Text = "Take", AutoSize = true }, this.nudTake,
                this.NewButton("&Search", (s, e) => this.Search()),
                this.NewButton("&Details", (s, e) => this.ShowSelectedDetails()) });
            // Double-clicking a cell does the same as the Details button and uses the current row.
            this.gridTransLog.CellDoubleClick += (s, e) => this.ShowSelectedDetails();

            var menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("&File", null,
                new ToolStripMenuItem("&Service Log", null, (s, e) => new FrmViewLog().Show(this)),
                new ToolStripMenuItem("Se&nd Log", null, (s, e) => this.ShowSendLog()),
                new ToolStripMenuItem("E&xit", null, (s, e) => this.Close())));
            menu.Items.Add(new ToolStripMenuItem("&License", null,
                new ToolStripMenuItem("&Registration", null, (s, e) => { this.license.ShowFrmLicense(); this.ShowLicenseState(); }),
                new ToolStripMenuItem("&Features", null, (s, e) => this.license.ShowControlFeatures())));
            menu.Items.Add(new ToolStripMenuItem("&Help", null, (s, e) => this.ShowHelp()));
            var status = new StatusStrip();
            status.Items.Add(this.lblLicense);

            // The fill control is added first and the docked bars after it. WinForms docks
            // controls in reverse of the order they were added, so the status strip, menu and
            // filter bar claim their edges and the grid fills what is left.
            this.Controls.Add(this.gridTransLog);
            this.Controls.Add(filters);
            this.Controls.Add(menu);
            this.Controls.Add(status);
            // MainMenuStrip ties the menu to the form for keyboard menu activation.
            this.MainMenuStrip = menu;
            this.ClientSize = new Size(1100, 600);
            this.Text = "HIPAA RealTime Server Admin";
            // F1 anywhere in the window opens the same help as the Help menu.
            this.HelpRequested += (s, e) => this.ShowHelp();
            this.Load += this.MainWindow_Load;
        }

        private void MainWindow_Load(object sender, EventArgs e) {
            // Built with this window's LogRTS, a ConfigSettingsProvider, and a ProgramFeatures
            // whose flags are all false.
            this.license = new ProgramLicense(15, "HIPAA RealTime Server", "", 1, 0, "",
                "{00000000-0000-0000-0000-000000000000}", "YOUR_PRODUCT_KEY", "YOUR_LICENSE_KEY",
                new ProgramFeatures(), this.log, new ConfigSettingsProvider());
            // BeginInvoke queues ShowLicenseState onto the UI thread, so the status label is
            // touched only from that thread, whichever thread raises the event.
            this.license.MainLicenseValidated += (s, a) => this.BeginInvoke((Action)this.ShowLicenseState);
            // The state is shown once now, and then again each time the event fires.
            this.ShowLicenseState();
            // The first search uses the default filters: empty text, no dates, skip 0 and take
            // 100.
            this.Search();
        }

        private Button NewButton(string text, EventHandler click) {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        private void ShowLicenseState() {
            // The license writes its state into the status label and uses the image list built in
            // the constructor.
            this.license.LicenseValidation(this.lblLicense, this.imgLicense);
        }

        private void ShowHelp() {
            HelpBase.ShowHelp(this, null);
        }

        /// <summary>Lists the transaction log with the filters set in the window.</summary>
        internal void Search() {
            // Setting DataSource replaces the grid's rows with the returned table. The PayloadID
            // column that ShowSelectedDetails reads must come from that table.
            this.gridTransLog.DataSource = this.logger.GetTransLogDataTable(this.txtPayloadId.Text, this.txtTradingPartner.Text,
                this.txtTransactionType.Text, this.txtErrorCode.Text, DateOf(this.dpStart), DateOf(this.dpEnd), (int)this.nudSkip.Value, (int)this.nudTake.Value);
        }

        /// <summary>Shows the database log details of the payload in the selected row.</summary>
        internal void ShowSelectedDetails() {
            // Does nothing when no row is current, for example after a search that returned
            // nothing.
            if (this.gridTransLog.CurrentRow != null) {
                // The cell is read by column name, so the table from GetTransLogDataTable must
                // have a PayloadID column.
                this.viewLog(this.gridTransLog.CurrentRow.Cells["PayloadID"].Value.ToString());
            }
        }

        /// <summary>Shows the database log details of a payload; the send log's "View log" buttons call it.</summary>
        public void viewLog(string payloadId) {
            // Opens a new HTML window on each call. No scripting object is passed here, so that
            // page cannot call back into this window.
            this.ShowHtml(this.DetailsHtml(payloadId));
        }

        /// <summary>The real-time log and the transaction log errors of one payload.</summary>
        internal string DetailsHtml(string payloadId) {
            // The real-time log HTML comes first and the transaction log errors follow, joined
            // into one document.
            return this.logger.SearchRealTimeLogHtml(payloadId) + this.logger.SearchTransLogErrorsHtml(payloadId);
        }

        private void ShowSendLog() {
            // The script defines viewLog in the page and forwards it to window.external. That
            // object is this form, passed as the scripting object, and [ComVisible(true)] lets the
            // page reach the public viewLog method.
            this.ShowHtml("<script>function viewLog(payloadId) { window.external.viewLog(payloadId); }</script>" +
                this.logger.SearchSendLogHtml(this.txtPayloadId.Text, this.txtTradingPartner.Text, this.txtTransactionType.Text,
                    DateOf(this.dpStart), DateOf(this.dpEnd)), this);
        }

        private static DateTime? DateOf(DateTimePicker picker) {
            // An unchecked picker means no bound. A checked one passes its full value, including
            // the time of day.
            return picker.Checked ? picker.Value : (DateTime?)null;
        }

        private void ShowHtml(string html, object scriptingObject = null) {
            // Any non-null scriptingObject is handed to FrmViewHTML; only ShowSendLog passes one.
            var frm = new FrmViewHTML(scriptingObject);
            frm.SetHtmlText(html);
            // Shown modeless with this window as owner, so several log windows can be open at
            // once.
            frm.Show(this);
        }
    }
}
