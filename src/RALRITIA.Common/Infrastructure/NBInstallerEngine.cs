/*
 * Applies one part of an application package to the local machine: it copies files, records
 * install details under HKEY_LOCAL_MACHINE, stops and restarts a Windows service, configures IIS,
 * builds or updates a database, and writes ODBC, registry, regex and XML edits. InstallPart and
 * UpdatePart run nearly the same fixed sequence. They differ mainly in which registry values they
 * write, whether files are copied into an existing folder, the isUpdate flag passed to
 * InstallWebApplication, and InstallDatabase versus UpdateDatabase. Progress is reported by
 * changing the one shared Status object and raising OnUpdate, and many step failures are appended
 * to Status.ErrorLog instead of being thrown.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Xml;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Common.Domain;
using RALRITIA.Common.Domain.IIS;
using Rentara.Domain;

namespace RALRITIA.Common.Infrastructure
{
    
    /// <summary>
    /// The installer engine class
    /// </summary>
    public class NBInstallerEngine
    {
        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public NBInstallerUpdateEventArgs Status { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [ignore service].
        /// </summary>
        /// <value><c>true</c> if [ignore service]; otherwise, <c>false</c>.</value>
        public bool IgnoreService { get; set; }

        /// <summary>
        /// Occurs when [on update].
        /// </summary>
        public event NBInstallerUpdateHandler OnUpdate;

        /// <summary>
        /// The is64bit system
        /// </summary>
        public readonly bool Is64BitSystem = IntPtr.Size == 8;

        /// <summary>
        /// Used only to grant directory permissions in the write-access step of
        /// InstallWebApplication.
        /// </summary>
        private readonly INBInstallerEngineIO installerEngineIO;

        /// <summary>
        /// Initializes a new instance of the <see cref="NBInstallerEngine"/> class.
        /// </summary>
        public NBInstallerEngine(INBInstallerEngineIO installerEngineIO)
        {
            // set our default values
            IgnoreService = false;
            // One Status instance lives as long as the engine, and every OnUpdate call passes this
            // same object. A listener that keeps the reference sees later changes, and nothing in
            // this class clears ErrorLog between calls.
            Status = new NBInstallerUpdateEventArgs();
            this.installerEngineIO = installerEngineIO;
        }

        /// <summary>
        /// Installs the part.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <exception cref="System.Exception">There are already installations using this directory that is another version then you are trying to install.
        /// Upgrade installation to match this version or choose another install path.
        /// Installation can not continue.</exception>
        public void InstallPart(NBInstallPackage package)
        {
            // The source folder ends with a backslash. Its length is later cut from each
            // enumerated file path to get the path relative to the source.
            var source = $"{package.InstallFiles}\\{package.Part.InstallFiles}\\";
            // The destination also ends with a backslash, so destination plus a relative path
            // forms a file path. It goes through package.ProcessValue, the same expansion applied
            // to most configured strings below.
            var destination = package.ProcessValue($"{package.InstallPath}\\{package.Part.DefaultInstallPath}\\");
            // Cleared when the destination folder already exists. That skips only the main file
            // copy; every later step still runs.
            var copyFiles = true;
            ServiceController service = null;

            #region Prepare Paths

            if (Directory.Exists(destination))
            {
                // Looks for a recorded install at the same path under RegAppRootKey. versionFound
                // stays false when no record qualifies, and the existing folder is then simply
                // reused.
                var doMismatch = this.VersionMismatch(package.RegAppRootKey, package.InstallPath, package.Application.LatestVersion.ID,out bool versionFound);

                // Only a qualifying record with a different VersionID aborts. This happens before
                // any registry value or file is written.
                if (versionFound && doMismatch) // throw up a flag if the version is not of the same type
                {
                    throw new Exception("There are already installations using this directory that is another version then you are trying to install.\nUpgrade installation to match this version or choose another install path.\nInstallation can not continue.");
                }

                copyFiles = false;
            }
            else
                Directory.CreateDirectory(destination);

            #region Registry

            // Opened writable because values are set on it below. CreateSubKey is the fallback for
            // a first install and also returns a writable key.
            var rootgroup = Registry.LocalMachine.OpenSubKey(package.RegAppKey, true);

            if (rootgroup == null)
                rootgroup = Registry.LocalMachine.CreateSubKey(package.RegAppKey);

            // The application key keeps the package-level InstallPath, while the part key below
            // stores the expanded per-part destination.
            rootgroup.SetValue("InstallPath", package.InstallPath);

            // Written only when given, so a value from an earlier install stays in place if this
            // package leaves it blank.
            if(string.IsNullOrWhiteSpace(package.InstallDataPath) == false)
            {
                rootgroup.SetValue("InstallDataPath", package.InstallDataPath);
            }

            rootgroup.SetValue("VersionID", package.Application.LatestVersion.ID);
            rootgroup.SetValue("Version", package.Application.LatestVersion.Version);
            rootgroup.SetValue("VersionDate", package.Application.LatestVersion.Date);
            // RegistryKey.SetValue stores an object that is neither a string nor an integer, such
            // as a DateTime, as its string text.
            rootgroup.SetValue("InstallDate", DateTime.Now);
            rootgroup.SetValue("InstalledBy", package.User);

            package.RegPartKey = $"{package.RegAppKey}\\{package.Part.RegPath}\\";
            // The part key sits under the application key and is also kept on the package as
            // RegPartKey.
            var group = Registry.LocalMachine.OpenSubKey(package.RegPartKey, true);

            if (group == null)
                group = Registry.LocalMachine.CreateSubKey(package.RegPartKey);

            group.SetValue("InstallPath", destination);

            #endregion

            #region Service

            // stop the service if we are going to install an application
            if (package.Part.IsService && IgnoreService == false)
            {
                // The controller found here is reused at the end. If it exists it is restarted
                // there; if it is null, the service executable is run with /install instead.
                service = GetServiceByName(package.Part.ServiceName);

                if (service != null)
                {
                    Status.Status = "Stopping service...";
                    Status.ShowProgress = true;
                    Status.Progress = 0;
                    OnUpdate?.Invoke(this, Status);

                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        // Stops the service and waits with no timeout, so the install blocks until
                        // the service is fully stopped before its files are overwritten.
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                }
            }

            #endregion

            #region Copy Files

            Status.Status = "Copying files..";
            Status.ShowProgress = true;
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            // Enumerated even when copyFiles is false. A missing source folder throws here and
            // aborts the whole part.
            var installFiles = Directory.GetFiles(source, "*", SearchOption.AllDirectories);

            var cur = 0;
            var total = installFiles.Length;
            var i = source.Length;

            if (copyFiles)
            {
                foreach (var file in installFiles)
                {
                    #region Setup Destination

                    // Cuts the source prefix off the file path. For example, source C:\pkg\Web\
                    // (11 characters) and file C:\pkg\Web\bin\a.dll give bin\a.dll.
                    var fn = file.Substring(i);

                    // Each file's folder is created first because File.Copy does not create
                    // missing directories.
                    if (!Directory.Exists(Path.GetDirectoryName(destination + fn)))
                        Directory.CreateDirectory(Path.GetDirectoryName(destination + fn));

                    #endregion

                    try
                    {
                        // Overwrites existing files. A failing file is logged to ErrorLog and the
                        // loop moves on, so a partial copy does not stop the install.
                        File.Copy(file, destination + fn, true);
                    }
                    catch (Exception ex)
                    {
                        Status.ErrorLog.AppendLine(ex.Message);
                    }

                    // Integer percentage of files done. For example, the 3rd of 7 files gives
                    // 3*100/7 = 42. total is at least 1 inside the loop, so there is no division
                    // by zero.
                    Status.Progress = ++cur * 100 / total;
                    OnUpdate?.Invoke(this, Status);
                }
            }

            #endregion

            #region Copy Before Install

            // Copy entries are handled in two passes over the same list. Those flagged
            // CopyBeforeInstall run here, before web, database and registry setup; the rest run
            // after the Create Paths step further down.
            if (package.Part.CopyDirectories != null)
            {
                foreach (var copy in package.Part.CopyDirectories)
                {
                    if (!copy.CopyBeforeInstall)
                        continue;

                    Status.Progress = 0;
                    OnUpdate?.Invoke(this, Status);

                    var cpsrc = package.ProcessValue(copy.Source);
                    var cpdst = package.ProcessValue(copy.Destination);

                    var cpInstallFiles = Directory.GetFiles(cpsrc, "*", SearchOption.AllDirectories);

                    // i, cur and total are reused for each entry, so i now holds this entry's
                    // source prefix length rather than the main source's.
                    i = cpsrc.Length;
                    cur = 0;
                    total = cpInstallFiles.Length;

                    foreach (var file in cpInstallFiles)
                    {
                        #region Setup Destination

                        // The relative part keeps whatever separator follows cpsrc. For example,
                        // cpsrc C:\a (4 characters), file C:\a\x.txt and cpdst D:\b give
                        // D:\b\x.txt. cpsrc and cpdst therefore need to agree on trailing
                        // backslashes.
                        var fn = cpdst + file.Substring(i);

                        if (!Directory.Exists(Path.GetDirectoryName(fn)))
                            Directory.CreateDirectory(Path.GetDirectoryName(fn));

                        #endregion

                        #region Copy

                        try
                        {
                            // None and OnlyIfNewer rely on File.Copy throwing when the target
                            // exists and overwrite is false; the empty catch swallows that and
                            // leaves the old file. OnlyIfNewer passes overwrite true only when the
                            // target exists and the source is newer. When the target is missing it
                            // passes false, and the copy still succeeds because nothing is in the
                            // way.
                            switch (copy.Overwrite)
                            {
                                case InstallCopyOverwrite.All:
                                    File.Copy(file, fn, true);
                                    break;
                                case InstallCopyOverwrite.None:
                                    File.Copy(file, fn);
                                    break;
                                case InstallCopyOverwrite.OnlyIfNewer:
                                    File.Copy(file, fn, (File.Exists(fn) && File.GetLastWriteTime(file) > File.GetLastWriteTime(fn)));
                                    break;
                            }
                        }
                        catch { }

                        #endregion

                        Status.Progress = ++cur * 100 / total;
                        OnUpdate?.Invoke(this, Status);
                    }
                }
            }

            #endregion

            #region Web Application

            // Web setup receives the already open root and part keys with isUpdate false, so it
            // records site details in them.
            if (package.Part.IsWebApplication)
                InstallWebApplication(package, destination, rootgroup, group, false);

            #endregion

            #region Database

            // InstallDatabase also writes the encrypted connection string into the part key.
            if (package.Part.HasDb)
                InstallDatabase(package, group);

            #endregion

            #region ODBC Data Sources

            if (package.Part.OdbcDataSources != null && package.Part.OdbcDataSources.Length > 0)
            {
                Status.Status = "Installing ODBC drivers...";
                Status.Progress = 0;
                OnUpdate?.Invoke(this, Status);

                foreach (var odbc in package.Part.OdbcDataSources)
                {
                    string regroot;

                    // Is64BitSystem reflects this process's pointer size. A 32-bit data source
                    // written from a 64-bit process therefore goes under Wow6432Node.
                    if (odbc.Is32Bit && Is64BitSystem)
                        regroot = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\ODBC\";
                    else
                        regroot = @"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\";

                    // Registry.GetValue returns null when the ODBCINST.INI driver key is absent
                    // and returns the default only when the value is absent. 'as string' also
                    // gives null for a non-string value, so the ?? applies the same default path
                    // in those cases.
                    var driver = Registry.GetValue($@"{regroot}ODBCINST.INI\{odbc.Driver}", "Driver", @"C:\Windows\system32\sqlsrv32.dll") as string ?? @"C:\Windows\system32\sqlsrv32.dll";

                    // The DSN name is listed with the fixed label SQL Server whatever odbc.Driver
                    // says. Only the Driver value below comes from the lookup.
                    Registry.SetValue($@"{regroot}\ODBC.INI\ODBC Data Sources", package.ProcessValue(odbc.Name), "SQL Server");

                    // regroot is reused to point at the DSN's own key, which holds its Database,
                    // Description, Driver and Server values.
                    regroot = $@"{regroot}\ODBC.INI\{package.ProcessValue(odbc.Name)}";

                    Registry.SetValue(regroot, "Database", package.ProcessValue(odbc.Database));
                    Registry.SetValue(regroot, "Description", package.ProcessValue(odbc.Description));
                    Registry.SetValue(regroot, "Driver", driver);
                    Registry.SetValue(regroot, "Server", package.ProcessValue(odbc.Server));
                }
            }

            #endregion

            #region Properties

            #region Setup Registry

            // Property values are fetched by index through GetPropertyValue(i), so i must walk
            // Properties in order. i is reset here after its earlier use as a prefix length.
            if (package.Part.Properties != null)
            {
                #region Custom

                for (i = 0; i < package.Part.Properties.Count; i++)
                {
                    var prop = package.Part.Properties[i];
                    // Not a complex path so use the group that is already open
                    if (!prop.RegistryName.Contains('\\'))
                        group.SetValue(prop.RegistryName, package.GetPropertyValue(i));

                    // Complex path to use it all and break it apart
                    else
                    {
                        // A name containing backslashes is split at the last one. For example,
                        // Settings\Mail\Host gives path Settings\Mail\ and value name Host. The
                        // value is written under RegAppRootKey followed directly by Settings\Mail,
                        // not under the part key.
                        var path = prop.RegistryName.Substring(0, prop.RegistryName.LastIndexOf('\\') + 1);
                        var key = prop.RegistryName.Substring(path.Length);

                        var sg = Registry.LocalMachine.OpenSubKey(package.RegAppRootKey + path.Trim('\\'), true);

                        if (sg == null)
                            sg = Registry.LocalMachine.CreateSubKey(package.RegAppRootKey + path.Trim('\\'));

                        sg.SetValue(key, package.GetPropertyValue(i));
                        sg.Close();
                    }
                }

                #endregion

            }

            #endregion

            #region Create Paths

            if (package.Part.CreateDirectories != null)
            {
                foreach (var path in package.Part.CreateDirectories)
                {
                    // Each path is prefixed with the $installpath$ token before ProcessValue.
                    // Folders that already exist are left untouched.
                    var fullPath = package.ProcessValue($"$installpath$\\{path}");
                    if (!Directory.Exists(fullPath))
                        Directory.CreateDirectory(fullPath);
                }
            }

            #endregion

            #region Copy After Install

            // Second pass over CopyDirectories, for entries without CopyBeforeInstall. It uses the
            // same overwrite rules as the first pass but sends no progress updates, and it runs
            // after properties and created directories.
            if (package.Part.CopyDirectories != null)
            {
                foreach (var copy in package.Part.CopyDirectories)
                {
                    if (copy.CopyBeforeInstall)
                        continue;

                    var cpsrc = package.ProcessValue(copy.Source);
                    var cpdst = package.ProcessValue(copy.Destination);

                    var cpInstallFiles = Directory.GetFiles(cpsrc, "*", SearchOption.AllDirectories);

                    i = cpsrc.Length;

                    foreach (var file in cpInstallFiles)
                    {
                        #region Setup Destination

                        var fn = cpdst + file.Substring(i);

                        if (!Directory.Exists(Path.GetDirectoryName(fn)))
                            Directory.CreateDirectory(Path.GetDirectoryName(fn));

                        #endregion

                        #region Copy

                        try
                        {
                            switch (copy.Overwrite)
                            {
                                case InstallCopyOverwrite.All:
                                    File.Copy(file, fn, true);
                                    break;
                                case InstallCopyOverwrite.None:
                                    File.Copy(file, fn);
                                    break;
                                case InstallCopyOverwrite.OnlyIfNewer:
                                    File.Copy(file, fn, (File.Exists(fn) && File.GetLastWriteTime(file) > File.GetLastWriteTime(fn)));
                                    break;
                            }
                        }
                        catch { }

                        #endregion
                    }
                }
            }

            #endregion

            #region Xml Documents

            // XML edits run after both copy passes, so they can target files those copies have
            // just placed.
            if (package.Part.XmlDocuments != null)
                ProcessXmlDoc(package, package.Part.XmlDocuments);

            #endregion

            #region Registry Updates

            if (package.Part.RegistryUpdates != null && package.Part.RegistryUpdates.Length > 0)
            {
                foreach (var reg in package.Part.RegistryUpdates)
                {
                    var key = reg.Key;

                    if (reg.Is32BitKey && Is64BitSystem)
                        key = Regex.Replace(key, @"\\SOFTWARE\\", @"\SOFTWARE\Wow6432Node\", RegexOptions.IgnoreCase);

                    key = package.ProcessValue(key);

                    if (reg.Values != null)
                    {
                        foreach (var value in reg.Values)
                        {
                            // Only string values are expanded. Other values, such as integers, are
                            // passed through, and Registry.SetValue picks the registry value type
                            // from the object.
                            if (value.Value is string)
                                Registry.SetValue(key, value.Name, package.ProcessValue(value.Value as string));
                            else
                                Registry.SetValue(key, value.Name, value.Value);
                        }
                    }
                }
            }

            #endregion

            #region File Regex

            if (package.Part.FileRegex != null && package.Part.FileRegex.Length > 0)
            {
                foreach (var frg in package.Part.FileRegex)
                {
                    // Each entry edits one whole file in place. A file that does not exist after
                    // expansion is skipped without a log entry.
                    var filename = package.ProcessValue(frg.File);

                    if (File.Exists(filename))
                    {
                        try
                        {
                            string data;

                            using (var sr = new StreamReader(filename))
                            {
                                data = sr.ReadToEnd();
                                // The reader is closed before the writer opens the same file, so
                                // the still-open read handle cannot block the writer.
                                sr.Close();

                                // The pattern is used as given, the replacement is expanded,
                                // matching ignores case, and every match is replaced.
                                data = Regex.Replace(data, frg.Pattern, package.ProcessValue(frg.Replacement), RegexOptions.IgnoreCase);

                                // StreamWriter(path) truncates the file and writes UTF-8, whatever
                                // encoding the reader detected.
                                using (var sw = new StreamWriter(filename))
                                {
                                    sw.Write(data);
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Status.ErrorLog.AppendLine(ex.Message);
                        }
                    }
                }
            }

            #endregion

            #region Service

            // The service step runs after all file and registry work, so the service starts
            // against the new files and settings.
            if (package.Part.IsService && IgnoreService == false)
            {
                if (service == null)
                {
                    // destination ends with a backslash, so ServiceExe is appended as a relative
                    // name. The second attempt uses package.InstallPath instead.
                    var serviceExe = destination + package.Part.ServiceExe;

                    if (!File.Exists(serviceExe))
                        serviceExe = package.InstallPath + package.Part.ServiceExe;

                    // if the service is of a type that has to be installed install it
                    if (File.Exists(serviceExe))
                    {
                        // Waits for the /install run to exit before querying the service list
                        // again, so the newly installed service can be found.
                        Process.Start(serviceExe, "/install").WaitForExit();
                        service = GetServiceByName(package.Part.ServiceName);
                    }
                }

                // start the service if we are going to install an application
                if (service != null)
                {
                    Status.Status = "Starting service...";
                    Status.Progress = 0;
                    OnUpdate?.Invoke(this, Status);

                    // Start is issued without waiting for the service to reach the Running state.
                    service.Start();
                }
            }

            #endregion

            // Both keys are closed only here, at the end of a run that reached this point.
            rootgroup.Close();
            group.Close();

            // The final status is set without raising OnUpdate, so listeners see it only by
            // reading Status.
            Status.Progress = 100;
            Status.Status = "Done.";
            Status.ShowProgress = false;

            #endregion

            #endregion
        }

        /// <summary>
        /// Brings the database to the shape described in Structure.db, then loads data files and
        /// runs scripts. It is called only from InstallPart. Progress moves through 20, 40, 60, 80
        /// and 100 for the schema stages and restarts at 0 for data and scripts.
        /// </summary>
        private void InstallDatabase(NBInstallPackage package, RegistryKey group)
        {
            Status.Status = "Setting up database...";
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            // Set only when the check script returns 1. It later decides whether
            // DbNotEmptyPostInstallScript runs.
            var wasNotEmpty = false;

            // add the encrypted connection string to the registry
            group.SetValue("ConnectionString", RALRITIA.Setup.Installer.Web.NBConnectionStringHelper.Encrypt(package.ConnectionString, package.Instance));

            // parse the structure file
            var compare = NBDbTableCollection.LoadFromFile(package.DatabaseFiles + "Structure.db");

            // DatabaseFiles is joined to Structure.db with no separator, so it needs its own
            // trailing one. A null structure skips the not-empty check, every schema stage and
            // Part.Script, but data files and property scripts below still run.
            if (compare != null)
            {
                if (!string.IsNullOrEmpty(package.Part.DbCheckNotEmptyScript))
                {
                    var notEmptyResult = package.DbManager.RunSQLScriptScalar(package.ConnectionString, package.Part.DbCheckNotEmptyScript, Status.ErrorLog);
                    try
                    {
                        // The scalar is treated as a flag: exactly 1 means the database already
                        // has content. Null, any other number, or a value Convert.ToInt32 cannot
                        // read (which is logged) leaves wasNotEmpty false.
                        if (notEmptyResult != null && Convert.ToInt32(notEmptyResult) == 1)
                        {
                            wasNotEmpty = true;
                            if (!string.IsNullOrEmpty(package.Part.DbNotEmptyPreInstallScript))
                                package.DbManager.RunSQLScript(package.ConnectionString, package.Part.DbNotEmptyPreInstallScript, Status.ErrorLog);
                        }
                    }
                    catch (Exception ex)
                    {
                        Status.ErrorLog.AppendLine(ex.Message);
                    }
                }

                // Compares the expected tables with those read from the live database, passing an
                // empty string as GetTables' second argument. The result produces the four
                // generated scripts run below.
                var result = package.DbManager.CompareTables(compare, package.DbManager.GetTables(package.ConnectionString, ""));

                #region Create Tables

                // The stages run in dependency order: tables are created before columns are added
                // to them, and columns are altered before primary keys are applied over them.
                Status.Progress = 20;
                OnUpdate?.Invoke(this, Status);

                package.DbManager.RunSQLScript(package.ConnectionString, result.GetCreateTableScript(), Status.ErrorLog);

                #endregion

                #region Add Columns

                Status.Progress = 40;
                OnUpdate?.Invoke(this, Status);

                package.DbManager.RunSQLScript(package.ConnectionString, result.GetNewColumnScript(), Status.ErrorLog);

                #endregion

                #region Modify Columns

                Status.Progress = 60;
                OnUpdate?.Invoke(this, Status);

                package.DbManager.RunSQLScript(package.ConnectionString, result.GetAlteredColumnScript(), Status.ErrorLog);
                package.DbManager.RunSQLScript(package.ConnectionString, result.GetPrimaryKeyScript(), Status.ErrorLog);

                #endregion

                #region Apply extra scripts

                // Part.Script runs as given, without ProcessValue, unlike the property scripts
                // further down.
                Status.Progress = 80;
                OnUpdate?.Invoke(this, Status);

                package.DbManager.RunSQLScript(package.ConnectionString, package.Part.Script, Status.ErrorLog);

                #endregion

                Status.Progress = 100;
                OnUpdate?.Invoke(this, Status);
            }

            // Every .dbd file in DatabaseFiles is inserted, in the order Directory.GetFiles
            // returns, which is not guaranteed to be sorted.
            var files = Directory.GetFiles(package.DatabaseFiles, "*.dbd");

            Status.Status = "Inserting data...";
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            foreach (var filename in files)
            {
                package.DbManager.InsertTableData(package.ConnectionString, filename, Status.ErrorLog);
            }

            #region Property Scripts

            Status.Status = "Database scripts...";
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            // Each property script is expanded first. An exception is logged with its full text,
            // and the next script still runs.
            if (package.Part.PropertyScripts != null && package.Part.PropertyScripts.Count > 0)
            {
                foreach (var script in package.Part.PropertyScripts)
                {
                    try
                    {
                        package.DbManager.RunSQLScript(package.ConnectionString, package.ProcessValue(script), Status.ErrorLog);
                    }
                    catch (Exception ex)
                    {
                        Status.ErrorLog.AppendLine(ex.ToString());
                    }
                }
            }

            #endregion

            // Runs only when the earlier check saw existing content, so a database found empty
            // never gets this script.
            if (wasNotEmpty && !string.IsNullOrEmpty(package.Part.DbNotEmptyPostInstallScript))
                package.DbManager.RunSQLScript(package.ConnectionString, package.Part.DbNotEmptyPostInstallScript, Status.ErrorLog);

            OnUpdate?.Invoke(this, Status);
        }

        /// <summary>
        /// Registers the part as an IIS application, adds extra applications and virtual
        /// directories, grants folder write rights, and edits the connection file and Web.Config.
        /// With isUpdate true it skips every registry write here and forwards the flag to
        /// IISManager.AddApplication.
        /// </summary>
        private void InstallWebApplication(NBInstallPackage package, string destination, RegistryKey rootgroup, RegistryKey group, bool isUpdate)
        {
            var site = package.IISSite;
            var pool = package.IISPool;

            Status.Status = "Setting up IIS...";
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            #region IIS Pool

            // A pool without a Username is created through IISManager and replaces the local pool.
            // The pool name and user that are stored in the registry and granted folder rights
            // then come from the created pool. A pool with a Username is used without being
            // created here.
            if (pool.Username == null)
            {
                pool = package.IISManager.CreatePool(
                    pool.Name,
                    package.Part.PoolForce32Bit, package.Part.PoolRuntimeVersion);
            }

            #endregion

            #region IIS

            // i becomes the first unused SiteN index on the root key. For example, with Site0 and
            // Site1 present it is 2, and the new entry is Site2. On update it stays 0 and nothing
            // is written.
            var i = 0;

            if (!isUpdate)
            {
                // store some info in the registry
                group.SetValue("Site", site.Name);
                group.SetValue("SiteID", site.ID);
                group.SetValue("AppPool", pool.Name);
                group.SetValue("PoolUser", pool.Username);
                group.SetValue("Host", site.Host);

                // store a reference in the root registry
                while (rootgroup.GetValue("Site" + i, null) != null)
                    i++;
            }

            // The part's application path. Sub-applications, virtual directories and removals
            // below are all placed relative to it.
            var virdir = package.IISVirtualDirectory;

            // add the website application
            package.IISManager.AddApplication(site, virdir, destination, pool.Name, isUpdate, package.Part.SupportIISPreload);

            if (!isUpdate)
            {
                group.SetValue("Url", BuildUrl(site, virdir));
                group.SetValue("IISApplication", virdir);

                // Stored as the site name in angle brackets, a slash, then the virtual path.
                rootgroup.SetValue("Site" + i, $"<{site.Name}>/{virdir}");
            }

            #region Process Removals

            if (package.Part.RemoveVirtualDirectories != null)
            {
                foreach (var vdir in package.Part.RemoveVirtualDirectories)
                {
                    if (vdir.IsApplication)
                    {
                        // Joining with a slash and then collapsing double slashes keeps one
                        // separator whether or not virdir ends with one. For example, shop + old
                        // and shop/ + old both give shop/old.
                        var appPath = $"{virdir}/{vdir.VirtualDirectory}".Replace("//", "/");
                        try
                        {
                            package.IISManager.RemoveApplication(site, appPath);
                        }
                        catch (Exception ex)
                        {
                            Status.ErrorLog.AppendFormat("Error removing application mapping: {0}\n{1}\n", appPath, ex.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            package.IISManager.RemoveVPath(site, virdir, vdir.VirtualDirectory);
                        }
                        catch (Exception ex)
                        {
                            Status.ErrorLog.AppendFormat("Error removing virtual directory mapping: {0}\n{1}\n", vdir.VirtualDirectory, ex.ToString());
                        }
                    }
                }
            }

            #endregion

            #region Process Sub Applications

            // VirtualDirectories is enumerated with no null check, so a web part must supply the
            // collection, even if it is empty.
            foreach (var vd in package.Part.VirtualDirectories)
            {
                // Each physical folder is created if missing, then made absolute with
                // Path.GetFullPath before IIS receives it.
                var vdfullPath = package.ProcessValue($"$installpath$\\{vd.PhysicalPath}\\");

                if (!Directory.Exists(vdfullPath))
                    Directory.CreateDirectory(vdfullPath);

                vdfullPath = Path.GetFullPath(vdfullPath);

                if (vd.IsApplication)
                {
                    // check if we need to create the application pool
                    var pools = package.IISManager.GetApplicationPools();

                    // Pool names are compared with case-sensitive equality. A missing pool is
                    // created; if creation fails, the failure is logged and the application is
                    // still added with that pool name.
                    var found = false;
                    foreach (var p in pools)
                        if (p.Name == vd.ApplicationPool)
                        {
                            found = true;
                            break;
                        }

                    if (!found)
                    {
                        try
                        {
                            package.IISManager.CreatePool(vd.ApplicationPool, vd.PoolForce32Bit, vd.PoolRuntimeVersion);

                            pools = package.IISManager.GetApplicationPools();
                        }
                        catch (Exception ex)
                        {
                            Status.ErrorLog.AppendFormat("Error creating application pool: {0} ({1}{2})\n", vd.ApplicationPool, vd.PoolForce32Bit ? "32bit " : "", vd.PoolRuntimeVersion);
                            Status.ErrorLog.AppendLine(ex.ToString());
                        }
                    }

                    var appPath = $"{virdir}/{vd.VirtualDirectory}".Replace("//", "/");

                    try
                    {
                        package.IISManager.AddApplication(site, appPath, vdfullPath, vd.ApplicationPool, isUpdate, package.Part.SupportIISPreload);
                    }
                    catch (Exception ex)
                    {
                        Status.ErrorLog.AppendFormat("Error adding application mapping\n\tsite: {0}\n\tpath: {1}\n\tdest: {2}\n\tpool: {3}\n", site.Name, appPath, vdfullPath, vd.ApplicationPool);
                        Status.ErrorLog.AppendLine(ex.ToString());
                    }

                    // CGI is enabled only for entries that are applications. A plain virtual
                    // directory flagged IsCgi still counts later when IIS user rights are granted.
                    if (vd.IsCgi)
                    {
                        try
                        {
                            package.IISManager.EnableCgiApplication(site, appPath);
                        }
                        catch (Exception ex)
                        {
                            Status.ErrorLog.AppendFormat("Failed to enable CGI for: {0} {1}\n", site.Name, appPath);
                            Status.ErrorLog.AppendLine(ex.ToString());
                        }
                    }
                }
                else
                {
                    try
                    {
                        package.IISManager.AddVPath(site, virdir, vd.VirtualDirectory, vdfullPath);
                    }
                    catch (Exception ex)
                    {
                        Status.ErrorLog.AppendFormat("Error adding virtual directory mapping\n\tsite: {0}\n\tpath: {1}\n\tdir: {2}\n\tpath: {3}\n", site.Name, virdir, vd.VirtualDirectory, vdfullPath);
                        Status.ErrorLog.AppendLine(ex.ToString());
                    }
                }
            }

            #endregion

            #region Directory Writes

            if (package.Part.WriteAccessPaths != null)
            {
                // hasCgi is true when the part or any of its virtual directories is CGI, and it
                // extends the grants below to the built-in IIS accounts.
                var hasCgi = package.Part.IsCgi;

                if (!hasCgi && package.Part.VirtualDirectories != null)
                {
                    foreach (var vd in package.Part.VirtualDirectories)
                        if (vd.IsCgi)
                        {
                            hasCgi = true;
                            break;
                        }
                }

                foreach (var wap in package.Part.WriteAccessPaths)
                {
                     // Each path is relative to $installpath$ and gets Modify for the pool user.
                     // Every grant is tried separately, so one failure does not skip the others.
                     var dir = package.ProcessValue($"$installpath$\\{wap}\\");

                    // give write permission to the pool user to the installation directory
                    try
                    {
                        installerEngineIO.AddDirectorySecurity(dir, pool.Username, FileSystemRights.Modify, AccessControlType.Allow);
                    }
                    catch (Exception ex)
                    {
                        Status.ErrorLog.AppendFormat("Error granting modify to {0} on {1}\n", pool.Username, dir);
                        Status.ErrorLog.AppendLine(ex.ToString());
                    }

                    // give write permission to the IIS user accounts if running CGI
                    if (hasCgi)
                    {
                        try
                        {
                            installerEngineIO.AddDirectorySecurity(dir, @"BUILTIN\IIS_IUSRS", FileSystemRights.Modify, AccessControlType.Allow);
                        }
                        catch (Exception ex)
                        {
                            Status.ErrorLog.AppendLine(ex.Message);
                        }

                        try
                        {
                            installerEngineIO.AddDirectorySecurity(dir, @"NT AUTHORITY\IUSR", FileSystemRights.Modify, AccessControlType.Allow);
                        }
                        catch (Exception ex)
                        {
                            Status.ErrorLog.AppendLine(ex.Message);
                        }
                    }
                }
            }

            #endregion

            #endregion

            #region Setup Sub Database

            if (package.Part.HasDb)
            {
                // The default connection file is App_Data\NBConnections.xml under the destination.
                // NBConnectionPath, when set, is taken relative to package.InstallPath instead.
                var filename = $"{destination}\\App_Data\\NBConnections.xml";

                if (!string.IsNullOrEmpty(package.Part.NBConnectionPath))
                    filename = $"{package.InstallPath}\\{package.Part.NBConnectionPath}";

                filename = package.ProcessValue(filename);

                // The entry is keyed by host/virdir/. When SupportConnectionStringIdent is set it
                // also carries /LM/W3SVC/ followed by the site ID, /ROOT/ and the virtual path;
                // otherwise it carries an empty string.
                RALRITIA.Setup.Installer.Web.NBConnectionStringHelper.Add(
                    filename,
                    $"{site.Host}/{virdir}/", package.ConnectionString, package.SupportEncryption,
                    package.Part.SupportConnectionStringIdent ? $"/LM/W3SVC/{site.ID}/ROOT/{virdir}" : "");
            }

            #endregion

            #region Perform Web.Config Updates

            if (package.Part.WebConfigChanges != null && package.Part.WebConfigChanges.Count > 0)
            {
                var doc = new XmlDocument();
                // Web.Config under the destination, or WebConfigCustomLocation relative to
                // InstallPath. Nothing happens if the file is missing.
                var filename = $"{destination}\\Web.Config";

                if (!string.IsNullOrEmpty(package.Part.WebConfigCustomLocation))
                    filename = $"{package.InstallPath}\\{package.Part.WebConfigCustomLocation}";

                if (File.Exists(filename))
                {
                    doc.Load(filename);

                    var changed = false;

                    foreach (var change in package.Part.WebConfigChanges)
                    {
                        // Every node the XPath selects is changed. A path that matches nothing is
                        // skipped without a log entry.
                        var list = doc.SelectNodes(change.Path);

                        foreach (XmlNode node in list)
                        {
                            var value = package.ProcessValue(change.Value);

                            if (!string.IsNullOrEmpty(change.Attribute))
                            {
                                if (node.Attributes[change.Attribute]?.Value != value)
                                {
                                    ((XmlElement)node).SetAttribute(change.Attribute, value);   // added when the node has none yet
                                    changed = true;
                                }
                            }
                            else if (node.InnerText != value)
                            {
                                node.InnerText = value;
                                changed = true;
                            }
                        }
                    }

                    // Saved only when some value differed, so an unchanged Web.Config is not
                    // rewritten.
                    if (changed)
                        doc.Save(filename);
                }
            }

            #endregion

        }

        /// <summary>
        /// Updates the part.
        /// </summary>
        /// <param name="package">The package.</param>
        public void UpdatePart(NBInstallPackage package)
        {
            // Runs the same sequence as InstallPart with these differences: files are always
            // copied, even into an existing folder; destination is made absolute; no InstallPath,
            // InstallDataPath or install date values are written; web setup runs with isUpdate
            // true; UpdateDatabase replaces InstallDatabase; and the version values plus
            // UpdateDate are written only at the end.
            var source = $"{package.InstallFiles}\\{package.Part.InstallFiles}\\";
            var destination = package.ProcessValue($"{package.InstallPath}\\{package.Part.DefaultInstallPath}\\");
            // Never cleared in this method, so the main copy below always runs.
            var copyFiles = true;
            ServiceController service = null;

            #region Prepare Paths

            if (Directory.Exists(destination))
            {
                // The version check still guards an existing folder, but an existing folder is not
                // a reason to skip copying here.
                var doMismatch = this.VersionMismatch(package.RegAppRootKey, package.InstallPath, package.Application.LatestVersion.ID,out bool versionFound);

                if (versionFound && doMismatch) // throw up a flag if the version is not of the same type
                {
                    throw new Exception("There are already installations using this directory that is another version then you are trying to install.\nUpgrade installation to match this version or choose another install path.\nInstallation can not continue.");
                }
            }
            else
                Directory.CreateDirectory(destination);

            // Made absolute here, so the IIS and service paths built from destination are full
            // paths. InstallPart passes its destination on without this step.
            destination = Path.GetFullPath(destination);

            #region Registry

            // Opened or created exactly as in InstallPart, but nothing is written to either key
            // until the property and version steps.
            var rootgroup = Registry.LocalMachine.OpenSubKey(package.RegAppKey, true);

            if (rootgroup == null)
                rootgroup = Registry.LocalMachine.CreateSubKey(package.RegAppKey);

            package.RegPartKey = $"{package.RegAppKey}\\{package.Part.RegPath}\\";
            var group = Registry.LocalMachine.OpenSubKey(package.RegPartKey, true);

            if (group == null)
                group = Registry.LocalMachine.CreateSubKey(package.RegPartKey);

            #endregion

            #region Service

            // stop the service if we are going to install an application
            if (package.Part.IsService && IgnoreService == false)
            {
                // Service handling matches InstallPart: a service found now is stopped now and
                // restarted at the end.
                service = GetServiceByName(package.Part.ServiceName);

                if (service != null)
                {
                    Status.Status = "Stopping service...";
                    Status.ShowProgress = true;
                    Status.Progress = 0;
                    OnUpdate?.Invoke(this, Status);

                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                }
            }

            #endregion

            #region Copy Files

            Status.Status = "Copying files..";
            Status.ShowProgress = true;
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            // A missing source folder throws here, before any file is copied.
            var installFiles = Directory.GetFiles(source, "*", SearchOption.AllDirectories);

            var cur = 0;
            var total = installFiles.Length;
            var i = source.Length;

            if (copyFiles)
            {
                foreach (var file in installFiles)
                {
                    #region Setup Destination

                    var fn = file.Substring(i);

                    if (!Directory.Exists(Path.GetDirectoryName(destination + fn)))
                        Directory.CreateDirectory(Path.GetDirectoryName(destination + fn));

                    #endregion

                    try
                    {
                        // Overwrites existing files. Failures are logged and copying continues.
                        File.Copy(file, destination + fn, true);
                    }
                    catch (Exception ex)
                    {
                        Status.ErrorLog.AppendLine(ex.Message);
                    }

                    // Same integer progress as InstallPart; for example, file 1 of 4 gives 25.
                    Status.Progress = ++cur * 100 / total;
                    OnUpdate?.Invoke(this, Status);
                }
            }

            #endregion

            #region Copy Before Install

            // Pre-install copy entries, with the same overwrite rules and swallowed failures as in
            // InstallPart.
            if (package.Part.CopyDirectories != null)
            {
                foreach (var copy in package.Part.CopyDirectories)
                {
                    if (!copy.CopyBeforeInstall)
                        continue;

                    Status.Progress = 0;
                    OnUpdate?.Invoke(this, Status);

                    var cpsrc = package.ProcessValue(copy.Source);
                    var cpdst = package.ProcessValue(copy.Destination);

                    var cpInstallFiles = Directory.GetFiles(cpsrc, "*", SearchOption.AllDirectories);

                    i = cpsrc.Length;
                    cur = 0;
                    total = cpInstallFiles.Length;

                    foreach (var file in cpInstallFiles)
                    {
                        #region Setup Destination

                        // cpdst plus the part of the path after cpsrc, as in InstallPart.
                        var fn = cpdst + file.Substring(i);

                        if (!Directory.Exists(Path.GetDirectoryName(fn)))
                            Directory.CreateDirectory(Path.GetDirectoryName(fn));

                        #endregion

                        #region Copy

                        try
                        {
                            switch (copy.Overwrite)
                            {
                                case InstallCopyOverwrite.All:
                                    File.Copy(file, fn, true);
                                    break;
                                case InstallCopyOverwrite.None:
                                    File.Copy(file, fn);
                                    break;
                                case InstallCopyOverwrite.OnlyIfNewer:
                                    // A source written later than the existing target is copied
                                    // with overwrite true. An older or equally dated source
                                    // throws, the exception is swallowed, and the target stays.
                                    File.Copy(file, fn, (File.Exists(fn) && File.GetLastWriteTime(file) > File.GetLastWriteTime(fn)));
                                    break;
                            }
                        }
                        catch { }

                        #endregion

                        Status.Progress = ++cur * 100 / total;
                        OnUpdate?.Invoke(this, Status);
                    }
                }
            }

            #endregion

            #region Web Application

            // With isUpdate true, IIS mappings are refreshed but no SiteN, Url or site values are
            // written to the registry.
            if (package.Part.IsWebApplication)
                InstallWebApplication(package, destination, rootgroup, group, true);

            #endregion

            #region Database

            // UpdateDatabase leaves the stored ConnectionString value alone and runs none of the
            // not-empty scripts.
            if (package.Part.HasDb)
                UpdateDatabase(package, group);

            #endregion

            #region ODBC Data Sources

            if (package.Part.OdbcDataSources != null && package.Part.OdbcDataSources.Length > 0)
            {
                Status.Status = "Installing ODBC drivers...";
                Status.Progress = 0;
                OnUpdate?.Invoke(this, Status);

                foreach (var odbc in package.Part.OdbcDataSources)
                {
                    string regroot;

                    // Data sources are rewritten on every update, with the same 32-bit and 64-bit
                    // placement.
                    if (odbc.Is32Bit && Is64BitSystem)
                        regroot = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\ODBC\";
                    else
                        regroot = @"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\";

                    var driver = Registry.GetValue($@"{regroot}ODBCINST.INI\{odbc.Driver}", "Driver", @"C:\Windows\system32\sqlsrv32.dll") as string ?? @"C:\Windows\system32\sqlsrv32.dll";

                    Registry.SetValue($@"{regroot}\ODBC.INI\ODBC Data Sources", package.ProcessValue(odbc.Name), "SQL Server");

                    regroot = $@"{regroot}\ODBC.INI\{package.ProcessValue(odbc.Name)}";

                    Registry.SetValue(regroot, "Database", package.ProcessValue(odbc.Database));
                    Registry.SetValue(regroot, "Description", package.ProcessValue(odbc.Description));
                    Registry.SetValue(regroot, "Driver", driver);
                    Registry.SetValue(regroot, "Server", package.ProcessValue(odbc.Server));
                }
            }

            #endregion

            #region Properties

            #region Setup Registry

            if (package.Part.Properties != null)
            {
                #region Custom

                // Property values are rewritten by index on every update, replacing values set at
                // install.
                for (i = 0; i < package.Part.Properties.Count; i++)
                {
                    var prop = package.Part.Properties[i];
                    // Not a complex path so use the group that is already open
                    if (!prop.RegistryName.Contains('\\'))
                        group.SetValue(prop.RegistryName, package.GetPropertyValue(i));

                    // Complex path to use it all and break it apart
                    else
                    {
                        var path = prop.RegistryName.Substring(0, prop.RegistryName.LastIndexOf('\\') + 1);
                        var key = prop.RegistryName.Substring(path.Length);

                        // Nested names go under RegAppRootKey, as in InstallPart.
                        var sg = Registry.LocalMachine.OpenSubKey(package.RegAppRootKey + path.Trim('\\'), true);

                        if (sg == null)
                            sg = Registry.LocalMachine.CreateSubKey(package.RegAppRootKey + path.Trim('\\'));

                        sg.SetValue(key, package.GetPropertyValue(i));
                        sg.Close();
                    }
                }

                #endregion

            }

            #endregion

            #region Create Paths

            if (package.Part.CreateDirectories != null)
            {
                foreach (var path in package.Part.CreateDirectories)
                {
                    // Only missing folders are created; existing ones keep their contents.
                    var fullPath = package.ProcessValue($"$installpath$\\{path}");
                    if (!Directory.Exists(fullPath))
                        Directory.CreateDirectory(fullPath);
                }
            }

            #endregion

            #region Copy After Install

            // After-install copies, run without progress updates.
            if (package.Part.CopyDirectories != null)
            {
                foreach (var copy in package.Part.CopyDirectories)
                {
                    if (copy.CopyBeforeInstall)
                        continue;

                    var cpsrc = package.ProcessValue(copy.Source);
                    var cpdst = package.ProcessValue(copy.Destination);

                    var cpInstallFiles = Directory.GetFiles(cpsrc, "*", SearchOption.AllDirectories);

                    i = cpsrc.Length;

                    foreach (var file in cpInstallFiles)
                    {
                        #region Setup Destination

                        var fn = cpdst + file.Substring(i);

                        if (!Directory.Exists(Path.GetDirectoryName(fn)))
                            Directory.CreateDirectory(Path.GetDirectoryName(fn));

                        #endregion

                        #region Copy

                        try
                        {
                            switch (copy.Overwrite)
                            {
                                case InstallCopyOverwrite.All:
                                    File.Copy(file, fn, true);
                                    break;
                                case InstallCopyOverwrite.None:
                                    File.Copy(file, fn);
                                    break;
                                case InstallCopyOverwrite.OnlyIfNewer:
                                    File.Copy(file, fn, (File.Exists(fn) && File.GetLastWriteTime(file) > File.GetLastWriteTime(fn)));
                                    break;
                            }
                        }
                        catch { }

                        #endregion
                    }
                }
            }

            #endregion

            #region Xml Documents

            // XML edits are applied again. An element that already matches an attributed spec is
            // not duplicated.
            if (package.Part.XmlDocuments != null)
                ProcessXmlDoc(package, package.Part.XmlDocuments);

            #endregion

            #region Registry Updates

            if (package.Part.RegistryUpdates != null && package.Part.RegistryUpdates.Length > 0)
            {
                foreach (var reg in package.Part.RegistryUpdates)
                {
                    var key = reg.Key;

                    // Same \SOFTWARE\ to Wow6432Node redirection as in InstallPart.
                    if (reg.Is32BitKey && Is64BitSystem)
                        key = Regex.Replace(key, @"\\SOFTWARE\\", @"\SOFTWARE\Wow6432Node\", RegexOptions.IgnoreCase);

                    key = package.ProcessValue(key);

                    if (reg.Values != null)
                    {
                        foreach (var value in reg.Values)
                        {
                            if (value.Value is string)
                                Registry.SetValue(key, value.Name, package.ProcessValue(value.Value as string));
                            else
                                Registry.SetValue(key, value.Name, value.Value);
                        }
                    }
                }
            }

            #endregion

            #region File Regex

            if (package.Part.FileRegex != null && package.Part.FileRegex.Length > 0)
            {
                foreach (var frg in package.Part.FileRegex)
                {
                    // Regex edits are applied to the current file content, so a pattern that still
                    // matches after its own replacement changes the file again on each update.
                    var filename = package.ProcessValue(frg.File);

                    if (File.Exists(filename))
                    {
                        try
                        {
                            string data;

                            using (var sr = new StreamReader(filename))
                            {
                                data = sr.ReadToEnd();
                                sr.Close();

                                data = Regex.Replace(data, frg.Pattern, package.ProcessValue(frg.Replacement), RegexOptions.IgnoreCase);

                                using (var sw = new StreamWriter(filename))
                                {
                                    sw.Write(data);
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Status.ErrorLog.AppendLine(ex.Message);
                        }
                    }
                }
            }

            #endregion

            #region Service

            if (package.Part.IsService && IgnoreService == false)
            {
                // A service not found at the start is installed from destination or InstallPath,
                // then started if it now exists.
                if (service == null)
                {
                    var serviceExe = destination + package.Part.ServiceExe;

                    if (!File.Exists(serviceExe))
                        serviceExe = package.InstallPath + package.Part.ServiceExe;

                    // if the service is of a type that has to be installed install it
                    if (File.Exists(serviceExe))
                    {
                        Process.Start(serviceExe, "/install").WaitForExit();
                        service = GetServiceByName(package.Part.ServiceName);
                    }
                }

                // start the service if we are going to install an application
                if (service != null)
                {
                    Status.Status = "Starting service...";
                    Status.Progress = 0;
                    OnUpdate?.Invoke(this, Status);

                    service.Start();
                }
            }

            #endregion

            // Progress is set to 100 before the version values are written, without raising
            // OnUpdate.
            Status.Progress = 100;

            // Written only after every earlier step returned without an exception. An exception
            // before this point leaves the previous version recorded for the next version check.
            rootgroup.SetValue("VersionID", package.Application.LatestVersion.ID);
            rootgroup.SetValue("Version", package.Application.LatestVersion.Version);
            rootgroup.SetValue("VersionDate", package.Application.LatestVersion.Date);
            rootgroup.SetValue("UpdateDate", DateTime.Now);
            rootgroup.Close();
            group.Close();

            Status.Status = "Done.";
            Status.ShowProgress = false;

            #endregion

            #endregion
        }

        /// <summary>
        /// Schema and data pass for updates. It has the same stages and progress as
        /// InstallDatabase, but it writes no connection string to the registry and has no not-empty
        /// check or pre-install and post-install scripts.
        /// </summary>
        private void UpdateDatabase(NBInstallPackage package, RegistryKey group)
        {
            Status.Status = "Setting up database...";
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            // get the correct connection string to use
            var connString = package.ConnectionString;

            // parse the structure file
            var compare = NBDbTableCollection.LoadFromFile(package.DatabaseFiles + "Structure.db");

            // Without a Structure.db, the schema stages and Part.Script are skipped; data files
            // and property scripts still run.
            if (compare != null)
            {
                // The comparison produces the create, new column, altered column and primary key
                // scripts run in that order below.
                var result = package.DbManager.CompareTables(compare, package.DbManager.GetTables(connString, ""));

                #region Create Table

                Status.Progress = 20;
                OnUpdate?.Invoke(this, Status);

                package.DbManager.RunSQLScript(connString, result.GetCreateTableScript(), Status.ErrorLog);

                #endregion

                #region Add Columns

                Status.Progress = 40;
                OnUpdate?.Invoke(this, Status);

                package.DbManager.RunSQLScript(connString, result.GetNewColumnScript(), Status.ErrorLog);

                #endregion

                #region Modify Columns

                Status.Progress = 60;
                OnUpdate?.Invoke(this, Status);

                package.DbManager.RunSQLScript(connString, result.GetAlteredColumnScript(), Status.ErrorLog);
                package.DbManager.RunSQLScript(connString, result.GetPrimaryKeyScript(), Status.ErrorLog);

                #endregion

                #region Apply extra scripts

                Status.Progress = 80;
                OnUpdate?.Invoke(this, Status);

                package.DbManager.RunSQLScript(package.ConnectionString, package.Part.Script, Status.ErrorLog);

                #endregion

                Status.Progress = 100;
                OnUpdate?.Invoke(this, Status);
            }

            // The .dbd data files are inserted on every update, as at install, in the order
            // Directory.GetFiles returns.
            var files = Directory.GetFiles(package.DatabaseFiles, "*.dbd");

            Status.Status = "Inserting data...";
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            foreach (var filename in files)
            {
                package.DbManager.InsertTableData(package.ConnectionString, filename, Status.ErrorLog);
            }

            #region Property Scripts

            Status.Status = "Database scripts...";
            Status.Progress = 0;
            OnUpdate?.Invoke(this, Status);

            if (package.Part.PropertyScripts != null && package.Part.PropertyScripts.Count > 0)
            {
                // Property scripts are expanded and run one at a time. A failure is logged in full
                // and the next script still runs.
                foreach (var script in package.Part.PropertyScripts)
                {
                    try
                    {
                        package.DbManager.RunSQLScript(package.ConnectionString, package.ProcessValue(script), Status.ErrorLog);
                    }
                    catch (Exception ex)
                    {
                        Status.ErrorLog.AppendLine(ex.ToString());
                    }
                }
            }

            #endregion

            OnUpdate?.Invoke(this, Status);
        }

        /// <summary>
        /// Scans each subkey of appKey for a record whose InstallPath equals installPath, ignoring
        /// case and surrounding backslashes; for example, C:\Apps\X\ matches c:\apps\x. Records
        /// whose Version ends in .0 or contains U are passed over. foundVersion becomes true on a
        /// qualifying record. The scan stops at the first record with a different VersionID and
        /// returns true; otherwise it returns false.
        /// </summary>
        private bool VersionMismatch(string appKey, string installPath, int versionId, out bool foundVersion)
        {
            bool mismatch = false;

            // Opened writable and created when missing, so even this check can add an empty
            // application key.
            var RootKey = Registry.LocalMachine.OpenSubKey(appKey, true);

            if (RootKey == null)
                RootKey = Registry.LocalMachine.CreateSubKey(appKey);

            var searchPath = installPath.Trim('\\');

            foundVersion = false;

            foreach (var subkeyname in RootKey.GetSubKeyNames())
            {
                try
                {
                    var group = RootKey.OpenSubKey(subkeyname);
                    var path = group.GetValue("InstallPath") as string;

                    if (!string.IsNullOrEmpty(path) && String.Compare(searchPath, path.Trim('\\'), true) == 0)
                    {
                        // Version is read with an empty default, so a record without a Version
                        // value passes both filters.
                        if((group.GetValue("Version", "") as string).EndsWith(".0"))
                        {
                            group.Close();
                            continue;
                        }

                        if((group.GetValue("Version", "") as string).Contains("U"))
                        {
                            group.Close();
                            continue;
                        }

                        foundVersion = true;
                        // The cast requires VersionID to be stored as a 32-bit integer. A missing
                        // or differently typed value throws, and the catch below moves on to the
                        // next subkey.
                        mismatch = versionId != (int) group.GetValue("VersionID");

                        if (mismatch) // add the product registry location
                        {
                            group.Close();
                            break;
                        }
                    }

                    group.Close();
                }
                catch { }
            }

            RootKey.Close();
            return mismatch;
        }

        /// <summary>
        /// Linear, case-insensitive search on the service name, not the display name, across all
        /// installed services. Returns null when none matches.
        /// </summary>
        private ServiceController GetServiceByName(string name)
        {
            ServiceController service = null;

            var services = ServiceController.GetServices();

            foreach (var serv in services)
                if (String.Compare(serv.ServiceName, name, true) == 0)
                {
                    service = serv;
                    break;
                }

            return service;
        }

        private static string BuildUrl(IISSite site, string appPath)
        {
            var host = site.Host;

            if (string.IsNullOrEmpty(host))
                host = "localhost";

            return $"{site.Protocol}://{$"{host}//{appPath}//".Replace("//", "/")}";
        }

        /// <summary>
        /// Applies node specs to each XML file: it loads the file or starts a new document, then
        /// for each spec either finds an existing element that satisfies it or builds one along the
        /// XPath, and then saves. An exception ends processing of that file without saving and is
        /// logged by message; the next file still runs.
        /// </summary>
        public static void ProcessXmlDocuments(InstallXml[] xmlDocs, Func<string, string> processValue, StringBuilder errorLog)
        {
            if (xmlDocs != null)
            {
                foreach (var xmlDoc in xmlDocs)
                {
                    // A fresh XmlDocument is created for each file, so a failed file leaves no
                    // state behind for the next one.
                    var doc = new XmlDocument();

                    try
                    {
                        var filename = processValue(xmlDoc.Filename);

                        // load if we already have the document, otherwise create
                        if (File.Exists(filename))
                        {
                            doc.Load(filename);
                        }
                        else
                        {
                            // A new document has no root yet, so InsertBefore with a null
                            // reference appends the declaration. MakeXPath later adds the root
                            // element.
                            var xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);

                            var root = doc.DocumentElement;
                            doc.InsertBefore(xmldecl, root);
                        }
                        if (xmlDoc.Nodes != null)
                        {
                            foreach (var node in xmlDoc.Nodes)
                            {
                                // get the full path
                                var fullpath = processValue(node.XPath);

                                // get the path if we already have it
                                var xmlNodeList = doc.SelectNodes(fullpath);

                                var exists = false;

                                // Search only; exists decides whether a new element is built
                                // below.
                                if (xmlNodeList.Count > 0)
                                {
                                    foreach (XmlNode element in xmlNodeList)
                                    {
                                        // A spec without attributes sets the text of every match
                                        // but never sets exists, so the create step below runs
                                        // too. When every step of the path already exists,
                                        // MakeXPath reuses existing nodes instead of adding one.
                                        if (node.Attributes == null)
                                        {
                                            if (node.Value != null)
                                                element.InnerText = processValue(node.Value);
                                        }
                                        else
                                        {
                                            // This tests the spec's own attribute list, not the
                                            // element's. A spec carrying InstallerIgnore passes
                                            // over every match and leaves exists false.
                                            if (node.Attributes.Any(x => String.Compare(x.Name, "InstallerIgnore", true) == 0))
                                            {
                                                // skip node locations flagged to be ignored
                                                continue;
                                            }

                                            // An element counts as existing only when all spec
                                            // attributes equal their expanded values, and the
                                            // first such element ends the search.
                                            if (!NodeAttributesMatch(element as XmlElement, node.Attributes, processValue))
                                            {
                                                continue;
                                            }

                                            // field already exists
                                            exists = true;
                                            break;
                                        }
                                    }
                                }

                                if (!exists)
                                {
                                    // field does not exist, create it
                                    var data = MakeXPath(doc, doc.DocumentElement, fullpath, true) as XmlElement;

                                    // The built or reused element gets the expanded text when
                                    // Value is set, then every spec attribute.
                                    if (node.Value != null)
                                        data.InnerText = processValue(node.Value);

                                    UpdateNodeAttributes(data, node.Attributes, processValue);
                                }
                            }
                        }

                        // Make sure that the path exists
                        var directory = Path.GetDirectoryName(filename);
                        // The folder is created before Save because a new file may sit in a folder
                        // that does not exist yet.
                        if (!Directory.Exists(directory))
                            Directory.CreateDirectory(directory);

                        doc.Save(filename);
                    }
                    catch (Exception ex)
                    {
                        errorLog.AppendLine(ex.Message);
                    }
                }
            }
        }

        private void ProcessXmlDoc(NBInstallPackage package, InstallXml[] xmlDocs)
        {
            // Binds the package's value expansion and the shared ErrorLog to the static routine.
            ProcessXmlDocuments(xmlDocs, input => package.ProcessValue(input), Status.ErrorLog);
        }

        /// <summary>
        /// Walks the XPath one step at a time, reusing the first existing node for each step and
        /// appending a blank element only when a step finds nothing. It returns the node for the
        /// last step. For example, /configuration/appSettings on a document whose root is
        /// configuration finds the root, finds or appends appSettings under it, then stops when the
        /// remaining path is empty.
        /// </summary>
        private static XmlNode MakeXPath(XmlDocument doc, XmlNode parent, string xpath, bool first)
        {
            // split the current xpath list, if there are no more then return as we are at the end of the path
            var nodes = xpath.Trim('/').Split('/');
            // An empty remaining path gives a single empty segment, which ends the recursion.
            var nextNodeInXPath = nodes.First();

            // if the next path item does not contain part of our path then we are at the end and can start creating the element
            if (string.IsNullOrEmpty(nextNodeInXPath))
                return parent;

            XmlNode nextNode;

            // No parent means an empty document, so the first step becomes the document element.
            if (parent == null)
            {
                nextNode = doc.AppendChild(CreateBlankXmlNodeForPath(doc, ref nextNodeInXPath));
            }
            else
            {
                // On the first step the lookup runs from the document, so the root's name matches
                // the root element. Later steps search the children of the current node.
                nextNode = first ? doc.SelectSingleNode(nextNodeInXPath) : parent.SelectSingleNode(nextNodeInXPath);

                if (nextNode == null)
                    nextNode = parent.AppendChild(CreateBlankXmlNodeForPath(doc, ref nextNodeInXPath));
            }

            // The remaining steps are rebuilt from the original split, so the predicate the helper
            // removed from nextNodeInXPath does not affect them.
            var newXpath = string.Join("/", nodes.Skip(1).ToArray());

            return MakeXPath(doc, nextNode, newXpath, false);
        }

        /// <summary>
        /// Sets every spec attribute to its expanded value, adding or overwriting. A null list
        /// means there is nothing to set.
        /// </summary>
        private static void UpdateNodeAttributes(XmlElement node, InstallXmlNodeAttribute[] attributes, Func<string, string> processValue)
        {
            if (attributes == null) return;
            foreach (var attribute in attributes)
                node.SetAttribute(attribute.Name, processValue(attribute.Value));
        }

        /// <summary>
        /// A null attribute list matches any element. GetAttribute returns an empty string for a
        /// missing attribute, so a spec value that expands to empty also matches an element lacking
        /// that attribute.
        /// </summary>
        private static bool NodeAttributesMatch(XmlElement node, InstallXmlNodeAttribute[] attributes, Func<string, string> processValue)
        {
            if (attributes == null) return true;
            foreach (var attribute in attributes)
            {
                if (node.GetAttribute(attribute.Name) != processValue(attribute.Value))
                    return false;
            }

            return true;
        }

        private static XmlNode CreateBlankXmlNodeForPath(XmlDocument doc, ref string nextNode)
        {
            var atts = "";
            var lbrace = nextNode.IndexOf('[');

            // lbrace must be above 0, so the element name before the bracket is never empty.
            if (lbrace > 0)
            {
                atts = nextNode.Substring(lbrace).Trim('[', ']');
                nextNode = nextNode.Substring(0, lbrace);
            }

            var res = doc.CreateElement(nextNode);

            if (string.IsNullOrEmpty(atts)) return res;
            var split = atts.Split('=');
            if (split.Length != 2) return res;
            if (!split[0].StartsWith("@")) return res;
            
            // Quotes of either kind are trimmed from the value, and the leading @ is dropped from
            // the attribute name.
            res.SetAttribute(split[0].Substring(1), split[1].Trim('\'','"'));

            return res;
        }
    }
}
