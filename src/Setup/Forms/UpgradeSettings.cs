/*
 * Upgrade dialog that shows the recorded install path, version and instances, with an editable
 * target path prefilled from the current path. The chosen path reaches the caller's combo box only
 * when Flush is called.
 */
using System.Drawing;
using System.Windows.Forms;
using RALRITIA.Setup.Domain;

namespace RALRITIA.Setup.Forms
{
    /// <summary>
    /// Shows the installation being upgraded and lets the user choose where the upgraded installation goes.
    /// </summary>
    public class UpgradeSettings : Form
    {
        private readonly ComboBox installPathCombo;
        private TextBox tbxInstallPath;

        public UpgradeSettings(UpdateInfo info, ComboBox installPathCombo)
        {
            this.installPathCombo = installPathCombo;
            InitializeComponent(info);
        }

        /// <summary>
        /// Hands the chosen install path to the install-path box.
        /// </summary>
        public void Flush()
        {
            // Copies the text whatever the dialog result was; the caller decides whether to flush.
            installPathCombo.Text = tbxInstallPath.Text;
        }

        private void InitializeComponent(UpdateInfo info)
        {
            ListBox lbxInstances = new ListBox { Location = new Point(120, 58), Size = new Size(350, 82) };
            lbxInstances.Items.AddRange(info.Instances.ToArray());
            tbxInstallPath = new TextBox { Text = info.InstallPath, Location = new Point(120, 152), Width = 269 };
            Button btnBrowse = new Button { Text = "Browse...", Location = new Point(395, 150), Width = 75 };
            Button btnOK = new Button { Text = "Upgrade", DialogResult = DialogResult.OK, Location = new Point(314, 190), Width = 75 };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(395, 190), Width = 75 };

            btnBrowse.Click += (s, e) =>
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog { SelectedPath = tbxInstallPath.Text })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        tbxInstallPath.Text = dlg.SelectedPath;
            };

            SuspendLayout();
            Controls.Add(new Label { Text = "Installed in:", Location = new Point(12, 12), Width = 105 });
            Controls.Add(new Label { Text = info.InstallPath, Location = new Point(120, 12), Width = 350 });
            Controls.Add(new Label { Text = "Version:", Location = new Point(12, 35), Width = 105 });
            Controls.Add(new Label { Text = info.Version, Location = new Point(120, 35), Width = 350 });
            Controls.Add(new Label { Text = "Instances:", Location = new Point(12, 58), Width = 105 });
            Controls.Add(lbxInstances);
            Controls.Add(new Label { Text = "Install to:", Location = new Point(12, 155), Width = 105 });
            Controls.Add(tbxInstallPath);
            Controls.Add(btnBrowse);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Text = "Upgrade";
            ClientSize = new Size(482, 225);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
