/*
 * Modal dialog, built in code, with three checkboxes exposed as read-only flags; skipping write
 * access starts checked and the other two start unchecked. OK and Cancel close the dialog through
 * their DialogResult values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RALRITIA.Setup
{
    /// <summary>
    /// Advanced settings (Ctrl+Shift+A on the first page).
    /// </summary>
    public class AdvSettings : Form
    {
        private CheckBox cbxSkipWriteAccess;
        private CheckBox cbxVerboseDbScripts;
        private CheckBox cbxEnableSSPI;

        public AdvSettings()
        {
            InitializeComponent();
        }

        public bool SkipWriteAccess
        {
            get { return cbxSkipWriteAccess.Checked; }
        }

        public bool VerboseDbScripts
        {
            get { return cbxVerboseDbScripts.Checked; }
        }

        public bool EnableSSPI
        {
            get { return cbxEnableSSPI.Checked; }
        }

        private void InitializeComponent()
        {
            cbxSkipWriteAccess = new CheckBox { Text = "Skip granting write access on update", Checked = true, Location = new Point(12, 12), Width = 300 };
            cbxVerboseDbScripts = new CheckBox { Text = "Verbose database scripts", Location = new Point(12, 40), Width = 300 };
            cbxEnableSSPI = new CheckBox { Text = "Enable Windows authentication for databases", Location = new Point(12, 68), Width = 300 };
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 106), Width = 75 };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 106), Width = 75 };

            SuspendLayout();
            Controls.AddRange(new Control[] { cbxSkipWriteAccess, cbxVerboseDbScripts, cbxEnableSSPI, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Text = "Advanced settings";
            ClientSize = new Size(324, 141);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
