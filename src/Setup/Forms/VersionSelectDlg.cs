/*
 * Dialog listing an application's versions, fetched from the installer API in the constructor;
 * each row is tagged with its version object. OK stays disabled until a row is selected, and both
 * results read that row.
 */
using System.Drawing;
using System.Windows.Forms;
using RALRITIA.InstallerApi;
using RALRITIA.InstallerApi.Domain;

namespace RALRITIA.Setup
{
    /// <summary>
    /// Lets the user pick one of an application's versions (Ctrl+Shift+V on the first page).
    /// </summary>
    public class VersionSelectDlg : Form
    {
        private ListView lvVersions;
        private Button btnOK;

        public VersionSelectDlg(InstallerApiClient client, int applicationId)
        {
            InitializeComponent();
            // The API call runs inside the constructor, so if it throws, the dialog is not
            // created.
            foreach (InstallerApplicationVersion version in client.GetVersions(applicationId))
                lvVersions.Items.Add(new ListViewItem(new string[] { version.Version, version.Date.ToShortDateString() }) { Tag = version });
        }

        public string ResultingVersionString
        {
            get { return SelectedVersion.Version; }
        }

        public int ResultingVersionID
        {
            get { return SelectedVersion.ID; }
        }

        private InstallerApplicationVersion SelectedVersion
        {
            // Reads the first selected row; with nothing selected this throws, so read the results
            // only after OK.
            get { return (InstallerApplicationVersion)lvVersions.SelectedItems[0].Tag; }
        }

        private void InitializeComponent()
        {
            lvVersions = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, Location = new Point(12, 12), Size = new Size(300, 200) };
            lvVersions.Columns.Add("Version", 150);
            lvVersions.Columns.Add("Date", 120);
            btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 222), Width = 75, Enabled = false };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 222), Width = 75 };

            lvVersions.SelectedIndexChanged += (s, e) => btnOK.Enabled = lvVersions.SelectedItems.Count > 0;

            SuspendLayout();
            Controls.AddRange(new Control[] { lvVersions, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(324, 257);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
