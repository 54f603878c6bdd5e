/*
 * Drives the real SetupForm through its pages to the repair list of a registry-seeded application,
 * then clicks the Change cell of one instance's row. A timer fills in and confirms the ChangeDbDlg
 * that the click opens. The test checks that only that instance's stored connection string
 * changes, and removes the seeded keys afterwards.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using RALRITIA.Setup;
using RALRITIA.Setup.Helpers;
using RALRITIA.Setup.Installer.Web;
using Xunit;
using static Setup.Tests.FormReflection;

namespace Setup.Tests
{
	/// <summary>
	/// The repair list's "Change" column and its dialog (needs an X display: xvfb-run).
	/// </summary>
	[Collection("Backend")]
	public class DialogTests : IClassFixture<WindowTests.Backend>
	{
		const string PortalKey = @"Software\" + WindowTests.Backend.Group + @"\Artisan Portal\";

		/// <summary>
		/// Only requests the shared Backend fixture, so its back-end is running for this class.
		/// </summary>
		public DialogTests(WindowTests.Backend backend)
		{
		}

		/// <summary>
		/// Site0 is the text the repair list shows for the row. The connection is encrypted with
		/// the instance name under its Web key.
		/// </summary>
		static void SeedInstance(string instance, string site, string connectionString)
		{
			using (var key = Registry.LocalMachine.CreateSubKey(PortalKey + instance))
			{
				key.SetValue("InstallPath", @"C:\Sites\Portal");
				key.SetValue("Version", "1.0.0.0");
				key.SetValue("VersionID", 1);
				key.SetValue("Site0", site);
			}
			Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + PortalKey + instance + @"\Web", "ConnectionString", NBConnectionStringHelper.Encrypt(connectionString, instance));
		}

		static string StoredConnectionString(string instance) =>
			NBConnectionStringHelper.DecryptAndRebuild((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + PortalKey + instance + @"\Web", "ConnectionString", null), instance);

		[Fact]
		public void RepairPage_ChangeCellOfARow_ChangesThatInstancesDatabaseThroughChangeDbDlg()
		{
			// Random instance names keep these keys apart from any others under the group.
			string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
			string firstDb = DbHelper.BuildOleDbConnectionString(@"db1\SQL", "PortalA", "portal", "secret", false, "");
			// The password contains ';' and '=' so the test can check it survives showing in the
			// dialog and being rebuilt.
			string secondDb = DbHelper.BuildOleDbConnectionString(@"db2\SQL", "PortalB", "portal", "p;w=1", false, "");
			SeedInstance(first, "Default Web Site/a", firstDb);
			SeedInstance(second, "Default Web Site/b", secondDb);
			var form = new SetupForm();
			try
			{
				// Shown so the list has real layout and the cell bounds can be hit.
				form.Show();
				var tree = Field<TreeView>(form, "tvApplication");
				tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).Single(n => n.Text == "Artisan Portal");
				Field<Button>(form, "btnNext").PerformClick();
				Field<CheckBox>(form, "cbxReadEULA").Checked = true;
				Field<Button>(form, "btnNext").PerformClick();
				Field<Button>(form, "btnRepair").PerformClick();
				// Handles pending messages so the repair list is filled before it is read.
				Application.DoEvents();
				var list = Field<ListView>(form, "lvRepairInstances");
				var row = list.Items.Cast<ListViewItem>().Single(i => i.Text == "Default Web Site/b");
				var cell = row.SubItems[1].Bounds;
				Assert.Equal("Change", row.SubItems[1].Text);

				ChangeDbDlg dialog = null;
				string[] shown = null;
				// The dialog is modal and blocks the click call, so only a timer ticking inside
				// its message loop can fill it in and close it.
				using (var timer = new Timer { Interval = 100 })
				{
					timer.Tick += (s, e) =>
					{
						dialog = Application.OpenForms.OfType<ChangeDbDlg>().FirstOrDefault(f => f.Visible);
						if (dialog == null)
							return;
						timer.Stop();
						var boxes = dialog.Controls.OfType<TextBox>().ToList();
						shown = boxes.Select(b => b.Text).ToArray();
						// The first text box holds the catalog and is changed to PortalC. Setting
						// DialogResult closes the dialog.
						boxes[0].Text = "PortalC";
						dialog.DialogResult = DialogResult.OK;
					};
					timer.Start();
					// OnMouseClick is invoked directly at the centre of the Change cell, as a left
					// click there would be.
					typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0) });
				}

				Assert.NotNull(dialog);
				// The dialog must show the row's own catalog, user and password, in that order.
				Assert.Equal(new[] { "PortalB", "portal", "p;w=1" }, shown);
				Assert.Equal(DbHelper.BuildOleDbConnectionString(@"db2\SQL", "PortalC", "portal", "p;w=1", false, ""), StoredConnectionString(second));
				// The other instance's connection must stay as it was.
				Assert.Equal(firstDb, StoredConnectionString(first));
			}
			finally
			{
				form.Dispose();
				Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + WindowTests.Backend.Group, false);
			}
		}
	}
}
