/*
 * Runs the installer's database code against the SQL Server substitute that the DbFactory registry
 * value selects, and checks what it did by reading the statements that substitute writes to the
 * log file named by SQLSTANDIN_LOG. Each test gets its own temporary folder, log and undo list
 * from the constructor, and Dispose undoes all of it. DbPart and DbFiles build the same part and
 * database folder for every test: one Customers table, one data row and two scripts. The tests
 * then look for the expected SQL in order with AssertInOrder.
 */
using Microsoft.Win32;
using RALRITIA.Common.Domain;
using RALRITIA.Common.Infrastructure;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup;
using RALRITIA.Setup.Domain;
using RALRITIA.Setup.Helpers;
using RALRITIA.Setup.Installer;
using RALRITIA.Setup.Installer.Db;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Installer.Web;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Setup.Tests.FormReflection;
using static Setup.Tests.TestRegistry;

namespace Setup.Tests
{
    /// <summary>
    /// The installer's database work against the SQL Server stand-in (stubs/SqlServerStandIn, registered in App.config):
    /// DbFactory points at it and every statement it is sent is read back from its log.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private const string Hklm = @"HKEY_LOCAL_MACHINE\";
        private const string AppKey = @"Software\DbTestsGroup\DbTestsApp";
        private const string InstallerKey = @"Software\Artisan\Installer\"; // as SetupForm.GetApiUrl opens it: Mono caches a key per spelling

        /// <summary>
        /// xUnit builds a new instance for each test, so every test has its own folder, and Dispose
        /// deletes it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "DatabaseTests" + Guid.NewGuid().ToString("N"));
        private readonly string log;
        /// <summary>
        /// Kept so that Dispose can put back whatever the process had before the constructor
        /// changed it.
        /// </summary>
        private readonly string oldLog = Environment.GetEnvironmentVariable("SQLSTANDIN_LOG");
        /// <summary>
        /// Undo actions from SetRegistry, NewForm and the tests, run by Dispose in the order they
        /// were added.
        /// </summary>
        private readonly List<Action> restore = new List<Action>();
        private readonly InstallerAppGroup group = new InstallerAppGroup { Name = "DbTestsGroup" };
        private readonly InstallerApplication app = new InstallerApplication
        {
            ID = 8, Name = "DbTestsApp", LatestVersion = new InstallerApplicationVersion { ID = 4, Version = "2.0", Date = DateTime.Today }
        };
        private readonly string cs = DbHelper.BuildOleDbConnectionString("db1", "Shop", "sa", "pw", false, "");

        /// <summary>
        /// The log path must be in the environment and DbFactory in the registry before any
        /// database code runs, because the substitute reads both.
        /// </summary>
        public DatabaseTests()
        {
            Directory.CreateDirectory(dir);
            log = Path.Combine(dir, "sql.log");
            Environment.SetEnvironmentVariable("SQLSTANDIN_LOG", log);
            SetRegistry(restore, InstallerKey, "DbFactory", "Artisan.SqlServerStandIn");
        }

        public void Dispose()
        {
            // Runs first, so the forms are disposed and listeners closed before the folder they
            // may use is deleted.
            restore.ForEach(a => a());
            Environment.SetEnvironmentVariable("SQLSTANDIN_LOG", oldLog);
            // With throwOnMissing false, a test that never created the application key does not
            // make Dispose throw.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\DbTestsGroup", false);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Installs through DatabaseService with a real part registry, then checks the encrypted
        /// connection and the full statement sequence.
        /// </summary>
        [Fact]
        public void Install_DatabasePart_RunsStructureDataAndScripts_AndStoresConnectionEncrypted()
        {
            var form = NewForm();
            var part = DbPart();
            var installation = new InstallationInformation(group, app, "inst1", Path.Combine(dir, "inst"), "") { ConnectionString = cs };
            // DatabaseService is expected to run the .sql files in this
            // Sites\<instance>\$InstallerActions$ folder last, with $instance$ replaced, as the
            // final assertion below shows.
            var actions = string.Format("{0}\\{1}", installation.Path, @"Sites\inst1\$InstallerActions$\");
            Directory.CreateDirectory(actions);
            File.WriteAllText(Path.Combine(actions, "cleanup.sql"), "EXEC [Cleanup] '$instance$'");

            using (var partRegistry = new InstanceRegistry(AppKey + @"\inst1").GetPartRegistry(part))
            {
                partRegistry.Ensure();
                new DatabaseService(form).Install(installation, partRegistry, part, DbFiles());

                // The catalog name must not appear in the stored value, which shows the value is
                // not plain text.
                Assert.DoesNotContain("Shop", partRegistry.ConnectionString);
                Assert.Equal(cs, NBConnectionStringHelper.Decrypt(partRegistry.ConnectionString, "inst1"));
                Assert.NotEqual(partRegistry.ConnectionString, NBConnectionStringHelper.Encrypt(cs, "inst1"));	// a salt and IV of its own each time
            }
            // as an earlier version stored it, with the zero salt
            Assert.Equal("Provider=MSOLEDBSQL;Data Source=db1;Initial Catalog=Shop;User ID=shop;Password=s3cret", NBConnectionStringHelper.Decrypt(
                "RmFIkQYGFhTutmi3jXHX5Dxt+C/i4Fg8eJgyE68pRvmEIajP2zXUkp6Al1rJVFUk7i6n4+Vj6yN/CI9oi/2GDNU0g8bbe9QLJ04QWqgVI/OFrQuQbA1NLgimswXKTxSzpCTuISvttqB2AxnlYlMAet6nMWTn8eug9DLmhgOhGYouetBw8Nt3hoTh+hxFDPYp7NVEava1o4QxX4QqcKqp7iNRa93Zd1bU5AOQA9vfbr4=",
                "3f2504e0-4f89-11d3-9a0c-0305e82c3301"));
            // The expected order is: schema query, then CREATE TABLE from Structure.db, then the
            // part's Script, then the data rows wrapped in IDENTITY_INSERT because ID is an
            // identity column, then the property script, then the actions script. The five
            // parameters are the key for IF EXISTS, Name and key for the UPDATE, then ID and Name
            // for the INSERT.
            var sql = Log();
            AssertInOrder(sql, "INFORMATION_SCHEMA.COLUMNS",
                "CREATE TABLE [dbo].[Customers] (\n [ID] [int] IDENTITY(1,1) NOT NULL,",
                " [Created] [datetime] NULL DEFAULT (getdate())", ", PRIMARY KEY CLUSTERED ( [ID] )",
                "UPDATE [Settings] SET [Version] = 2",
                "SET IDENTITY_INSERT [dbo].[Customers] ON",
                "IF EXISTS (SELECT 1 FROM [dbo].[Customers] WHERE [ID] = ?) UPDATE [dbo].[Customers] SET [Name] = ? WHERE [ID] = ? AND (Locked = 0) ELSE INSERT INTO [dbo].[Customers] ([ID], [Name]) VALUES (?, ?)",
                "-- parameters: 1, N'Alice', 1, 1, N'Alice'",
                "SET IDENTITY_INSERT [dbo].[Customers] OFF",
                "UPDATE [Settings] SET [Instance] = 'inst1'",
                "EXEC [Cleanup] 'inst1'");
            Assert.Contains("[db1].[Shop]", sql);
            // The data-insert timer must be stopped once the install returns.
            Assert.False(Field<System.Windows.Forms.Timer>(form, "timerInsertDbData").Enabled);
        }

        /// <summary>
        /// Calls the private UpdateDatabase with a connection already stored encrypted under
        /// inst1\Db, as an update finds it.
        /// </summary>
        [Fact]
        public void UpdateDatabase_UsesStoredConnection_RunsUpdateScriptDataAndInstanceScripts()
        {
            var form = NewForm();
            var part = DbPart();
            var actions = Path.Combine(dir, "actions");
            Directory.CreateDirectory(actions);
            // $installpath$ should become UpdateInfo.InstallPath, which gives 'C:\Shop' in the
            // last expected statement.
            File.WriteAllText(Path.Combine(actions, "fix.sql"), "UPDATE [Settings] SET [Path] = '$installpath$'");
            var errorLog = new StringBuilder();

            using (var key = Registry.LocalMachine.CreateSubKey(AppKey + @"\inst1\Db"))
            {
                key.SetValue("ConnectionString", NBConnectionStringHelper.Encrypt(cs, "inst1"));
                Call(form, "UpdateDatabase", new UpdateInfo { InstallPath = @"C:\Shop" }, errorLog, DbFiles(), "inst1", part, key, actions);
            }

            AssertInOrder(Log(), "[db1].[Shop]", "CREATE TABLE [dbo].[Customers]", "UPDATE [Settings] SET [Version] = 2",
                "INSERT INTO [dbo].[Customers]", "UPDATE [Settings] SET [Instance] = 'inst1'", @"UPDATE [Settings] SET [Path] = 'C:\Shop'");
            Assert.Equal("", errorLog.ToString());
            // The update must run to completion, so the bar ends at 100.
            Assert.Equal(100, Field<ProgressBar>(form, "updateProgress").Value);
        }

        /// <summary>
        /// Runs RunRemoveProcess twice on one form, first keeping the database and then dropping
        /// it.
        /// </summary>
        [Fact]
        public void Remove_DropsDatabase_UnlessKeepDatabaseIsTicked()
        {
            // Removal reads applicationHost.config under %windir%, so windir is pointed at a
            // temporary copy, and the restore list puts it back.
            var config = Path.Combine(dir, "Windows", "System32", "inetsrv", "config");
            Directory.CreateDirectory(config);
            File.Copy(Path.Combine(BackendTests.StandIn.Stubs, "applicationHost.config"), Path.Combine(config, "applicationHost.config"));
            var oldWindir = Environment.GetEnvironmentVariable("windir");
            restore.Add(() => Environment.SetEnvironmentVariable("windir", oldWindir));
            Environment.SetEnvironmentVariable("windir", Path.Combine(dir, "Windows"));
            var form = NewForm();
            var manifest = new RemoveManifest();
            manifest.Versions.Add(new RemoveManifestVersion { FromVersion = 1 });
            manifest.Versions[0].Parts.Add(DbPart());
            SetField(form, "remManifest", manifest);
            var info = new UpdateInfo { InstallPath = Path.Combine(dir, "inst"), VersionID = 4 };
            info.Instances.Add("inst1");
            Field<ComboBox>(form, "ddlRemoveInstallation").Items.Add(info);
            Field<ComboBox>(form, "ddlRemoveInstallation").SelectedIndex = 0;
            // Only the database choice varies; files are kept in both passes.
            Field<CheckBox>(form, "cbxRemKeepFiles").Checked = true;

            // Order matters: the log only grows, so the keep pass must come first, or the drop
            // from the other pass would already be in the log.
            foreach (var keep in new[] { true, false })
            {
                // Written again each pass because removal deletes the instance key, as asserted
                // below.
                using (var key = Registry.LocalMachine.CreateSubKey(AppKey + @"\inst1\Db"))
                    key.SetValue("ConnectionString", NBConnectionStringHelper.Encrypt(cs, "inst1"));
                Field<CheckBox>(form, "cbxRemKeepDb").Checked = keep;

                Call(form, "RunRemoveProcess");

                Assert.Null(Registry.LocalMachine.OpenSubKey(AppKey + @"\inst1"));
                Assert.Equal(!keep, Log().Contains("USE master\r\nALTER DATABASE [Shop] set single_user with rollback immediate\r\nDROP DATABASE [Shop]"));
            }
        }

        /// <summary>
        /// Both the existing-database panel and the new-database panel check the connection by
        /// listing catalogs.
        /// </summary>
        [Fact]
        public void DatabasePanels_TestTheConnectionWithGetCatalogs_WhichThrowsWithoutServer()
        {
            var form = NewForm();
            Call(form, "PopulateDbCatalog");
            var existing = Field<Control>(form, "existingDbControl1");
            Field<ComboBox>(existing, "ddlServer").Text = "db1";
            Field<TextBox>(existing, "tbxCatalog").Text = "Shop";
            Call(existing, "btnTest_Click", null, EventArgs.Empty);
            Assert.True(Field<Button>(form, "btnNext").Enabled);

            Field<ComboBox>(form, "ddlNewDbServer").Text = "db1";
            Field<TextBox>(form, "tbxDbSAUsername").Text = "sa";
            Call(form, "btnDbSAConnect_Click", null, EventArgs.Empty);
            Assert.True(Field<GroupBox>(form, "gbxNewDatabase").Enabled);
            Assert.Contains("Data Source=db1", Field<string>(form, "newDbAdminConnectionString"));
            // Splitting on the query and subtracting one counts its occurrences. Exactly two are
            // expected, one per panel.
            Assert.Equal(2, Log().Split(new[] { "SELECT name FROM sys.databases" }, StringSplitOptions.None).Length - 1);

            // With an empty server, GetCatalogs must throw rather than return an empty list.
            Assert.ThrowsAny<Exception>(() => new NBDatabaseManager().GetCatalogs(DbHelper.BuildOleDbConnectionString("", "", "sa", "pw", false, ""), out _));
        }

        /// <summary>
        /// Runs the installer engine itself for a database part that has a not-empty check and a
        /// pre-install script.
        /// </summary>
        [Fact]
        public void Engine_InstallPart_DatabasePart_ChecksNotEmptyAndBuildsTheDatabase()
        {
            var files = Path.Combine(dir, "files");
            // The part's InstallFiles folder must exist, even though it is empty.
            Directory.CreateDirectory(string.Format(@"{0}\db\", files));
            var part = DbPart();
            part.InstallFiles = "db";
            part.DefaultInstallPath = "db";
            part.DbCheckNotEmptyScript = "SELECT COUNT(*) FROM sys.tables";
            part.DbNotEmptyPreInstallScript = "EXEC [PreInstall]";
            var package = new NBInstallPackage(app)
            {
                Part = part, InstallFiles = files, InstallPath = Path.Combine(dir, "eng"), Instance = "inst2", AppGroup = group.Name, User = "tester",
                RegAppRootKey = AppKey + @"\", RegAppKey = AppKey + @"\inst2", DatabaseFiles = DbFiles(), ConnectionString = cs
            };

            // NoDirectoryIO grants no directory rights.
            new NBInstallerEngine(new NoDirectoryIO()).InstallPart(package);

            AssertInOrder(Log(), "SELECT COUNT(*) FROM sys.tables", "CREATE TABLE [dbo].[Customers]", "UPDATE [Settings] SET [Version] = 2",
                "INSERT INTO [dbo].[Customers]", "UPDATE [Settings] SET [Instance] = 'inst2'");
            // The check runs first, but the pre-install script for a non-empty database must not
            // appear here.
            Assert.DoesNotContain("EXEC [PreInstall]", Log());
            // The engine stores the connection encrypted under the instance's Db key, with the
            // instance name as the decryption argument.
            using (var key = Registry.LocalMachine.OpenSubKey(AppKey + @"\inst2\Db\"))
                Assert.Equal(cs, NBConnectionStringHelper.Decrypt((string)key.GetValue("ConnectionString"), "inst2"));
        }

        /// <summary>
        /// Whole GO lines split the script, in any case and with surrounding spaces. 'GOOD' does
        /// not split it.
        /// </summary>
        [Fact]
        public void RunSQLScript_SplitsOnGoLines_LogsAFailingBatchAndGoesOn()
        {
            var errorLog = new StringBuilder();

            new NBDatabaseManager().RunSQLScript(cs, "PRINT 'one'\r\nGO\r\nRAISERROR('broken', 16, 1)\r\n  go  \r\nPRINT 'GOOD'\nGO", errorLog);

            // The batches appear in the log in order, and the batch after the failing one still
            // runs.
            AssertInOrder(Log(), "PRINT 'one'\r\n\nGO", "RAISERROR('broken', 16, 1)", "PRINT 'GOOD'\n\nGO");
            Assert.Contains("RAISERROR('broken', 16, 1)", errorLog.ToString());
            // Only the failing batch is written to errorLog.
            Assert.DoesNotContain("PRINT", errorLog.ToString());
        }

        [Fact]
        public void InsertTableData_ClearsOrSkipsByFlags_AndInsertsOnlyMissingKeysWithoutUpdate()
        {
            // With Flags 3, the expected log shows a row count and then a DELETE before inserting.
            // AllowUpdate is left false.
            var data = new NBTableData { Name = "Lookup", Flags = 3 };
            data.ColumnNames.AddRange(new[] { "Code", "Text" });
            data.KeyColumns.Add("Code");
            data.Rows.Add(new NBTableDataRow { Columns = { "A", null } });
            data.SaveToFile(Path.Combine(dir, "Lookup.dbd"));
            var manager = new NBDatabaseManager();

            manager.InsertTableData(cs, Path.Combine(dir, "Lookup.dbd"), new StringBuilder());

            AssertInOrder(Log(), "SELECT COUNT(*) FROM [dbo].[Lookup]", "DELETE FROM [dbo].[Lookup]",
                "IF NOT EXISTS (SELECT 1 FROM [dbo].[Lookup] WHERE [Code] = ?) INSERT INTO [dbo].[Lookup] ([Code], [Text]) VALUES (?, ?)", "-- parameters: N'A', N'A', NULL");
            // After one table of one row, the status reads that table name, 1 row and progress 1.
            Assert.Equal(new object[] { "Lookup", 1, 1 }, new object[] { manager.StatusInsertTableName, manager.StatusInsertTableRows, manager.StatusInsertTableProgress });
        }

        /// <summary>
        /// Seeds the SQL Server instance list and ODBC driver entries in the registry, removes the
        /// OLE DB class key, and checks what DbHelper derives from them.
        /// </summary>
        [Fact]
        public void DbHelper_ReadsServersAndDrivers_AndPicksTheOleDbProvider()
        {
            // The default instance MSSQLSERVER is expected as the bare machine name, and a named
            // instance as machine\name.
            SetRegistry(restore, @"SOFTWARE\Microsoft\Microsoft SQL Server", "InstalledInstances", new[] { "MSSQLSERVER", "SQLEXPRESS" });
            SetRegistry(restore, @"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers", "ODBC Driver 17 for SQL Server", "Installed");
            SetRegistry(restore, @"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers", "ODBC Driver 18 for SQL Server", "Installed");
            SetRegistry(restore, @"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers", "SQL Server", "Installed");
            // A null value deletes the entry, so the WOW6432Node view has no newer drivers and its
            // TLS 1.2 check must be false.
            SetRegistry(restore, @"SOFTWARE\WOW6432Node\ODBC\ODBCINST.INI\ODBC Drivers", "ODBC Driver 17 for SQL Server", null);
            SetRegistry(restore, @"SOFTWARE\WOW6432Node\ODBC\ODBCINST.INI\ODBC Drivers", "ODBC Driver 18 for SQL Server", null);
            // The test ties this class key's presence to the MSOLEDBSQL provider. It is removed
            // first and restored by Dispose.
            const string msOleDbSql = @"SOFTWARE\Classes\CLSID\{5A23DE84-1D7B-4A16-8DED-B29C09CB648D}";
            var hadMsOleDbSql = Registry.GetValue(Hklm + msOleDbSql, "", null);
            restore.Add(() =>
            {
                Registry.LocalMachine.DeleteSubKeyTree(msOleDbSql, false);
                if (hadMsOleDbSql != null) Put(msOleDbSql, "", hadMsOleDbSql);
            });
            Registry.LocalMachine.DeleteSubKeyTree(msOleDbSql, false);

            Assert.Contains(Environment.MachineName, DbHelper.GetKnownServers());
            Assert.Contains(Environment.MachineName + @"\SQLEXPRESS", DbHelper.GetKnownServers());
            Assert.Equal("ODBC Driver 18 for SQL Server", DbHelper.BestOdbcDriver);
            Assert.True(DbHelper.HasOdbcTLS12Support);
            Assert.False(DbHelper.HasOdbc6432TLS12Support);
            Assert.False(DbHelper.HasOleDbTLS12Support);
            // Without that key, the older SQLOLEDB provider is chosen. Integrated security drops
            // the login, and an empty catalog drops Initial Catalog.
            Assert.Equal("Provider=SQLOLEDB;Data Source=db1;Integrated Security=SSPI", DbHelper.BuildOleDbConnectionString("db1", "", "sa", "pw", true, ""));
            Put(msOleDbSql, "", "MSOLEDBSQL");
            Assert.StartsWith("Provider=MSOLEDBSQL;", DbHelper.BuildOleDbConnectionString("db1", "Shop", "sa", "pw", false, ""));
        }

        private InstallPart DbPart()
        {
            // RegPath names the registry subkey (Db) where the connection is stored. Script runs
            // right after the table structure is built.
            var part = new InstallPart { RegPath = "Db", HasDb = true, Script = "UPDATE [Settings] SET [Version] = 2" };
            // $instance$ is replaced by the instance name, for example 'inst1'.
            part.PropertyScripts.Add("UPDATE [Settings] SET [Instance] = '$instance$'");
            return part;
        }

        /// <summary>
        /// A database folder as the install packages hold it: Structure.db and one table data file.
        /// </summary>
        private string DbFiles()
        {
            var path = Path.Combine(dir, "Database") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            // A default of getdate becomes DEFAULT (getdate()) in CREATE TABLE.
            var created = Column(3, "Created", OleDbType.DBTimeStamp);
            created.DefaultValue = "getdate";
            // Identity, not null and key give IDENTITY(1,1) NOT NULL and PRIMARY KEY CLUSTERED (
            // [ID] ).
            var id = Column(1, "ID", OleDbType.Integer, key: true);
            id.IsIdentity = true;
            id.IsNullable = false;
            new NBDbTableCollection { Table("Customers", id, Column(2, "Name", OleDbType.WChar, 50), created) }.SaveToFile(path + "Structure.db");
            // AllowUpdate with UpdateWhere yields IF EXISTS ... UPDATE ... AND (Locked = 0) ELSE
            // INSERT for each row.
            var data = new NBTableData { Name = "Customers", AllowUpdate = true, UpdateWhere = "Locked = 0" };
            data.ColumnNames.AddRange(new[] { "ID", "Name" });
            data.KeyColumns.Add("ID");
            data.Rows.Add(new NBTableDataRow { Columns = { 1, "Alice" } });
            data.SaveToFile(path + "Customers.dbd");
            return path;
        }

        private static NBDbTable Table(string name, params NBDbColumn[] columns)
        {
            var table = new NBDbTable(name);
            table.Columns.AddRange(columns);
            return table;
        }

        /// <summary>
        /// The database type and the working type are both set to the one OleDbType, and the name
        /// comes from the enum.
        /// </summary>
        private static NBDbColumn Column(int id, string name, OleDbType type, int length = 0, bool key = false) =>
            new NBDbColumn { ID = id, Name = name, DbTypeID = (int)type, WorkingTypeID = (int)type, WorkingTypeName = type.ToString(), Length = length, IsKey = key };

        /// <summary>
        /// Gives an empty string until the substitute has written anything.
        /// </summary>
        private string Log() => File.Exists(log) ? File.ReadAllText(log) : "";

        /// <summary>
        /// Each part is searched ordinally from the end of the previous match, so parts must occur
        /// in the given order without overlapping. For example, "b" then "a" fails on "ab". A
        /// failure prints the whole log.
        /// </summary>
        private static void AssertInOrder(string text, params string[] parts)
        {
            var at = 0;
            foreach (var part in parts)
            {
                var found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "Not found in order: " + part + "\n---\n" + text);
                at = found + part.Length;
            }
        }

        /// <summary>
        /// The real SetupForm, its back-end a local listener answering every call with an empty list or object, the test's application selected.
        /// </summary>
        private SetupForm NewForm()
        {
            // Paths containing /applications get "[]", and all others get "{}".
            var listener = LocalBackEnd.Start(path => path.Contains("/applications") ? "[]" : "{}", out var url);
            // Registered before SetupForm is constructed, so the form calls this listener.
            SetRegistry(restore, InstallerKey, "ApiUrl", url);
            var form = new SetupForm();
            restore.Add(() => { form.Dispose(); listener.Close(); });
            // Reading Handle creates the form's window before the tests call into it.
            var handle = form.Handle;
            SetField(form, "selectedGroup", group);
            SetField(form, "selectedApplication", app);
            return form;
        }
    }
}
