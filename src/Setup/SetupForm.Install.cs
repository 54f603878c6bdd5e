/*
 * Installs one part of an application onto this machine and expands the placeholder tokens found
 * in its settings. RunInstallProcess works in a fixed order: check the version, write the registry
 * records, stop the service, copy files, run the IIS and database setup, write the properties,
 * apply XML, registry and file edits, run the extra processes, and finally start or register the
 * service. ProcessValue is the shared token expander used by every one of those steps. It reads
 * form state such as the selected application, the database credentials, the site URL and the
 * property grid, so that state must be filled in before installing. Status text reaches the UI
 * thread through SetInstallStatus.
 */
using Microsoft.Win32;
using RALRITIA.Common;
using RALRITIA.Common.Infrastructure;
using RALRITIA.Setup.Components;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using RALRITIA.InstallerApi;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Installer.Db;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Installer;
using RALRITIA.Setup.Installer.Web;

namespace RALRITIA.Setup {
    public  partial class SetupForm : Form {
        /// <summary>
        /// Win32 imports for releasing mouse capture and sending a raw window message to a window
        /// handle.
        /// </summary>
        [DllImportAttribute("user32.DLL", EntryPoint = "ReleaseCapture")]
        private static extern void ReleaseCapture();

        [DllImportAttribute("user32.DLL", EntryPoint = "SendMessage")]
        private static extern void SendMessage(System.IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// API client and downloaded manifest held by the form for the other wizard steps.
        /// </summary>
        private readonly InstallerApiClient client;

        private RALRITIA.InstallerApi.Domain.InstallManifest manifest;

        private const int cGrip = 16;      // Grip size 
        /// <summary>
        /// Single static reference to the form.
        /// </summary>
        private static SetupForm instance;

        /// <summary>
        /// The logger is public, and its RawLog collects errors from XML processing during
        /// installs.
        /// </summary>
        public readonly Logger logger;
        private readonly InstallationFileIO fileIO;
        private readonly IISApplicationService iisApplicationService;
        private readonly DatabaseService databaseService;

        /// <summary>
        /// Control fields for the wizard pages, one TabPage per step, plus their inputs and the
        /// background workers that run install, update, repair, remove and upgrade off the UI
        /// thread.
        /// </summary>
        private Panel panel1;
        private PictureBox pictureBox1;
        private Label lblSubTitle;
        private Label lblTitle;
        private BetterTabControl tabWizard;
        private TabPage tabSelectApp;
        private TabPage tabMode;
        private NativeTreeView tvApplication;
        private Button btnCancel;
        private Button btnNext;
        private Label lblAppTitle;
        private RichTextBox lblAppInfo;
        private Label lblAppVersion;
        private TabPage tabVerifyFiles;
        private ProgressBar downloadProgress;
        private Label lblVerifyFilesStatus;
        private BackgroundWorker verifyFilesWorker;
        private TabPage tabCheckInstalls;
        private Label lblCheckInstalls;
        private TabPage tabInstallTarget;
        private Button btnCreateNewSite;
        private ComboBox ddlSite;
        private Label label1;
        private ComboBox ddlAppPools;
        private Label label3;
        private TextBox tbxVirtualDirectory;
        private Label label2;
        private Button btnCreateNewPool;
        private Label lblTargetError;
        private TabPage tabDatabase;
        private Button btnBack;
        private TabPage tabOptions;
        private Button btnBrowseInstall;
        private Label lblInstallPath;
        private FolderBrowserDialog folderBrowserDialog1;
        private ListView lvInstallParts;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private TabPage tabInstall;
        private Label lblInstallStatus;
        private ProgressBar installProgress;
        private BackgroundWorker installWorker;
        private TextBox tbxInstallError;
        private TabPage tabComplete;
        private Label lblCompleted;
        private TabPage tabProperties;
        private PropertyRenderer installProperties;
        private TabPage tabSelectUpdate;
        private GroupBox groupBox2;
        private TableLayoutPanel tableLayoutPanel1;
        private ComboBox ddlUpdateInstance;
        private Label lblUpgradeInstance;
        private Label lblUpdateIPath;
        private Label lblUInstallPath;
        private Label lblUVersionLabel;
        private Label lblUVersion;
        private Label lblUSites;
        private TabPage tabUpdating;
        private BackgroundWorker updateWorker;
        private ProgressBar updateProgress;
        private Label lblUpdateStatus;
        private TextBox tbxUpdateError;
        private ComboBox ddlInstallPath;
        private System.Windows.Forms.Timer timerInsertDbData;
        private Button btnRedeemBeta;
        private TextBox tbxBetaCode;
        private Label lblInBeta;
        private Button btnNewDb;
        private Button btnExistingDb;
        private Panel pnlNewDb;
        private Label label11;
        private GroupBox gbxNewDatabase;
        private GroupBox groupBox3;
        private ComboBox ddlNewDbServer;
        private Label label12;
        private Button btnDbSAConnect;
        private TextBox tbxDbSAPassword;
        private Label label14;
        private TextBox tbxDbSAUsername;
        private Label label13;
        private CheckBox cbxDbUseWindowsCred;
        private TextBox tbxDbNewName;
        private Label label15;
        private TextBox tbxDbNewPassword;
        private Label label17;
        private CheckBox cbxDbNewUser;
        private TextBox tbxDbNewUsername;
        private Label label16;
        private Button btnNewDbCreate;
        private Button btnGeneratePassword;
        private TabPage tabRepair;
        private ListView lvRepairInstances;
        private ComboBox ddlRepairInstallation;
        private Label label21;
        private ColumnHeader columnHeader3;
        private Label lblRepairVersion;
        private ColumnHeader columnHeader4;
        private Label lblLogInfo;
        private Label label22;
        private TabPage tabRemove;
        private ComboBox ddlRemoveInstallation;
        private Label label23;
        private ListView lvRemoveInstances;
        private Label label24;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private CheckBox cbxRemKeepFiles;
        private CheckBox cbxRemKeepDb;
        private Label label25;
        private TabPage tabRemoving;
        private TextBox tbxRemovingError;
        private Label label26;
        private ListView lbxUSites;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private BackgroundWorker removeWorker;
        private ExistingDbControl existingDbControl1;
        private Button btnClose;
        private StyledButtonControl btnInstall;
        private StyledButtonControl btnUpdate;
        private StyledButtonControl btnRepair;
        private StyledButtonControl btnRemove;
        private ComboBox ddlInstallDataPath;
        private Button btnBrowseData;
        private Label lblDataPath;
        private TabPage tabEULA;
        private CheckBox cbxReadEULA;
        private TextBox tbxEULA;
        private TabPage tabUpgrade;
        private ComboBox ddlUpgradePath;
        private Button button1;
        private Label label4;
        private BackgroundWorker upgradeWorker;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;

        /// <summary>
        /// Local folder of extracted files for the selected application's latest version. For
        /// example, an installCache of C:\Cache, ID 7 and version 2.1 give
        /// C:\Cache\Install7.2.1\Files\ with a trailing backslash. ProcessValue substitutes this
        /// for the $installFiles$ token.
        /// </summary>
        public string InstallFiles {
            get { return string.Format("{0}\\Install{1}.{2}\\Files\\", installCache, selectedApplication.ID, selectedApplication.LatestVersion.Version); }
        }

        /// <summary>
        /// While an update runs, status goes to the update page's label; otherwise it goes to the
        /// install page's label.
        /// </summary>
        private Label StatusLabel {
            get { return IsUpdating ? lblUpdateStatus : lblInstallStatus; }
        }

        /// <summary>
        /// Chooses between the two progress bars by the same IsUpdating rule as StatusLabel.
        /// </summary>
        private ProgressBar StatusProgressBar {
            get { return IsUpdating ? updateProgress : installProgress; }
        }

        /// <summary>
        /// Hands each value in the XML documents to ProcessValue with the installation's own
        /// properties, so $propertyN$ tokens read from the installation rather than from the
        /// property grid.
        /// </summary>
        private void ProcessXmlDoc(InstallXml[] xmlDocs, InstallationInformation installation, string[] dataPaths, StringBuilder errorLog) {
            NBInstallerEngine.ProcessXmlDocuments(xmlDocs, input => ProcessValue(input, installation, dataPaths), errorLog);
        }
        /// <summary>
        /// Explicit-path overload that passes no property collection, so $propertyN$ tokens here
        /// are read from the installProperties control.
        /// </summary>
        private void ProcessXmlDoc(InstallXml[] xmlDocs, string path, string instance, string dataPath, string[] dataPaths, StringBuilder errorLog) {
            NBInstallerEngine.ProcessXmlDocuments(xmlDocs, input => ProcessValue(input, instance, path, dataPath, dataPaths), errorLog);
        }

        /// <summary>
        /// Walks an XPath like a/b/c one segment at a time and creates each element that does not
        /// exist yet, returning the deepest node. Example: with parent set to the root element and
        /// first true, "a" is looked up from the document itself and appended under parent if not
        /// found; the call then recurses with "b" and first false, searching only under that node.
        /// </summary>
        private static XmlNode MakeXPath(XmlDocument doc, XmlNode parent, string xpath, bool first)
        {
            // Trim removes leading and trailing slashes. When the path is used up, Split yields a
            // single empty segment, which ends the recursion by returning parent.
            string[] arrXPath = xpath.Trim('/').Split('/');
            string nextNodeInXPath = arrXPath.First();
            if (string.IsNullOrEmpty(nextNodeInXPath))
                return parent;
            else
            {
                XmlNode node;
                if (parent == null)
                {
                    // With no parent, the segment becomes an element appended directly to the
                    // document, that is, its root element.
                    node = doc.AppendChild(doc.CreateElement(nextNodeInXPath));
                }
                else
                {
                    // Only the first level is searched from the document. Deeper levels are
                    // searched relative to the node just found or created.
                    node = first ? doc.SelectSingleNode(nextNodeInXPath) : parent.SelectSingleNode(nextNodeInXPath);
                    if (node == null)
                        node = parent.AppendChild(doc.CreateElement(nextNodeInXPath));
                }

                // rejoin the remainder of the array as an xpath expression and recurse
                string rest = String.Join("/", arrXPath.Skip(1).ToArray());

                return MakeXPath(doc, node, rest, false);
            }
        }

        /// <summary>
        /// Public entry point that takes instance, paths and properties from an
        /// InstallationInformation.
        /// </summary>
        public string ProcessValue(string input, InstallationInformation installation, string[] dataPaths, bool supportEncryptedConnection = false) {
            return ProcessValue(input, installation.Instance, installation.Path, installation.DataPath, dataPaths, supportEncryptedConnection, installation.Properties);
        }
        /// <summary>
        /// Expands tokens in stages, and the order matters. First come fixed tokens, then
        /// $propertyN$, then $reg[...]$, then $replace[...]$, so later stages see values already
        /// resolved by earlier ones. A "??" fallback is applied last, and slashes are then
        /// normalised by FixValue.
        /// </summary>
        private string ProcessValue(string input, string instance, string installPath, string installDataPath, string[] dataPaths, bool supportEncryptedConnection = false, InstallationPropertyInformationCollection propertyInformationCollection = null) {
            // When the input mentions any of the part's data paths, compared case-insensitively,
            // $installpath$ resolves to the data path instead. Example: dataPaths {"App_Data"} and
            // input "$installpath$\App_Data\db" expand under installDataPath. With no data path
            // set or no dataPaths given, the install path is kept.
            if (!string.IsNullOrWhiteSpace(installDataPath) && (dataPaths?.Any()??false)) {

                var txt = input.ToLower();
                foreach (var x in dataPaths) {
                    if (!txt.Contains(x.ToLower())) continue;
                    installPath = installDataPath;
                    break;
                }
            }

            // Token names are matched case-sensitively by string.Replace. Database user and
            // password are DPAPI-encrypted with machine scope only when supportEncryptedConnection
            // is set.
            string value = input.Replace("$instance$", instance)
                    .Replace("$installpath$", installPath)
                    .Replace("$installFiles$", InstallFiles)
                    .Replace("$dbUserName$", supportEncryptedConnection ? EncryptData(dbUser, DataProtectionScope.LocalMachine) : dbUser)
                    .Replace("$dbPassword$", supportEncryptedConnection ? EncryptData(dbPassword, DataProtectionScope.LocalMachine) : dbPassword)
                    .Replace("$dbServer$", dbHost)
                    .Replace("$dbCatalog$", dbCatalog)
                    .Replace("$version$", selectedApplication.LatestVersion.Version)
                    .Replace("$siteUrl$", siteUrl)
                    .Replace("$server$", MachineNameProvider.Get());


            // Replaces $propertyN$, matched case-insensitively, with the value at index N, from
            // the passed collection when there is one and from the property grid otherwise. One
            // try wraps the whole loop, so the first failing lookup is logged and any later
            // property tokens stay unexpanded.
            MatchCollection matches = Regex.Matches(value, "\\$property([\\d]+)\\$", RegexOptions.IgnoreCase);
            int propIndex;
            try {
                foreach (Match match in matches) {
                    if (int.TryParse(match.Groups[1].Value, out propIndex))
                        value = value.Replace(match.Value, propertyInformationCollection == null ? installProperties.GetValue(propIndex).ToString() : propertyInformationCollection.Get(propIndex).ToString());
                }
            } catch (Exception ex) { logger.Write("Could not resolve a property: " + ex.Message); }

            // Matches $reg[subkey:name]$ or $reg[subkey:name:default]$. The subkey may be empty,
            // and the third group keeps its leading colon, which is stripped below.
            matches = Regex.Matches(value, "\\$reg\\[([^\\:]*)\\:([^\\]\\:]+)(\\:[^\\]]+)?\\]\\$", RegexOptions.IgnoreCase);
            if (matches != null) {
                // Values are read under HKLM\Software\<group>\<application>\<instance>\. That key
                // is opened writable, or created, before any match is examined.
                string regPath = string.Format("Software\\{0}\\{1}\\{2}\\", selectedGroup.Name, selectedApplication.Name, instance);
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                if (regKey == null) regKey = Registry.LocalMachine.CreateSubKey(regPath);

                string regValueDefault = null;
                foreach (Match match in matches) {
                    string regValue = null;
                    string regSubfolder = match.Groups[1].Value;
                    string regValueKey = match.Groups[2].Value;
                    // The default resets to empty for each match, so one token's default never
                    // carries over to the next.
                    if (match.Groups.Count > 3 && !string.IsNullOrEmpty(match.Groups[3].Value))
                        regValueDefault = match.Groups[3].Value.Substring(1);
                    else
                        regValueDefault = "";
                    // A named subfolder is opened read-only beneath the instance key. If it is
                    // missing, the default is used.
                    if (!string.IsNullOrEmpty(regSubfolder)) {
                        RegistryKey sfKey = regKey.OpenSubKey(regSubfolder);
                        if (sfKey != null) {
                            try {
                                regValue = sfKey.GetValue(regValueKey) as string;
                            } catch { }
                            sfKey.Close();
                        }
                    } else {
                        try {
                            regValue = regKey.GetValue(regValueKey) as string;
                        } catch { }
                    }
                    // Only string registry values are used. A missing, non-string or unreadable
                    // value falls back to the default. Example: "$reg[:Port:80]$" gives 80 when
                    // Port is absent.
                    value = value.Replace(match.Value, regValue ?? regValueDefault);
                }
            }

            // Matches $replace[input|pattern|replacement]$ and substitutes the regex replacement
            // of the input. Example: "$replace[a.b.c|\.|-]$" becomes "a-b-c". Neither input nor
            // pattern may contain a pipe.
            matches = Regex.Matches(value, "\\$replace\\[([^|]+)\\|([^|]+)\\|([^]]*)\\]\\$", RegexOptions.IgnoreCase);
            foreach (Match match in matches) {
                string result = Regex.Replace(
                    match.Groups[1].Value ?? "",
                    match.Groups[2].Value ?? "",
                    (match.Groups[3].Value ?? "").Replace("$", "$$"),
                    RegexOptions.IgnoreCase
                );

                value = value.Replace(match.Value, result);
            }

            // Splits at the first "??" only. The left side wins unless it is blank. Example:
            // "$reg[:Port]$??8080" with Port missing becomes "??8080", and the result is 8080.
            int fallbackIndex = value.IndexOf("??");
            if (fallbackIndex >= 0) {
                string primary = value.Substring(0, fallbackIndex);
                string fallback = value.Substring(fallbackIndex + 2);
                value = string.IsNullOrWhiteSpace(primary) ? fallback : primary;
            }
            return FixValue(value);
        }

        private string FixValue(string value) {
            if (value.Contains("://")) {
                value = value.Replace("//", "/").Replace(":/", "://");
            } else {
                value = value.Replace("\\\\", "\\");
                if (value.StartsWith("\\") && !value.StartsWith("\\\\")) {
                    value = "\\" + value;
                }
            }
            return value;
        }


        /// <summary>
        /// Looks a service up by name, case-insensitively, and runs the callback on it. Every
        /// ServiceController is disposed after its loop pass, so the callback must not keep the
        /// reference. Exceptions from the callback are logged, not thrown, and a missing service
        /// simply means the callback never runs.
        /// </summary>
        private void EnterServiceScope(string name, Action<ServiceController> scope) {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services) {
                using (service) {
                    if(string.Compare(service.ServiceName, name, true) == 0) {
                        try {
                            scope?.Invoke(service);
                        } catch (Exception ex) { logger.Write(ex.Message); }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 16-character password. Each character comes from four random bytes read as a
        /// uint, taken modulo the length of ValidPwdChars to pick an index.
        /// </summary>
        private string GetRandomPassword() {
            char[] chrArray = new char[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider()) {
                byte[] buffer = new byte[4];
                for (var i = 0; i < 16; i++) {
                    rng.GetBytes(buffer);
                    chrArray[i] = ValidPwdChars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)ValidPwdChars.Length)];
                }
            }
            return new String(chrArray);
        }

        /// <summary>
        /// Protects a string with DPAPI under the given scope using 32 random non-zero entropy
        /// bytes. The result is "!L!&lt;entropy base64&gt;!&lt;cipher base64&gt;", or "!U!..." for
        /// the current user. The entropy is stored alongside the ciphertext because the same bytes
        /// are needed to unprotect it.
        /// </summary>
        public String EncryptData(string data, DataProtectionScope scope) {
            Byte[] entropy = new Byte[32];
            RNGCryptoServiceProvider rngCSP = new RNGCryptoServiceProvider();
            rngCSP.GetNonZeroBytes(entropy);

            string scopeL = "U";
            switch(scope) {
                case DataProtectionScope.CurrentUser: scopeL = "U"; break;
                case DataProtectionScope.LocalMachine: scopeL = "L"; break;
                default: break;
            }

            return string.Format("!{0}!{1}!{2}", scopeL, Convert.ToBase64String(entropy), Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), entropy, scope)));
        }
        
        /// <summary>
        /// Installs one part of an installation. It returns without doing anything when
        /// VersionValidator rejects the destination. An identical version skips only the file copy,
        /// and every other step still runs so settings are reapplied.
        /// </summary>
        void RunInstallProcess(InstallationInformation installation, InstallPart part) {
            bool is64Bit = SysIs64Bit;

            var allowInstall = true;

            var installFiles = InstallationCache.GetInstallationFiles(installation, part);
            var databasePath = InstallationCache.GetDatabaseFiles(installation, part);

            var destination = installation.GetDestination(part);
            bool sameVersion;
            if (!VersionValidator.IsValid(destination, out sameVersion)) return;
            allowInstall = !sameVersion;
            destination.Ensure();

            // Both registry handles are disposed at the end of the install, so every registry
            // write for the part happens inside this block.
            using (var installationRegistry = installation.GetRegistry()) {
                using (var instanceRegistry = installationRegistry.GetInstance()) {
                    instanceRegistry.Ensure();

                    instanceRegistry.WriteInstallInformation(installation);

                    var partRegistry = instanceRegistry.GetPartRegistry(part);
                    partRegistry.Ensure();

                    // The part's registry records where its files went, as the destination cast to
                    // a string.
                    partRegistry.InstallPath = (string)destination;

                    // A running service is stopped and waited on before copying, because Windows
                    // does not let files held by a running process be overwritten.
                    if (part.IsService) {
                        EnterServiceScope(part.ServiceName, (service) => {
                            SetInstallStatus("Stopping service...");
                            if (service.Status == ServiceControllerStatus.Running) {
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped);
                            }
                        });
                    }

                    SetInstallStatus("Copying files..");
                    if (allowInstall) { fileIO.CopyFiles(installFiles, destination); }    // Copy all that is basically below install path

                    // Directory copies tagged BeforeInstall run here. Those tagged AfterInstall
                    // run only after properties are written and directories are created.
                    fileIO.CopyDirectories(installation, part, FileIODirectoryCopyMode.BeforeInstall);   // If we have any specialized directory settings

                    if (part.IsWebApplication) {
                        iisApplicationService.Install(installation, destination, instanceRegistry, part);
                    }

                    if (part.HasDb) {
                        databaseService.Install(installation, partRegistry, part, databasePath);
                    }
                    // ODBC drivers are installed for every part, whether or not it has a database.
                    databaseService.InstallOdbcDrivers(installation, part);

                    if (part.Properties != null) {
                        for (var propI = 0; propI < part.Properties.Count; propI++) {
                            var propC = part.Properties[propI];

                            // A property name without a backslash is written as a value on the
                            // part's own key. Otherwise it is split at the last backslash.
                            // Example: "Mail\Smtp\Host" writes value Host under the installation
                            // registry path plus "Mail\Smtp" in HKLM, creating that key if needed.
                            if (!propC.RegistryName.Contains('\\')) partRegistry.Key.SetValue(propC.RegistryName, installation.Properties.Get(propC));
                            else {
                                var regPath = propC.RegistryName.Substring(0, propC.RegistryName.LastIndexOf('\\') + 1);
                                var regName = propC.RegistryName.Substring(regPath.Length);

                                var subKey = Registry.LocalMachine.OpenSubKey(installationRegistry.Path + regPath.Trim('\\'), true);
                                if (subKey == null) subKey = Registry.LocalMachine.CreateSubKey(installationRegistry.Path + regPath.Trim('\\'));
                                subKey.SetValue(regName, installation.Properties.Get(propC));
                                subKey.Close();
                            }
                        }
                    }

                    fileIO.CreateDirectories(installation, part);

                    fileIO.CopyDirectories(installation, part, FileIODirectoryCopyMode.AfterInstall);

                    if (part.XmlDocuments != null) {
                        // XML edits run after files and directories exist, so the documents they
                        // target are already in place. Errors collect in the logger's raw log.
                        ProcessXmlDoc(part.XmlDocuments, installation, part.DataPaths, logger.RawLog);
                    }

                    if (part.RegistryUpdates != null && part.RegistryUpdates.Length != 0) {
                        foreach (InstallRegistry update in part.RegistryUpdates) {
                            string uKey = update.Key;
                            // A 32-bit key on a 64-bit system is redirected. Example:
                            // "HKEY_LOCAL_MACHINE\SOFTWARE\Foo" becomes
                            // "HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Foo". This happens before
                            // token expansion, so only text that is literally in the key is
                            // rewritten.
                            if (update.Is32BitKey && is64Bit) uKey = Regex.Replace(uKey, "\\\\SOFTWARE\\\\", "\\SOFTWARE\\Wow6432Node\\", RegexOptions.IgnoreCase);
                            uKey = ProcessValue(uKey, installation, part.DataPaths);
                            if (update.Values != null) {
                                foreach (var val in update.Values) {
                                    // Only string values are expanded, and only those may be
                                    // encrypted per SupportEncryptedConnectionString. Other value
                                    // types are written unchanged through Registry.SetValue, which
                                    // takes the full key name.
                                    if (val.Value is string)
                                        Microsoft.Win32.Registry.SetValue(uKey, val.Name, ProcessValue(val.Value as string, installation, part.DataPaths, part.SupportEncryptedConnectionString));
                                    else
                                        Microsoft.Win32.Registry.SetValue(uKey, val.Name, val.Value);
                                }
                            }
                        }
                    }

                    if (part.FileRegex != null && part.FileRegex.Length != 0) {
                        foreach (var r in part.FileRegex) {
                            // Each file edit reads the whole file, applies the pattern
                            // case-insensitively, and rewrites it. Missing files are skipped, and
                            // read or write errors are logged. The expanded replacement goes to
                            // Regex.Replace as a substitution pattern, so group references like $1
                            // in it still work.
                            string srcFile = ProcessValue(r.File, installation, part.DataPaths);
                            if (File.Exists(srcFile)) {
                                try {
                                    using (StreamReader sr = new StreamReader(srcFile)) {
                                        string content = sr.ReadToEnd();
                                        sr.Close();
                                        content = Regex.Replace(content, r.Pattern, ProcessValue(r.Replacement, installation, part.DataPaths), RegexOptions.IgnoreCase);
                                        using (StreamWriter sw = new StreamWriter(srcFile)) {
                                            sw.Write(content);
                                            sw.Flush();
                                            sw.Close();
                                        }
                                    }
                                } catch (Exception ex) { logger.Write(ex.Message); }
                            }
                        }
                    }

                    if (part.Exec != null && part.Exec.Length != 0) {
                        SetInstallStatus("Executing additional processes...");
                        foreach (string e in part.Exec) {
                            // Each command is expanded and started without waiting for it. Start
                            // failures are logged and the remaining commands still run.
                            try { Process.Start(ProcessValue(e, installation, part.DataPaths)); } catch (Exception ex) { logger.Write(ex.Message); }
                        }
                    }

                    if (part.IsService) {
                        bool serviceInstalled = false;
                        // The flag records whether the service exists at all. If it does, it is
                        // started unless it is already running.
                        EnterServiceScope(part.ServiceName, (service) => {
                            serviceInstalled = true;
                            SetInstallStatus("Starting service...");
                            if (service.Status == ServiceControllerStatus.Running) return;
                            service.Start();
                        });

                        // Perhaps installation failed? Brute force approach.
                        if (!serviceInstalled) {
                            // The service executable is looked for first under the part's
                            // destination and then under the installation root. If it is in
                            // neither place, the service is left alone.
                            var serviceExe = (string)destination + "\\" + part.ServiceExe;
                            if (!File.Exists(serviceExe))
                                serviceExe = installation.Path + "\\" + part.ServiceExe;

                            if (File.Exists(serviceExe)) {
                                Process.Start(serviceExe, "/install");
                                // After "/install" is launched, the loop polls the service list up
                                // to 6000 times without any delay. Once the service shows up, the
                                // callback sets the counter to 10000000, which ends the loop after
                                // that one start attempt.
                                for (int checkController = 0; checkController < 6000; checkController++)
                                {
                                    EnterServiceScope(part.ServiceName, (service) => {
                                        checkController = 10000000;
                                        SetInstallStatus("Starting service...");
                                        if (service.Status == ServiceControllerStatus.Running) return;
                                        service.Start();
                                    });
                                }
                            }
                        }
                    }

                    logger.Flush();
                    // The final status fills the bar to 100 and hides it.
                    SetInstallStatus("Done", 100, false);
                }
            }
        }

        /// <summary>
        /// All control updates go through ThreadUpdate, so workers can call this from background
        /// threads. The progress value defaults to 0 and the bar shows by default.
        /// </summary>
        public void SetInstallStatus(string text, int progress = 0, bool showProgress = true) {
            ThreadUpdate(() => {
                this.StatusLabel.Text = text;
                this.StatusProgressBar.Value = progress;
                this.StatusProgressBar.Visible = showProgress;
                return 0;
            });
        }

        /// <summary>
        /// Changes only the progress value and leaves the label and the bar's visibility as they
        /// are.
        /// </summary>
        public void SetInstallProgress(int progress) {
            ThreadUpdate(() => {
                this.StatusProgressBar.Value = progress;
                return 0;
            });
        }
    }
}
