/*
 * Sets up the database and ODBC data sources of an installed part, reporting status and progress
 * on the setup form. Install stores the encrypted connection string, brings the schema in line
 * with Structure.db through generated scripts, inserts data from .dbd files, then runs the
 * property scripts and the instance's .sql files, with extra pre- and post-scripts when the
 * database already held data. Exceptions from property and instance scripts are appended to the
 * form logger's raw log, and the remaining scripts still run. InstallOdbcDrivers writes the data
 * source entries to the registry, preferring the newest installed SQL Server ODBC driver.
 */
using Microsoft.Win32;
using RALRITIA.Common.Domain;
using RALRITIA.Common.Infrastructure;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Helpers;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Installer.Web;
using System;
using System.IO;
using System.Text;


namespace RALRITIA.Setup.Installer.Db
{
    public class DatabaseService
    {
        private readonly SetupForm form;

        public NBDatabaseManager Manager { get; } = new NBDatabaseManager();

        public DatabaseService(SetupForm form)
        {
            this.form = form;
        }


        public void Install(InstallationInformation installation, PartRegistry partRegistry, InstallPart part, string databaseFilesPath)
        {
            form.SetInstallStatus("Setting up database...");

            StringBuilder errorLog = form.logger.RawLog;
            string connectionString = installation.ConnectionString;
            bool wasNotEmpty = false;

            // The instance name is the password, so reading it back needs the same instance; a
            // random salt makes the stored value differ on each run.
            partRegistry.ConnectionString = NBConnectionStringHelper.Encrypt(connectionString, installation.Instance);

            // databaseFilesPath is joined without a separator, so it must end with one.
            NBDbTableCollection databaseModel = NBDbTableCollection.LoadFromFile(databaseFilesPath + "Structure.db");

            // When no model loads, the schema steps are skipped, but data insertion and scripts
            // still run.
            if (databaseModel != null)
            {
                if (!string.IsNullOrEmpty(part.DbCheckNotEmptyScript))
                {
                    object notEmpty = Manager.RunSQLScriptScalar(connectionString, part.DbCheckNotEmptyScript, errorLog);
                    // Only a boxed int equal to 1 counts as not empty; null or any other type
                    // leaves wasNotEmpty false.
                    if (notEmpty is int && (int)notEmpty == 1)
                    {
                        wasNotEmpty = true;
                        if (!string.IsNullOrEmpty(part.DbNotEmptyPreInstallScript))
                            Manager.RunSQLScript(connectionString, part.DbNotEmptyPreInstallScript, errorLog);
                    }
                }

                NBDbTableCompareResult comparison = Manager.CompareTables(databaseModel, Manager.GetTables(connectionString, ""));

                form.SetInstallProgress(20);
                // Tables are created before columns are added or altered and keys are set, and the
                // part's own script runs last. Progress advances 20, 40, 60, 80, 100.
                Manager.RunSQLScript(connectionString, comparison.GetCreateTableScript(), errorLog);

                form.SetInstallProgress(40);
                Manager.RunSQLScript(connectionString, comparison.GetNewColumnScript(), errorLog);

                form.SetInstallProgress(60);
                Manager.RunSQLScript(connectionString, comparison.GetAlteredColumnScript(), errorLog);
                Manager.RunSQLScript(connectionString, comparison.GetPrimaryKeyScript(), errorLog);

                form.SetInstallProgress(80);
                Manager.RunSQLScript(connectionString, part.Script, errorLog);

                form.SetInstallProgress(100);
            }

            form.SetInstallStatus("Inserting data...");
            // The finally block stops the timer even when an insert throws; the exception still
            // propagates.
            form.StartInsertDbTimer();
            try
            {
                foreach (string file in Directory.GetFiles(databaseFilesPath, "*.dbd"))
                    Manager.InsertTableData(connectionString, file, errorLog);
            }
            finally
            {
                form.StopInsertDbTimer();
            }

            if (part.PropertyScripts != null && part.PropertyScripts.Count > 0)
            {
                form.SetInstallStatus("Database scripts...");
                foreach (string script in part.PropertyScripts)
                {
                    try
                    {
                        // The full exception text is logged, and the next script runs.
                        Manager.RunSQLScript(connectionString, form.ProcessValue(script, installation, part.DataPaths), errorLog);
                    }
                    catch (Exception ex)
                    {
                        errorLog.AppendLine(ex.ToString());
                    }
                }
            }

            // The templated folder under the install path holds the instance's .sql files; only
            // the top level is searched, and the status is shown only when at least one file
            // exists.
            string scriptPath = string.Format("{0}\\{1}", installation.Path, form.ProcessValue(@"Sites\$instance$\$InstallerActions$\", installation, part.DataPaths));
            if (Directory.Exists(scriptPath))
            {
                string[] instanceScripts = Directory.GetFiles(scriptPath, "*.sql", SearchOption.TopDirectoryOnly);
                if (instanceScripts.Length > 0)
                    form.SetInstallStatus("Instance scripts...");

                foreach (string script in instanceScripts)
                {
                    try
                    {
                        Manager.RunSQLScript(connectionString, form.ProcessValue(File.ReadAllText(script), installation, part.DataPaths), errorLog);
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged here, not the full exception.
                        errorLog.AppendLine(ex.Message);
                    }
                }
            }

            // Runs only when the earlier check found existing data.
            if (wasNotEmpty && !string.IsNullOrEmpty(part.DbNotEmptyPostInstallScript))
                Manager.RunSQLScript(connectionString, part.DbNotEmptyPostInstallScript, errorLog);
        }

        public void InstallOdbcDrivers(InstallationInformation installation, InstallPart part)
        {
            if (part.OdbcDataSources == null || part.OdbcDataSources.Length == 0)
                return;

            form.SetInstallStatus("Installing ODBC drivers...");

            foreach (InstallOdbc odbc in part.OdbcDataSources)
            {
                string reg;
                // A 32-bit data source on a 64-bit system goes under Wow6432Node. The part's
                // driver name is replaced only when a newer SQL Server ODBC driver is installed.
                if (odbc.Is32Bit && form.SysIs64Bit)
                {
                    reg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\ODBC\";
                    if (DbHelper.HasOdbc6432TLS12Support)
                        odbc.Driver = DbHelper.BestOdbcDriver6432;
                }
                else
                {
                    reg = @"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\";
                    if (DbHelper.HasOdbcTLS12Support)
                        odbc.Driver = DbHelper.BestOdbcDriver;
                }

                // Falls back to sqlsrv32.dll when the driver key or its Driver value is missing or
                // not a string.
                string driverPath = Registry.GetValue(string.Format(@"{0}ODBCINST.INI\{1}", reg, odbc.Driver), "Driver", @"C:\Windows\system32\sqlsrv32.dll") as string ?? @"C:\Windows\system32\sqlsrv32.dll";
                string name = form.ProcessValue(odbc.Name, installation, part.DataPaths);

                // Lists the data source name with its driver name; the data source's own key then
                // gets the driver's DLL path.
                Registry.SetValue(string.Format(@"{0}ODBC.INI\ODBC Data Sources", reg), name, odbc.Driver);

                reg = string.Format(@"{0}ODBC.INI\{1}", reg, name);
                Registry.SetValue(reg, "Database", form.ProcessValue(odbc.Database, installation, part.DataPaths));
                Registry.SetValue(reg, "Description", form.ProcessValue(odbc.Description, installation, part.DataPaths));
                Registry.SetValue(reg, "Driver", driverPath);
                Registry.SetValue(reg, "Server", form.ProcessValue(odbc.Server, installation, part.DataPaths));
            }
        }
    }
}
