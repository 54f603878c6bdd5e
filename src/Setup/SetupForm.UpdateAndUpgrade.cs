/*
 * Implements the update and upgrade side of the setup wizard: it loads the application list from
 * the back-end API, builds the wizard tree, and then rebuilds installed instances. UpdateDatabase
 * applies a table-structure diff, then the part script, data files, property scripts and
 * per-instance SQL files. UpdateWebApplication sets up IIS pools, applications, virtual
 * directories, web.config edits, the connection file and folder ACLs. For an upgrade,
 * upgradeWorker_DoWork reads the UI selections and builds an UpgradeInformation; RunUpgradeProcess
 * then removes each instance's old IIS entries, moves or cleans its files and reinstalls every
 * part. Most steps write to a shared StringBuilder or the logger and push progress through
 * ThreadUpdate; flags such as inChangeDbMode, verboseDbScripts and skipUpdateWriteAccess change
 * what each step does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Common.Domain.IIS;
using RALRITIA.Common.Domain;
using RALRITIA.Setup.Domain;
using RALRITIA.Common.Infrastructure;
using RALRITIA.Setup.Installer;
using RALRITIA.Setup.Installer.Web;
using RALRITIA.Setup.Installer.Db;
using RALRITIA.InstallerApi;
using RALRITIA.Setup.Installer.IO;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Helpers;
using static RALRITIA.Setup.SetupForm;

namespace RALRITIA.Setup
{
    public partial class SetupForm : Form
    {
        /// <summary>
        /// Gets the connection to the back-end
        /// </summary>
        public InstallerApiClient Client { get { return client; } }

        /// <summary>
        /// Backing field for ApplicationGroups; it stays null until the property is first read.
        /// </summary>
        private InstallerAppGroupList m_applicationGroups = null;

        /// <summary>
        /// Gets all available applications
        /// </summary>
        public InstallerAppGroupList ApplicationGroups
        {
            get
            {
                // Loads only once. After a failed call the field holds an empty list rather than
                // null, so the back-end is not asked again and the error box appears only once.
                if (m_applicationGroups == null)
                {
                    // includeInternalApplications decides which API call supplies the list.
                    m_applicationGroups = includeInternalApplications
                                                ? client.GetInternalApplications()
                                                : client.GetApplications();

                    if (m_applicationGroups == null)
                    {
                        // An empty list lets callers such as InitWizard enumerate without a null
                        // check; the tree simply stays empty.
                        m_applicationGroups = new InstallerAppGroupList();
                        MessageBox.Show(
                            "The installer was unable to contact the back-end located at '" + new Uri(client.ApiUrl).Host +
                            "', check your Internet connection and try again.\r\nIf this error persist you can request an offline installer package.",
                            "Error connecting to back-end", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }

                return m_applicationGroups;
            }
        }

        /// <summary>
        /// The constructor's offline branch reads Name and LatestVersion from this field, so it
        /// must already be set whenever offlinePackage is set.
        /// </summary>
        private InstallerApplication selectedApplication = null;

        /// <summary>
        /// Gets the selected application
        /// </summary>
        public InstallerApplication SelectedApplication { get { return selectedApplication; } }

        /// <summary>
        /// Passed to UpgradeInformation as the group of the application being upgraded.
        /// </summary>
        private InstallerAppGroup selectedGroup = null;

        /// <summary>
        /// Set in the constructor to a cache folder under the machine-wide application data folder.
        /// </summary>
        private string installCache = "";
        private IISManager iisManager = new IISManager();
        private NBDatabaseManager dbManager = new NBDatabaseManager();
        private RemoveManifest remManifest = null;
        public int UpgradeFromVersionId { get; set; }

        /// <summary>
        /// Together with tabOrder, this tracks the wizard's position; upgradeWorker_DoWork appends
        /// tab 8 to tabOrder after a successful upgrade.
        /// </summary>
        private int tabIndex = 0;
        private List<int> tabOrder = new List<int>() { 0, 15, 1, 2 };
        private List<InstallPart> partQueue = new List<InstallPart>();
        /// <summary>
        /// UpdateWebApplication reads this field, not its part argument, to decide whether to build
        /// a connection-string identifier; when it is null, the identifier stays empty.
        /// </summary>
        private InstallPart currentPart = null;
        private string instanceGuid = "";
        private string dbHost = "";
        private string dbCatalog = "";
        private string dbUser = "";
        private string dbPassword = "";
        private string siteUrl = "";
        private int lastSelectedSiteIndex = 0;

        private NBOfflinePackage offlinePackage = null;

        /// <summary>
        /// Mode flags. inChangeDbMode makes UpdateWebApplication skip the IIS application, virtual
        /// directory, web.config and write-access steps.
        /// </summary>
        private bool inCreateNewDbMode = false;
        private string newDbConnectionString = "";
        /// <summary>
        /// Defaults to true, so UpdateWebApplication grants folder write access only after this is
        /// cleared.
        /// </summary>
        private bool skipUpdateWriteAccess = true;
        /// <summary>
        /// When set, every SQL script is copied into the error log before it runs, so the log shows
        /// what was executed.
        /// </summary>
        private bool verboseDbScripts = false;
        private bool inRepairMode = false;
        private bool verboseFileCopy = false;
        private bool inChangeDbMode = false;
        /// <summary>
        /// Case-insensitive set of instance names. upgradeWorker_DoWork rebuilds it from the
        /// unchecked rows of the site list before each upgrade.
        /// </summary>
        private HashSet<string> excludedInstances = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private SetupMode Mode = SetupMode.Install;

        private bool includeInternalApplications = false;

        /// <summary>
        /// Gets a value indicating if the system is 64-bit
        /// </summary>
        public bool SysIs64Bit { get; }
            = (IntPtr.Size == 8);

        /// <summary>
        /// Gets a value indicating if the user is allowed to select the storage folder for the data
        /// </summary>
        public bool EnableDataPathSelection { get; private set; }
            = false;

        /// <summary>
        /// Gets the current instance of the setup form
        /// </summary>
        public static SetupForm Instance
        {
            // Assigned in the constructor, so it refers to the most recently created form.
            get { return instance; }
        }

        /// <summary>
        /// Set to true when upgradeWorker_DoWork starts the upgrade.
        /// </summary>
        public Boolean IsUpdating { get; private set; } = false;

        /// <summary>
        /// Manifest caches: install manifests keyed by string, remove manifests keyed by integer.
        /// </summary>
        private readonly Dictionary<String, InstallManifest> manifestCache = new Dictionary<String, InstallManifest>();
        private readonly Dictionary<Int32, RemoveManifest> removeManifestCache = new Dictionary<Int32, RemoveManifest>();

        private readonly String ValidPwdChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789!%";
        private String newDbAdminConnectionString = "";

        private readonly System.Drawing.Color border = System.Drawing.Color.FromArgb(64, 113, 179);
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Creates new instance of the SetupForm
        /// </summary>
        public SetupForm()
        {
            // Assigned first so that SetupForm.Instance is already available to anything the rest
            // of the constructor reaches.
            instance = this;

            // CommonApplicationData is shared by all users, so every account running the installer
            // uses the same cache folder.
            installCache = string.Format("{0}\\Northwind Software\\Installer\\Cache",
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

            if (!Directory.Exists(installCache))
                Directory.CreateDirectory(installCache);

            // Logger, file IO and the IIS and database services all receive this form and are
            // created before InitializeComponent.
            logger = new Logger(this);
            fileIO = new InstallationFileIO(this);

            iisApplicationService = new IISApplicationService(iisManager, this);

            databaseService = new DatabaseService(this);

            // In offline mode no client is created, so ApplicationGroups cannot be loaded;
            // InitWizard reads it only when offlinePackage is null.
            if (!IsOfflineInstaller())
            {
                string url = GetApiUrl();

                // GetApiUrl returning null or empty falls back to the built-in default endpoint.
                if (String.IsNullOrEmpty(url))
                    url = "https://services.northwind.example/InstallerApi";

                client = new InstallerApiClient(url);
            }

            // Controls exist only after InitializeComponent, so the EULA text and InitWizard must
            // come after it.
            InitializeComponent();
            tbxEULA.Text = Properties.Resources.EULA;
            InitWizard();

            if (offlinePackage != null)
            {
                // A beta offline package gets an extra title suffix and a disabled Install button;
                // other offline packages only get the offline suffix.
                if (offlinePackage.IsBeta)
                {
                    Text = Text + " (Offline Update Version)";
                    btnInstall.Enabled = false;
                }
                else
                {
                    Text = Text + " (Offline Mode)";
                }

                // Strips " 4.0" from the name, the same way the tree node labels do.
                lblAppTitle.Text = selectedApplication.Name.Replace(" 4.0", "");
                lblAppVersion.Text = string.Format("Version: {0} ({1})", selectedApplication.LatestVersion.Version,
                    selectedApplication.LatestVersion.Date.ToShortDateString());
                SetAppInfo();
                btnNext.Enabled = true;

                // Calls the Next handler directly with null arguments, so the wizard moves past
                // application selection without user input; the handler must cope with a null
                // sender.
                btnNext_Click(null, null);
            }

            // Adds a clickable button column at index 1 of the repair-instance list; clicks go to
            // buttonAction_Click.
            var listViewExtender = new ListViewExtender(lvRepairInstances);

            var btn = new ListViewButtonColumn(1);
            btn.Click += buttonAction_Click;
            btn.FixedWidth = true;
            listViewExtender.AddColumn(btn);

            // reset labels, unless the offline package's application is shown
            if (offlinePackage == null)
            {
                lblAppTitle.Text = "";
                lblAppVersion.Text = "";
                lblAppInfo.Text = "";
            }

            // ResizeRedraw repaints the whole form on every resize, not just the newly exposed
            // area.
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        private void InitWizard()
        {
            // Fills the new-database server drop-down with the known servers from DbHelper.
            string[] servers = DbHelper.GetKnownServers();
            ddlNewDbServer.Items.AddRange(servers);

            tabWizard.SendToBack();

            if (offlinePackage == null)
            {
                // Each group becomes a root node with the group ID in Tag, and each application
                // becomes a child node with the application ID in Tag.
                foreach (InstallerAppGroup ag in ApplicationGroups)
                {
                    TreeNode group = tvApplication.Nodes.Add(ag.DisplayName);
                    group.Tag = ag.ID;

                    foreach (InstallerApplication ia in ag.Applications)
                    {
                        // Applications whose latest version ID is below 1 get no node and so
                        // cannot be chosen.
                        if (ia.LatestVersion.ID < 1)
                            continue;

                        TreeNode app = group.Nodes.Add(ia.Name.Replace(" 4.0", ""));
                        app.Tag = ia.ID;
                    }
                }
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Exits only after the user answers Yes; No leaves the wizard as it is.
            if (MessageBox.Show("The installation is not yet complete. Are you sure you want to exit?", "Exit",
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                Application.Exit();
        }

        /// <summary>
        /// Update Database structure
        /// </summary>
        /// <param name="updateInfo">Update context</param>
        /// <param name="errorLog">Error logging</param>
        /// <param name="dbFiles">Source path of database files</param>
        /// <param name="instance">Instance identifier</param>
        /// <param name="part">Part being updated</param>
        /// <param name="regPart">IIS Connection Information Registry</param>
        /// <param name="scriptPath">Source path of instance scripts</param>
        private void UpdateDatabase(UpdateInfo updateInfo, StringBuilder errorLog, string dbFiles,
            string instance, InstallPart part, RegistryKey regPart, string scriptPath)
        {
            // Progress runs 0, 10, 20, 30, 40, 50 through the schema steps, and the rest up to 100
            // is shared among the data files.
            ThreadUpdate(() =>
            {
                lblUpdateStatus.Text = "Setting up database...";
                updateProgress.Value = 0;
                return 0;
            });

            // The registry stores the connection string in encrypted form; it is decrypted and
            // rebuilt using the instance name.
            string connectionString =
                NBConnectionStringHelper.DecryptAndRebuild(regPart.GetValue("ConnectionString") as string, instance);

            // dbFiles is joined to the file name without a separator, so it must end with a path
            // separator.
            NBDbTableCollection databaseModel =
                NBDbTableCollection.LoadFromFile(dbFiles + "Structure.db");

            using (DebugTimer.Start("Update database structure"))
            {
                // If no structure model loads, all schema scripts and part.Script are skipped, but
                // the data files and later scripts still run.
                if (databaseModel != null)
                {
                    // Compares the model from Structure.db with the live tables; the comparison
                    // supplies every generated script below.
                    NBDbTableCompareResult comparison = dbManager.CompareTables(databaseModel, dbManager.GetTables(connectionString, ""));

                    ThreadUpdate(() =>
                    {
                        updateProgress.Value = 10;
                        return 0;
                    });

                    if (verboseDbScripts) errorLog.AppendFormat("New Tables Script:\r\n{0}\r\n\r\n", comparison.GetCreateTableScript());
                    // Order matters: tables are created before columns are added or altered, and
                    // primary keys and the part's own script come after, so each step finds the
                    // objects the one before created.
                    dbManager.RunSQLScript(connectionString, comparison.GetCreateTableScript(), errorLog);

                    ThreadUpdate(() =>
                    {
                        updateProgress.Value = 20;
                        tbxUpdateError.Text = errorLog.ToString();
                        return 0;
                    });

                    if (verboseDbScripts) errorLog.AppendFormat("New Columns Script:\r\n{0}\r\n\r\n", comparison.GetNewColumnScript());
                    dbManager.RunSQLScript(connectionString, comparison.GetNewColumnScript(), errorLog);

                    ThreadUpdate(() =>
                    {
                        updateProgress.Value = 30;
                        tbxUpdateError.Text = errorLog.ToString();
                        return 0;
                    });

                    if (verboseDbScripts) errorLog.AppendFormat("Altered Columns Script:\r\n{0}\r\n\r\n", comparison.GetAlteredColumnScript());
                    dbManager.RunSQLScript(connectionString, comparison.GetAlteredColumnScript(), errorLog);

                    if (verboseDbScripts) errorLog.AppendFormat("Primary Key Updates Script:\r\n{0}\r\n\r\n", comparison.GetPrimaryKeyScript());
                    dbManager.RunSQLScript(connectionString, comparison.GetPrimaryKeyScript(), errorLog);

                    ThreadUpdate(() =>
                    {
                        updateProgress.Value = 40;
                        tbxUpdateError.Text = errorLog.ToString();
                        return 0;
                    });

                    if (verboseDbScripts) errorLog.AppendFormat("Update Script:\r\n{0}\r\n\r\n", part.Script);
                    dbManager.RunSQLScript(connectionString, part.Script, errorLog);

                    ThreadUpdate(() =>
                    {
                        updateProgress.Value = 50;
                        tbxUpdateError.Text = errorLog.ToString();
                        return 0;
                    });
                }
            }

            // Each .dbd file in dbFiles holds the data for one table and goes to InsertTableData.
            string[] files = Directory.GetFiles(dbFiles, "*.dbd");

            int processStep = 1;

            ThreadUpdate(() =>
            {
                // Splits the remaining bar evenly with integer division. At 50 with 4 files each
                // step is 12, ending at 98; with 0 files processStep stays 1 and is never used;
                // with more than 50 files the step is 0.
                if (files.Length > 0)
                    processStep = (100 - updateProgress.Value) / files.Length;
                return 0;
            });

            using (DebugTimer.Start("Update table content"))
            {
                foreach (string file in files)
                {
                    if (verboseDbScripts) errorLog.AppendFormat("Inserting Data: {0}\r\n", Path.GetFileNameWithoutExtension(file));
                    dbManager.InsertTableData(connectionString, file, errorLog);

                    ThreadUpdate(() =>
                    {
                        updateProgress.Value += processStep;
                        tbxUpdateError.Text = errorLog.ToString();
                        return 0;
                    });
                }
            }

            using (DebugTimer.Start("Property scripts"))
            {
                // Each property script has its instance and path placeholders filled by
                // ProcessValue before it runs; the error box is refreshed once after all of them.
                if (part.PropertyScripts != null && part.PropertyScripts.Count > 0)
                {
                    foreach (string script in part.PropertyScripts)
                    {
                        if (verboseDbScripts) errorLog.AppendFormat("Property Script:\r\n{0}\r\n\r\n", script);
                        dbManager.RunSQLScript(connectionString, ProcessValue(script, instance,
                            updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths, false), errorLog);
                    }

                    ThreadUpdate(() =>
                    {
                        tbxUpdateError.Text = errorLog.ToString();
                        return 0;
                    });
                }
            }

            // Only top-level .sql files are run. Directory.GetFiles does not guarantee an order,
            // so these scripts should not depend on each other.
            if (Directory.Exists(scriptPath))
            {
                string[] instanceScripts = Directory.GetFiles(scriptPath, "*.sql", SearchOption.TopDirectoryOnly);
                if (instanceScripts.Length > 0)
                {
                    ThreadUpdate(() =>
                    {
                        lblUpdateStatus.Text = "Instance scripts...";
                        return 0;
                    });

                    foreach (string script in instanceScripts)
                    {
                        // Each file's read and run is guarded separately, so one unreadable script
                        // is logged and the next one still runs.
                        try
                        {
                            using (StreamReader data = new StreamReader(script))
                            {
                                string scriptContent = data.ReadToEnd();
                                if (verboseDbScripts) errorLog.AppendFormat("Instance Script:\r\n{0}\r\n\r\n", scriptContent);
                                dbManager.RunSQLScript(connectionString, ProcessValue(scriptContent, instance,
                                    updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths, false), errorLog);
                            }
                        }
                        catch (Exception ex)
                        {
                            errorLog.AppendLine(ex.Message);
                        }
                    }
                }
            }
        }

        private void UpdateWebApplication(UpdateInfo updateInfo, IISSite[] iisSites, string instance, InstallPart part, RegistryKey regPart, string destination, StringBuilder errorLog)
        {
            ThreadUpdate(() =>
            {
                lblUpdateStatus.Text = "Setting up IIS...";
                updateProgress.Value = 0;
                return 0;
            });

            // The trailing slash is trimmed so that "{app}/{vdir}" joins produce one slash. For
            // example "crm/" with "api" gives "crm/api", and an empty app with "api" gives "/api"
            // after the // replacement.
            string iisApplication = regPart.GetValue("IISApplication", "") as string;
            iisApplication = iisApplication.TrimEnd('/');

            // A missing value defaults to "-1"; a value that fails to parse leaves iisSiteId at 0.
            // Single throws unless exactly one site has that ID.
            long.TryParse(Convert.ToString(regPart.GetValue("SiteID", "-1")), out long iisSiteId);

            IISSite iisSite = iisSites.Single(a => a.ID == iisSiteId);

            ThreadUpdate(() =>
            {
                lblUpdateStatus.Text = "Setting up IIS... virtual directories";
                updateProgress.Value = 0;
                return 0;
            });

            // The pool is matched by exact, case-sensitive name here; RunUpgradeProcess compares
            // pool names case-insensitively.
            IISApplicationPool[] iisPools = iisManager.GetApplicationPools();
            bool hasPool = false;

            foreach (IISApplicationPool pool in iisPools)
                if (pool.Name == part.DefaultApplicationPool)
                {
                    hasPool = true;
                    break;
                }

            if (!hasPool)
            {
                iisManager.CreatePool(part.DefaultApplicationPool, part.PoolForce32Bit, part.PoolRuntimeVersion);
                // The list is reloaded after creating a pool, so the virtual directory loop below
                // can see the new pool.
                iisPools = iisManager.GetApplicationPools();
            }

            // Virtual directories listed for removal are removed before the main application is
            // added again.
            if (!inChangeDbMode && part.RemoveVirtualDirectories != null)
            {
                foreach (InstallVDir vd in part.RemoveVirtualDirectories)
                {
                    if (vd.IsApplication)
                    {
                        string appPath = string.Format("{0}/{1}", iisApplication, vd.VirtualDirectory).Replace("//",
                            "/");
                        iisManager.RemoveApplication(iisSite, appPath);
                    }
                    else iisManager.RemoveVPath(iisSite, iisApplication, vd.VirtualDirectory);
                }
            }

            if (!inChangeDbMode)
            {
                try
                {
                    // A failure to add the application is logged and the method goes on to the
                    // virtual directories.
                    iisManager.AddApplication(iisSite, iisApplication, destination, part.DefaultApplicationPool, true, part.SupportIISPreload);
                }
                catch (Exception ex)
                {
                    errorLog.AppendFormat(
                        "Could not add IIS Application: {4}\r\n   Site: {0}\r\n   AppPath: {1}\r\n   Path: {2}\r\n   Pool: {3}\r\n",
                        iisSite.Name, iisApplication, destination, part.DefaultApplicationPool, ex.Message);
                    ThreadUpdate(() =>
                    {
                        tbxUpdateError.Text = errorLog.ToString();
                        return 0;
                    });
                }
            }

            if (!inChangeDbMode && part.VirtualDirectories != null)
            {
                foreach (InstallVDir vd in part.VirtualDirectories)
                {
                    // Collapsing doubled backslashes also turns a UNC root such as \\server\share
                    // into \server\share, and the check below restores the leading backslash.
                    string dir = string.Format("{0}\\{1}\\", updateInfo.InstallPath, vd.PhysicalPath)
                        .Replace("$instance$", instance).Replace("\\\\", "\\");

                    // Fixes network path when missing first backslash
                    if (dir.StartsWith("\\") && !dir.StartsWith("\\\\"))
                    {
                        dir = "\\" + dir;
                    }
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                    // An application virtual directory gets its own pool, which is created if it
                    // does not already exist.
                    if (vd.IsApplication)
                    {
                        hasPool = false;

                        foreach (IISApplicationPool pool in iisPools)
                            if (pool.Name == vd.ApplicationPool)
                            {
                                hasPool = true;
                                break;
                            }

                        if (!hasPool)
                        {
                            iisManager.CreatePool(vd.ApplicationPool, vd.PoolForce32Bit, vd.PoolRuntimeVersion);
                            iisPools = iisManager.GetApplicationPools();
                        }

                        string appPath = string.Format("{0}/{1}", iisApplication, vd.VirtualDirectory).Replace("//", "/");

                        // Every application mapping is logged as "path -> folder (pool)", even
                        // when it succeeds.
                        errorLog.AppendLine(string.Format("{0} -> {1} ({2})", appPath, dir, vd.ApplicationPool));
                        iisManager.AddApplication(iisSite, appPath, dir, vd.ApplicationPool, true, part.SupportIISPreload);

                        if (vd.IsCgi)
                            iisManager.EnableCgiApplication(iisSite, appPath);
                    }
                    else iisManager.AddVPath(iisSite, iisApplication, vd.VirtualDirectory, dir);
                }
            }

            ThreadUpdate(() =>
            {
                lblUpdateStatus.Text = "Setting up IIS... web.config";
                updateProgress.Value = 0;
                return 0;
            });

            // By default Web.Config sits in destination; WebConfigCustomLocation points to another
            // file relative to InstallPath instead.
            if (!inChangeDbMode && part.WebConfigChanges != null && part.WebConfigChanges.Count > 0)
            {
                XmlDocument config = new XmlDocument();
                string webConfig = string.Format("{0}\\Web.Config", destination);

                if (!String.IsNullOrEmpty(part.WebConfigCustomLocation))
                    webConfig = string.Format("{0}\\{1}", updateInfo.InstallPath, part.WebConfigCustomLocation);

                config.Load(webConfig);

                foreach (InstallWebConfigUpdate update in part.WebConfigChanges)
                {
                    // Update.Path is an XPath expression, and every matching node is changed.
                    XmlNodeList nodes = config.SelectNodes(update.Path);

                    foreach (XmlNode node in nodes)
                    {
                        // An empty Attribute replaces the node's text. Otherwise the node is cast
                        // to XmlElement, which throws if the XPath selects something other than an
                        // element.
                        if (String.IsNullOrEmpty(update.Attribute))
                            node.InnerText = ProcessValue(update.Value, instance,
                                updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths, false);
                        else
                            ((XmlElement)node).SetAttribute(update.Attribute, ProcessValue(update.Value, instance,
                                updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths, false));
                    }
                }

                // Saved once, after all changes are applied.
                config.Save(webConfig);
            }

            // The connection file is written only for parts with a database, and only in repair
            // mode or when the part supports encrypted connection strings; any failure goes to the
            // error log.
            if (part.HasDb && (inRepairMode || part.SupportEncryptedConnectionString))
            {
                try
                {
                    string connectionString =
                        NBConnectionStringHelper.DecryptAndRebuild(regPart.GetValue("ConnectionString") as string, instance);
                    // Defaults to App_Data\NBConnections.xml under destination. NBConnectionPath
                    // overrides it relative to InstallPath, and both forms pass through
                    // ProcessValue.
                    string connFile = string.Format("{0}\\App_Data\\NBConnections.xml", destination);

                    if (!String.IsNullOrEmpty(part.NBConnectionPath))
                        connFile = string.Format("{0}\\{1}", updateInfo.InstallPath, part.NBConnectionPath);

                    connFile = ProcessValue(connFile, instance, updateInfo.InstallPath, updateInfo.InstallDataPath,
                        part.DataPaths, false);

                    string conIdent = "";

                    if (currentPart != null)
                        conIdent = currentPart.SupportConnectionStringIdent
                            ? string.Format("/LM/W3SVC/{0}/ROOT/{1}", iisSite.ID, iisApplication)
                            : "";

                    NBConnectionStringHelper.Add(connFile, string.Format("{0}/{1}/", iisSite.Host, iisApplication), connectionString,
                        part.SupportEncryptedConnectionString, conIdent);
                }
                catch (Exception ex)
                {
                    errorLog.AppendLine(ex.Message);
                }
            }

            ThreadUpdate(() =>
            {
                lblUpdateStatus.Text = "Setting up IIS... write access";
                updateProgress.Value = 0;
                return 0;
            });


            // Runs only outside change-database mode, when the part lists write paths and
            // skipUpdateWriteAccess has been cleared.
            if (!inChangeDbMode && part.WriteAccessPaths != null && !skipUpdateWriteAccess)
            {
                bool isCgi = part.IsCgi;
                StringBuilder accessMessage = new StringBuilder();

                // Search virtual directories for CGI apps.
                if (!isCgi && part.VirtualDirectories != null)
                {
                    foreach (InstallVDir vd in part.VirtualDirectories)
                        if (vd.IsCgi)
                        {
                            isCgi = true;
                            break;
                        }
                }

                string path = "";

                foreach (string accessPath in part.WriteAccessPaths)
                {
                    path = string.Format("{0}\\{1}\\", updateInfo.InstallPath, accessPath)
                        .Replace("$instance$", instance).Replace("\\\\", "\\");

                    // Fixes network path when missing first backslash
                    if (path.StartsWith("\\") && !path.StartsWith("\\\\"))
                    {
                        path = "\\" + path;
                    }

                    // The pool account comes from the registry, defaulting to NetworkService. This
                    // grant is not guarded, so a failure here leaves the method.
                    DirectoryAccess.GrantModify(path, regPart.GetValue("PoolUser", "NetworkService") as string);

                    // For CGI parts the two built-in IIS accounts also get modify rights. Their
                    // failures are collected and shown together in one message box after the loop.
                    if (isCgi)
                    {
                        try
                        {
                            DirectoryAccess.GrantModify(path, "BUILTIN\\IIS_IUSRS");
                        }
                        catch (Exception exc)
                        {
                            accessMessage.AppendFormat("Failed to grant BUILTIN\\IIS_IUSRS access to '{0}':\n  -", path);
                            accessMessage.AppendLine(exc.Message);
                        }

                        try
                        {
                            DirectoryAccess.GrantModify(path, @"NT AUTHORITY\IUSR");
                        }
                        catch (Exception exc)
                        {
                            accessMessage.AppendFormat("Failed to grant NT AUTHORITY\\IUSR access to {0}:\n  -", path);
                            accessMessage.AppendLine(exc.Message);
                        }
                    }
                }

                if (accessMessage.Length > 0)
                    MessageBox.Show(accessMessage.ToString(), "Error granting write access");
            }

            ThreadUpdate(() =>
            {
                lblUpdateStatus.Text = "Setting up IIS... done";
                updateProgress.Value = 0;
                return 0;
            });
        }

        private void RunUpgradeProcess(UpgradeInformation upgrade)
        {
            // The source installation's registry is disposed when the upgrade ends, including when
            // it throws.
            using (var installationRegistry = upgrade.GetSourceRegistry())
            {
                logger
                    .Write($"Starting upgrade of {selectedApplication.Name} version: {upgrade.Information.Version} -> {selectedApplication.LatestVersion.Version}\r\n" +
                           $"Start time:  {DateTime.Now.ToString("g")}\r\n" +
                           $"Initiated by: {Environment.UserName}\r\n" +
                           "---------------------------------------------------------------------\r\n\r\n")
                    .Flush();

                // Sites and pools are read once; the pool list is reloaded only after a new pool
                // is created.
                var iisSites = iisManager.GetWebSites();
                var iisPools = iisManager.GetApplicationPools();

                foreach (var instance in upgrade.Information.Instances)
                {
                    // Excluded instances are skipped only when the files move to a new
                    // destination; an in-place upgrade processes every instance.
                    if (upgrade.IsDestinationDifferent && upgrade.ExcludedInstances.Contains(instance))
                        continue;

                    logger
                        .Write("Upgrading: " + instance)
                        .Flush();

                    using (var instanceRegistry = installationRegistry.GetInstance(instance))
                    {
                        // First pass: for each part of the installed version's remove manifest,
                        // the old IIS entries are removed; parts with no registry data are
                        // skipped.
                        foreach (var part in upgrade.RemoveManifest.GetManifest(upgrade.Information.VersionID).Parts)
                        {
                            using (var partRegistry = instanceRegistry.GetPartRegistry(part))
                            {
                                if (!partRegistry.Exists)
                                    continue;

                                // Clean up IIS settings before uninstalling!
                                CleanIIS(iisSites, part, partRegistry);
                            }
                        }

                        var sourceInformation = upgrade.GetSourceInstallation(instance);
                        var installInformation = upgrade.GetDestinationInstallation(instance);

                        // One cleaner and one mover serve all parts of this instance, and
                        // installInformation is reused, collecting each part's registry properties
                        // in turn.
                        var cleaner = new DirectoryCleaner(installInformation, this);
                        var mover = new DirectoryMover(this, sourceInformation, installInformation);

                        // Second pass: each part of the new version's install manifest is
                        // reinstalled, using the settings stored in the registry.
                        foreach (var part in upgrade.InstallManifest.Parts)
                        {
                            using (var partRegistry = instanceRegistry.GetPartRegistry(part))
                            {
                                // Part might be new, so that it does not
                                // exist in the upgraded instance.
                                if (!partRegistry.Exists)
                                    continue;
                                
                                installInformation.LoadPropertiesFromRegistry(part, partRegistry);

                                if (part.HasDb)
                                {
                                    installInformation.ConnectionString = RALRITIA.Setup.Installer.Web.NBConnectionStringHelper.DecryptAndRebuild(partRegistry.ConnectionString, instance);
                                }

                                if (part.IsWebApplication)
                                {
                                    var iisApplication = partRegistry.Web.IISApplication.TrimEnd('/');
                                    var iisSiteId = partRegistry.Web.SiteID;

                                    var iisSite = iisSites.Single(a => a.ID == iisSiteId);

                                    // The pool is matched by case-insensitive name and created
                                    // from the part's defaults if it is missing.
                                    var iisPool = iisPools.FirstOrDefault(x => String.Compare(x.Name, part.DefaultApplicationPool, true) == 0);

                                    if (iisPool == null)
                                    {
                                        iisPool = iisManager.CreatePool(part.DefaultApplicationPool, part.PoolForce32Bit, part.PoolRuntimeVersion);
                                        iisPools = iisManager.GetApplicationPools();
                                    }

                                    installInformation.IISInformation = new InstallationIISInformation(iisSite, iisApplication, iisPool);
                                }

                                // Program files and data are handled separately: each is moved
                                // when its destination changes, and cleaned in place otherwise.
                                if (upgrade.IsDestinationDifferent)
                                {
                                    mover.Move(part);
                                }
                                else
                                {
                                    cleaner.Clean(part);
                                }
                                
                                if (upgrade.IsDataDestinationDifferent)
                                {
                                    mover.MoveData(part);
                                }
                                else
                                {
                                    cleaner.CleanData(part);
                                }

                                RunInstallProcess(installInformation, part);
                            }
                        }

                        try
                        {
                            // A failure to mark the instance as upgraded is only logged and does
                            // not stop the remaining instances.
                            instanceRegistry.MarkAsUpgraded();
                        }
                        catch (Exception ex)
                        {
                            logger.Write("Could not mark '" + instance + "' as upgraded - " + ex.Message);
                        }
                    }
                }

                logger.Flush();

                // Reports completion at 100% once every instance has been processed.
                SetInstallStatus("Done", 100, false);
            }
        }

        private void upgradeWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            UpdateInfo info = null;
            string installPath = null;
            // Control values are read inside ThreadUpdate, and the exclusion set is rebuilt from
            // the unchecked site rows, using the text of subitem 2 as the instance name.
            ThreadUpdate(() =>
            {
                info = ddlUpdateInstance.SelectedItem as UpdateInfo;
                installPath = ddlInstallPath.Text;
                excludedInstances.Clear();
                foreach (ListViewItem item in lbxUSites.Items)
                    if (!item.Checked)
                        excludedInstances.Add(item.SubItems[2].Text);
                return 0;
            });

            try
            {
                IsUpdating = true;

                // The installed application comes from info.AppID and the target from
                // selectedApplication. If no instance is selected, info is null and the exception
                // is shown by the handler below.
                var upgrade = new UpgradeInformation(info, selectedGroup, GetApplication(info.AppID, out _), selectedApplication,
                    GetRemoveManifest(info.AppID), GetInstallManifest(), installPath, excludedInstances);

                RunUpgradeProcess(upgrade);

                ThreadUpdate(() =>
                {
                    btnNext.Enabled = true;
                    // Tab 8 is added to the wizard order only after a successful upgrade, so Next
                    // leads there.
                    tabOrder.Add(8);
                    return 0;
                });
            }
            catch (Exception ex)
            {
                // Any exception, including one from RunUpgradeProcess, is shown in full and leaves
                // btnNext and tabOrder unchanged.
                MessageBox.Show(ex.ToString(), "Upgrade Error");
            }
        }

        private void TakeSitesOffline(UpdateInfo updateInfo)
        {
            // The doubled braces in the interpolated string produce literal braces in the CSS.
            string appOfflineHtm = $@"
<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.1//EN"" ""http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"" >
<head>
    <title>The Website is Temporarily Down for Maintenance</title>
</head>
<style>
body {{ font-family: Arial; font-size: 12px; }}
h1 {{ font-size: 16px; }}

</style>
<body>
    <h1>The Website is Temporarily Down for Maintenance.</h1>
    <p>
    We expect to be back online shortly. Please try again in a few minutes.
    </p>
</body>
</html>";

            // Tracks the files already written, so a folder shared by several instances or parts
            // gets the page only once; Contains compares paths case-sensitively.
            List<string> writtenFiles = new List<string>();

            foreach (string instance in updateInfo.Instances)
            {
                foreach (InstallPart part in manifest.Parts)
                    if (part.IsWebApplication)
                    {
                        // The folder is built the same way as in UpdateWebApplication, including
                        // the restored UNC prefix, and it always ends in a backslash here.
                        string dir = string.Format("{0}\\{1}\\", updateInfo.InstallPath, part.DefaultInstallPath)
                            .Replace("$instance$", instance).Replace("\\\\", "\\");

                        // Fixes network path when missing first backslash
                        if (dir.StartsWith("\\") && !dir.StartsWith("\\\\"))
                        {
                            dir = "\\" + dir;
                        }

                        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                        if (!dir.EndsWith("\\")) dir += "\\app_offline.htm";
                        else dir += "app_offline.htm";

                        if (!writtenFiles.Contains(dir))
                        {
                            // StreamWriter overwrites any existing app_offline.htm in that folder.
                            StreamWriter sw = new StreamWriter(dir);
                            sw.WriteLine(appOfflineHtm);
                            sw.Flush();
                            sw.Close();

                            writtenFiles.Add(dir);
                        }
                    }
            }
        }
        
        private void CleanIIS(IISSite[] iisSites, InstallPart part, PartRegistry partRegistry)
        {
            String iisApplication;
            long iisSiteId;

            // Only web application parts have IIS entries to remove.
            if (!part.IsWebApplication)
                return;

            SetInstallStatus("Cleaning up IIS...", 0);

            // Trimmed the same way as in UpdateWebApplication, so the joined paths match the ones
            // created there.
            iisApplication = partRegistry.Web.IISApplication.TrimEnd('/');

            iisSiteId = partRegistry.Web.SiteID;

            var iisSite = iisSites.Single(a => a.ID == iisSiteId);

            // Virtual directories are removed before the application that contains them.
            foreach (InstallVDir vd in part.VirtualDirectories)
            {
                if (vd.IsApplication)
                {
                    String appPath = string.Format("{0}/{1}", iisApplication, vd.VirtualDirectory).Replace("//", "/");
                    iisManager.RemoveApplication(iisSite, appPath);
                }
                else
                {
                    iisManager.RemoveVPath(iisSite, iisApplication, vd.VirtualDirectory);
                }
            }
            try
            {
                // A failure to remove the application itself is logged and does not stop the
                // upgrade.
                iisManager.RemoveApplication(iisSite, iisApplication);
            }
            catch (Exception ex)
            {
                logger.Write($"Could not remove IIS Application: {ex.Message}\r\n" +
                                   $"   Site: {iisSite.Name}\r\n" +
                                   $"   AppPath: {iisApplication}\r\n").Flush();
            }
        }
    }
}
