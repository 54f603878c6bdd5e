/*
 * Dialog for editing a SQL Server connection. Init splits an existing connection string into the
 * server, catalog, credential and integrated-security fields, and ConnectionString builds a new
 * OLE DB string from the edited fields. Without Init, the fields start empty and the TLS warning
 * stays hidden.
 */
using System.Drawing;
using System.Windows.Forms;
using RALRITIA.Setup.Helpers;
using RALRITIA.Setup.Installer.Web;

namespace RALRITIA.Setup
{
    /// <summary>
    /// Changes the database connection of an installed instance (the "Change" button on the repair page).
    /// </summary>
    public class ChangeDbDlg : Form
    {
        private ComboBox ddlServer;
        private TextBox tbxCatalog;
        private TextBox tbxUser;
        private TextBox tbxPassword;
        private CheckBox cbxWindowsAuth;
        private Label lblTls;

        public ChangeDbDlg()
        {
            InitializeComponent();
        }

        public void Init(string connectionString, string[] knownServers, bool oleDbTls12Supported)
        {
            string host, catalog, user, password;
            bool integratedSecurity;
            NBConnectionStringHelper.Split(connectionString, out host, out catalog, out user, out password, out integratedSecurity);
            ddlServer.Items.Clear();
            ddlServer.Items.AddRange(knownServers);
            ddlServer.Text = host;
            tbxCatalog.Text = catalog;
            tbxUser.Text = user;
            tbxPassword.Text = password;
            // When this actually changes the value, the CheckedChanged handler also enables or
            // disables the user and password boxes.
            cbxWindowsAuth.Checked = integratedSecurity;
            // The red warning shows only when the caller reports that the OLE DB driver lacks TLS
            // 1.2.
            lblTls.Visible = !oleDbTls12Supported;
        }

        public string ConnectionString
        {
            // No extra options are passed, so parts of the original string beyond the split fields
            // are not carried over.
            get { return DbHelper.BuildOleDbConnectionString(ddlServer.Text, tbxCatalog.Text, tbxUser.Text, tbxPassword.Text, cbxWindowsAuth.Checked, ""); }
        }

        private void InitializeComponent()
        {
            ddlServer = new ComboBox { Location = new Point(120, 12), Width = 260 };
            tbxCatalog = new TextBox { Location = new Point(120, 39), Width = 260 };
            cbxWindowsAuth = new CheckBox { Text = "Use Windows authentication", Location = new Point(120, 65), Width = 260 };
            tbxUser = new TextBox { Location = new Point(120, 91), Width = 260 };
            tbxPassword = new TextBox { Location = new Point(120, 118), Width = 260, UseSystemPasswordChar = true };
            lblTls = new Label { Text = "The installed OLE DB driver does not support TLS 1.2.", Location = new Point(12, 148), Width = 368, ForeColor = Color.Red, Visible = false };
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(224, 176), Width = 75 };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(305, 176), Width = 75 };

            cbxWindowsAuth.CheckedChanged += (s, e) => tbxUser.Enabled = tbxPassword.Enabled = !cbxWindowsAuth.Checked;

            SuspendLayout();
            Controls.Add(new Label { Text = "Server:", Location = new Point(12, 15), Width = 105 });
            Controls.Add(ddlServer);
            Controls.Add(new Label { Text = "Database:", Location = new Point(12, 42), Width = 105 });
            Controls.Add(tbxCatalog);
            Controls.Add(cbxWindowsAuth);
            Controls.Add(new Label { Text = "User name:", Location = new Point(12, 94), Width = 105 });
            Controls.Add(tbxUser);
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 121), Width = 105 });
            Controls.Add(tbxPassword);
            Controls.Add(lblTls);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Text = "Change database connection";
            ClientSize = new Size(392, 211);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
