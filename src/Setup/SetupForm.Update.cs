/*
 * Updates or repairs each listed instance of the selected application to its latest cached
 * version, one instance at a time. RunUpdateProcess first drops an app_offline.htm page into each
 * web part folder of every instance. For each instance it then reads the instance's registry key
 * and works through the manifest parts: it stops services, copies files from the install cache,
 * updates web applications and databases, and writes ODBC sources, registry values and config
 * files. It then reinstalls services, runs extra programs and stamps the new version into the
 * registry. Lists shared across instances, of processed folders, copied directory pairs and
 * services to start, keep such work to once per run. Afterwards the offline pages are removed, the
 * collected services are started and the form adds its done tab.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
namespace RALRITIA.Setup {
  public partial class SetupForm : Form {
    /// <summary>
    /// Returns no result, and failures inside one instance are logged while the loop goes on with
    /// the next, so a run can end with "Done." even though some instances failed. The log built
    /// here is the only record of what happened, and it is shown in tbxUpdateError as it grows.
    /// </summary>
    private void RunUpdateProcess() {
      // Captured once so that the ODBC and registry redirection below use the same answer for
      // every instance.
      bool is64bit = SysIs64Bit;
      RALRITIA.Setup.Domain.UpdateInfo updateInfo = null;
      // updateInfo is read inside this callback from whichever dropdown matches the mode.
      // Everything after it dereferences updateInfo, so the selected item must be an UpdateInfo by
      // the time the header below is built.
      ThreadUpdate(() => {
        if (inRepairMode)
          updateInfo = ddlRepairInstallation.SelectedItem as RALRITIA.Setup.Domain.UpdateInfo;
        else
          updateInfo = ddlUpdateInstance.SelectedItem as RALRITIA.Setup.Domain.UpdateInfo;
        updateProgress.Value = 0;
        updateProgress.Visible = true;
        return 0;
      });
      var errorLog = new System.Text.StringBuilder();
      // Header of the run log: the mode, the application, the installed version taken from the
      // selected item and the target version from the application's latest version.
      errorLog.AppendFormat("Starting {0} of {1} version: {2} -> {3}\r\nStart time:  {4}\r\nInitated by: {5}\r\n---------------------------------------------------------------------\r\n\r\n", inRepairMode ? "repair" : "update", selectedApplication.Name, updateInfo.Version, selectedApplication.LatestVersion.Version, DateTime.Now.ToString("g"), Environment.UserName);
      // Fetched once and handed to UpdateWebApplication for each web part of each instance.
      var webSites = iisManager.GetWebSites();
      // Database scripts come from the same cache folder as the files, keyed by application ID and
      // latest version; for ID 7 and version 2.1 this is installCache\Install7.2.1\Database\.
      var dbPath = string.Format("{0}\\Install{1}.{2}\\Database\\", installCache, selectedApplication.ID, selectedApplication.LatestVersion.Version);
      // Holds target folders already handled. A part whose folder is listed skips service
      // stopping, file copying and service install. The list is filled at the end of each part's
      // loop iteration.
      var serviceStopList = new List<string>();
      // Keys of the form "source|destination"; a pair copied once is not copied again for a later
      // part or instance.
      var copiedDirectories = new HashSet<string>();
      // Names of services installed in this run. After all instances are done, each of them is
      // started if it isn't already running.
      var serviceSkipList = new HashSet<string>();
      // ASP.NET serves an app_offline.htm file in place of the application while that file exists
      // in the application folder, so visitors see this page during the update.
      var appOffline = @"
<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.1//EN"" ""http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"" >
<head>
    <title>The Website is Temporarily Down for Maintenance</title>
</head>
<style>
body { font-family: Arial; font-size: 12px; }
h1 { font-size: 16px; }

</style>
<body>
    <h1>The Website is Temporarily Down for Maintenance.</h1>
    <p>
    We expect to be back online shortly. Please try again in a few minutes.
    </p>
</body>
</html>";
      // Paths of the pages written, so that each folder gets one page and every page can be
      // deleted at the end.
      var appOfflineFiles = new List<string>();
      // Every web part of every listed instance is taken offline before any instance is changed,
      // including instances that are later excluded or that lack a registry key.
      foreach (var instance in updateInfo.Instances) {
        foreach (var part in manifest.Parts)
          if (part.IsWebApplication) {
            // Doubled separators are collapsed after the instance name is substituted, which also
            // turns a UNC prefix into a single backslash. Example: install path \\srv\apps with
            // DefaultInstallPath Sites\$instance$\www and instance A gives \srv\apps\Sites\A\www\
            // after the replace.
            var wwwPath = string.Format("{0}\\{1}\\", updateInfo.InstallPath, part.DefaultInstallPath).Replace("$instance$", instance).Replace("\\\\", "\\");
            // Restores the UNC prefix lost to the collapse above, so \srv\apps\Sites\A\www\
            // becomes \\srv\apps\Sites\A\www\ again; drive paths such as C:\ are left untouched.
            if (wwwPath.StartsWith("\\") && !wwwPath.StartsWith("\\\\")) {
              wwwPath = "\\" + wwwPath;
            }
            // The folder may not exist yet for a new part, and the page can't be written without
            // it.
            if (!System.IO.Directory.Exists(wwwPath)) System.IO.Directory.CreateDirectory(wwwPath);
            if (!wwwPath.EndsWith("\\"))
              wwwPath += "\\app_offline.htm";
            else
              wwwPath += "app_offline.htm";
            // Two parts or instances can resolve to the same folder, and this check keeps one page
            // per folder.
            if (!appOfflineFiles.Contains(wwwPath)) {
              var sw = new System.IO.StreamWriter(wwwPath);
              sw.WriteLine(appOffline);
              sw.Flush();
              sw.Close();
              appOfflineFiles.Add(wwwPath);
            }
          }
      }
      // loop through update.instances
      var instanceCount = 1;
      // Declared outside the loop, so if reading Site0 throws, the name from the previous instance
      // is used in the log.
      var currentSiteName = "Unknown";
      foreach (var instance in updateInfo.Instances) {
        RegistryKey instanceKey = null;
        try {
          // Per-instance settings live under HKLM in Software\group\application\instance. The
          // parent key is used below for properties whose names contain a key path.
          var regKey = string.Format(@"Software\{0}\{1}\{2}\", selectedGroup.Name, selectedApplication.Name, instance);
          var regKeyParent = string.Format(@"Software\{0}\{1}\", selectedGroup.Name, selectedApplication.Name);
          // Opened writable because the new version is stored here at the end of a successful
          // instance.
          instanceKey = Registry.LocalMachine.OpenSubKey(regKey, true);
          // An instance with no registry key is skipped without a log entry; the finally block
          // still runs and copes with the null key.
          if (instanceKey == null) {
            continue;
          }
          try {
            currentSiteName = instanceKey.GetValue("Site0", "Unknown") as string;
          }
          catch {
          }
          // Excluded instances are logged as skipped and keep their old version values.
          if (excludedInstances.Contains(instance)) {
            ThreadUpdate(() => {
              try {
                // instanceCount is advanced only inside these callbacks, so the position shown
                // depends on them running. With three instances, the second reads "Skipped: Site B
                // (2/3)".
                lblSubTitle.Text = string.Format("{3}: {0} ({1}/{2})", currentSiteName, instanceCount++, updateInfo.Instances.Count, "Skipped");
              }
              catch {
              }
              try {
                errorLog.AppendFormat("{0}: {1}\r\n---------------------------------------------------------------------\r\n", "Skipped", currentSiteName);
                tbxUpdateError.Text = errorLog.ToString();
              }
              catch {
              }
              return 0;
            });
            continue;
          }
          // Folder of extra batch files for this instance, which are run after all parts;
          // ProcessValue substitutes the instance and the other placeholders.
          var scriptPath = string.Format("{0}\\{1}", updateInfo.InstallPath, ProcessValue(@"Sites\$instance$\$InstallerActions$\", instance, updateInfo.InstallPath, updateInfo.InstallDataPath, null));
          ThreadUpdate(() => {
            try {
              lblSubTitle.Text = string.Format("{3}: {0} ({1}/{2})", currentSiteName, instanceCount++, updateInfo.Instances.Count, inRepairMode ? "Repairing" : "Updating");
            }
            catch {
            }
            try {
              errorLog.AppendFormat("{0}: {1}\r\n---------------------------------------------------------------------\r\n", inRepairMode ? "Repairing" : "Updating", currentSiteName);
              tbxUpdateError.Text = errorLog.ToString();
            }
            catch {
            }
            return 0;
          });
          // These are fields rather than locals, so they are cleared for each instance. They are
          // then filled from the first database part whose stored connection string decrypts and
          // splits.
          dbHost = dbCatalog = dbUser = dbPassword = "";
          bool integratedAuth;
          foreach (var part in manifest.Parts)
            if (part.HasDb) {
              var regKeyPart = string.Format(@"{0}\{1}\", regKey, part.RegPath);
              var regPart = Registry.LocalMachine.OpenSubKey(regKeyPart, true);
              if (regPart == null) {
                continue;
              }
              // The stored connection string is decrypted with the instance name, then split into
              // host, catalog, user, password and the auth flag. The loop stops at the first part
              // where Split returns true.
              if (Setup.Installer.Web.NBConnectionStringHelper.Split(Installer.Web.NBConnectionStringHelper.Decrypt(regPart.GetValue("ConnectionString") as string, instance), out dbHost, out dbCatalog, out dbUser, out dbPassword, out integratedAuth)) {
                regPart.Close();
                break;
              }
              regPart.Close();
            }
          foreach (var part in manifest.Parts) {
            // Source folder of this part's files in the install cache. The collapse of doubled
            // separators keeps the path well formed when InstallFiles is empty.
            var installFilesPath = string.Format(@"{0}\Install{1}.{2}\Files\{3}\", installCache, selectedApplication.ID, selectedApplication.LatestVersion.Version, part.InstallFiles).Replace("\\\\", "\\");
            var regKeyPart = string.Format(@"{0}\{1}\", regKey, part.RegPath);
            // A part with no key under the instance was never installed there, so none of its
            // steps run for this instance.
            var regPart = Registry.LocalMachine.OpenSubKey(regKeyPart, true);
            if (regPart == null) {
              // nothing in registry for this part - skip
              continue;
            }
            if (part.HasDb) {
              // Overwrites the values found above with this part's own connection string, whatever
              // Split returns, before its web application and database are updated.
              Setup.Installer.Web.NBConnectionStringHelper.Split(Installer.Web.NBConnectionStringHelper.Decrypt(regPart.GetValue("ConnectionString") as string, instance), out dbHost, out dbCatalog, out dbUser, out dbPassword, out integratedAuth);
            }
            // Same target folder computation as for the offline pages, so the two paths agree.
            var wwwPath = string.Format("{0}\\{1}\\", updateInfo.InstallPath, part.DefaultInstallPath).Replace("$instance$", instance).Replace("\\\\", "\\");
            if (wwwPath.StartsWith("\\") && !wwwPath.StartsWith("\\\\")) {
              wwwPath = "\\" + wwwPath;
            }
            if (!System.IO.Directory.Exists(wwwPath)) System.IO.Directory.CreateDirectory(wwwPath);
            if (part.IsService) {
              // Only the first part that reaches a given folder stops the service; later parts
              // sharing the folder find it in serviceStopList.
              if (!serviceStopList.Contains(wwwPath)) {
                EnterServiceScope(part.ServiceName, (service) => {
                  ThreadUpdate(() => {
                    lblUpdateStatus.Text = "Stopping service...";
                    updateProgress.Value = 0;
                    updateProgress.Visible = true;
                    return 0;
                  });
                  // A running service is stopped, and after it reports Stopped a further 10
                  // seconds pass. A service that isn't running is left alone, and a failure to
                  // stop is logged without ending the update.
                  if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running) {
                    try {
                      service.Stop();
                      service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped);
                      System.Threading.Thread.Sleep(10000);
                    }
                    catch (Exception ex) {
                      errorLog.AppendLine(ex.Message);
                    }
                  }
                });
              }
            }
            ThreadUpdate(() => {
              lblUpdateStatus.Text = "Copying files..";
              updateProgress.Value = 0;
              return 0;
            });
            int count = 0;
            int total = 0;
            // In change-db mode no files are deleted or copied, and a folder already processed by
            // an earlier part or instance isn't copied again.
            if (!inChangeDbMode && !serviceStopList.Contains(wwwPath)) {
              // DeleteFiles entries are resolved through ProcessValue and removed before the new
              // files are copied. Missing files are ignored and failed deletes are logged.
              if (part.DeleteFiles != null) {
                errorLog.AppendLine("Delete Files");
                foreach (var file in part.DeleteFiles) {
                  var path = ProcessValue(file, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths);
                  errorLog.AppendLine(path);
                  if (System.IO.File.Exists(path)) {
                    try {
                      // Read-only files can't be deleted or overwritten, so the flag is cleared
                      // first.
                      ClearReadOnlyFlag(path);
                      System.IO.File.Delete(path);
                    }
                    catch (Exception ex) {
                      errorLog.AppendLine(ex.Message);
                    }
                  }
                }
              }
              // Every file under the part's cache folder is copied, keeping its relative path.
              var files = System.IO.Directory.GetFiles(installFilesPath, "*", System.IO.SearchOption.AllDirectories);
              total = files.Length;
              // installFilesPath ends with a separator, so the relative part starts without one
              // and appends cleanly to wwwPath, which also ends with one. Example: cache folder
              // C:\cache\Install7.2.1\Files\Web\ and file ...\Web\bin\a.dll give bin\a.dll, which
              // is copied to wwwPath + bin\a.dll.
              var rootPathLength = installFilesPath.Length;
              foreach (var srcFile in files) {
                var relativeFile = srcFile.Substring(rootPathLength);
                var dest = System.IO.Path.GetDirectoryName(wwwPath + relativeFile);
                if (!System.IO.Directory.Exists(dest)) System.IO.Directory.CreateDirectory(dest);
                try {
                  ClearReadOnlyFlag(wwwPath + relativeFile);
                  // A failed copy is logged and the next file is still copied, so the target can
                  // end up with a mix of old and new files.
                  System.IO.File.Copy(srcFile, wwwPath + relativeFile, true);
                }
                catch (Exception ex) {
                  errorLog.AppendLine(ex.Message);
                }
                ThreadUpdate(() => {
                  // Percentage of files done, using integer division: the 3rd of 8 files gives
                  // 3*100/8 = 37. total can't be zero here, because the loop has no iterations
                  // when no files were found.
                  updateProgress.Value = ++count * 100 / total;
                  return 0;
                });
              }
            }
            // CopyBeforeInstall pairs run now, before the web application and database steps; the
            // other pairs run after properties and directories are written.
            if (!inChangeDbMode && part.CopyDirectories != null) {
              foreach (var directoryCopy in part.CopyDirectories)
                if (directoryCopy.CopyBeforeInstall) {
                  var copySource = ProcessValue(directoryCopy.Source, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths);
                  var copyDestination = ProcessValue(directoryCopy.Destination, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths);
                  if (verboseFileCopy)
                    errorLog.AppendLine(string.Format("{0}: {1} -> {2}", copiedDirectories.Contains(copySource + "|" + copyDestination) ? "Skipping" : "Copying", copySource, copyDestination));
                  // The same source and destination pair is copied once per run, even when several
                  // parts or instances resolve to it.
                  if (copiedDirectories.Contains(copySource + "|" + copyDestination)) {
                    continue;
                  }
                  copiedDirectories.Add(copySource + "|" + copyDestination);
                  var expectedFiles = System.IO.Directory.GetFiles(copySource, "*", System.IO.SearchOption.AllDirectories);
                  // The relative part keeps whatever separator follows copySource, so Source and
                  // Destination must both end with a separator or both end without one. Example:
                  // source C:\a and file C:\a\x.txt give \x.txt, which is copied to D:\b\x.txt for
                  // destination D:\b.
                  var expectedRoot = copySource.Length;
                  count = 0;
                  total = expectedFiles.Length;
                  foreach (var srcFile in expectedFiles) {
                    var relativeFile = srcFile.Substring(expectedRoot);
                    var copyTo = copyDestination + relativeFile;
                    var directory = System.IO.Path.GetDirectoryName(copyTo);
                    if (!System.IO.Directory.Exists(directory)) System.IO.Directory.CreateDirectory(directory);
                    if (verboseFileCopy)
                      errorLog.AppendFormat("   > {0} ", copyTo);
                    try {
                      // All always overwrites. None passes overwrite false, so File.Copy throws
                      // for an existing file; the exception is caught and the file is left
                      // unchanged. OnlyIfNewer overwrites only when the target exists and the
                      // source has a later write time; otherwise an existing target throws and is
                      // kept.
                      switch (directoryCopy.Overwrite) {
                      case RALRITIA.InstallerApi.Domain.InstallCopyOverwrite.All:
                        ClearReadOnlyFlag(copyTo);
                        System.IO.File.Copy(srcFile, copyTo, true);
                        break;
                      case RALRITIA.InstallerApi.Domain.InstallCopyOverwrite.None:
                        if (verboseFileCopy && System.IO.File.Exists(copyTo))
                          errorLog.Append("Skipped ");
                        System.IO.File.Copy(srcFile, copyTo, false);
                        break;
                      case RALRITIA.InstallerApi.Domain.InstallCopyOverwrite.OnlyIfNewer:
                        ClearReadOnlyFlag(copyTo);
                        if (verboseFileCopy && System.IO.File.Exists(copyTo)) {
                          if (System.IO.File.GetLastWriteTime(srcFile) > System.IO.File.GetLastWriteTime(copyTo))
                            errorLog.Append("Replaced ");
                          else
                            errorLog.AppendFormat("Skipped {0} > {1}", System.IO.File.GetLastWriteTime(srcFile), System.IO.File.GetLastWriteTime(copyTo));
                        }
                        System.IO.File.Copy(srcFile, copyTo, System.IO.File.Exists(copyTo) && System.IO.File.GetLastWriteTime(srcFile) > System.IO.File.GetLastWriteTime(copyTo));
                        break;
                      }
                      if (verboseFileCopy)
                        errorLog.AppendLine();
                    }
                    catch (Exception ex) {
                      // Copy failures in this loop, including the expected ones for kept files,
                      // reach the log only in verbose mode.
                      if (verboseFileCopy)
                        errorLog.AppendLine(ex.Message);
                    }
                  }
                }
            }
            if (part.IsWebApplication) {
              // Runs even in change-db mode, using the connection values read above for this part.
              UpdateWebApplication(updateInfo, webSites, instance, part, regPart, wwwPath, errorLog);
            }
            if (!inChangeDbMode && part.HasDb) {
              // Database scripts from dbPath are applied for each database part, but not in
              // change-db mode.
              UpdateDatabase(updateInfo, errorLog, dbPath, instance, part, regPart, scriptPath);
            }
            // ODBC data sources are rewritten in every mode, including change-db mode.
            if (part.OdbcDataSources != null && part.OdbcDataSources.Length > 0) {
              ThreadUpdate(() => {
                lblInstallStatus.Text = "Updating ODBC drivers...";
                installProgress.Value = 0;
                installProgress.Visible = true;
                return 0;
              });
              foreach (var odbc in part.OdbcDataSources) {
                string reg;
                // A 32-bit data source on a 64-bit system belongs under the Wow6432Node branch,
                // the registry view that 32-bit programs see. When the matching TLS 1.2 support
                // flag is set, the configured driver is replaced with the best available one. This
                // changes the manifest entry itself, so later instances use the replaced driver
                // too.
                if (odbc.Is32Bit && is64bit) {
                  reg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\ODBC\";
                  if (Helpers.DbHelper.HasOdbc6432TLS12Support)
                    odbc.Driver = Helpers.DbHelper.BestOdbcDriver6432;
                }
                else {
                  reg = @"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\";
                  if (Helpers.DbHelper.HasOdbcTLS12Support)
                    odbc.Driver = Helpers.DbHelper.BestOdbcDriver;
                }
                // Registry.GetValue returns null when the driver key is missing and the given
                // default when the value is missing, so both cases fall back to sqlsrv32.dll.
                var driverPath = Microsoft.Win32.Registry.GetValue(string.Format(@"{0}ODBCINST.INI\{1}", reg, odbc.Driver), "Driver", @"C:\Windows\system32\sqlsrv32.dll") as string ?? @"C:\Windows\system32\sqlsrv32.dll";
                // configure odbc settings
                Microsoft.Win32.Registry.SetValue(string.Format(@"{0}\ODBC.INI\ODBC Data Sources", reg), ProcessValue(odbc.Name, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths), odbc.Driver);
                // The data source name is resolved per instance, so each instance can get its own
                // DSN key holding the database, description, driver path and server.
                reg = string.Format(@"{0}\ODBC.INI\{1}", reg, ProcessValue(odbc.Name, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths));
                Microsoft.Win32.Registry.SetValue(reg, "Database", ProcessValue(odbc.Database, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths));
                Microsoft.Win32.Registry.SetValue(reg, "Description", ProcessValue(odbc.Description, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths));
                Microsoft.Win32.Registry.SetValue(reg, "Driver", driverPath);
                Microsoft.Win32.Registry.SetValue(reg, "Server", ProcessValue(odbc.Server, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths));
              }
            }
            if (!inChangeDbMode && part.Properties != null) {
              // write the properties
              int i = 0;
              // Properties are matched to installProperties by position: property i takes the
              // value at index i.
              for (; i < part.Properties.Count; i++) {
                var property = part.Properties[i];
                // A plain name is written to the part's key. A name with a backslash is split at
                // its last backslash into a key path under the application key, not the instance
                // key, and a value name. Example: Shared\Mail\Host gives key
                // Software\group\application\Shared\Mail, created if missing, and value Host.
                if (!property.RegistryName.Contains('\\'))
                  regPart.SetValue(property.RegistryName, installProperties.GetValue(i));
                else {
                  var subKey = property.RegistryName.Substring(0, property.RegistryName.LastIndexOf('\\') + 1);
                  var valueName = property.RegistryName.Substring(subKey.Length);
                  var reg = Registry.LocalMachine.OpenSubKey(regKeyParent + subKey.Trim('\\'), true);
                  if (reg == null)
                    reg = Registry.LocalMachine.CreateSubKey(regKeyParent + subKey.Trim('\\'));
                  reg.SetValue(valueName, installProperties.GetValue(i));
                  reg.Close();
                }
              }
            }
            if (!inChangeDbMode && part.CreateDirectories != null) {
              // create required directories
              foreach (var directory in part.CreateDirectories) {
                // Directories are relative to the install path after placeholder substitution, and
                // existing ones are left as they are.
                var directoryPath = string.Format("{0}\\{1}", updateInfo.InstallPath, ProcessValue(directory, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths));
                if (!System.IO.Directory.Exists(directoryPath)) System.IO.Directory.CreateDirectory(directoryPath);
              }
            }
            // The post-install copies follow the same rules as the CopyBeforeInstall pass above
            // and share its copiedDirectories set.
            if (!inChangeDbMode && part.CopyDirectories != null) {
              foreach (var directoryCopy in part.CopyDirectories)
                if (!directoryCopy.CopyBeforeInstall) {
                  var copySource = ProcessValue(directoryCopy.Source, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths);
                  var copyDestination = ProcessValue(directoryCopy.Destination, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths);
                  if (verboseFileCopy)
                    errorLog.AppendLine(string.Format("{0}: {1} -> {2}", copiedDirectories.Contains(copySource + "|" + copyDestination) ? "Skipping" : "Copying", copySource, copyDestination));
                  if (copiedDirectories.Contains(copySource + "|" + copyDestination)) {
                    continue;
                  }
                  copiedDirectories.Add(copySource + "|" + copyDestination);
                  var expectedFiles = System.IO.Directory.GetFiles(copySource, "*", System.IO.SearchOption.AllDirectories);
                  var expectedRoot = copySource.Length;
                  foreach (var srcFile in expectedFiles) {
                    var relativeFile = srcFile.Substring(expectedRoot);
                    var copyTo = copyDestination + relativeFile;
                    var directory = System.IO.Path.GetDirectoryName(copyTo);
                    if (!System.IO.Directory.Exists(directory)) System.IO.Directory.CreateDirectory(directory);
                    if (verboseFileCopy)
                      errorLog.AppendFormat("   > {0} ", copyTo);
                    try {
                      switch (directoryCopy.Overwrite) {
                      case RALRITIA.InstallerApi.Domain.InstallCopyOverwrite.All:
                        ClearReadOnlyFlag(copyTo);
                        System.IO.File.Copy(srcFile, copyTo, true);
                        break;
                      case RALRITIA.InstallerApi.Domain.InstallCopyOverwrite.None:
                        if (verboseFileCopy && System.IO.File.Exists(copyTo))
                          errorLog.Append("Skipped ");
                        System.IO.File.Copy(srcFile, copyTo, false);
                        break;
                      case RALRITIA.InstallerApi.Domain.InstallCopyOverwrite.OnlyIfNewer:
                        ClearReadOnlyFlag(copyTo);
                        if (verboseFileCopy && System.IO.File.Exists(copyTo)) {
                          if (System.IO.File.GetLastWriteTime(srcFile) > System.IO.File.GetLastWriteTime(copyTo))
                            errorLog.Append("Replaced ");
                          else
                            errorLog.AppendFormat("Skipped {0} > {1} ", System.IO.File.GetLastWriteTime(srcFile), System.IO.File.GetLastWriteTime(copyTo));
                        }
                        System.IO.File.Copy(srcFile, copyTo, System.IO.File.Exists(copyTo) && System.IO.File.GetLastWriteTime(srcFile) > System.IO.File.GetLastWriteTime(copyTo));
                        break;
                      }
                      if (verboseFileCopy)
                        errorLog.AppendLine();
                    }
                    catch (Exception ex) {
                      if (verboseFileCopy)
                        errorLog.AppendLine(ex.Message);
                    }
                  }
                }
            }
            if (part.XmlDocuments != null) {
              // XML documents are edited in every mode, after this part's files have been copied.
              ProcessXmlDoc(part.XmlDocuments, updateInfo.InstallPath, instance, updateInfo.InstallDataPath, part.DataPaths, errorLog);
            }
            if (part.RegistryUpdates != null && part.RegistryUpdates.Length > 0) {
              foreach (var reg in part.RegistryUpdates) {
                var regKeyToUpdate = reg.Key;
                // For a 32-bit key on a 64-bit system, \SOFTWARE\ is replaced case-insensitively
                // with \SOFTWARE\Wow6432Node\, so HKEY_LOCAL_MACHINE\SOFTWARE\Vendor becomes
                // HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Vendor. This happens before placeholders
                // are resolved, so only a SOFTWARE segment written literally in the key is
                // redirected.
                if (reg.Is32BitKey && is64bit)
                  regKeyToUpdate = System.Text.RegularExpressions.Regex.Replace(regKeyToUpdate, @"\\SOFTWARE\\", @"\SOFTWARE\Wow6432Node\", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                regKeyToUpdate = ProcessValue(regKeyToUpdate, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths);
                if (reg.Values != null)
                  foreach (var regValue in reg.Values) {
                    // String values go through ProcessValue with the part's encrypted connection
                    // string flag. Other values are written unchanged, and Registry.SetValue picks
                    // the registry type from the value's type.
                    if (regValue.Value is string)
                      Microsoft.Win32.Registry.SetValue(regKeyToUpdate, regValue.Name, ProcessValue(regValue.Value as string, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths, part.SupportEncryptedConnectionString));
                    else
                      Microsoft.Win32.Registry.SetValue(regKeyToUpdate, regValue.Name, regValue.Value);
                  }
              }
            }
            if (part.FileRegex != null && part.FileRegex.Length > 0) {
              foreach (var fileRegEx in part.FileRegex) {
                // Each entry names a file, a pattern and a replacement; files that don't exist are
                // skipped.
                var file = ProcessValue(fileRegEx.File, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths);
                if (System.IO.File.Exists(file)) {
                  try {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(file)) {
                      var text = sr.ReadToEnd();
                      sr.Close();
                      // The whole file is read, every case-insensitive match of the pattern is
                      // replaced, and the file is rewritten. A read or write error is logged and
                      // the next entry is processed.
                      text = System.Text.RegularExpressions.Regex.Replace(text, fileRegEx.Pattern, ProcessValue(fileRegEx.Replacement, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                      using (System.IO.StreamWriter sw = new System.IO.StreamWriter(file)) {
                        sw.Write(text);
                        sw.Flush();
                        sw.Close();
                      }
                    }
                  }
                  catch (Exception ex) {
                    errorLog.AppendLine(ex.Message);
                  }
                }
              }
            }
            // Each service is installed once per run, and only by the first part that reaches its
            // folder; its name is then queued for starting after all instances.
            if (!inChangeDbMode && part.IsService && !serviceSkipList.Contains(part.ServiceName)) {
              if (!serviceStopList.Contains(wwwPath)) {
                var serviceExe = wwwPath + "\\" + part.ServiceExe;
                // The service executable is looked for in the part folder first, then directly
                // under the install path.
                if (!System.IO.File.Exists(serviceExe)) serviceExe = string.Format("{0}\\{1}", updateInfo.InstallPath, part.ServiceExe);
                if (System.IO.File.Exists(serviceExe)) {
                  // The installer is started but not waited for. Instead the loop polls every 100
                  // ms, up to 6000 times (about 10 minutes), and ends as soon as EnterServiceScope
                  // calls back for the service name, because the callback pushes the counter past
                  // the limit.
                  System.Diagnostics.Process.Start(serviceExe, "/install");
                  for (int checkController = 0; checkController < 6000; checkController++) {
                    EnterServiceScope(part.ServiceName, (controller) => {
                      checkController = 100000;
                    });
                    System.Threading.Thread.Sleep(100);
                  }
                }
                // Added even when no executable was found, so the service is still started at the
                // end.
                serviceSkipList.Add(part.ServiceName);
              }
            }
            if (!inChangeDbMode && part.Exec != null && part.Exec.Length > 0) {
              errorLog.AppendLine("Executing additional processes...");
              ThreadUpdate(() => {
                lblUpdateStatus.Text = "Executing additional processes...";
                installProgress.Value = 0;
                installProgress.Visible = true;
                return 0;
              });
              foreach (var execute in part.Exec) {
                try {
                  // Each entry resolves to "program|arguments", so "C:\tools\fix.exe|/q" starts
                  // fix.exe with /q. Programs that don't exist are skipped, and started programs
                  // are not waited for.
                  var exec = ProcessValue(execute, instance, updateInfo.InstallPath, updateInfo.InstallDataPath, part.DataPaths).Split('|');
                  if (exec.Length > 0) {
                    if (System.IO.File.Exists(exec[0])) {
                      if (exec.Length > 1) {
                        errorLog.AppendLine(string.Format("> {0} {1}", exec[0], exec[1]));
                        System.Diagnostics.Process.Start(exec[0], exec[1]);
                      }
                      else {
                        errorLog.AppendLine(string.Format("> {0}", exec[0]));
                        System.Diagnostics.Process.Start(exec[0]);
                      }
                    }
                  }
                }
                catch (Exception ex) {
                  errorLog.AppendLine(ex.Message);
                }
              }
            }
            // Marks the folder as processed, so later parts and instances that resolve to it skip
            // service stopping, copying and service install.
            serviceStopList.Add(wwwPath);
            regPart.Close();
          }
          // Top-level .bat files in this instance's installer actions folder are started after all
          // parts, without waiting for them. A failure to list them is ignored.
          if (!inChangeDbMode && System.IO.Directory.Exists(scriptPath)) {
            try {
              var batchFiles = System.IO.Directory.GetFiles(scriptPath, @"*.bat", System.IO.SearchOption.TopDirectoryOnly);
              if (batchFiles.Length > 0) {
                errorLog.AppendLine("Executing additional processes...");
                ThreadUpdate(() => {
                  lblUpdateStatus.Text = "Executing additional processes...";
                  installProgress.Value = 0;
                  installProgress.Visible = true;
                  return 0;
                });
                foreach (var exec in batchFiles) {
                  try {
                    errorLog.AppendLine(string.Format("> {0}", exec));
                    System.Diagnostics.Process.Start(exec);
                  }
                  catch (Exception ex) {
                    errorLog.AppendLine(ex.Message);
                  }
                }
              }
            }
            catch {
            }
          }
          // store version
          instanceKey.SetValue("VersionID", selectedApplication.LatestVersion.ID);
          // Together with VersionID above, these writes are reached only when every step for the
          // instance finished without an unhandled exception, so a failed instance keeps its
          // previous version values. DateTime.Now is stored by SetValue as a string.
          instanceKey.SetValue("Version", selectedApplication.LatestVersion.Version);
          instanceKey.SetValue("VersionDate", selectedApplication.LatestVersion.Date);
          instanceKey.SetValue("UpdateDate", DateTime.Now);
          ThreadUpdate(() => {
            errorLog.AppendLine("Done\r\n");
            tbxUpdateError.Text = errorLog.ToString();
            return 0;
          });
        }
        catch (Exception ex) {
          // Any unhandled error ends this instance's work at that step. The message and full stack
          // trace are logged, and the loop moves on to the next instance.
          errorLog.AppendFormat("Failed to {0}: {1}\n  ", inRepairMode ? "repair" : "update", currentSiteName);
          errorLog.AppendLine(ex.Message);
          errorLog.AppendLine(ex.ToString());
          errorLog.AppendLine();
          ThreadUpdate(() => {
            tbxUpdateError.Text = errorLog.ToString();
            return 0;
          });
        }
        finally {
          // Runs for skipped, failed and successful instances alike; the key is null when it
          // wasn't found.
          instanceKey?.Close();
        }
      }
      // remove app offline files
      foreach (var file in appOfflineFiles) System.IO.File.Delete(file);
      // start all services
      foreach (var serviceName in serviceSkipList) {
        // Each service installed during the run is started unless it is already running.
        // ServiceController.Start doesn't wait for the service to reach Running.
        EnterServiceScope(serviceName, (service) => {
          if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running) return;
          ThreadUpdate(() => {
            lblUpdateStatus.Text = "Starting " + service.DisplayName + "...";
            updateProgress.Value = 0;
            updateProgress.Visible = true;
            return 0;
          });
          service.Start();
        });
      }
      // Final state: the full log, a full progress bar, the Done status and the Next button
      // enabled.
      ThreadUpdate(() => {
        tbxUpdateError.Text = errorLog.ToString();
        updateProgress.Value = 100;
        lblUpdateStatus.Text = "Done.";
        updateProgress.Visible = false;
        btnNext.Enabled = true;
        // add done tab
        tabOrder.Add(8);
        return 0;
      });
    }
  }
}
