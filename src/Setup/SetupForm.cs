/*
 * Runs a tab-based setup wizard that installs, updates, upgrades, repairs or removes a web
 * application. Picking an application in the tree loads its manifest, either from an offline
 * package or through a cached service call, and shows its system requirements. Navigation uses a
 * shared tabOrder list with a tabIndex cursor: btnNext_Click and btnBack_Click move the cursor,
 * and HandleWizardChange prepares whichever tab is shown. BindManifest and AddPartPropertiesToPath
 * append the tabs each mode and each part needs. Long work runs on background workers that reach
 * the UI through ThreadUpdate, and installed instances are found as registry subkeys under HKLM
 * keyed by group and application name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Ionic.Zip;
using RALRITIA.InstallerApi;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Common.Domain.IIS;
using RALRITIA.Setup.Helpers;
using RALRITIA.Setup.Domain;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Forms;
using RALRITIA.Setup.Components;
using Microsoft.Win32;

namespace RALRITIA.Setup
{
    public partial class SetupForm : Form
    {
        /// <summary>
        /// Only child nodes stand for applications: the parent node's text must equal a group's
        /// DisplayName, and the node Tag holds the application ID. Any other selection, such as a
        /// group node, clears the selection state and disables Next.
        /// </summary>
        private void tvApplication_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e != null && e.Node.Parent != null)
            {
                // First throws InvalidOperationException if no group or application matches, so
                // the tree and ApplicationGroups must stay in step.
                selectedGroup = ApplicationGroups.First(a => a.DisplayName == e.Node.Parent.Text);
                selectedApplication = selectedGroup.Applications.First(b => b.ID == ((int)e.Node.Tag));
                // The displayed title drops the " 4.0" suffix, so "X 4.0" appears as "X".
                lblAppTitle.Text = selectedApplication.Name.Replace(" 4.0", "");
                // A LatestVersion date of DateTime.MinValue marks a version without a release
                // date; it is shown in red as user selected instead of with a short date.
                if (selectedApplication.LatestVersion.Date == DateTime.MinValue)
                {
                    lblAppVersion.ForeColor = System.Drawing.Color.Red;
                    lblAppVersion.Text = string.Format("Version: {0} (User selected)", selectedApplication.LatestVersion.Version);
                }
                else
                {
                    lblAppVersion.ForeColor = System.Drawing.Color.Black;
                    lblAppVersion.Text = string.Format("Version: {0} ({1})", selectedApplication.LatestVersion.Version, selectedApplication.LatestVersion.Date.ToShortDateString());
                }
                // SetAppInfo reads selectedApplication and the manifest for it, so it must run
                // after the assignments above.
                SetAppInfo();
                btnNext.Enabled = true;
            }
            else
            {
                selectedGroup = null;
                selectedApplication = null;
                lblAppTitle.Text = "";
                lblAppVersion.Text = "";
                lblAppInfo.Text = "";
                btnNext.Enabled = false;
            }
        }

        /// <summary>
        /// Builds the About text plus a System Requirements block into lblAppInfo: the IIS
        /// prerequisite status, one line per .NET version requirement, and a database TLS 1.2 line
        /// when any part has a database.
        /// </summary>
        public void SetAppInfo()
        {
            var mf = GetInstallManifest();
            bool hasOdbc = false, is32BitOdbc = false, hasDb = false;
            // hasDb becomes true if any part has a database, but the ODBC scan stops at the first
            // ODBC data source found in a database part. A part with a null or empty source list
            // is passed over.
            foreach (InstallPart part in mf.Parts)
            {
                if (!part.HasDb) continue;
                hasDb = true;
                if (part.OdbcDataSources == null) continue;
                foreach(var odbc in part.OdbcDataSources)
                {
                    hasOdbc = true;
                    // is32BitOdbc is true only for a 32-bit data source on a 64-bit system, which
                    // selects the 6432 TLS check further down.
                    is32BitOdbc = odbc.Is32Bit && SysIs64Bit;
                    break;
                }
                if (hasOdbc) break;
            }

            var sb = new StringBuilder();
            sb.AppendLine(selectedApplication.About);
            sb.AppendLine();
            sb.AppendLine("System Requirements");
            sb.AppendLine("────────────────────────");
            // Each flag is tested by masking PreRequirements; with AspNet4 and WCF4 set, only the
            // second and fifth arguments are true.
            sb.AppendLine(iisManager.GetPreRequirementStatus((mf.PreRequirements & InstallPreRequirements.AspNet2) == InstallPreRequirements.AspNet2,
                (mf.PreRequirements & InstallPreRequirements.AspNet4) == InstallPreRequirements.AspNet4,
                (mf.PreRequirements & InstallPreRequirements.CGI) == InstallPreRequirements.CGI,
                (mf.PreRequirements & InstallPreRequirements.WCF) == InstallPreRequirements.WCF,
                (mf.PreRequirements & InstallPreRequirements.WCF4) == InstallPreRequirements.WCF4));
            // The null-conditional Any() == true treats a null requirement list the same as an
            // empty one.
            if (mf.DotnetVersionRequirements?.Any() == true)
            {
                foreach (var req in mf.DotnetVersionRequirements)
                {
                    sb.AppendLine(InstalledDotnetVersionProvider.GetRequirementStatus(req));
                }
            }
            if (hasDb)
            {
                sb.Append("Database TLS 1.2: ");
                if (hasOdbc)
                {
                    var odbcHasTLS12 = is32BitOdbc ? DbHelper.HasOdbc6432TLS12Support : DbHelper.HasOdbcTLS12Support;
                    // Both drivers supporting TLS 1.2 gives Supported, exactly one gives Partial
                    // Support with a yes or no for each, and neither gives Not Supported. Each
                    // missing driver then adds its own download hint.
                    if (odbcHasTLS12 && DbHelper.HasOleDbTLS12Support)
                        sb.AppendLine("Supported");
                    else if(odbcHasTLS12 || DbHelper.HasOleDbTLS12Support)
                        sb.AppendLine("Partial Support (ODBC: " + (odbcHasTLS12 ? "yes" : "no") + ") (OleDb: " + (DbHelper.HasOleDbTLS12Support ? "yes" : "no") + ")");
                    else
                        sb.AppendLine("Not Supported");
                    if (!odbcHasTLS12)
                    {
                        sb.AppendLine("   To add support download the latest ODBC Driver from:");
                        sb.AppendLine("   https://docs.microsoft.com/en-us/sql/connect/odbc/microsoft-odbc-driver-for-sql-server");
                    }

                    if (!DbHelper.HasOleDbTLS12Support)
                    {
                        sb.AppendLine("   To add support download the latest OleDb Driver from:");
                        sb.AppendLine("   https://docs.microsoft.com/en-us/sql/connect/oledb/oledb-driver-for-sql-server");
                    }
                }
                else
                {
                    // Without ODBC data sources, only the OleDb driver decides the result.
                    if (DbHelper.HasOleDbTLS12Support)
                        sb.AppendLine("Supported");
                    else
                    {
                        sb.AppendLine("Not Supported");
                        sb.AppendLine("   To add support download the latest OleDb Driver from:");
                        sb.AppendLine("   https://docs.microsoft.com/en-us/sql/connect/oledb/oledb-driver-for-sql-server");
                    }
                }
            }

            lblAppInfo.Text = sb.ToString();
        }

        /// <summary>
        /// Runs the checks for the current tab before advancing; a return leaves the wizard on that
        /// tab. The beta code controls are hidden on every Next press.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            btnRedeemBeta.Visible = false;
            tbxBetaCode.Visible = false;
            switch (tabWizard.SelectedIndex)
            {
                case 1:
                    break;
                case 2:
                    // Returns early when no part is checked, after BuildInstallPath has shown its
                    // error.
                    if (!BuildInstallPath())
                        return;
                    break;
                case 5:
                    // Saves the site URL built from the chosen IIS site and virtual directory for
                    // use after this tab.
                    siteUrl = (ddlSite.SelectedItem as IISSite).GetUrl(tbxVirtualDirectory.Text);
				    break;
                case 8:
                    // Tab 8 is the finish tab whose Next button reads Close, so pressing it exits
                    // the application.
                    Application.Exit();
                    return;
                case 13:
                    // The confirmation appears only when at least one keep box is unchecked and
                    // lists each item that will be deleted. With both unchecked it names databases
                    // and files; No keeps the user on the tab.
                    if ((!cbxRemKeepDb.Checked || !cbxRemKeepFiles.Checked) && MessageBox.Show(string.Format("Are you sure you want to permanently delete:{0}{1}", !cbxRemKeepDb.Checked ? "\n      Site databases" : "",
                        !cbxRemKeepFiles.Checked ? "\n      Site files" : ""), "Confirm", MessageBoxButtons.YesNo) == DialogResult.No)
                        return;
                    break;
                case 10:
                    // For an upgrade entry the UpgradeSettings dialog must return OK. Any other
                    // result exits the whole application, and OK calls Flush before moving on.
                    var info = ddlUpdateInstance.SelectedItem as RALRITIA.Setup.Domain.UpdateInfo;
                    if (info.IsUpgrade)
                    {
                        UpgradeSettings settings = new UpgradeSettings(info, ddlInstallPath);
                        if (settings.ShowDialog() != DialogResult.OK)
                        {
                            Application.Exit();
                            return;
                        }
                        settings.Flush();
                    }
                    break;
            }
            // The pre-increment moves the cursor and then reads the tab number, so tabOrder must
            // already hold an entry at the new position. With tabIndex 3 and tabOrder[4] equal to
            // 4, Next shows tab 4.
            tabWizard.SelectedIndex = tabOrder[++tabIndex];
            btnBack.Enabled = tabWizard.SelectedIndex > 0;
            // Passing true marks forward movement, which lets the properties tab skip itself when
            // it has nothing to ask.
            HandleWizardChange(true);
        }

        /// <summary>
        /// The first checked part's tabs are appended at once through AddPartPropertiesToPath; the
        /// other checked parts wait in partQueue. With nothing checked it shows an error and
        /// returns false.
        /// </summary>
        private bool BuildInstallPath()
        {
            bool hasParts = (lvInstallParts.CheckedItems.Count > 0);
            if (hasParts)
            {
                bool first = true;
                foreach (ListViewItem item in lvInstallParts.CheckedItems)
                {
                    var part = item.Tag as InstallPart;
                    if (first)
                    {
                        AddPartPropertiesToPath(part);
                        first = false;
                    }
                    else
                        partQueue.Add(part);
                }
            }
            else
            {
                MessageBox.Show("You must select at least one part to install.", "Error", MessageBoxButtons.OK);
            }
            return hasParts;
        }

        /// <summary>
        /// Sets currentPart, which the target, properties and install steps read, then appends tabs
        /// in a fixed order: 5 for a web application, 6 for a database, 9 only when properties
        /// exist, and 7 (install) always. A web part with a database and no properties adds 5, 6,
        /// 7.
        /// </summary>
        private void AddPartPropertiesToPath(InstallPart part)
        {
            currentPart = part;
            if (part.IsWebApplication) tabOrder.Add(5);
            if (part.HasDb) tabOrder.Add(6);
            if (part.Properties != null && part.Properties.Count > 0)
            {
                tabOrder.Add(9);
            }
            tabOrder.Add(7);
        }

        /// <summary>
        /// Prepares the tab just made current. isNext is false when arriving through Back, and only
        /// the properties tab uses it.
        /// </summary>
        private void HandleWizardChange(bool isNext)
        {
            lblSubTitle.Text = "";
            switch (tabWizard.SelectedIndex)
            {
                case 15:
                    lblTitle.Text = "License Agreement";
                    // Next starts disabled on the license tab.
                    lblSubTitle.Text = "Please review the license terms before installing " + selectedApplication.Name.Replace(" 4.0", "");
                    btnNext.Enabled = false;
                break;
                case 1:
                    lblTitle.Text = selectedApplication.Name.Replace(" 4.0", "");
                    // Remove, Repair and Update are enabled only when CheckForInstallations finds
                    // instances in the registry; the remove manifest is loaded here for later use.
                    btnRemove.Enabled = btnRepair.Enabled = btnUpdate.Enabled = CheckForInstallations();
                    remManifest = GetRemoveManifest(selectedApplication.ID);
                    lblSubTitle.Text = "";
                    btnNext.Enabled = false;
                    break;
                case 2:
                    ddlInstallPath.Items.Clear();
                    // The install path list is filled with existing instances, and BindManifest
                    // then rebuilds the rest of tabOrder for the current mode.
                    ddlInstallPath.Items.AddRange(GetUpdateInfo(selectedApplication, false).ToArray());
                    BindManifest();
                    break;
                case 4:
                    VerifyFiles();
                    break;
                case 5:
                    PopulateInstallTarget();
                    break;
                case 6:
                    PopulateDbCatalog();
                    break;
                case 7:
                    DoInstall();
                    break;
                case 8:
                    //--log errors
                    try
                    {
                        // Error text is appended to a per-day log file under the user's Personal
                        // folder, named by the current day in yyyyMMdd form. lblLogInfo keeps the
                        // path so the finish page can show it.
                        string logDir = string.Format("{0}\\ArtisanInstaller\\Logs\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                        if (!Directory.Exists(logDir))
                            Directory.CreateDirectory(logDir);
                        lblLogInfo.Text = string.Format("{0}{1}.log", logDir, DateTime.Today.ToString("yyyyMMdd"));
                        using (StreamWriter sw = new StreamWriter(lblLogInfo.Text, true))
                        {
                            // Only non-empty error boxes are written, and two blank lines separate
                            // runs appended to the same day's file.
                            if (!string.IsNullOrEmpty(tbxInstallError.Text))
                                sw.WriteLine(tbxInstallError.Text);
                            if (!string.IsNullOrEmpty(tbxUpdateError.Text))
                                sw.WriteLine(tbxUpdateError.Text);
                            if (!string.IsNullOrEmpty(tbxRemovingError.Text))
                                sw.WriteLine(tbxRemovingError.Text);
                            sw.WriteLine();
                            sw.WriteLine();
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    catch
                    {
                    }
                    // The empty catch ensures a logging failure cannot stop the finish page from
                    // being set up: Back and Cancel are hidden, and Next becomes Close.
                    btnBack.Visible = false;
                    btnCancel.Visible = false;
                    btnNext.Text = "Close";
                    break;
                case 9:
                    {
                        lblSubTitle.Text = "Installation Properties";
                        // Rebuilt on every visit from currentPart.Properties, so values entered on
                        // an earlier visit are replaced by defaults or registry values.
                        installProperties.Clear();
                        var wasAdded = false;
                        var registryKeyPath = String.Format(@"Software\{0}\{1}\", selectedGroup.Name, selectedApplication.Name);
                        foreach (var prop in currentPart.Properties)
                        {
                            if (prop.IgnoreIfInRegistry)
                            {
                                object installedValue = null;
                                // Only registry names that contain a backslash are looked up.
                                // "Config\Port" splits into key "Config\" and value "Port", read
                                // from Software\{group}\{app}\Config under HKLM; a name without a
                                // backslash falls back to the default.
                                if (prop.RegistryName.Contains('\\'))
                                {
                                    var keyPart = prop.RegistryName.Substring(0, prop.RegistryName.LastIndexOf('\\') + 1);
                                    var valuePart = prop.RegistryName.Substring(keyPart.Length);
                                    // OpenSubKey returns null when the key is absent, which leaves
                                    // installedValue null.
                                    var key = Registry.LocalMachine.OpenSubKey(registryKeyPath + keyPart.Trim('\\'), true);
                                    if (key != null)
                                    {
                                        installedValue = key.GetValue(valuePart);
                                        key.Close();
                                    }
                                }
                                // A missing registry value falls back to the processed default and
                                // counts as a property the user must see; a found value is used as
                                // is and does not.
                                if (installedValue == null)
                                {
                                    installProperties.Add(prop.Name, ProcessValue(prop.DefaultValue, instanceGuid, ddlInstallPath.Text, ddlInstallDataPath.Text,
                                        currentPart.DataPaths, false, null), prop.GroupName, prop.Type, prop.ListItems);
                                    wasAdded = true;
                                }
                                else
                                {
                                    installProperties.Add(prop.Name, installedValue.ToString(), prop.GroupName, prop.Type, prop.ListItems);
                                }
                            }
                            else
                            {
                                // NoInput properties get an empty value, because their defaults
                                // are not used; every property in this branch makes the tab worth
                                // showing.
                                if (prop.Type != InstallPropertyType.NoInput)
                                    installProperties.Add(prop.Name, ProcessValue(prop.DefaultValue, instanceGuid, ddlInstallPath.Text, ddlInstallDataPath.Text,
                                        currentPart.DataPaths, false, null),
                                        prop.GroupName, prop.Type, prop.ListItems);
                                else//Don't care about defaults for NoInput
                                    installProperties.Add(prop.Name, "", prop.GroupName, prop.Type, prop.ListItems);
                                wasAdded = true;
                            }
                        }
                        // When every property came from the registry and the user is moving
                        // forward, the tab skips itself by pressing Next again. Arriving through
                        // Back does not skip, so the tab can still be reached.
                        if (!wasAdded && isNext) btnNext_Click(null, null);
                    }
                    break;
                case 10:
                    ddlUpdateInstance.Items.Clear();
                    ddlUpdateInstance.Items.AddRange(GetUpdateInfo(selectedApplication, false).ToArray());
                    // Fills the update instance list and selects the first entry, which
                    // btnNext_Click case 10 reads.
                    ddlUpdateInstance.SelectedIndex = 0;
                    break;
                case 16:
                    break;
                case 11:
                    DoUpdate();
                    break;
                case 12:
                    ddlRepairInstallation.Items.Clear();
                    // Passing true here, unlike the install and update lists, builds the instance
                    // list used by repair; removal below does the same.
                    ddlRepairInstallation.Items.AddRange(GetUpdateInfo(selectedApplication, true).ToArray());
                    ddlRepairInstallation.SelectedIndex = 0;
                    break;
                case 13:
                    ddlRemoveInstallation.Items.Clear();
                    ddlRemoveInstallation.Items.AddRange(GetUpdateInfo(selectedApplication, true).ToArray());
                    ddlRemoveInstallation.SelectedIndex = 0;
                    break;
                case 14:
                    DoRemove();
                    break;
            }
        }

        /// <summary>
        /// An offline package's manifest is used whenever one is loaded. Otherwise manifests are
        /// cached under "appId_versionId", so app 12 at version 40 uses key "12_40" and calls the
        /// service only once.
        /// </summary>
        public InstallManifest GetInstallManifest()
        {
            if (this.offlinePackage != null)
            {
                return this.offlinePackage.IManifest;
            }
            else
            {
                var key = selectedApplication.ID + "_" + selectedApplication.LatestVersion.ID;
                if (manifestCache.TryGetValue(key, out var manifest)) return manifest;
                manifestCache.Add(key, manifest = client.GetInstallManifest(selectedApplication.ID, selectedApplication.LatestVersion.ID));
                return manifest;
            }
        }

        /// <summary>
        /// Offline lookups return null for an unknown app ID. Online results are cached, including
        /// a null from a missing client, so later calls return the cached value without retrying.
        /// </summary>
        public RemoveManifest GetRemoveManifest(int appId)
        {
            if (offlinePackage != null)
            {
                if (!this.offlinePackage.RManifest.TryGetValue(appId, out var rem))
                    rem = null;
                return rem;
            }
            else
            {
                if (!removeManifestCache.TryGetValue(appId, out var res))
                    removeManifestCache.Add(appId, res = client?.GetRemoveManifest(appId));

                return res;
            }
        }

        private void BindManifest()
        {
            // Trims tabOrder back to its first four entries so repeated visits do not pile up tabs
            // from earlier binds; the part list and queue are cleared for the same reason.
            while (tabOrder.Count > 4)
                tabOrder.RemoveAt(4);
            lvInstallParts.Items.Clear();
            partQueue.Clear();
            switch (this.Mode)
            {
                case SetupMode.Install:
                    // Install mode adds the verify tab 4; Next is enabled only when the
                    // prerequisites pass, and parts whose .NET requirements fail are left out of
                    // the list.
                    tabOrder.Add(4);
                    manifest = GetInstallManifest();
                    btnNext.Enabled = CheckPreRequirements();
                    ddlInstallPath.Text = manifest.InstallPath;
                    foreach (var part in manifest.Parts)
                    {
                        if (!CheckPartRequirements(part)) continue;
                        var item = new ListViewItem(new string[] { part.Name, part.Description });
                        item.Checked = true;
                        item.Tag = part;
                        lvInstallParts.Items.Add(item);
                    }
                    // A width of -1 sizes each ListView column to its longest item.
                    lvInstallParts.Columns[0].Width = -1;
                    lvInstallParts.Columns[1].Width = -1;
                    // A new instance GUID is generated on each bind and fed to ProcessValue for
                    // defaults.
                    instanceGuid = Guid.NewGuid().ToString();
                    break;
                case SetupMode.Update:
                    // Update mode removes the third tabOrder entry before adding its own tabs.
                    tabOrder.RemoveAt(2);
                    if (this.offlinePackage != null)
                    {
                        manifest = this.offlinePackage.UManifest;
                        // Offline update scripts for database parts are joined from every script
                        // up to the latest version ID plus the one tagged with its bitwise
                        // complement. For latest ID 40 that is IDs up to 40 and ID -41.
                        foreach (var part in manifest.Parts)
                            if (part.HasDb)
                            {
                                var sb = new System.Text.StringBuilder();
                                foreach (var script in this.offlinePackage.UScripts)
                                    if (script.VersionID <= selectedApplication.LatestVersion.ID || script.VersionID == ~selectedApplication.LatestVersion.ID)
                                        sb.AppendLine(script.Script);
                                part.Script = sb.ToString();
                            }
                    }
                    else
                    {
                        // A positive BetaID requests the beta update manifest; -1 is passed as the
                        // from-version in both calls.
                        if (selectedApplication.LatestVersion.BetaID > 0)
                            manifest = client.GetBetaUpdateManifest(selectedApplication.ID, -1, selectedApplication.LatestVersion.ID, selectedApplication.LatestVersion.BetaID);
                        else
                            manifest = client.GetUpdateManifest(selectedApplication.ID, -1, selectedApplication.LatestVersion.ID);
                    }
                    btnNext.Enabled = CheckPreRequirements();
                    tabOrder.Add(10);
                    // Jumps straight to tab 10 and prepares it, then appends verify (4) and update
                    // (11) so the next two Next presses follow them; tabIndex is not changed here.
                    tabWizard.SelectedIndex = 10;
                    HandleWizardChange(true);
                    tabOrder.Add(4);
                    tabOrder.Add(11);
                    break;
                case SetupMode.Repair:
                    // Repair shows the instance picker, then follows the same verify-and-update
                    // tabs; inRepairMode tells later steps this run is a repair.
                    tabWizard.SelectedIndex = 12;
                    HandleWizardChange(true);
                    tabOrder.Add(4);
                    tabOrder.Add(11);
                    inRepairMode = true;
                    break;
                case SetupMode.Remove:
                    // Tab 14 is appended before the remove tab is prepared, so Next from tab 13
                    // leads to the removal step.
                    tabWizard.SelectedIndex = 13;
                    tabOrder.Add(14);
                    HandleWizardChange(true);
                    break;
            }
        }

        /// <summary>
        /// A part with no .NET requirements passes; otherwise the first unmet requirement fails the
        /// part, so every requirement must be installed.
        /// </summary>
        private bool CheckPartRequirements(InstallPart part)
        {
            if (part.DotnetVersionRequirements?.Any() != true)
            {
                return true;
            }
            foreach (var req in part.DotnetVersionRequirements)
            {
                if (InstalledDotnetVersionProvider.HasRequirement(req))
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts from the IIS check result. An unmet .NET requirement sets false only when it is
        /// blocking; non-blocking ones are ignored, and a false result from IIS is never turned
        /// back to true.
        /// </summary>
        private bool CheckPreRequirements()
        {
            bool ret = iisManager.CheckPreRequirements((manifest.PreRequirements & InstallPreRequirements.AspNet2) == InstallPreRequirements.AspNet2,
                (manifest.PreRequirements & InstallPreRequirements.AspNet4) == InstallPreRequirements.AspNet4,
                (manifest.PreRequirements & InstallPreRequirements.CGI) == InstallPreRequirements.CGI,
                (manifest.PreRequirements & InstallPreRequirements.WCF) == InstallPreRequirements.WCF,
                (manifest.PreRequirements & InstallPreRequirements.WCF4) == InstallPreRequirements.WCF4);
            if (manifest.DotnetVersionRequirements?.Any() == true)
            {
                foreach (var req in manifest.DotnetVersionRequirements)
                {
                    if (InstalledDotnetVersionProvider.HasRequirement(req))
                    {
                        continue;
                    }
                    else if (!req.IsBlocking)
                    {
                        continue;
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }
            return ret;
        }

        private void VerifyFiles()
        {
            // Next stays disabled until the worker's last UI update enables it again.
            btnNext.Enabled = false;
            verifyFilesWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a background thread, so every control change goes through ThreadUpdate. The
        /// package is downloaded only if the zip is absent and extracted only if its folder is
        /// absent, so earlier downloads are reused.
        /// </summary>
        private void verifyFilesWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            // App 7 at version 2.1 gives installCache\Install7.2.1.zip; an offline package uses
            // its own file name instead.
            var fileName = string.Format("{0}\\Install{1}.{2}.zip", installCache, selectedApplication.ID, selectedApplication.LatestVersion.Version);
            if (this.offlinePackage != null)
            {
                fileName = installCache + "\\" + this.offlinePackage.InstallFile;
            }
            
            if (!File.Exists(fileName))
            {
                ThreadUpdate(() =>
                {
                    downloadProgress.Value = 0;
                    downloadProgress.Visible = true;
                    lblVerifyFilesStatus.Text = "Requesting Installation Files...";
                    return 0;
                });

                Boolean first = true;
                // The first progress call switches the status label to downloading; every call
                // copies the percentage into the progress bar.
                Action<long?, long, double?> progress = (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    if (first)
                        ThreadUpdate(() =>
                        {
                            lblVerifyFilesStatus.Text = "Downloading installation files...";
                            return 0;
                        });
                    first = false;
                    ThreadUpdate(() =>
                    {
                        downloadProgress.Value = (int)(progressPercentage.Value);
                        return 0;
                    });
                };
                client.DownloadProgress += progress;
                try
                {
                    client.DownloadInstallPackage(fileName, selectedApplication.ID, selectedApplication.LatestVersion.ID, selectedApplication.LatestVersion.BetaID);
                }
                finally
                {
                    // The handler is removed in finally so later visits do not stack handlers on
                    // the shared client, even when the download throws.
                    client.DownloadProgress -= progress;
                }
            }
            // Removing the last four characters drops ".zip", so ...\Install7.2.1.zip extracts to
            // ...\Install7.2.1.
            var extractDir = fileName.Substring(0, fileName.Length - 4);
            ThreadUpdate(() =>
            {
                lblVerifyFilesStatus.Text = "Unpacking installation files...";
                downloadProgress.Value = 0;
                return 0;
            });

            if (!Directory.Exists(extractDir))
            {
                using (var zip = new ZipFile(fileName))
                {
                    zip.ExtractProgress += (s, extract) =>
                    {
                        ThreadUpdate(() =>
                        {
                            // The zero check avoids dividing by zero; 512 of 2048 bytes gives 512
                            // * 100 / 2048 = 25.
                            if (extract.TotalBytesToTransfer > 0)
                                downloadProgress.Value = (int)(extract.BytesTransferred * 100 / extract.TotalBytesToTransfer);
                            return 0;
                        });
                    };
                    zip.ExtractAll(extractDir);
                }
            }
            ThreadUpdate(() =>
            {
                lblVerifyFilesStatus.Text = "Unpacking installation files completed.";
                downloadProgress.Value = 100;
                downloadProgress.Visible = false;
                btnNext.Enabled = true;
                return 0;
            });
        }

        /// <summary>
        /// Control.Invoke runs the delegate on the UI thread and blocks the worker until it
        /// finishes; the int the delegate returns is ignored.
        /// </summary>
        private void ThreadUpdate(Func<int> func)
        {
            Invoke(
                  (MethodInvoker)(() =>
                    {
                        func.Invoke();
                    }
                  )
            );
        }

        /// <summary>
        /// Installed instances are the subkey names under Software\{group}\{application} in HKLM.
        /// The names from the application this one can upgrade, found under the same group name,
        /// are added to them. The names are listed in lblCheckInstalls, and the result is true when
        /// any exist.
        /// </summary>
        private bool CheckForInstallations()
        {
            bool ret = false;
            StringBuilder sb = new StringBuilder();
            var appKey = string.Format(@"Software\{0}\{1}\", selectedGroup.Name, selectedApplication.Name);
            var installed = new List<string>(GetInstalledInstances(appKey));
            if (selectedApplication.CanUpgradeAppID > 0)
            {
                if (GetApplication(selectedApplication.CanUpgradeAppID, out var group) is InstallerApplication app)
                {
                    var appKey2 = string.Format(@"Software\{0}\{1}\", selectedGroup.Name, app.Name);
                    installed.AddRange(GetInstalledInstances(appKey2));
                }
            }
            if (installed.Count == 0)
            {
                sb.AppendLine("No Previous Installs found.");
                ret = false;
            }
            else
            {
                ret = true;
                foreach (var item in installed)
                    sb.AppendLine(item);
            }
            lblCheckInstalls.Text = sb.ToString();
            return ret;
        }

        private static string[] GetInstalledInstances(string appKey)
        {
            // A missing key is created so the call returns an empty array instead of failing; the
            // key is disposed in finally either way.
            var appRoot = Registry.LocalMachine.OpenSubKey(appKey);
            try
            {
                if (appRoot == null)
                    appRoot = Registry.LocalMachine.CreateSubKey(appKey);
                return appRoot.GetSubKeyNames();
            }
            finally
            {
                appRoot?.Dispose();
            }
        }

        private void PopulateInstallTarget()
        {
            lblSubTitle.Text = "Select Installation Address";
            // The default virtual directory goes through ProcessValue with the instance GUID and
            // empty paths.
            tbxVirtualDirectory.Text = ProcessValue(currentPart.DefaultVDir, instanceGuid, "", "", null, false, null);
            ddlSite.Items.Clear();
            ddlAppPools.Items.Clear();
            if (iisManager.IsValid)
            {
                ddlSite.Items.AddRange(iisManager.GetWebSites());
                // Restores the site chosen on an earlier visit through lastSelectedSiteIndex.
                ddlSite.SelectedIndex = lastSelectedSiteIndex;
                IISApplicationPool[] pools = iisManager.GetApplicationPools();
                ddlAppPools.Items.AddRange(pools);
                bool foundPool = false;
                for (int i = 0; i < pools.Length; i++)
                {
                    // The part's default pool is matched by name, ignoring case.
                    if (String.Compare(pools[i].Name, currentPart.DefaultApplicationPool, true) == 0)
                    {
                        ddlAppPools.SelectedIndex = i;
                        foundPool = true;
                        break;
                    }
                }
                // If no pool matches, a new entry with that name and a null username is appended
                // and selected; with 3 existing pools it lands at index 3, which equals
                // pools.Length.
                if (!foundPool)
                {
                    ddlAppPools.Items.Add(new IISApplicationPool() { Username = null, Name = currentPart.DefaultApplicationPool });
                    ddlAppPools.SelectedIndex = pools.Length;
                }
            }
            else
            {
                // When IIS cannot be reached, Next stays disabled and the error label explains
                // why.
                btnNext.Enabled = false;
                lblTargetError.Text = "Could not connect with the IIS server.";
                lblTargetError.Visible = true;
            }
        }

        private void PopulateDbCatalog()
        {
            lblSubTitle.Text = "Select Database";
            // Next starts disabled on the database tab.
            btnNext.Enabled = false;
        }

        private string GetConnectionString()
        {
            // inCreateNewDbMode chooses between the connection string for a new database and the
            // one from the existing database control.
            if (inCreateNewDbMode)
            {
                return newDbConnectionString;
            }
            else
            {
                return existingDbControl1.ConnectionString;
            }
        }

        private void DoInstall()
        {
            // When upgrading from an earlier version, each database part gets the upgrade scripts
            // of the part with the same name, ignoring case, from the update manifest.
            if (UpgradeFromVersionId > 0)
            {
                InstallManifest other;
                if (this.offlinePackage != null)
                {
                    other = this.offlinePackage.UManifest;
                    foreach (var part in other.Parts)
                        if (part.HasDb)
                        {
                            var sb = new System.Text.StringBuilder();
                            // Offline scripts are kept if their ID is above the starting version
                            // and at most the latest, or equal to the latest's complement.
                            // Upgrading from 30 to 40 keeps 31 through 40 and -41.
                            foreach (var script in this.offlinePackage.UScripts)
                                if ((script.VersionID > UpgradeFromVersionId && script.VersionID <= selectedApplication.LatestVersion.ID) || script.VersionID == ~selectedApplication.LatestVersion.ID)
                                    sb.AppendLine(script.Script);
                            part.Script = sb.ToString();
                        }
                }
                else
                    other = client.GetUpdateManifest(selectedApplication.ID, UpgradeFromVersionId, selectedApplication.LatestVersion.ID);
                foreach (var part in manifest.Parts)
                    if (part.HasDb)
                    {
                        foreach (var otherPart in other.Parts)
                            if (otherPart.HasDb && String.Compare(part.Name, otherPart.Name, true) == 0)
                            {
                                // The upgrade scripts are appended after a marker comment to the
                                // install script, so they run after it.
                                part.Script += "\r\n-- Upgrade Db Scripts\r\n";
                                part.Script += "\r\n" + otherPart.Script;
                                break;
                            }
                    }
            }
            btnNext.Enabled = false;

            lblSubTitle.Text = "Installing...";
            lblInstallStatus.Text = "Installing...";
            // The install itself runs on installWorker; Next stays disabled while it works.
            installWorker.RunWorkerAsync();
        }
        private void DoUpdate()
        {
            var info = ddlUpdateInstance.SelectedItem as UpdateInfo;
            // Instances marked as upgrades are routed to DoUpgrade, and a null selection counts as
            // a plain update.
            if (info?.IsUpgrade ?? false)
            {
                DoUpgrade(info);
                return;
            }
            btnNext.Enabled = false;

            lblUpdateStatus.Text = "Updating...";
            excludedInstances.Clear();
            // Unchecked rows mark instances to skip; the instance text is read from the third
            // column here but from the second column in the remove list.
            foreach (ListViewItem item in lbxUSites.Items)
                if (!item.Checked)
                    excludedInstances.Add(item.SubItems[2].Text);
            updateWorker.RunWorkerAsync();
        }
        private void DoUpgrade(UpdateInfo info)
        {
            btnNext.Enabled = false;

            lblUpdateStatus.Text = "Upgrading...";
            // The upgrade starts with an empty exclusion list, so no instance is skipped.
            excludedInstances.Clear();

            upgradeWorker.RunWorkerAsync();
        }

        private void DoRemove()
        {
            btnNext.Enabled = false;

            lblUpdateStatus.Text = "Removing...";
            excludedInstances.Clear();
            // Unchecked rows in the remove list are excluded by their second-column text before
            // removeWorker starts.
            foreach (ListViewItem item in lvRemoveInstances.Items)
                if (!item.Checked)
                    excludedInstances.Add(item.SubItems[1].Text);

            removeWorker.RunWorkerAsync();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // The pre-decrement steps the cursor back one entry. Passing false stops the
            // properties tab from skipping itself, so Back can land on it.
            tabWizard.SelectedIndex = tabOrder[--tabIndex];
            btnBack.Enabled = tabWizard.SelectedIndex > 0;
            HandleWizardChange(false);
        }

        private void btnBrowseInstall_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current path, and only OK replaces it.
            folderBrowserDialog1.SelectedPath = ddlInstallPath.Text;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                ddlInstallPath.Text = folderBrowserDialog1.SelectedPath;
        }

        /// <summary>
        /// Reads the string value "Service" from the installer's HKLM key, creating the key when it
        /// is absent. A non-string value gives null through the as cast.
        /// </summary>
        private string GetEndpointAddress()
        {
            string ret = "";
            var appKey = @"Software\Artisan\Installer\";
            var appRoot = Registry.LocalMachine.OpenSubKey(appKey);
            if (appRoot == null)
                appRoot = Registry.LocalMachine.CreateSubKey(appKey);
            try
            {
                // A failed read is swallowed, leaving the empty default.
                ret = appRoot.GetValue("Service") as string;
            }
            catch
            {
            }
            appRoot.Close();
            return ret;
        }

        /// <summary>
        /// Works like GetEndpointAddress but reads the "ApiUrl" value.
        /// </summary>
        private string GetApiUrl()
        {
            string ret = "";
            var appKey = @"Software\Artisan\Installer\";
            var appRoot = Registry.LocalMachine.OpenSubKey(appKey);
            if (appRoot == null)
                appRoot = Registry.LocalMachine.CreateSubKey(appKey);
            try
            {
                ret = appRoot.GetValue("ApiUrl") as string;
            }
            catch
            {
            }
            appRoot.Close();
            return ret;
        }
    }
}
