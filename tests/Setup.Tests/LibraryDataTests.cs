/*
 * Tests the library data classes against files in a per-test temporary folder that the constructor
 * creates and Dispose deletes recursively. Col and Table build columns and tables. Model and
 * Current give two table sets that the compare tests diff, Model as the target and Current as the
 * database. Other tests save and load structure and table data files, scan a folder twice to
 * classify file changes, write and reread NBConnections.xml under a changing EncryptionMode
 * registry value, apply XML node edits, and expand $…$ placeholders from a package and the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using RALRITIA.Common.Domain;
using RALRITIA.Common.Infrastructure;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Installer.Web;
using Rentara.Domain;
using Xunit;

namespace Setup.Tests
{
	// The libraries' data classes: structure compare scripts, structure/data files, file scan,
	// NBConnections.xml, XML documents from manifests, install placeholders.
	public class LibraryDataTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "libdata-" + Guid.NewGuid().ToString("N"));

		public LibraryDataTests() { Directory.CreateDirectory(dir); }

		public void Dispose() { Directory.Delete(dir, true); }

		static NBDbColumn Col(int id, string name, OleDbType type, int length = 0, bool key = false, bool identity = false, bool nullable = true, string def = null)
		{
			// WorkingTypeName is nvarchar for WChar, varchar for Char, and otherwise the
			// lower-cased enum name, for example Integer gives "integer". Columns are nullable
			// with length 0 unless told otherwise.
			return new NBDbColumn
			{
				ID = id, Name = name, DbTypeID = (int)type, Length = length, IsKey = key, IsIdentity = identity, IsNullable = nullable, DefaultValue = def,
				WorkingTypeName = type == OleDbType.WChar ? "nvarchar" : type == OleDbType.Char ? "varchar" : type.ToString().ToLower()
			};
		}

		static NBDbTable Table(string name, params NBDbColumn[] cols)
		{
			var t = new NBDbTable(name);
			t.Columns.AddRange(cols);
			return t;
		}

		// model: what the new version needs; current: what the database has
		static NBDbTableCollection Model()
		{
			// Against Current, Customers.Name grows from 100 to 200, Note shrinks from 51 to 50,
			// Email is new, and the whole Orders table is new.
			return new NBDbTableCollection
			{
				Table("Customers", Col(1, "Id", OleDbType.Integer, key: true, identity: true, nullable: false),
					Col(2, "Name", OleDbType.WChar, 200, nullable: false), Col(3, "Note", OleDbType.WChar, 50), Col(4, "Email", OleDbType.WChar, 100)),
				Table("Orders", Col(1, "Id", OleDbType.Integer, key: true, identity: true, nullable: false),
					Col(2, "CustomerId", OleDbType.Integer, nullable: false), Col(3, "Created", OleDbType.DBTimeStamp, def: "getdate"))
			};
		}

		static NBDbTableCollection Current()
		{
			return new NBDbTableCollection
			{
				Table("Customers", Col(1, "Id", OleDbType.Integer, key: true, identity: true, nullable: false),
					Col(2, "Name", OleDbType.WChar, 100, nullable: false), Col(3, "Note", OleDbType.WChar, 51))
			};
		}

		[Fact]
		public void StructureFileComparedWithDatabaseGivesSqlScripts()
		{
			var file = Path.Combine(dir, "Structure.db");
			Model().SaveToFile(file);

			var current = Current();
			// The lower-case name checks that tables match regardless of case. Marking Note (index
			// 2) as a key and using an old constraint name makes the primary key differ, so the
			// script drops PK_customers_old and adds PK_Customers on Id.
			current[0].Name = "customers";
			current[0].PrimaryKey = "PK_customers_old";
			current[0].Columns[2].IsKey = true;

			var result = new NBDatabaseManager().CompareTables(NBDbTableCollection.LoadFromFile(file), current);

			// Identity columns become IDENTITY(1,1), and the getdate default is wrapped as DEFAULT
			// (getdate()).
			Assert.Contains("CREATE TABLE [dbo].[Orders] (\n [Id] [int] IDENTITY(1,1) NOT NULL,", result.GetCreateTableScript());
			Assert.Contains(", PRIMARY KEY CLUSTERED ( [Id] )", result.GetCreateTableScript());
			Assert.Contains("[Created] [datetime] NULL DEFAULT (getdate())", result.GetCreateTableScript());
			Assert.Contains("ALTER TABLE [dbo].[Customers] ADD  [Email] [nvarchar](100) NULL", result.GetNewColumnScript());
			var altered = result.GetAlteredColumnScript();
			Assert.Contains("ALTER TABLE [dbo].[Customers] ALTER COLUMN  [Name] [nvarchar](200) NOT NULL", altered);
			Assert.DoesNotContain("[Note]", altered); // a shorter model column is only a minor difference
			Assert.DoesNotContain("Customers", result.GetCreateTableScript()); // table names match in any case
			Assert.Contains("ALTER TABLE [dbo].[Customers] DROP CONSTRAINT [PK_customers_old]", result.GetPrimaryKeyScript());
			Assert.Contains("ADD CONSTRAINT [PK_Customers] PRIMARY KEY ([Id])", result.GetPrimaryKeyScript());
		}

		[Fact]
		public void CompareResultGivesAccessAndOracleScripts()
		{
			var model = Model();
			// Fills a result by hand instead of comparing: Orders as a new table, Email as a new
			// column inside a Customers table, and the 200-versus-100 difference of Name as an
			// altered column. The lower-case lookups work because names match regardless of case.
			NBDbTableCompareResult Fill(NBDbTypes type)
			{
				var r = new NBDbTableCompareResult(type);
				r.NewTables.Add(model.GetTable("orders"));
				r.NewColumns.Add(Table("Customers", model[0].Columns.GetColumnByName("email")));
				r.AlteredTables.GetTable("Customers").Columns.Add(model[0].Columns[1].GetDifference(Current()[0].Columns[1]));
				return r;
			}

			var access = Fill(NBDbTypes.ACCESS);
			// Access spells identity as AUTOINCREMENT and text columns as text(n) WITH
			// Compression.
			Assert.Contains("CREATE TABLE Orders (\n [Id] AUTOINCREMENT NOT NULL,", access.GetCreateTableScript());
			Assert.Contains(", PRIMARY KEY ( [Id] )", access.GetCreateTableScript());
			Assert.Contains("ALTER TABLE Customers ADD  [Email] text(100) WITH Compression NULL", access.GetNewColumnScript());
			Assert.Contains("ALTER TABLE Customers ALTER COLUMN  [Name] text(200) WITH Compression NOT NULL", access.GetAlteredColumnScript());

			var oracle = Fill(NBDbTypes.ORACLE);
			var create = oracle.GetCreateTableScript();
			// Oracle gets identity from a sequence named SQ_<table>_<column> and a trigger that
			// selects its NEXTVAL; text columns become nvarchar2.
			Assert.StartsWith("CREATE SEQUENCE SQ_Orders_Id INCREMENT BY 1 START WITH 1;\nCREATE TABLE Orders (\n Id int NOT NULL,", create);
			Assert.Contains(", CONSTRAINT PK_Orders PRIMARY KEY ( Id )", create);
			Assert.Contains("SELECT SQ_Orders_Id.NEXTVAL INTO :NEW.Id FROM DUAL;", create);
			Assert.Contains("ALTER TABLE Customers ADD  Email nvarchar2(100) NULL", oracle.GetNewColumnScript());
			// The MODIFY block closes with Environment.NewLine before the parenthesis, so the
			// expected text is built with it.
			Assert.Contains("ALTER TABLE Customers MODIFY (  Name nvarchar2(200) NOT NULL" + Environment.NewLine + ")", oracle.GetAlteredColumnScript());

			var bad = new NBDbTableCompareResult(NBDbTypes.SQL);
			bad.NewTables.Add(Table("T", Col(1, "Price", OleDbType.Currency)));
			// A Currency column has no SQL mapping, so script generation throws a plain Exception
			// naming the type.
			Assert.Equal("Unsupported type: Currency", Assert.Throws<Exception>(() => bad.GetCreateTableScript()).Message);
		}

		[Fact]
		public void ColumnDifferenceRules()
		{
			// The first column is the model, the second the current database column.
			NBColumnCompareResultType Diff(NBDbColumn to, NBDbColumn from) { return to.GetDifference(from).Result; }

			// Defaults compared regardless of case count as Equal.
			Assert.Equal(NBColumnCompareResultType.Equal, Diff(Col(1, "A", OleDbType.WChar, 10, def: "GETDATE"), Col(1, "A", OleDbType.WChar, 10, def: "getdate")));
			// A different ID alone is minor. So is a growth from 10 to 11 or a shrink from 40 to
			// 10, while a growth from 10 to 12 is Alterd.
			Assert.Equal(NBColumnCompareResultType.MinorDifferences, Diff(Col(1, "A", OleDbType.WChar, 10), Col(2, "A", OleDbType.WChar, 10)));
			Assert.Equal(NBColumnCompareResultType.MinorDifferences, Diff(Col(1, "A", OleDbType.WChar, 11), Col(1, "A", OleDbType.WChar, 10)));
			Assert.Equal(NBColumnCompareResultType.MinorDifferences, Diff(Col(1, "A", OleDbType.WChar, 10), Col(1, "A", OleDbType.WChar, 40)));
			Assert.Equal(NBColumnCompareResultType.Alterd, Diff(Col(1, "A", OleDbType.WChar, 12), Col(1, "A", OleDbType.WChar, 10)));
			Assert.NotEqual(NBColumnCompareResultType.Alterd, Diff(Col(1, "A", OleDbType.Integer), Col(1, "A", OleDbType.Numeric)));
			var wide = Col(1, "A", OleDbType.WChar, 10);
			var narrow = Col(1, "A", OleDbType.Char, 10);
			// With WorkingTypeName made equal, the Alterd result comes from the Char versus WChar
			// type alone.
			narrow.WorkingTypeName = "nvarchar";
			Assert.Equal(NBColumnCompareResultType.Alterd, Diff(wide, narrow)); // varchar -> nvarchar must be altered
			// Becoming NOT NULL, becoming a key, or becoming long each needs an alteration.
			Assert.Equal(NBColumnCompareResultType.Alterd, Diff(Col(1, "A", OleDbType.Integer, nullable: false), Col(1, "A", OleDbType.Integer)));
			Assert.Equal(NBColumnCompareResultType.Alterd, Diff(Col(1, "A", OleDbType.Integer, key: true), Col(1, "A", OleDbType.Integer)));
			var memo = Col(1, "A", OleDbType.WChar, 10);
			memo.IsLong = true;
			Assert.Equal(NBColumnCompareResultType.Alterd, Diff(memo, Col(1, "A", OleDbType.WChar, 10)));
		}

		[Fact]
		public void StructureAndTableDataFilesSaveAndLoad()
		{
			var file = Path.Combine(dir, "Structure.db");
			var model = Model();
			// Name and DbType must survive the file round trip along with the tables.
			model.Name = "Shop";
			model.DbType = NBDbTypes.ACCESS;
			model.SaveToFile(file);
			var loaded = NBDbTableCollection.LoadFromFile(file);
			Assert.Equal("Shop", loaded.Name);
			Assert.Equal(NBDbTypes.ACCESS, loaded.DbType);
			Assert.Equal(new[] { "Customers", "Orders" }, loaded.Select(t => t.Name));
			// Table and column lookups ignore case.
			var created = loaded.GetTable("ORDERS").Columns.GetColumnByName("created");
			Assert.Equal(OleDbType.DBTimeStamp, created.DbType);
			Assert.Equal("getdate", created.DefaultValue);
			Assert.Equal("Id", loaded[1].Columns.GetIdentityColumns().Single().Name);

			// Flags 3 reads back with both OnlyOnCleanInstall and ClearBeforeInstall true.
			var data = new NBTableData { Name = "Countries", Flags = 3, UpdateWhere = "Code = @Code" };
			data.ColumnNames.AddRange(new[] { "Code", "Name", "Added", "Flag" });
			data.KeyColumns.Add("Code");
			// Rows mix string, DateTime, byte array, null, int and bool values, and each comes
			// back with its type and value.
			data.Rows.Add(new NBTableDataRow { Columns = new List<object> { "NO", "Norway", new DateTime(2020, 1, 2), new byte[] { 1, 2 } } });
			data.Rows.Add(new NBTableDataRow { Columns = new List<object> { "SE", null, 5, true } });
			var dataFile = Path.Combine(dir, "Countries.dat");
			data.SaveToFile(dataFile);
			var back = NBTableData.LoadFromFile(dataFile);
			Assert.True(back.OnlyOnCleanInstall && back.ClearBeforeInstall);
			Assert.Equal("Code = @Code", back.UpdateWhere);
			Assert.Equal(new[] { "Code" }, back.KeyColumns);
			Assert.Equal(new object[] { "NO", "Norway", new DateTime(2020, 1, 2), new byte[] { 1, 2 } }, back.Rows[0].Columns);
			Assert.Equal(new object[] { "SE", null, 5, true }, back.Rows[1].Columns);
		}

		[Fact]
		public void BinderMapsTypesOfFilesWrittenByRalritiaCommon()
		{
			// Substring(2) drops the leading comma and space, leaving the assembly name passed as
			// the first argument.
			const string old = ", RALRITIA.Common, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
			var binder = new NBCommonBinder();
			// Type names from the old assembly map to current types, including arrays and generic
			// arguments; a framework type passes through unchanged.
			Assert.Equal(typeof(NBDbTable), binder.BindToType(old.Substring(2), "RALRITIA.Common.Domain.NBDbTable"));
			Assert.Equal(typeof(NBTableDataRow[]), binder.BindToType(old.Substring(2), "RALRITIA.Common.Domain.NBTableDataRow[]"));
			Assert.Equal(typeof(List<NBTableDataRow>), binder.BindToType("mscorlib", "System.Collections.Generic.List`1[[RALRITIA.Common.Domain.NBTableDataRow" + old + "]]"));
			Assert.Equal(typeof(List<string>), binder.BindToType("mscorlib", typeof(List<string>).FullName));
		}

		[Fact]
		public void ScanFindsNewUpdatedUnchangedAndDeletedFiles()
		{
			var site = Path.Combine(dir, "site");
			Directory.CreateDirectory(Path.Combine(site, "bin"));
			File.WriteAllText(Path.Combine(site, "a.txt"), "same");
			File.WriteAllText(Path.Combine(site, "bin", "b.dll"), "hello");
			File.WriteAllText(Path.Combine(site, "c.txt"), "gone soon");
			File.WriteAllText(Path.Combine(site, "trace.log"), "excluded");
			var manager = new NBFileManager();

			var first = new NBFileList();
			// Against an empty previous list, a.txt, b.dll and c.txt count as new, and the log
			// file matches the exclusion pattern.
			manager.ScanFiles(site, @"\.log$", new NBFileList(), first);
			Assert.Equal(3, manager.NewFiles);
			Assert.DoesNotContain(first, f => f.Filename.EndsWith(".log"));
			var b = first.Single(f => f.Filename.EndsWith("b.dll"));
			// The checksum is the upper-case hex MD5 of the file's bytes without dashes.
			Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("hello"))).Replace("-", ""), b.Checksum);

			// Detected as Updated even though the length did not change.
			File.WriteAllText(Path.Combine(site, "bin", "b.dll"), "jello"); // same size, other content
			File.Delete(Path.Combine(site, "c.txt"));
			File.WriteAllText(Path.Combine(site, "d.txt"), "new");
			var second = new NBFileList();
			manager.ScanFiles(site, @"\.log$", first, second);

			NBFileCompare State(string end) { return manager.Status.Single(s => s.Filename.EndsWith(end)).State; }
			Assert.Equal(NBFileCompare.Unchanged, State("a.txt"));
			Assert.Equal(NBFileCompare.Updated, State("b.dll"));
			Assert.Equal(NBFileCompare.Deleted, State("c.txt"));
			Assert.Equal(NBFileCompare.New, State("d.txt"));
			Assert.Equal(new[] { 1, 1, 1 }, new[] { manager.NewFiles, manager.UpdatedFiles, manager.DeletedFiles });
			// After a scan, Progress has reached Total.
			Assert.Equal(manager.Total, manager.Progress);

			// a file recorded as deleted is not reported again
			var third = new NBFileList();
			manager.ScanFiles(site, @"\.log$", second, third);
			Assert.Equal(0, manager.DeletedFiles);
			Assert.DoesNotContain(manager.Status, s => s.Filename.EndsWith("c.txt"));
		}

		[Fact]
		public void ConnectionsFileIsEncryptedWithDpapiAndReadBack()
		{
			var file = Path.Combine(dir, "App_Data", "NBConnections.xml");
			// The previous EncryptionMode is kept and put back in the finally block so other runs
			// see it unchanged.
			var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Artisan\Installer");
			var before = key.GetValue("EncryptionMode");
			try
			{
				// With no EncryptionMode set, the stored string starts with !L! and the password
				// does not appear in plain text.
				key.DeleteValue("EncryptionMode", false);
				NBConnectionStringHelper.Add(file, "shop.example.test//web/", "Data Source=db1;Password=s3cret", true, "/LK/A2WCF/3/NKHD/twr");
				var xml = File.ReadAllText(file);
				Assert.Contains("ConnectionString=\"!L!", xml);
				Assert.DoesNotContain("s3cret", xml);

				// After switching to U, the file holds two !U! entries, so the earlier entry is
				// rewritten in the new mode too.
				key.SetValue("EncryptionMode", "U");
				NBConnectionStringHelper.Add(file, "admin.example.test/", "Data Source=db2", true, "");
				Assert.Equal(2, File.ReadAllText(file).Split(new[] { "ConnectionString=\"!U!" }, StringSplitOptions.None).Length - 1);

				Assert.True(NBSerializeableObject<NBConnectionCollection>.LoadFromFile(file, out var loaded));
				var web = loaded.Connections[0];
				// On load, dots in the host gain a backslash and the doubled slash collapses to
				// one.
				Assert.Equal(@"shop\.example\.test/web/", web.Host);
				Assert.Equal("/LK/A2WCF/3/NKHD/twr", web.IISAppID);
				Assert.Equal("Data Source=db1;Password=s3cret", web.ConnectionString);
				Assert.Equal("Data Source=db2", loaded.Connections[1].ConnectionString);

				// same IIS application again: the entry is replaced, not added
				NBConnectionStringHelper.Add(file, "other.example.test/web/", "Data Source=db3", true, "/LK/A2WCF/3/NKHD/twr/");
				NBSerializeableObject<NBConnectionCollection>.LoadFromFile(file, out loaded);
				Assert.Equal(new[] { "Data Source=db3", "Data Source=db2" }, loaded.Connections.Select(c => c.ConnectionString));
			}
			finally
			{
				if (before != null) key.SetValue("EncryptionMode", before);
				else key.DeleteValue("EncryptionMode", false);
				key.Close();
			}

			// a value that does not decrypt is kept as it was read
			var broken = new NBConnection { ConnectionString = "!L!AAAA!AAAA" };
			Assert.Equal("!L!AAAA!AAAA", broken.ConnectionString);
		}

		[Fact]
		public void XmlDocumentsAreCreatedAndUpdated()
		{
			var errors = new StringBuilder();
			// Expands the two placeholders the documents use: the test folder and the instance
			// prod.
			Func<string, string> pv = s => s.Replace("$installpath$", dir).Replace("$instance$", "prod");
			InstallXmlNodeAttribute A(string n, string v) { return new InstallXmlNodeAttribute { Name = n, Value = v }; }
			// App_Data does not exist beforehand; the first pass creates the file there with both
			// nodes.
			var docs = new[] { new InstallXml { Filename = "$installpath$/App_Data/app.config", Nodes = new[] {
				new InstallXmlNode { XPath = "configuration/appSettings/add[@key='Instance']", Attributes = new[] { A("key", "Instance"), A("value", "$instance$") } },
				new InstallXmlNode { XPath = "configuration/log", Value = "$installpath$/logs" } } } };

			NBInstallerEngine.ProcessXmlDocuments(docs, pv, errors);
			var file = Path.Combine(dir, "App_Data", "app.config");
			var doc = new XmlDocument();
			doc.Load(file);
			Assert.Equal("prod", doc.SelectSingleNode("configuration/appSettings/add[@key='Instance']/@value").Value);
			Assert.Equal(dir + "/logs", doc.SelectSingleNode("configuration/log").InnerText);

			// On the second pass the existing Instance entry is updated, Mode is added, and the
			// log value is replaced without duplicating the node.
			docs[0].Nodes = new[] {
				new InstallXmlNode { XPath = "configuration/appSettings/add[@key='Instance']", Attributes = new[] { A("key", "Instance"), A("value", "test") } },
				new InstallXmlNode { XPath = "configuration/appSettings/add[@key='Mode']", Attributes = new[] { A("key", "Mode"), A("value", "fast") } },
				new InstallXmlNode { XPath = "configuration/log", Value = "/var/log" } };
			NBInstallerEngine.ProcessXmlDocuments(docs, pv, errors);
			doc.Load(file);
			Assert.Equal("test", doc.SelectSingleNode("configuration/appSettings/add[@key='Instance']/@value").Value);
			Assert.Equal("fast", doc.SelectSingleNode("configuration/appSettings/add[@key='Mode']/@value").Value);
			Assert.Equal(2, doc.SelectNodes("configuration/appSettings/add").Count);
			Assert.Equal("/var/log", doc.SelectSingleNode("configuration/log").InnerText);
			Assert.Equal(1, doc.SelectNodes("configuration/log").Count);
			Assert.Equal("", errors.ToString());

			// a broken document is logged and the next one is still written
			File.WriteAllText(Path.Combine(dir, "bad.xml"), "<a>");
			// bad.xml is malformed; its error goes into errors and new.xml is still created.
			docs = new[] { new InstallXml { Filename = dir + "/bad.xml" }, new InstallXml { Filename = dir + "/new.xml", Nodes = new[] { new InstallXmlNode { XPath = "root/x", Value = "1" } } } };
			NBInstallerEngine.ProcessXmlDocuments(docs, pv, errors);
			Assert.NotEqual("", errors.ToString());
			// Carriage returns are stripped so the indented output compares the same on any line
			// ending.
			Assert.Contains("<root>\n  <x>1</x>\n</root>", File.ReadAllText(dir + "/new.xml").Replace("\r", ""));
		}

		[Fact]
		public void ProcessValueReplacesPlaceholders()
		{
			var app = new InstallerApplication { Name = "TestAppG" };
			app.LatestVersion.Version = "2.1";
			var package = new NBInstallPackage(app)
			{
				Part = new InstallPart(), AppGroup = "ArtisanTestG", Instance = "prod",
				InstallPath = @"C:\Sites\App", InstallDataPath = @"D:\Data\App", DataPaths = new[] { "App_Data" }
			};
			package.InstallProperties[1] = "blue";
			var regPath = @"Software\ArtisanTestG\TestAppG\prod";
			try
			{
				// Settings\Color sits under Software\<group>\<application>\<instance>, where
				// $reg[…]$ looks it up.
				using (var k = Registry.LocalMachine.CreateSubKey(regPath + @"\Settings"))
					k.SetValue("Color", "green");

				Assert.Equal(@"C:\Sites\App\bin\prod.dll", package.ProcessValue(@"$installpath$\bin\$instance$.dll"));
				Assert.Equal(@"D:\Data\App\app_data\files", package.ProcessValue(@"$installpath$\app_data\files"));
				Assert.Equal("blue-2.1", package.ProcessValue("$property1$-$version$"));
				Assert.Equal("$property9$", package.ProcessValue("$property9$"));
				// $reg[key:name:default]$ gives the stored value if present, otherwise the
				// default, and an empty string when both are missing.
				Assert.Equal("green/red/", package.ProcessValue("$reg[Settings:Color:red]$/$reg[Settings:Size:red]$/$reg[:Missing]$"));
				// $server$ becomes the machine name, and doubled slashes after the scheme collapse
				// to one.
				Assert.Equal("http://" + Environment.MachineName + "/prod/", package.ProcessValue("http://$server$//$instance$//"));
				// A UNC path keeps its leading double backslash.
				Assert.Equal(@"\\srv\share\prod", package.ProcessValue(@"\\srv\share\$instance$"));
			}
			finally
			{
				// Removes the registry tree created for this test, whether or not the asserts
				// passed.
				Registry.LocalMachine.DeleteSubKeyTree(@"Software\ArtisanTestG", false);
			}
		}
	}
}
