/*
 * Drives the SetupForm wizard through its private controls, which are read by name through
 * reflection, and checks which page, list and dialog each action leads to. One Backend fixture
 * serves the whole class. It runs the server on a renamed copy of the sample data and points the
 * ApiUrl registry value at it. Each test builds and shows a fresh form, may seed one HKLM
 * installation under its own GUID, and deletes that key in Dispose. Modal dialogs are answered
 * from a WinForms timer on the same thread, because ShowDialog blocks the test until the dialog
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using RALRITIA.Setup;
using RALRITIA.Setup.Domain;
using Xunit;

namespace Setup.Tests
{
	/// <summary>
	/// The wizard window through SetupForm as Program builds it (needs an X display: xvfb-run).
	/// The back-end stand-in answers from a copy of its sample data whose group is renamed, so the
	/// installations these tests seed in HKLM are their own.
	/// </summary>
	[Collection("Backend")]
	public class WindowTests : IClassFixture<WindowTests.Backend>, IDisposable
	{
		/// <summary>The back-end stand-in on a copy of its data, named by the ApiUrl registry value for the duration</summary>
		public class Backend : BackendTests.StandIn
		{
			/// <summary>
			/// Written into the copied groups.json and used as the HKLM root Software\Group for
			/// seeded installations; Dispose removes that whole tree.
			/// </summary>
			public const string Group = "WindowTestsGroup";
			/// <summary>
			/// Undo actions collected by TestRegistry.SetRegistry, run in Dispose before the server
			/// is stopped.
			/// </summary>
			readonly List<Action> restore = new List<Action>();

			/// <summary>
			/// CopyOfData runs before the base constructor gets the path, so the server reads the
			/// renamed copy; ApiUrl can only be set afterwards, once base has produced Url.
			/// </summary>
			public Backend() : base(CopyOfData())
			{
				TestRegistry.SetRegistry(restore, @"Software\Artisan\Installer\", "ApiUrl", Url);	// as SetupForm.GetApiUrl opens it
			}

			/// <summary>The sample data with its group renamed</summary>
			static string CopyOfData()
			{
				// A new GUID in "N" format (32 hex digits, no dashes) gives each fixture its own
				// temp folder.
				string data = Path.Combine(Path.GetTempPath(), "window-" + Guid.NewGuid().ToString("N"));
				string source = Path.Combine(Stubs, "InstallerApi", "data");
				foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
				{
					// Keeps the path relative to source: for source ".../data" and file
					// ".../data/apps/a.json" the copy is data + "/apps/a.json", the separator
					// coming from the substring.
					string copy = data + file.Substring(source.Length);
					Directory.CreateDirectory(Path.GetDirectoryName(copy));
					File.Copy(file, copy);
				}
				string groups = Path.Combine(data, "groups.json");
				// Plain text replacement, so only that exact spacing of the Name entry is renamed.
				File.WriteAllText(groups, File.ReadAllText(groups).Replace("\"Name\": \"Artisan\"", "\"Name\": \"" + Group + "\""));
				return data;
			}

			public override void Dispose()
			{
				// Restores ApiUrl, stops the server, deletes the copied data, then every key
				// seeded under the group; false keeps the delete quiet when the tree is absent.
				restore.ForEach(r => r());
				base.Dispose();
				Directory.Delete(Data, true);
				Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + Group, false);
			}
		}

		/// <summary>
		/// Each test adds one subkey below this, named by its instance GUID.
		/// </summary>
		const string PortalKey = @"Software\" + Backend.Group + @"\Artisan Portal\";
		readonly SetupForm form;
		/// <summary>
		/// New for each test, since xUnit constructs the class once per test.
		/// </summary>
		readonly string instance = Guid.NewGuid().ToString();

		/// <summary>
		/// Taking the fixture makes xUnit create it, and so set ApiUrl, before SetupForm is built.
		/// </summary>
		public WindowTests(Backend backend)
		{
			form = new SetupForm();
			form.Show();
			// Handles the window messages queued by showing the form before any test reads its
			// controls.
			Application.DoEvents();
		}

		public void Dispose()
		{
			form.Dispose();
			Registry.LocalMachine.DeleteSubKeyTree(PortalKey + instance, false);	// only this test's key: Mono keeps the opened ones
		}

		/// <summary>
		/// Members are found by name at run time, so renaming a SetupForm field breaks these tests
		/// only when they run.
		/// </summary>
		T Get<T>(string field) => FormReflection.Field<T>(form, field);

		/// <summary>
		/// Tests compare this tab index with numbers such as 1 for the mode page and 15 for the
		/// licence page.
		/// </summary>
		int Page => Get<TabControl>("tabWizard").SelectedIndex;

		void Click(string button)
		{
			Get<Button>(button).PerformClick();
			// Lets messages posted by the click run before the caller asserts.
			Application.DoEvents();
		}

		void SelectApplication(string name)
		{
			var tree = Get<TreeView>("tvApplication");
			// Searches only the second tree level, applications under group nodes; Single throws
			// if the name is missing or repeated.
			tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).Single(n => n.Text == name);
		}

		/// <summary>Selects the application and goes through the licence page to the mode page</summary>
		void GoToModePage(string application)
		{
			SelectApplication(application);
			Click("btnNext");
			// Next stays disabled until this box is ticked, so without it the second click would
			// not advance.
			Get<CheckBox>("cbxReadEULA").Checked = true;
			Click("btnNext");
			Assert.Equal(1, Page);
		}

		/// <summary>Runs <paramref name="open"/>, and <paramref name="answer"/> on the modal window it shows (from a timer of this thread)</summary>
		Form WithDialog(Action open, Action<Form> answer)
		{
			// Stays null if no other visible form appears, which then fails the NotNull check.
			Form dialog = null;
			// A WinForms timer ticks on this UI thread, so it still fires every 100 ms while
			// open() sits in ShowDialog's modal loop.
			using (var timer = new Timer { Interval = 100 })
			{
				timer.Tick += (s, e) =>
				{
					// Any visible open form other than the wizard is taken as the dialog.
					dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
					if (dialog == null)
						return;
					// Stopped before answering so a later tick cannot answer again while the
					// dialog closes.
					timer.Stop();
					answer(dialog);
				};
				timer.Start();
				// Returns once answer sets DialogResult and the dialog closes; if open shows
				// nothing it returns at once with dialog null.
				open();
			}
			Assert.NotNull(dialog);
			return dialog;
		}

		void SeedPortalInstallation()
		{
			// ModeButtons seeds this so the lists of every mode have an installation of Artisan
			// Portal to show.
			using (var key = Registry.LocalMachine.CreateSubKey(PortalKey + instance))
			{
				key.SetValue("InstallPath", @"C:\Sites\Portal");
				key.SetValue("Version", "1.0.0.0");
				key.SetValue("VersionID", 1);
				key.SetValue("Site0", "Default Web Site/portal");
			}
		}

		[Fact]
		public void StartPage_ListsApplications_AndSelectionShowsTheirDetails()
		{
			// Single fails unless the tree has exactly one group node.
			var group = Get<TreeView>("tvApplication").Nodes.Cast<TreeNode>().Single();
			Assert.Equal("Artisan Web Suite", group.Text);
			Assert.Equal(new[] { "Artisan Portal", "Artisan" }, group.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.False(Get<Button>("btnNext").Enabled);

			SelectApplication("Artisan");

			Assert.Equal("Artisan", Get<Label>("lblAppTitle").Text);
			Assert.StartsWith("Version: 4.0.0.0 (", Get<Label>("lblAppVersion").Text);
			string info = Get<RichTextBox>("lblAppInfo").Text;
			Assert.StartsWith("Artisan 4.0: the successor of Artisan Portal", info);
			Assert.Contains("System Requirements", info);
			Assert.True(Get<Button>("btnNext").Enabled);

			// no api url set: the default back-end, out of reach here, is named in the message
			var restore = new List<Action>();
			// Empty for the second form only; the finally block restores it so later tests see the
			// fixture's Url.
			TestRegistry.SetRegistry(restore, @"Software\Artisan\Installer\", "ApiUrl", "");
			try
			{
				// The error box appears during construction, so the form is disposed without ever
				// being shown.
				var box = WithDialog(() => new SetupForm().Dispose(), d => d.DialogResult = DialogResult.OK);
				Assert.Equal("Error connecting to back-end", box.Text);
			}
			finally
			{
				restore.ForEach(r => r());
			}
		}

		[Fact]
		public void LicencePage_NextOnlyOnceTheBoxIsTicked()
		{
			SelectApplication("Artisan");
			Click("btnNext");

			// The licence page is tab 15 even though it comes second; Back from the mode page
			// returns to it.
			Assert.Equal(15, Page);
			Assert.Contains("PLACEHOLDER", Get<TextBox>("tbxEULA").Text);
			var next = Get<Button>("btnNext");
			Assert.False(next.Enabled);
			Get<CheckBox>("cbxReadEULA").Checked = true;
			Assert.True(next.Enabled);
			Get<CheckBox>("cbxReadEULA").Checked = false;
			Assert.False(next.Enabled);
		}

		[Theory]
		[InlineData("btnInstall", SetupMode.Install, 2, "lvInstallParts")]
		[InlineData("btnUpdate", SetupMode.Update, 10, "lbxUSites")]
		[InlineData("btnRepair", SetupMode.Repair, 12, "lvRepairInstances")]
		[InlineData("btnRemove", SetupMode.Remove, 13, "lvRemoveInstances")]
		public void ModeButtons_SetTheModeAndGoOnToItsPage(string button, SetupMode mode, int page, string list)
		{
			SeedPortalInstallation();
			GoToModePage("Artisan Portal");

			Click(button);

			Assert.Equal(mode, Get<SetupMode>("Mode"));
			Assert.Equal(page, Page);
			Assert.NotEmpty(Get<ListView>(list).Items);
		}

		[Fact]
		public void BrowseBackAndCancel()
		{
			GoToModePage("Artisan");
			Click("btnInstall");
			Assert.Equal(2, Page);
			var dataPath = Get<ComboBox>("ddlInstallDataPath");
			// The browse button opens the folder dialog at the combo's text and writes the chosen
			// path back.
			dataPath.Text = "/srv/data";
			var browser = Get<FolderBrowserDialog>("folderBrowserDialog1");
			string shown = null;
			WithDialog(() => Click("btnBrowseData"), d =>
			{
				shown = browser.SelectedPath;
				browser.SelectedPath = "/srv/other";
				d.DialogResult = DialogResult.OK;
			});
			Assert.Equal("/srv/data", shown);
			Assert.Equal("/srv/other", dataPath.Text);

			// Back goes install, mode (1), licence (15), start (0), and is disabled on the first
			// page.
			foreach (int page in new[] { 1, 15, 0 })
			{
				Click("btnBack");
				Assert.Equal(page, Page);
			}
			Assert.False(Get<Button>("btnBack").Enabled);

			// Answering No to the Exit box keeps the wizard open.
			var box = WithDialog(() => Click("btnCancel"), d => d.DialogResult = DialogResult.No);
			Assert.Equal("Exit", box.Text);
			Assert.True(form.Visible);
		}

		[Fact]
		public void UpdateCodes_OnTheFirstPage()
		{
			var code = Get<TextBox>("tbxBetaCode");
			code.Text = "INTERNAL";
			// The first code shows no dialog and adds an application to the first group; the
			// second shows a box, marks the beta label and disables Install.
			Click("btnRedeemBeta");
			Assert.Contains("Artisan Diagnostics", Get<TreeView>("tvApplication").Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

			code.Text = "BETA2026";
			var box = WithDialog(() => Click("btnRedeemBeta"), d => d.DialogResult = DialogResult.OK);
			Assert.Equal("Redeemed Update Code", box.Text);
			Assert.True(Get<Label>("lblInBeta").Visible);
			Assert.False(Get<Button>("btnInstall").Enabled);
		}

		[Fact]
		public void CtrlShiftAAndV_OpenTheirDialogsOnTheFirstPage()
		{
			Assert.True(form.KeyPreview);
			// OnKeyDown is protected, so it is called through reflection, with KeyPreview letting
			// the form handle the keys.
			var onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);

			var adv = WithDialog(() => onKeyDown.Invoke(form, new object[] { new KeyEventArgs(Keys.Control | Keys.Shift | Keys.A) }), d =>
			{
				d.Controls.OfType<CheckBox>().Single(b => b.Text == "Verbose database scripts").Checked = true;
				d.DialogResult = DialogResult.OK;
			});
			Assert.IsType<AdvSettings>(adv);
			Assert.True(Get<bool>("verboseDbScripts"));
			Assert.True(Get<bool>("skipUpdateWriteAccess"));	// its box opens ticked, as the form starts

			SelectApplication("Artisan Portal");
			var versions = WithDialog(() => onKeyDown.Invoke(form, new object[] { new KeyEventArgs(Keys.Control | Keys.Shift | Keys.V) }), d =>
			{
				d.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "1.0.0.0").Selected = true;
				d.DialogResult = DialogResult.OK;
			});
			Assert.IsType<VersionSelectDlg>(versions);
			Assert.Equal("Version: 1.0.0.0 (User selected)", Get<Label>("lblAppVersion").Text);
			Assert.Equal(Color.Red, Get<Label>("lblAppVersion").ForeColor);
			Assert.Equal(1, form.SelectedApplication.LatestVersion.ID);
		}
	}
}
