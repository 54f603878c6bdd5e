/*
 * Event handlers and helpers for the setup wizard form. They run install, update and remove work
 * on background workers, read installed instances from HKLM registry keys, compare version
 * strings, load an offline package, and create a new SQL Server database and login. GetUpdateInfo
 * groups the registry instances of an application by install path and follows CanUpgradeAppID into
 * related applications. The update, repair and remove dropdown handlers then display the
 * UpdateInfo entries it returns. The handlers share form fields such as manifest, offlinePackage,
 * selectedApplication and m_applicationGroups, and they set btnNext.Enabled to decide when the
 * wizard may advance.
 */
#region Imports
using RALRITIA.Common.Domain.IIS;
using RALRITIA.Setup.Domain;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Helpers;
using RALRITIA.Setup.Installer;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Installer.Web;

using Microsoft.Win32;

using Newtonsoft.Json;

using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

#endregion

namespace RALRITIA.Setup
{
	public partial class SetupForm : Form
	{
		#region Event Handlers
		/// <summary>
		/// All UI values are read inside a ThreadUpdate delegate and copied into one
		/// InstallationInformation. RunInstallProcess then works only from that object and
		/// currentPart. Any exception from the install or from the follow-up step is shown in full
		/// in a message box, and btnNext is left as it was.
		/// </summary>
		private void installWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			InstallationInformation installation = null;
			ThreadUpdate(delegate ()
			{
				installation = new InstallationInformation(selectedGroup, selectedApplication, instanceGuid, ddlInstallPath.Text, ddlInstallDataPath.Text);
				// Part-specific property values come from currentPart and installProperties and
				// are loaded onto the installation object.
				installation.LoadPropertiesFromUI(currentPart, installProperties);

				if (currentPart.HasDb) {
					installation.ConnectionString = GetConnectionString();
				}
				if (currentPart.IsWebApplication) {
					installation.IISInformation = new InstallationIISInformation(ddlSite.SelectedItem as IISSite, tbxVirtualDirectory.Text, ddlAppPools.SelectedItem as IISApplicationPool);
					// Records which site index was used for this web part.
					lastSelectedSiteIndex = ddlSite.SelectedIndex;
				}

				return 0;
			});
			try
			{
				RunInstallProcess(installation, currentPart);

				ThreadUpdate(delegate ()
				{
					btnNext.Enabled = true;
					// Parts are consumed front first: the next part's properties are added to the
					// wizard path and then removed from the queue. Once the queue is empty, index
					// 8 is appended to tabOrder.
					if (partQueue.Count > 0) {
						AddPartPropertiesToPath(partQueue[0]);
						partQueue.RemoveAt(0);
					} else {
						tabOrder.Add(8);
					}
					return 0;
				});
			}
			catch (Exception ex) {
				MessageBox.Show(ex.ToString(), "Install Error");
			}
		}
		#endregion
		/// <summary>
		/// Removes the read only flag from a given file.
		/// </summary>
		/// <param name="fileName"></param>
		private static void ClearReadOnlyFlag(string fileName)
		{
			try
			{
				if (File.Exists(fileName)) {
					FileAttributes atts = File.GetAttributes(fileName);
					// XOR clears the bit only because the check has just confirmed it is set;
					// applied to an unset bit, XOR would set it.
					if ((atts & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) File.SetAttributes(fileName, atts ^ FileAttributes.ReadOnly);
				}
			}
			catch
			{
				//If this fails, it will just fail at a later step. Just continue
			}
		}

		/// <summary>
		/// Gets update information for all instances already installed for this application.
		/// </summary>
		/// <param name="forApplication"></param>
		/// <returns></returns>
		private UpdateInfoList GetUpdateInfo(InstallerApplication forApplication, bool lookForStray = false)
		{
			//Create list to store update information
			UpdateInfoList l = new UpdateInfoList();

			//Open key for application
			string regKeyName = string.Format("Software\\{0}\\{1}\\", selectedGroup.Name, forApplication.Name);
			// The key is opened writable because the repair-path correction and the stray cleanup
			// both write to it. It is created when missing, so the enumeration below always has a
			// key to read.
			RegistryKey appKey = Registry.LocalMachine.OpenSubKey(regKeyName, true);
			if (appKey == null) appKey = Registry.LocalMachine.CreateSubKey(regKeyName);

			//Create arrays to track iterations
			Dictionary<string, UpdateInfo> knownItems = new Dictionary<string, UpdateInfo>(StringComparer.InvariantCultureIgnoreCase);
			List<string> strayItems = new List<string>();
			// When this call reads another application's key (through the CanUpgradeAppID
			// recursion), every entry it produces is flagged as an upgrade.
			bool isUpgradeKey = selectedApplication.ID != forApplication.ID;	//Do we use the primary update app key or the secondary upgrade key
			foreach (string iName in appKey.GetSubKeyNames())
			{
				try
				{
					Guid validation;
					// Subkeys whose names do not parse as a Guid are skipped entirely.
					if (!Guid.TryParse(iName, out validation))
					{
						continue;
					}

					RegistryKey iKey = appKey.OpenSubKey(iName, true);
					string path = iKey.GetValue("InstallPath") as string;
					// An instance with an empty InstallPath counts as removed. Trim strips leading
					// and trailing backslashes, so "C:\App\" becomes "C:\App".
					if (!string.IsNullOrEmpty(path))
					{
						//Remove extranious forward slashes from the path
						path = path.Trim('\\');

						//Check to see if we are a repair installation
						if (forApplication.ID == 1 && path.ToLower().EndsWith("\\utils"))
						{
							path = path.Substring(0, path.LastIndexOf("\\"));
							iKey.SetValue("InstallPath", path);
						}

						//Get instance info
						string version = iKey.GetValue("Version") as string;
						// The cast needs VersionID stored as a DWORD. A missing value gives 0; a
						// value of another type throws, and the catch below then skips this
						// instance.
						int versionId = (int)iKey.GetValue("VersionID", 0);

						//Special case: Help doesnt have to be closed to update... so we need to never create duplicates for itself on the same primary version #.
						UpdateInfo info;
						// knownItems is keyed by install path, ignoring case. Instances sharing
						// one folder therefore merge into a single UpdateInfo, and only the first
						// of them creates it.
						if (!knownItems.TryGetValue(path, out info))
						{
							string instanceDataPath = iKey.GetValue("InstallDataPath") as string;
							if (string.IsNullOrWhiteSpace(instanceDataPath))
							{
								// When the instance has no data path of its own, the
								// application-level InstallDataPath is used.
								instanceDataPath = appKey.GetValue("InstallDataPath") as string;
							}
							info = new UpdateInfo
							{
								InstallPath = path,
								InstallDataPath = instanceDataPath,

								Version = version,
								VersionID = versionId,
								IsUpgrade = isUpgradeKey,
								AppID = forApplication.ID
							};
							knownItems.Add(path, info);
							l.Add(info);
						}
						//Help is an exception to the way other apps handle upgrades. If we are already added... we should make sure we have the new version
						else if (info.Version.EndsWith(".0") && !(iKey.GetValue("Version") as string).EndsWith(".0"))
						{
							info.Version = version;
							info.VersionID = versionId;
						}

						if (versionId < info.VersionID || IsVersionNewer(version, info.Version))
						{
							info.Version = version;
							info.VersionID = versionId;
						}
						// Sites, Instances and Versions each get exactly one item per instance, so
						// index i refers to the same instance in all three lists. The update,
						// repair and remove handlers rely on that.
						info.VersionIDs.Add(versionId);
						int i = 0;
						string site = "";
						// Reads Site0, Site1 and so on until a value is missing or empty, reusing
						// the path variable. Site0="A" and Site1="B" yield "A;B"; when no site
						// values exist the entry gets "[Unknown]".
						while (!string.IsNullOrEmpty(path = iKey.GetValue("Site" + i++) as string))
						{
							site += ";" + path;
						}
						site = site.Trim(';');
						if (!string.IsNullOrEmpty(site)) info.Sites.Add(site);
						else info.Sites.Add("[Unknown]");
						info.Instances.Add(iName);
						info.Versions.Add(version);
					}
					//Track removed instances to potentially cleanup for disk space
					else if (Regex.IsMatch(iName, @"^\{?[a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}\}?$"))
					{
						// All names here already parsed as a Guid. The pattern additionally
						// requires the hyphenated form, so a 32-digit name without hyphens is not
						// counted as a stray.
						strayItems.Add(iName);
					}

					iKey.Close();
				}
				catch { }
			}
			//Only want to try to delete strays here
			if (lookForStray && strayItems.Count > 0)
			{
				// Strays are only offered for deletion when lookForStray is set and the user
				// confirms. Each failed delete is ignored, and the loop moves on to the next one.
				if (MessageBox.Show(string.Format("Found {0} stray installation(s).\n\nPerform a cleanup?", strayItems.Count), "Stray installations", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					//Delete all items
					foreach (string item in strayItems)
					{
						try
						{
							appKey.DeleteSubKeyTree(item);
						}
						catch { }
					}
				}
			}
			appKey.Close();

			//Check if additional instances
			if (forApplication.CanUpgradeAppID > 0)
			{
				InstallerAppGroup iag;
				// The related application is looked up across all groups. When it is not found,
				// only this application's entries are returned.
				InstallerApplication ia = GetApplication(forApplication.CanUpgradeAppID, out iag);
				if (ia == null) return l;
				// The recursion passes lookForStray on, so strays under the related application's
				// key are offered for cleanup as well.
				l.AddRange(GetUpdateInfo(ia, lookForStray));
			}
			return l;
		}

		/// <summary>
		/// Linear search through every group and application, returning the first application with
		/// a matching ID and its group through the out parameter. Both results are null when
		/// nothing matches.
		/// </summary>
		public InstallerApplication GetApplication(int appId, out InstallerAppGroup applicationGroup)
		{
			applicationGroup = null;
			foreach (InstallerAppGroup iag in ApplicationGroups)
			{
				foreach (InstallerApplication ia in iag.Applications)
				{
					if (ia.ID != appId) continue;
					applicationGroup = iag;
					return ia;
				}
			}
			return null;
		}


		/// <summary>
		/// One row is shown per instance, grouped by version. A row starts checked when its version
		/// is older than the application's latest version, and Next is enabled only while at least
		/// one row is checked.
		/// </summary>
		private void ddlUpdateInstance_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateInfo info = (ddlUpdateInstance.SelectedItem as UpdateInfo);
			if (info != null)
			{
				//Update install path
				lblUInstallPath.Text = info.InstallPath;
				//Update version
				lblUVersion.Text = info.Version;
				//Add known sites
				lbxUSites.Items.Clear();
				lbxUSites.Groups.Clear();
				for (int i = 0; i < info.Sites.Count; i++)
				{
					string version = info.Versions[i];
					// Groups[version] looks the group up by key and returns null when none exists
					// yet.
					ListViewGroup group = lbxUSites.Groups[version];
					if (group == null) lbxUSites.Groups.Add(group = new ListViewGroup(version, version));
					lbxUSites.Items.Add(new ListViewItem(new string[] { info.Sites[i], info.Versions[i], info.Instances[i] }) { Checked = IsVersionNewer(info.Versions[i], selectedApplication.LatestVersion.Version), Group=group });
				}
				// Group headers are shown only when the instances span more than one version.
				lbxUSites.ShowGroups = lbxUSites.Groups.Count > 1;
				btnNext.Enabled = lbxUSites.CheckedItems.Count > 0;
				//Fetch the update manifest
				if (offlinePackage != null)
				{
					manifest = offlinePackage.UManifest;
					//Add scripts
					foreach (InstallPart part in manifest.Parts) if (part.HasDb)
						{
							StringBuilder scripts = new StringBuilder();
							// Picks scripts whose ID equals the bitwise complement of the
							// installed ID, or lies above the installed ID and at or below the
							// latest ID. With an installed ID of 10 and a latest ID of 14, this
							// means IDs 11 to 14 plus ID -11, joined in UScripts order.
							foreach (NBUpdateScript script in offlinePackage.UScripts)
								if (script.VersionID == ~info.VersionID || (script.VersionID > info.VersionID && !(script.VersionID > selectedApplication.LatestVersion.ID))) scripts.AppendLine(script.Script);
							part.Script = scripts.ToString();
						}
				}
				else
				{
					// Online, a beta manifest is requested when the latest version carries a
					// BetaID; otherwise a normal manifest covers the installed ID up to the latest
					// ID.
					if (selectedApplication.LatestVersion.BetaID > 0) manifest = client.GetBetaUpdateManifest(selectedApplication.ID, info.VersionID, selectedApplication.LatestVersion.ID, selectedApplication.LatestVersion.BetaID);
					else manifest = client.GetUpdateManifest(selectedApplication.ID, info.VersionID, selectedApplication.LatestVersion.ID);
				}
				if (btnNext.Enabled)
				{
					//update info
					lblUVersion.Text = string.Format("{0} -> {1}{2}", lbxUSites.CheckedItems.Count > 0 ? lbxUSites.CheckedItems[0].SubItems[1].Text : "*", selectedApplication.LatestVersion.Version, info.IsUpgrade ? " (Upgrade)" : "");
				}
			}
		}

		private void updateWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// IsUpdating is set before the update starts, and it is set again on every run.
				IsUpdating = true;
				RunUpdateProcess();
			}
			catch (Exception ex) {
				MessageBox.Show(ex.ToString(), "Update Error");
			}
		}

		private void removeWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				RunRemoveProcess();
			}
			catch (Exception ex) {
				MessageBox.Show(ex.ToString(), "Remove Error");
			}
		}

		/// <summary>
		/// Returns true when packageVersion is newer than installedVersion. Any beta suffix is
		/// split off first. Both versions must have exactly four dot-separated parts, or the result
		/// is false; a non-numeric part makes int.Parse throw.
		/// </summary>
		private bool IsVersionNewer(string installedVersion, string packageVersion)
		{
			//Get beta info
			int installedBetaValue;
			int packageBetaValue;
			bool installedVersionIsBeta;
			bool packageVersionIsBeta;
			GetBetaVersionInfo(ref installedVersion, ref packageVersion, out installedBetaValue, out packageBetaValue, out installedVersionIsBeta, out packageVersionIsBeta);
			//Get version and compare
			string[] installedParts = installedVersion.Split('.');
			string[] packageParts = packageVersion.Split('.');
			if (installedParts.Length != 4 || packageParts.Length != 4)
			{
				return false;
			}
			else
			{
				int installedMajor = int.Parse(installedParts[0]), installedMinor = int.Parse(installedParts[1]), installedBuild = int.Parse(installedParts[2]), installedFix = int.Parse(installedParts[3]);
				int packageMajor = int.Parse(packageParts[0]), packageMinor = int.Parse(packageParts[1]), packageBuild = int.Parse(packageParts[2]), packageFix = int.Parse(packageParts[3]);

				//If the major is new... its an upgrade
				if (packageMajor > installedMajor)
					return true;
				if (packageMajor < installedMajor)
					return false;
				//If the minor is new...its an upgrade
				if (packageMinor > installedMinor)
					return true;
				if (packageMinor < installedMinor)
					return false;

				//Check if both is beta
				if (installedVersionIsBeta && !packageVersionIsBeta) return false;
				if (packageBuild > installedBuild)
					return true;
				if (packageBuild < installedBuild)
					return false;
				if (packageFix > installedFix)
					return true;
				if (packageFix < installedFix)
					return false;

				//Check Beta
				return (packageBetaValue > installedBetaValue);
			}
		}

		private static void GetBetaVersionInfo(ref string installedVersion, ref string packageVersion, out int installedVersionBetaValue, out int packageVersionBetaValue, out bool installedVersionIsBeta, out bool packageVersionIsBeta)
		{
			installedVersionBetaValue = 0;
			packageVersionBetaValue = 0;
			installedVersionIsBeta = installedVersion.Contains('B') || installedVersion.Contains('U');
			packageVersionIsBeta = packageVersion.Contains('B') || packageVersion.Contains('U');
			// installed
			if (installedVersionIsBeta) {
				int installedBetaIndex = installedVersion.Contains('B') ? installedVersion.IndexOf('B') : installedVersion.IndexOf('U');
				if (!int.TryParse(installedVersion.Substring(installedBetaIndex + 1), out installedVersionBetaValue)) installedVersionBetaValue = 0;
				installedVersion = installedVersion.Remove(installedBetaIndex);
			}
			// package
			if (packageVersionIsBeta) {
				int packageBetaIndex = packageVersion.Contains('B') ? packageVersion.IndexOf('B') : packageVersion.IndexOf('U');
				if (!int.TryParse(packageVersion.Substring(packageBetaIndex + 1), out packageVersionBetaValue)) packageVersionBetaValue = 0;
				packageVersion = packageVersion.Remove(packageBetaIndex);
			}
		}

		private void ddlReleaseType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// m_applicationGroups is cleared before ApplicationGroups is read again. Group nodes
			// are tagged with the group ID and child nodes with the application ID, and " 4.0" is
			// removed from names.
			m_applicationGroups = null;
			tvApplication.Nodes.Clear();
			foreach (InstallerAppGroup iag in ApplicationGroups)
			{
				TreeNode app = tvApplication.Nodes.Add(iag.Name);
				app.Tag = iag.ID;
				foreach (InstallerApplication ia in iag.Applications) app.Nodes.Add(ia.Name.Replace(" 4.0", "")).Tag = ia.ID;
			}
			// Called with null arguments so that controls depending on the tree selection are
			// refreshed.
			tvApplication_AfterSelect(null, null);
		}

		#region Insert Timer Handlers
		public void StartInsertDbTimer()
		{
			// The timer is switched through ThreadUpdate, like the other control changes made from
			// worker code.
			ThreadUpdate(delegate ()
			{
				timerInsertDbData.Enabled = true;
				return 0;
			});
		}
		public void StopInsertDbTimer()
		{
			ThreadUpdate(delegate ()
			{
				timerInsertDbData.Enabled = false;
				return 0;
			});
		}

		private void timerInsertDbData_Tick(object sender, EventArgs e)
		{
			// Ticks do nothing until a database manager exists.
			if (databaseService.Manager == null)
			{
				return;
			}
			lblInstallStatus.Text = string.Format("Inserting data into {0}...", databaseService.Manager.StatusInsertTableName);
			int rows = databaseService.Manager.StatusInsertTableRows;
			int progress = databaseService.Manager.StatusInsertTableProgress;
			// Progress is a percentage, e.g. 250 of 1000 rows gives 25. With zero rows the bar is
			// left unchanged.
			if (rows > 0) installProgress.Value = (int)(100.0 * progress / rows);
		}
		#endregion

		private void btnRedeemBeta_Click(object sender, EventArgs e)
		{
			// This code lists the internal applications instead of asking the server.
			if (tbxBetaCode.Text == "INTERNAL")
			{
				//Allow folks who log in with internal codes to view beta elements
				EnableInternalApplications();
			}
			else
			{
				InstallerBetaAppGroupContract betaResult = client.GetBetaVersion(tbxBetaCode.Text);
				if (betaResult != null && betaResult.ValidBetaCode)
				{
					MessageBox.Show(betaResult.BetaMessage, "Redeemed Update Code", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					// A valid code replaces the application list with the beta applications. Only
					// applications that have a latest version ID above 0 are listed, Install is
					// disabled, and the code entry is hidden.
					m_applicationGroups = betaResult.BetaApplications;
					tvApplication.Nodes.Clear();
					foreach (InstallerAppGroup iag in ApplicationGroups)
					{
						TreeNode app = tvApplication.Nodes.Add(iag.DisplayName);
						app.Tag = iag.ID;
						foreach (InstallerApplication ia in iag.Applications) if (ia.LatestVersion.ID > 0) app.Nodes.Add(ia.Name).Tag = ia.ID;
					}
					btnInstall.Enabled = false;
					tbxBetaCode.Visible = false;
					btnRedeemBeta.Visible = false;
					lblInBeta.Visible = true;
				}
				else MessageBox.Show(string.Format("'{0}' is not a valid update code", tbxBetaCode.Text), "Invalid Update Code", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		private void tbxBetaCode_TextChanged(object sender, EventArgs e)
		{
			// Redeem is enabled only for codes of exactly 8 characters.
			btnRedeemBeta.Enabled = tbxBetaCode.Text.Length == 8;
		}

		private bool IsOfflineInstaller()
		{
			bool offline = false;
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string offlineFile = string.Format("{0}\\offline.dat", path);
			// The package description is read from offline.dat next to the running assembly. The
			// file must hold gzip-compressed JSON; a read or parse error is passed on to the
			// caller.
			if (File.Exists(offlineFile))
			{
				//Gunzip and Load the package
				NBOfflinePackage offlinePackage;
				using (FileStream fs = File.OpenRead(offlineFile))
				{
					using (GZipStream gzs = new GZipStream(fs, CompressionMode.Decompress))
					{
						using (StreamReader sr = new StreamReader(gzs))
						{
							offlinePackage = JsonConvert.DeserializeObject<NBOfflinePackage>(sr.ReadToEnd());
						}
					}
				}
				//Setup the offline application
				if (offlinePackage != null)
				{
					this.offlinePackage = offlinePackage;
					// A plain install file is copied into the cache. Otherwise, a ".pkg" file with
					// the same base name is decrypted into the cache. An existing cache file is
					// never replaced.
					if (File.Exists(path + "\\" + offlinePackage.InstallFile))
					{
						//Download the package to the cache
						if (!File.Exists(installCache + "\\" + offlinePackage.InstallFile)) File.Copy(path + "\\" + offlinePackage.InstallFile, installCache + "\\" + offlinePackage.InstallFile);
					}
					else if (File.Exists(path + "\\" + Path.GetFileNameWithoutExtension(offlinePackage.InstallFile) + ".pkg"))
					{
						//Download the package to the cache
						if (!File.Exists(installCache + "\\" + offlinePackage.InstallFile))
						{
							using (FileStream fin = File.Open(path + "\\" + Path.GetFileNameWithoutExtension(offlinePackage.InstallFile) + ".pkg", FileMode.Open))
							{
								using (FileStream fout = File.Open(installCache + "\\" + offlinePackage.InstallFile, FileMode.CreateNew))
								{
									using (AesCryptoServiceProvider crypto = new AesCryptoServiceProvider())
									{
										byte[] pass = Encoding.Unicode.GetBytes("<ENCRYPTION_KEY>");
										// SHA-256 of the UTF-16 passphrase gives a 32-byte AES-256
										// key, and MD5 gives the 16-byte IV that matches the AES
										// block size.
										byte[] key = SHA256.Create().ComputeHash(pass);
										byte[] vector = MD5.Create().ComputeHash(pass);
										crypto.Key = key;
										crypto.IV = vector;
										crypto.Mode = CipherMode.CBC;
										crypto.Padding = PaddingMode.PKCS7;
										CryptoStream cout = new CryptoStream(fout, crypto.CreateDecryptor(), CryptoStreamMode.Write);
										fin.CopyTo(cout);
										// FlushFinalBlock writes the last padded block; without
										// it, the decrypted file would be missing its final block.
										cout.FlushFinalBlock();
									}
								}
							}
						}
					}
					//Setup the app and group
					selectedApplication = offlinePackage.InstallApp;
					selectedGroup = offlinePackage.InstallGroup;
					// The wizard then offers only the packaged group and application. The method
					// returns true even when neither install file exists.
					m_applicationGroups = new InstallerAppGroupList() { selectedGroup };
					offline = true;
				}
			}
			return offline;
		}

		private void btnExistingDb_Click(object sender, EventArgs e)
		{
			btnExistingDb.Visible = false;
			btnNewDb.Visible = false;
			existingDbControl1.Visible = true;
		}

		private void btnNewDb_Click(object sender, EventArgs e)
		{
			btnExistingDb.Visible = false;
			btnNewDb.Visible = false;
			pnlNewDb.Visible = true;
			existingDbControl1.Visible = false;
			// Only the new-database path sets this mode flag.
			inCreateNewDbMode = true;
		}

		#region New DB Event Handlers
		private void cbxDbUseWindowsCred_CheckedChanged(object sender, EventArgs e)
		{
			// The SA username and password fields are used only without Windows credentials.
			// Toggling the checkbox invalidates the connection, as any credential change does.
			label13.Enabled = label14.Enabled = tbxDbSAUsername.Enabled = tbxDbSAPassword.Enabled = !cbxDbUseWindowsCred.Checked;
			saInfoChanged(sender, e);
		}

		private void btnDbSAConnect_Click(object sender, EventArgs e)
		{
			saInfoChanged(sender, e);
			//Validate connection and get a list of databases that can be given to user
			try
			{
				newDbAdminConnectionString = DbHelper.BuildOleDbConnectionString(ddlNewDbServer.Text, "", tbxDbSAUsername.Text, tbxDbSAPassword.Text, cbxDbUseWindowsCred.Checked, "");
				// Catalog listing serves as a connection test, and its result is discarded. Only
				// success enables the new-database inputs.
				dbManager.GetCatalogs(newDbAdminConnectionString, out _);
				gbxNewDatabase.Enabled = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Error connecting to database server:\n\n{0}", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void saInfoChanged(object sender, EventArgs e)
		{
			// A credential change clears the admin connection string and disables Next until
			// Connect succeeds again.
			gbxNewDatabase.Enabled = false;
			newDbAdminConnectionString = "";
			btnNext.Enabled = false;
		}

		private void btnGeneratePassword_Click(object sender, EventArgs e)
		{
			// '\0' makes the generated password visible.
			tbxDbNewPassword.PasswordChar = '\0';
			tbxDbNewPassword.Text = GetRandomPassword();
			newDbInfoChanged(sender, e);
		}

		private void newDbInfoChanged(object sender, EventArgs e)
		{
			btnNewDbCreate.Enabled = false;
			if (!string.IsNullOrEmpty(tbxDbNewName.Text) && !string.IsNullOrEmpty(tbxDbNewUsername.Text) && !string.IsNullOrEmpty(tbxDbNewPassword.Text))
			{
				btnNewDbCreate.Enabled = true;
			}
		}

		private void btnNewDbCreate_Click(object sender, EventArgs e)
		{
			btnNext.Enabled = false;
			newDbConnectionString = "";
			try
			{
				// Every character outside letters, digits and underscore becomes '_', e.g. "My-App
				// DB" becomes "My_App_DB". The password's single quotes are doubled for the SQL
				// literal, so "a'b" becomes "a''b".
				string catalogName = Regex.Replace(tbxDbNewName.Text, @"[^a-z0-9_]", "_", RegexOptions.IgnoreCase).Replace("-", "_");
				string userName = Regex.Replace(tbxDbNewUsername.Text, @"[^a-z0-9_]", "_", RegexOptions.IgnoreCase).Replace("-", "_");
				string escapedPassword = tbxDbNewPassword.Text.Replace("'", "''");

				//Start processing and update install info
				dbHost = ddlNewDbServer.Text;
				dbCatalog = catalogName;
				dbUser = userName;			//This is just a fail safe, the real username and passwords will be transmitted via a connection string
				dbPassword = tbxDbNewPassword.Text;		//But if we do not provide a user/pass checks will not work

				// Create DB
				using (OleDbConnection conn = new OleDbConnection(newDbAdminConnectionString))
				{
					conn.Open();
					// CREATE DATABASE and CREATE LOGIN run from master.
					conn.ChangeDatabase("master");
					try
					{
						using (OleDbCommand cmd = conn.CreateCommand())
						{
							try
							{
								cmd.CommandText = "CREATE DATABASE " + catalogName;
								cmd.ExecuteNonQuery();
							}
							catch (OleDbException ex) when (ex.Errors.Count > 0 && ex.Errors[0].NativeError == 1801)	// database already exists
							{
								// Native error 1801 means the database already exists. Declining
								// returns with Next disabled and newDbConnectionString empty; the
								// finally block still closes the connection.
								if (MessageBox.Show(string.Format("A database with the name '{0}' already exists, continue using this database?", catalogName), "Database exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
							}

							//Create login
							if (cbxDbNewUser.Checked)
							{
								try
								{
									cmd.CommandText = string.Format("CREATE LOGIN [{0}] WITH PASSWORD=N'{1}', DEFAULT_DATABASE=[{0}], CHECK_EXPIRATION=OFF, CHECK_POLICY=OFF", userName, escapedPassword);
									cmd.ExecuteNonQuery();
								}
								catch
								{
									// Any failure of CREATE LOGIN is treated as an existing login,
									// and on confirmation only its password is changed.
									if (MessageBox.Show(string.Format("A user with the name '{0}' already exists, continue and update the password for this user?", userName), "User exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
									cmd.CommandText = string.Format("ALTER LOGIN [{0}] WITH PASSWORD=N'{1}'", userName, escapedPassword);
									cmd.ExecuteNonQuery();
								}
							}
							//New database instance
							conn.ChangeDatabase(catalogName);
							//Create user
							try
							{
								// A failure to create the user, such as when it already exists, is
								// ignored. Failures of the ALTER USER and sp_addrolemember steps
								// go to the outer catch instead.
								cmd.CommandText = string.Format("CREATE USER [{0}] FOR LOGIN [{0}]", userName);
								cmd.ExecuteNonQuery();
							}
							catch { }
							cmd.CommandText = string.Format("ALTER USER [{0}] WITH DEFAULT_SCHEMA=[dbo]", userName);
							cmd.ExecuteNonQuery();
							//Default schema ownership
							cmd.CommandText = string.Format("EXEC sp_addrolemember N'db_owner', N'{0}'", userName);
							cmd.ExecuteNonQuery();

							//Verify correct setup
							string connectionString = DbHelper.BuildOleDbConnectionString(ddlNewDbServer.Text, catalogName, userName, tbxDbNewPassword.Text, false, "");
							// The check connects as the new login with SQL authentication.
							// newDbConnectionString is set and Next enabled only when that
							// connection succeeds.
							try
							{
								dbManager.GetCatalogs(connectionString, out _);
								newDbConnectionString = connectionString;
								btnNext.Enabled = true;
								MessageBox.Show("Database was created successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
							catch (Exception ex)
							{
								MessageBox.Show(string.Format("Error validating new database:\n\n{0}", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
					}
					finally
					{
						conn.Close();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Error creating new database:\n\n{0}", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion

		private void SetupForm_KeyDown(object sender, KeyEventArgs e)
		{
			// These shortcuts work only on the first wizard tab. Pressing Ctrl+Shift shows the key
			// code in the window title.
			if (tabWizard.SelectedIndex == 0)
			{
				if (e.Control && e.Shift)
				{
					this.Text = string.Format("[{0}] [{1}]", e.KeyCode, Keys.A);
				}

				if (e.Control && e.Shift && e.KeyCode == Keys.A)
				{
					AdvSettings adv = new AdvSettings();
					if (adv.ShowDialog() == DialogResult.OK)
					{
						// OK copies the three advanced settings; cancelling keeps the current
						// ones.
						skipUpdateWriteAccess = adv.SkipWriteAccess;
						verboseDbScripts = adv.VerboseDbScripts;
						existingDbControl1.ShowWindowsAuthToggle = adv.EnableSSPI;
					}
				}
				if (selectedApplication != null)
				{
					if (e.Control && e.Shift && e.KeyCode == Keys.V)
					{
						VersionSelectDlg vsd = new VersionSelectDlg(client, selectedApplication.ID) { Text = "Select version" };
						if (vsd.ShowDialog() == DialogResult.OK)
						{
							// The chosen version overrides the latest version for the rest of the
							// run, with Date set to MinValue and the label shown in red.
							selectedApplication.LatestVersion.Version = vsd.ResultingVersionString;
							selectedApplication.LatestVersion.ID = vsd.ResultingVersionID;
							selectedApplication.LatestVersion.Date = DateTime.MinValue;
							lblAppVersion.ForeColor = Color.Red;
							lblAppVersion.Text = string.Format("Version: {0} (User selected)", selectedApplication.LatestVersion.Version);
						}
					}
				}
			}
		}

		private void ddlRepairInstallation_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateInfo info = (ddlRepairInstallation.SelectedItem as UpdateInfo);
			if (info != null)
			{
				#region Load manifest
				//Get display info
				lblRepairVersion.Text = string.Format("Version: {0}", info.Version);
				// Every site row starts checked, with a "Change" subitem for the action column.
				lvRepairInstances.Items.Clear();
				foreach (string s in info.Sites)
				{
					ListViewItem lvi;
					lvRepairInstances.Items.Add(lvi = new ListViewItem(s));
					lvi.SubItems.Add("Change");
					lvi.Checked = true;
				}
				if (offlinePackage != null)
				{
					manifest = offlinePackage.UManifest;
					//Add scripts
					foreach (InstallPart part in manifest.Parts) if (part.HasDb)
						{
							// Offline repairs clear every part's database script.
							part.Script = "";
						}
				}
				else manifest = client.GetUpdateManifest(selectedApplication.ID, info.VersionID, info.VersionID);
				selectedApplication.LatestVersion.Version = info.Version;
				selectedApplication.LatestVersion.ID = info.VersionID;
				selectedApplication.LatestVersion.Date = DateTime.MinValue;
				btnNext.Enabled = true;
				#endregion
			}
			else
				btnNext.Enabled = false;
		}

		private void buttonAction_Click(object sender, ListViewColumnMouseEventArgs e)
		{
			UpdateInfo info = (ddlRepairInstallation.SelectedItem as UpdateInfo);
			if (info != null)
			{
				#region ValidateConnectionString
				// The clicked row index maps into Instances because the rows were built from
				// Sites, and both lists share the same index order.
				string iName = info.Instances[e.Item.Index];
				string regKeyName = string.Format("Software\\{0}\\{1}\\{2}\\", selectedGroup.Name, selectedApplication.Name, iName);
				RegistryKey appKey = Registry.LocalMachine.OpenSubKey(regKeyName, true);
				string connectionString = null;
				string regPath = "";
				//Go through each settings (different URLS could mean there are more than 1 of these settings)
				foreach (string siName in appKey.GetSubKeyNames())
				{
					regPath = string.Format("{0}{1}", regKeyName, siName);
					connectionString = Registry.GetValue("HKEY_LOCAL_MACHINE\\" + regPath, "ConnectionString", null) as string;
					if (!string.IsNullOrEmpty(connectionString))
					{
						break;
					}
				}
				appKey.Close();

				if (!string.IsNullOrEmpty(connectionString))
				{
					// The instance name is used both to decrypt and to re-encrypt the stored
					// string.
					connectionString = NBConnectionStringHelper.DecryptAndRebuild(connectionString, iName);
					ChangeDbDlg cpw = new ChangeDbDlg();
					cpw.Init(connectionString, DbHelper.GetKnownServers(), DbHelper.HasOleDbTLS12Support);
					if (cpw.ShowDialog() == DialogResult.OK)
					{
						Registry.SetValue("HKEY_LOCAL_MACHINE\\" + regPath, "ConnectionString", NBConnectionStringHelper.Encrypt(cpw.ConnectionString, iName));
					}
				}
				else
					MessageBox.Show("No valid database connection was found.");
				#endregion
			}
		}

		private void lblLogInfo_Click(object sender, EventArgs e)
		{
			// The label's text is passed to Process.Start, so it must name something the shell can
			// open.
			Process.Start(lblLogInfo.Text);
		}

		private void ddlRemoveInstallation_SelectedIndexChanged(object sender, EventArgs e)
		{
			btnNext.Enabled = false;
			UpdateInfo info = (ddlRemoveInstallation.SelectedItem as UpdateInfo);
			if (info != null)
			{
				#region Load manifest

				//Get display info
				lvRemoveInstances.Items.Clear();
				for (int i = 0; i < info.Sites.Count; i++)
				{
					ListViewItem lvi;
					lvRemoveInstances.Items.Add(lvi = new ListViewItem(info.Sites[i]));//name
					lvi.SubItems.Add(info.Instances[i]);//guid
					// Rows start unchecked, so Next stays off until a row is checked.
					lvi.Checked = false;
				}
				#endregion
			}
		}

		private void lvRemoveInstances_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			// Next requires a remove manifest and at least one checked instance.
			btnNext.Enabled = remManifest != null && lvRemoveInstances.CheckedItems.Count > 0;
		}

		#region Setup Mode Handlers
		private void btnInstall_Click(object sender, EventArgs e)
		{
			// Each mode button sets Mode before reusing btnNext_Click, which depends on the mode
			// already being set.
			Mode = SetupMode.Install;
			btnNext_Click(sender, e);
		}

		private void btnUpdate_Click(object sender, EventArgs e)
		{
			Mode = SetupMode.Update;
			btnNext_Click(sender, e);
		}

		private void btnRepair_Click(object sender, EventArgs e)
		{
			Mode = SetupMode.Repair;
			btnNext_Click(sender, e);
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			Mode = SetupMode.Remove;
			btnNext_Click(sender, e);
		}
		#endregion

		private void cbxReadEULA_CheckedChanged(object sender, EventArgs e)
		{
			btnNext.Enabled = cbxReadEULA.Checked;
		}

		private void btnBrowseData_Click(object sender, EventArgs e)
		{
			folderBrowserDialog1.SelectedPath = ddlInstallDataPath.Text;
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
				ddlInstallDataPath.Text = folderBrowserDialog1.SelectedPath;
		}

		private void existingDbControl1_ConnectionValidated(object sender, EventArgs e)
		{
			btnNext.Enabled = true;
		}

		/// <summary>
		/// Lists the internal applications as well (update code "INTERNAL").
		/// </summary>
		private void EnableInternalApplications()
		{
			// The flag is set before the list is reloaded. Only applications with a latest version
			// ID above 0 are added, and the tree is then refreshed as after a release-type change.
			includeInternalApplications = true;
			m_applicationGroups = null;
			tvApplication.Nodes.Clear();
			foreach (InstallerAppGroup iag in ApplicationGroups)
			{
				TreeNode app = tvApplication.Nodes.Add(iag.DisplayName);
				app.Tag = iag.ID;
				foreach (InstallerApplication ia in iag.Applications) if (ia.LatestVersion.ID > 0) app.Nodes.Add(ia.Name.Replace(" 4.0", "")).Tag = ia.ID;
			}
			tvApplication_AfterSelect(null, null);
		}
	}
}
