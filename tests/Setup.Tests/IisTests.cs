/*
 * Runs the installer's IIS work against a throwaway applicationHost.config. The constructor copies
 * the stub config into a temporary Windows tree and points the windir environment variable at it,
 * and every test expects IISManager and SetupForm to read and change that copy. Tests call
 * IISManager directly, reach private SetupForm members through Field, SetField and Call, or run
 * the install engine. They then reload the file with ReadConfig and check it by XPath. SetRegistry
 * and NewForm are handed the shared restore list, whose actions Dispose runs before it resets
 * windir and deletes the registry subtree and the temporary folder.
 */
using Microsoft.Win32;
using RALRITIA.Common.Domain;
using RALRITIA.Common.Domain.IIS;
using RALRITIA.Common.Infrastructure;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup;
using RALRITIA.Setup.Domain;
using RALRITIA.Setup.Installer;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Installer.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static Setup.Tests.FormReflection;
using static Setup.Tests.TestRegistry;

namespace Setup.Tests
{
    /// <summary>
    /// The installer's IIS work, each test run on a temporary copy of stubs/applicationHost.config that windir points at.
    /// </summary>
    public class IisTests : IDisposable
    {
        /// <summary>
        /// Prefix that turns a key relative to the local machine hive into the full name
        /// Registry.GetValue needs.
        /// </summary>
        private const string Hklm = @"HKEY_LOCAL_MACHINE\";
        /// <summary>
        /// Values under this key decide whether the requirement check reports an IIS component such
        /// as ASPNET45 or CGI as installed.
        /// </summary>
        private const string Components = @"SOFTWARE\Microsoft\InetStp\Components";
        /// <summary>
        /// Its Release value is compared with each DotnetVersionRequirement.MinimumRelease.
        /// </summary>
        private const string Ndp4 = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        /// <summary>
        /// Built from the group and application names below, so Dispose removes it by deleting
        /// Software\IisTestsGroup.
        /// </summary>
        private const string AppKey = @"Software\IisTestsGroup\IisTestsApp";

        /// <summary>
        /// xUnit makes a new instance for each test, so the GUID gives each test its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "IisTests" + Guid.NewGuid().ToString("N"));
        private readonly string config;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures windir before the
        /// constructor overrides it.
        /// </summary>
        private readonly string oldWindir = Environment.GetEnvironmentVariable("windir");
        /// <summary>
        /// Undo actions collected during a test and run first in Dispose.
        /// </summary>
        private readonly List<Action> restore = new List<Action>();
        private readonly InstallerAppGroup group = new InstallerAppGroup { Name = "IisTestsGroup" };
        /// <summary>
        /// ID 7 and latest version ID 3 form the manifestCache key "7_3" used by the requirements
        /// test.
        /// </summary>
        private readonly InstallerApplication app = new InstallerApplication
        {
            ID = 7, Name = "IisTestsApp", About = "Shop",
            LatestVersion = new InstallerApplicationVersion { ID = 3, Version = "1.0", Date = DateTime.Today }
        };
        /// <summary>
        /// Created before the constructor redirects windir, yet the tests expect its calls to act
        /// on the temporary copy.
        /// </summary>
        private readonly IISManager iis = new IISManager();

        public IisTests()
        {
            // Mirrors Windows\System32\inetsrv\config under dir, so windir set to dir\Windows
            // leads to the copied file.
            var configDir = Path.Combine(dir, "Windows", "System32", "inetsrv", "config");
            Directory.CreateDirectory(configDir);
            config = Path.Combine(configDir, "applicationHost.config");
            File.Copy(Path.Combine(BackendTests.StandIn.Stubs, "applicationHost.config"), config);
            Environment.SetEnvironmentVariable("windir", Path.Combine(dir, "Windows"));
        }

        public void Dispose()
        {
            // Runs before the folder is deleted, so a form queued by NewForm is disposed while its
            // files still exist.
            restore.ForEach(a => a());
            Environment.SetEnvironmentVariable("windir", oldWindir);
            // Passing false means no exception when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\IisTestsGroup", false);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SelectingAnApplication_ShowsRequirements_AndBlocksWhenMissing()
        {
            // ASPNET45 set to 1 makes ASP.NET 4.x read Installed, while CGI set to null makes it
            // read Missing.
            SetRegistry(restore, Components, "ASPNET45", 1);
            SetRegistry(restore, Components, "CGI", null);
            // 528040 equals the 4.8 requirement's minimum, so 4.8 reads Installed; 999999 is
            // higher, so 4.9 reads Missing, and because it is not blocking it is tagged
            // recommended.
            SetRegistry(restore, Ndp4, "Release", 528040);
            var manifest = new InstallManifest
            {
                PreRequirements = InstallPreRequirements.AspNet4 | InstallPreRequirements.CGI,
                DotnetVersionRequirements = new[]
                {
                    new DotnetVersionRequirement { Name = ".NET Framework 4.8", MinimumRelease = 528040, IsBlocking = true },
                    new DotnetVersionRequirement { Name = ".NET Framework 4.9", MinimumRelease = 999999, IsBlocking = false }
                }
            };
            var form = NewForm();
            // The cache key pairs application ID 7 with version ID 3, matching the selected
            // application.
            Field<Dictionary<string, InstallManifest>>(form, "manifestCache").Add("7_3", manifest);
            SetField(form, "manifest", manifest);

            form.SetAppInfo();
            var text = Field<Control>(form, "lblAppInfo").Text;

            Assert.Contains("ASP.NET 4.x: Installed", text);
            Assert.Contains("CGI: Missing", text);
            Assert.Contains(".NET Framework 4.8: Installed", text);
            Assert.Contains(".NET Framework 4.9: Missing (recommended)", text);
            // False while CGI is missing. After CGI is set to 1 the check passes even though the
            // non-blocking 4.9 requirement is still unmet.
            Assert.False((bool)Call(form, "CheckPreRequirements"));
            SetRegistry(restore, Components, "CGI", 1);
            Assert.True((bool)Call(form, "CheckPreRequirements"));
        }

        [Fact]
        public void InstallTarget_ListsSitesAndPools_OrReportsUnreadableConfig()
        {
            var form = NewForm();
            // ShopPool is not in the stub config, so the pool the form selects is a new entry
            // whose Username is still null.
            SetField(form, "currentPart", new InstallPart { DefaultVDir = "shop", DefaultApplicationPool = "ShopPool" });

            Call(form, "PopulateInstallTarget");
            var site = (IISSite)Field<ComboBox>(form, "ddlSite").SelectedItem;
            var pools = Field<ComboBox>(form, "ddlAppPools").Items.Cast<IISApplicationPool>().ToArray();

            // Expected values of the stub's single site: id 1, an http binding on port 80, and no
            // host.
            Assert.Equal(new object[] { 1L, "Default Web Site", "http", "*:80:", "" }, new object[] { site.ID, site.Name, site.Protocol, site.Binding, site.Host });
            // Under ApplicationPoolIdentity the account is IIS AppPool\ followed by the pool name.
            Assert.Equal(@"IIS AppPool\DefaultAppPool", pools.Single(p => p.Name == "DefaultAppPool").Username);
            Assert.Null(((IISApplicationPool)Field<ComboBox>(form, "ddlAppPools").SelectedItem).Username);
            Assert.Equal("ShopPool", ((IISApplicationPool)Field<ComboBox>(form, "ddlAppPools").SelectedItem).Name);

            // a pool without a process model of its own takes the defaults' account; a pool name is taken once
            File.WriteAllText(config, File.ReadAllText(config).Replace("identityType=\"ApplicationPoolIdentity\"", "identityType=\"SpecificUser\" userName=\"svc-shop\""));
            Assert.Equal("svc-shop", iis.GetApplicationPools().Single(p => p.Name == "DefaultAppPool").Username);
            Assert.Equal("svc-shop", iis.CreatePool("ShopPool", false, "v4.0").Username);
            // A second CreatePool that differs only in letter case leaves a single add element
            // with either spelling.
            iis.CreatePool("shoppool", true, "v4.0");
            Assert.Single(ReadConfig().SelectNodes("//applicationPools/add[@name='ShopPool' or @name='shoppool']").Cast<XmlNode>());

            // With the config gone, PopulateInstallTarget shows the connection error and disables
            // Next.
            File.Delete(config);
            Call(form, "PopulateInstallTarget");
            Assert.Equal("Could not connect with the IIS server.", Field<Label>(form, "lblTargetError").Text);
            Assert.False(Field<Button>(form, "btnNext").Enabled);
        }

        [Fact]
        public void Install_WebPart_CreatesPoolApplicationVdirsAndRecords()
        {
            var form = NewForm();
            var site = iis.GetWebSites().Single();
            var installation = new InstallationInformation(group, app, "inst1", Path.Combine(dir, "inst"), "");
            installation.IISInformation = new InstallationIISInformation(site, "shop", new IISApplicationPool { Name = "ShopPool" });
            installation.ConnectionString = "Provider=SQLOLEDB;Data Source=db;Initial Catalog=shop";
            // The Web.Config holds an empty Instance setting that the part's WebConfigChanges fill
            // from $instance$, which becomes inst1.
            var www = Path.Combine(dir, "inst", "www");
            Directory.CreateDirectory(www);
            File.WriteAllText(string.Format(@"{0}\Web.Config", www), "<configuration><appSettings><add key=\"Instance\" value=\"\" /></appSettings></configuration>");
            var part = WebPart();
            // HasDb together with the connection string is what the test expects to produce
            // App_Data\NBConnections.xml.
            part.HasDb = true;
            part.WebConfigChanges.Add(new InstallWebConfigUpdate { Path = "/configuration/appSettings/add[@key='Instance']", Attribute = "value", Value = "$instance$" });
            // The part's RegPath "Web" puts its values under AppKey\inst1\Web, which are read back
            // after the install.
            using (var instanceRegistry = new InstanceRegistry(AppKey + @"\inst1"))
            {
                instanceRegistry.Ensure();
                using (var partRegistry = instanceRegistry.GetPartRegistry(part))
                {
                    partRegistry.Ensure();
                    new IISApplicationService(iis, form).Install(installation, new InstallationDestination(www, installation), instanceRegistry, part);
                }
            }

            var doc = ReadConfig();
            Assert.Equal("ShopPool", Attr(doc, "//site[@id='1']/application[@path='/shop']/@applicationPool"));
            Assert.Equal(www, Attr(doc, "//application[@path='/shop']/virtualDirectory[@path='/']/@physicalPath"));
            Assert.NotNull(Attr(doc, "//application[@path='/shop']/virtualDirectory[@path='/images']/@physicalPath"));
            Assert.Equal("CgiPool", Attr(doc, "//application[@path='/shop/cgi']/@applicationPool"));
            Assert.NotNull(doc.SelectSingleNode("//applicationPools/add[@name='ShopPool']"));
            Assert.NotNull(doc.SelectSingleNode("//applicationPools/add[@name='CgiPool']"));
            Assert.Contains("Execute", Attr(doc, "/configuration/location[@path='Default Web Site/shop/cgi']/system.webServer/handlers/@accessPolicy"));
            using (var key = Registry.LocalMachine.OpenSubKey(AppKey + @"\inst1\Web"))
            {
                Assert.Equal("Default Web Site", key.GetValue("Site"));
                Assert.Equal(@"IIS AppPool\ShopPool", key.GetValue("PoolUser"));
                Assert.Equal("http://localhost/shop/", key.GetValue("Url"));
            }
            Assert.True(File.Exists(string.Format(@"{0}\App_Data\NBConnections.xml", www)));
            Assert.Contains("value=\"inst1\"", File.ReadAllText(string.Format(@"{0}\Web.Config", www)));
        }

        [Fact]
        public void UpdateAndCleanUp_TakeRemovedAndAllApplicationsOut()
        {
            var form = NewForm();
            var site = iis.GetWebSites().Single();
            var www = Path.Combine(dir, "inst", "www");
            // Sets up what an earlier install might leave: application shop in DefaultAppPool with
            // an extra virtual directory old and a nested application oldapp.
            iis.AddApplication(site, "shop", www, "DefaultAppPool", false, false);
            iis.AddVPath(site, "shop", "old", Path.Combine(dir, "old"));
            iis.AddApplication(site, "shop/oldapp", Path.Combine(dir, "oldapp"), "DefaultAppPool", false, false);
            var part = WebPart();
            part.RemoveVirtualDirectories.Add(new InstallVDir { VirtualDirectory = "old" });
            // IsApplication marks oldapp for removal as an application rather than as a virtual
            // directory.
            part.RemoveVirtualDirectories.Add(new InstallVDir { VirtualDirectory = "oldapp", IsApplication = true });
            using (var partRegistry = new InstanceRegistry(AppKey + @"\inst1").GetPartRegistry(part))
            {
                partRegistry.Ensure();
                // Records the site and application name shop so the update finds the existing
                // application.
                partRegistry.Web.WriteSite(site).IISApplication = "shop";

                Call(form, "UpdateWebApplication", new UpdateInfo { InstallPath = Path.Combine(dir, "inst") }, new[] { site }, "inst1", part,
                    partRegistry.Key, www, new StringBuilder());
                var doc = ReadConfig();

                Assert.Null(doc.SelectSingleNode("//application[@path='/shop/oldapp']"));
                Assert.Null(doc.SelectSingleNode("//application[@path='/shop']/virtualDirectory[@path='/old']"));
                Assert.NotNull(doc.SelectSingleNode("//application[@path='/shop']/virtualDirectory[@path='/images']"));
                // The update moves shop from DefaultAppPool to the part's ShopPool and adds the
                // cgi application.
                Assert.Equal("ShopPool", Attr(doc, "//application[@path='/shop']/@applicationPool"));
                Assert.Equal("CgiPool", Attr(doc, "//application[@path='/shop/cgi']/@applicationPool"));

                Call(form, "CleanIIS", new[] { site }, part, partRegistry);
            }

            // After CleanIIS only the stub's root application remains.
            Assert.Equal(new[] { "/" }, ReadConfig().SelectNodes("//site/application/@path").Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public void Engine_InstallsWebPartThroughIIISManager()
        {
            var files = Path.Combine(dir, "files");
            // An empty web folder under files is enough for InstallPart to copy.
            Directory.CreateDirectory(string.Format(@"{0}\web\", files));
            var part = WebPart();
            part.InstallFiles = "web";
            var package = new NBInstallPackage(app)
            {
                Part = part, InstallFiles = files, InstallPath = Path.Combine(dir, "eng"), Instance = "inst2", AppGroup = group.Name, User = "tester",
                RegAppRootKey = AppKey + @"\", RegAppKey = AppKey + @"\inst2", IISManager = iis, IISSite = iis.GetWebSites().Single(),
                IISPool = new IISApplicationPool { Name = "EnginePool" }, IISVirtualDirectory = "eng"
            };

            new NBInstallerEngine(new NoDirectoryIO()).InstallPart(package);

            var doc = ReadConfig();
            Assert.Equal("EnginePool", Attr(doc, "//application[@path='/eng']/@applicationPool"));
            Assert.NotNull(doc.SelectSingleNode("//applicationPools/add[@name='EnginePool']"));
            Assert.NotNull(doc.SelectSingleNode("//application[@path='/eng']/virtualDirectory[@path='/images']"));
            Assert.Equal("CgiPool", Attr(doc, "//application[@path='/eng/cgi']/@applicationPool"));
            Assert.NotNull(doc.SelectSingleNode("/configuration/location[@path='Default Web Site/eng/cgi']"));
            // Read through WrittenValue because the engine leaves its part key open.
            Assert.Equal("eng", WrittenValue(package.RegPartKey, "IISApplication"));
            // Site0 stores the site name in angle brackets followed by the virtual directory.
            Assert.Equal("<Default Web Site>/eng", Registry.GetValue(Hklm + AppKey + @"\inst2", "Site0", null));
        }

        [Fact]
        public void AddVPath_FailsForMissingApplication_AndUpdateKeepsVdirs()
        {
            var site = iis.GetWebSites().Single();
            // Adding a virtual directory under an application that does not exist throws.
            Assert.Throws<InvalidOperationException>(() => iis.AddVPath(site, "none", "images", dir));

            iis.AddApplication(site, "shop", dir, "DefaultAppPool", false, true);
            iis.AddVPath(site, "shop", "images", dir);
            // Re-adding shop with the fifth argument true keeps the images directory and, with the
            // sixth false, leaves no preloadEnabled attribute. The later call with both false
            // drops images.
            iis.AddApplication(site, "shop", dir, "DefaultAppPool", true, false);
            Assert.NotNull(ReadConfig().SelectSingleNode("//application[@path='/shop']/virtualDirectory[@path='/images']"));
            Assert.Null(Attr(ReadConfig(), "//application[@path='/shop']/@preloadEnabled"));
            iis.AddApplication(site, "shop", dir, "DefaultAppPool", false, false);
            Assert.Null(ReadConfig().SelectSingleNode("//application[@path='/shop']/virtualDirectory[@path='/images']"));
        }

        private static InstallPart WebPart()
        {
            // Shared by the install, update and engine tests: RegPath Web, files under www, pool
            // ShopPool, an images directory, and a CGI application cgi in CgiPool.
            var part = new InstallPart { RegPath = "Web", IsWebApplication = true, DefaultInstallPath = "www", DefaultApplicationPool = "ShopPool" };
            part.VirtualDirectories.Add(new InstallVDir { VirtualDirectory = "images", PhysicalPath = "images" });
            part.VirtualDirectories.Add(new InstallVDir { VirtualDirectory = "cgi", PhysicalPath = "cgi-bin", IsApplication = true, ApplicationPool = "CgiPool", IsCgi = true });
            return part;
        }

        /// <summary>
        /// Mono writes the values of a key left open (as the engine leaves its keys) three seconds after the first change, and
        /// opening the key before then drops them; waiting also keeps that write from coming after Dispose deleted the keys.
        /// </summary>
        private static object WrittenValue(string key, string name)
        {
            // Four seconds outlasts the three-second delayed write described above.
            Thread.Sleep(4000);
            return Registry.GetValue(Hklm + key, name, null);
        }

        private XmlDocument ReadConfig()
        {
            var doc = new XmlDocument();
            doc.Load(config);
            return doc;
        }

        /// <summary>
        /// Returns null when the XPath matches nothing.
        /// </summary>
        private static string Attr(XmlDocument doc, string xpath) => doc.SelectSingleNode(xpath)?.Value;

        /// <summary>
        /// Lazy starts the listener once for the whole test run and shares its URL across test
        /// instances. Every request path gets "[]".
        /// </summary>
        private static readonly Lazy<string> BackEnd = new Lazy<string>(() =>
        {
            LocalBackEnd.Start(path => "[]", out var url);
            return url;
        });

        /// <summary>
        /// The real SetupForm, its back-end a local listener (one for the test run, as Mono keeps the ApiUrl key it read)
        /// answering every call with an empty list, and the test's application selected.
        /// </summary>
        private SetupForm NewForm()
        {
            // Points the form's back end at the local listener; the previous value is restored via
            // restore.
            SetRegistry(restore, @"Software\Artisan\Installer\", "ApiUrl", BackEnd.Value);
            var form = new SetupForm();
            // Queued so Dispose disposes the form before the folder is deleted.
            restore.Add(form.Dispose);
            // Reading Handle creates the form's window handle before the test drives the form.
            var handle = form.Handle;
            SetField(form, "selectedGroup", group);
            SetField(form, "selectedApplication", app);
            return form;
        }
    }
}
