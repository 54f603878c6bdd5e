/*
 * WinForms control, built in code, that collects SQL Server connection details and turns whatever
 * is currently typed into an OLE DB connection string. On load it fills the server list with the
 * locally recorded instances. The test button tries to list catalogs with the current string. On
 * failure it shows the error in a message box; on success it marks the label and raises
 * ConnectionValidated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RALRITIA.Common.Infrastructure;
using RALRITIA.Setup.Helpers;

namespace RALRITIA.Setup.Components
{
    /// <summary>
    /// Connection to an existing database: server, catalog and credentials, with a connection test.
    /// </summary>
    public class ExistingDbControl : UserControl
    {
        private ComboBox ddlServer;
        private TextBox tbxCatalog;
        private TextBox tbxUser;
        private TextBox tbxPassword;
        private CheckBox cbxWindowsAuth;
        private Button btnTest;
        private Label lblStatus;

        /// <summary>
        /// Raised when the connection test succeeds.
        /// </summary>
        public event EventHandler ConnectionValidated;

        public ExistingDbControl()
        {
            InitializeComponent();
        }

        public string ConnectionString
        {
            // Rebuilt on every read from the current fields, so edits made after a successful test
            // are included.
            get { return DbHelper.BuildOleDbConnectionString(ddlServer.Text, tbxCatalog.Text, tbxUser.Text, tbxPassword.Text, cbxWindowsAuth.Checked, ""); }
        }

        public bool ShowWindowsAuthToggle
        {
            set
            {
                cbxWindowsAuth.Visible = value;
                // Hiding the toggle also unchecks it, so a hidden checkbox does not leave
                // integrated security on.
                if (!value)
                    cbxWindowsAuth.Checked = false;
            }
        }

        private void InitializeComponent()
        {
            ddlServer = new ComboBox { Location = new Point(120, 3), Width = 260 };
            tbxCatalog = new TextBox { Location = new Point(120, 30), Width = 260 };
            cbxWindowsAuth = new CheckBox { Text = "Use Windows authentication", Location = new Point(120, 56), Width = 260, Visible = false };
            tbxUser = new TextBox { Location = new Point(120, 82), Width = 260 };
            tbxPassword = new TextBox { Location = new Point(120, 109), Width = 260, UseSystemPasswordChar = true };
            btnTest = new Button { Text = "Test connection", Location = new Point(120, 138), Width = 130, Height = 25 };
            lblStatus = new Label { Location = new Point(256, 143), Width = 150 };

            cbxWindowsAuth.CheckedChanged += (s, e) => tbxUser.Enabled = tbxPassword.Enabled = !cbxWindowsAuth.Checked;
            btnTest.Click += btnTest_Click;

            SuspendLayout();
            Controls.Add(new Label { Text = "Server:", Location = new Point(0, 6), Width = 115 });
            Controls.Add(ddlServer);
            Controls.Add(new Label { Text = "Database:", Location = new Point(0, 33), Width = 115 });
            Controls.Add(tbxCatalog);
            Controls.Add(cbxWindowsAuth);
            Controls.Add(new Label { Text = "User name:", Location = new Point(0, 85), Width = 115 });
            Controls.Add(tbxUser);
            Controls.Add(new Label { Text = "Password:", Location = new Point(0, 112), Width = 115 });
            Controls.Add(tbxPassword);
            Controls.Add(btnTest);
            Controls.Add(lblStatus);
            Size = new Size(410, 170);
            ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ddlServer.Items.AddRange(DbHelper.GetKnownServers());
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // Cleared first so a failed test does not leave an earlier success message showing.
            lblStatus.Text = "";
            try
            {
                // The catalog list is thrown away; the call only shows that the connection opens.
                new NBDatabaseManager().GetCatalogs(ConnectionString, out _);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error connecting to database:\n\n{0}", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            lblStatus.Text = "Connection succeeded.";
            ConnectionValidated?.Invoke(this, EventArgs.Empty);
        }
    }
}
