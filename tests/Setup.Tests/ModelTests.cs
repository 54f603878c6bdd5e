/*
 * Drives the setup wizard's install, update, upgrade, repair and remove runs end to end, on a
 * local HTTP back end, a temp windir holding an IIS configuration and registry keys under a
 * per-test group. Each test fills the route table with manifests and seeds the registry and
 * folders. It builds the form through NewForm, then sets private fields and calls private methods
 * by reflection in the order the wizard would. RunWorker then starts the matching background
 * worker and pumps messages until it is done. Finally the test reads the registry, files and IIS
 * configuration. Dispose undoes what the constructor and the runs left behind.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using RALRITIA.Common.Domain;
using RALRITIA.Common.Domain.IIS;
using RALRITIA.Common.Infrastructure;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup;
using RALRITIA.Setup.Domain;
using RALRITIA.Setup.Helpers;
using RALRITIA.Setup.Installer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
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
    /// The installation model: the wizard's install, update, upgrade, repair and remove runs, each on a form
    /// built as the program builds it, with a small back-end (an HttpListener answering the client from a route table)
    /// a copy of stubs/applicationHost.config as IIS and stubs/SqlServerStandIn as SQL Server. The product builds its paths
    /// with backslashes: run under MONO_IOMAP=all, as the program runs.
    /// </summary>
    [Collection("Backend")]
    public class ModelTests : IDisposable
    {
        /// <summary>
        /// Prefix for the full registry paths that manifests hand to the product; this class's Read
        /// takes paths relative to LocalMachine, without it.
        /// </summary>
        private const string Hklm = @"HKEY_LOCAL_MACHINE\";
        private const string InstallerKey = @"Software\Artisan\Installer\"; // as SetupForm.GetApiUrl opens it
        // a group of its own per test: Mono's registry keeps handles the program leaves open
        private readonly string Group = "ModelTests" + Guid.NewGuid().ToString("N").Substring(0, 8), GroupKey, AppKey, OldKey;

        /// <summary>
        /// A fresh temp root per test serves both as the redirected windir and as the install path.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ModelTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// windir and ApiUrl are captured when the test instance is built, so Dispose can restore
        /// them.
        /// </summary>
        private readonly string oldWindir = Environment.GetEnvironmentVariable("windir");
        private readonly object oldApiUrl = Read(InstallerKey, "ApiUrl");
        /// <summary>
        /// Maps a path prefix to the object the back end returns as JSON; NewForm matches each
        /// request against these keys.
        /// </summary>
        private readonly Dictionary<string, object> routes = new Dictionary<string, object>();
        /// <summary>
        /// Two random instance ids, used both as registry subkeys and as folder names.
        /// </summary>
        private readonly string a = Guid.NewGuid().ToString(), b = Guid.NewGuid().ToString();
        private HttpListener listener;
        private SetupForm form;

        public ModelTests()
        {
            // Built here because a field initializer cannot read the instance field Group.
            GroupKey = @"Software\" + Group;
            AppKey = GroupKey + @"\ModelApp\";
            OldKey = GroupKey + @"\ModelOld\";
            // The IIS configuration copy is placed under the temp Windows folder, which the next
            // line makes the process's windir.
            var config = Path.Combine(root, "Windows", "System32", "inetsrv", "config");
            Directory.CreateDirectory(config);
            File.Copy(Path.Combine(BackendTests.StandIn.Stubs, "applicationHost.config"), Path.Combine(config, "applicationHost.config"));
            Environment.SetEnvironmentVariable("windir", Path.Combine(root, "Windows"));

            routes["applications"] = new[] { new InstallerAppGroup { ID = 9, Name = Group, DisplayName = "Model tests", Applications =
            {
                new InstallerApplication { ID = 40, Name = "ModelOld", LatestVersion = new InstallerApplicationVersion { ID = 5, Version = "1.5.0.0" } },
                new InstallerApplication { ID = 41, Name = "ModelApp", CanUpgradeAppID = 40, LatestVersion = new InstallerApplicationVersion { ID = 8, Version = "2.0.0.0", Date = DateTime.Today } }
            } } };
        }

        public void Dispose()
        {
            // The form and back end go first, then the environment, registry and files are
            // restored.
            form?.Dispose();
            listener?.Close();
            Environment.SetEnvironmentVariable("windir", oldWindir);
            Put(InstallerKey, "ApiUrl", oldApiUrl);
            // With false, a test that wrote nothing under the group does not make this throw.
            Registry.LocalMachine.DeleteSubKeyTree(GroupKey, false);
            // Removes the cache folders Install41.<version> for both versions the tests use, so
            // cached files from one test cannot reach the next.
            foreach (var version in new[] { "1.0.0.0", "2.0.0.0" })
                if (Directory.Exists(InstallationCache.Path + @"\Install41." + version))
                    Directory.Delete(InstallationCache.Path + @"\Install41." + version, true);
            Directory.Delete(root, true);
        }

        [Fact]
        public void Install_WritesRegistryFilesDirectoriesXmlRegistryUpdatesReplacementsAndRunsExecLines()
        {
            // The exec line runs this script, which leaves the marker file the test waits for; it
            // is started as a program, so it needs the execute bit.
            File.WriteAllText(Path.Combine(root, "mark.sh"), "#!/bin/sh\ntouch '" + Path.Combine(root, "executed") + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(root, "mark.sh")).WaitForExit();
            Directory.CreateDirectory(root + @"\Seed");
            File.WriteAllText(root + @"\Seed\seed.txt", "seed");
            // One web part that uses every kind of step. The asserts below show the results:
            // $installpath$ becomes the root, $instance$ the new instance id, and $property0$ the
            // first property's value. $replace[shop.test|shop|my shop]$ gives "my shop.test".
            routes["install/41/8"] = new InstallManifest { InstallPath = root, Parts = { new InstallPart
            {
                Name = "Web", RegPath = "Web", InstallFiles = "web", DefaultInstallPath = @"Sites\$instance$",
                IsWebApplication = true, DefaultVDir = "model", DefaultApplicationPool = "ModelPool",
                Properties =
                {
                    new InstallProperty { Name = "Title", RegistryName = "Title", DefaultValue = "Shop $instance$", Type = InstallPropertyType.String },
                    new InstallProperty { Name = "Color", RegistryName = @"Shared\Color", DefaultValue = "blue", Type = InstallPropertyType.String, GroupName = "Look" }
                },
                CopyDirectories = new[]
                {
                    new InstallCopy { Source = @"$installpath$\Seed\", Destination = @"$installpath$\Sites\$instance$\Before\", CopyBeforeInstall = true },
                    new InstallCopy { Source = @"$installpath$\Sites\$instance$\Before\", Destination = @"$installpath$\Sites\$instance$\After\" }
                },
                CreateDirectories = new[] { @"Sites\$instance$\Logs" },
                XmlDocuments = new[] { new InstallXml { Filename = @"$installpath$\Sites\$instance$\settings.xml",
                    Nodes = new[] { new InstallXmlNode { XPath = "/settings/instance", Value = "$instance$" } } } },
                RegistryUpdates = new[] { new InstallRegistry { Key = Hklm + GroupKey + @"\Extra\$instance$",
                    Values = new[] { new InstallRegistryValue { Name = "Path", Value = "$installpath$" },
                        new InstallRegistryValue { Name = "Host", Value = "$replace[shop.test|shop|my shop]$" } } } },
                FileRegex = new[] { new InstallFileReplaceRegex { File = @"$installpath$\Sites\$instance$\index.html", Pattern = "TITLE", Replacement = "$property0$" } },
                Exec = new[] { "$installpath$/mark.sh" }
            } } };
            // NewForm starts the back end and selects ModelApp; BindManifest fetches install/41/8,
            // after which the form's instanceGuid field holds the id used in every path below.
            NewForm();
            Call("BindManifest");
            var instance = Field<string>("instanceGuid");
            // The part's files go into the form's cache after binding, with the TITLE marker that
            // the regex step replaces.
            Directory.CreateDirectory(form.InstallFiles + "web");
            File.WriteAllText(form.InstallFiles + @"web\index.html", "<h1>TITLE</h1>");

            // Repeats what the wizard pages do before an install: the part's properties are added,
            // the install target is filled, then page 9 is shown.
            Call("AddPartPropertiesToPath", Field<InstallManifest>("manifest").Parts[0]);
            Call("PopulateInstallTarget");
            Show(9);
            Show(9);    // back onto the page and on again: the grouped property is shown in its group once more
            var renderer = Field<PropertyRenderer>("installProperties");
            // Color is in group Look; its control's third ancestor must still be the renderer, so
            // showing the page twice did not nest it deeper.
            Assert.Same(renderer, FormReflection.Field<List<Control>>(renderer, "properties")[1].Parent.Parent.Parent);
            RunWorker("installWorker", "DoInstall");

            // The instance folder follows DefaultInstallPath Sites\$instance$ under the root.
            var dest = root + @"\Sites\" + instance + @"\";
            var key = AppKey + instance;
            // Site0 records site and virtual directory as <Default Web Site>/model.
            Assert.Equal(new object[] { root, "2.0.0.0", 8, "<Default Web Site>/model" },
                new[] { "InstallPath", "Version", "VersionID", "Site0" }.Select(n => Read(key, n)));
            // RegistryName Shared\Color puts the value under AppKey\Shared rather than under the
            // instance, while Title gets the instance id; SiteID is stored as the string "1".
            Assert.Equal(new object[] { dest, "Shop " + instance, "1", "model", "blue", root, "my shop.test" },
                new[] { Read(key + @"\Web", "InstallPath"), Read(key + @"\Web", "Title"), Read(key + @"\Web", "SiteID"),
                    Read(key + @"\Web", "IISApplication"), Read(AppKey + "Shared", "Color"),
                    Read(GroupKey + @"\Extra\" + instance, "Path"), Read(GroupKey + @"\Extra\" + instance, "Host") });
            Assert.Equal("<h1>Shop " + instance + "</h1>", File.ReadAllText(dest + "index.html"));
            Assert.True(Directory.Exists(dest + "Logs") && File.Exists(dest + @"After\seed.txt"));
            var xml = new XmlDocument();
            xml.Load(dest + "settings.xml");
            Assert.Equal(instance, xml.SelectSingleNode("/settings/instance").InnerText);
            // The script may finish after the worker, so the marker is polled for up to ten
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(root, "executed")), 10000), "exec line did not run");
            AssertCompleted();
        }

        [Fact]
        public void Update_UpdatesCheckedInstancesBehindAppOffline_AndSkipsUnchecked()
        {
            Seed(AppKey, root, "1.0.0.0", 7, "Web", a, b);
            foreach (var (instance, app) in new[] { (a, "a"), (b, "b") })
            {
                Put(AppKey + instance + @"\Web", "SiteID", "1");
                Put(AppKey + instance + @"\Web", "IISApplication", app);
            }
            // Routes match by prefix, so any request starting with update/41/ gets this manifest.
            routes["update/41/"] = new InstallManifest { Parts = { new InstallPart
            {
                Name = "Web", RegPath = "Web", InstallFiles = "web", DefaultInstallPath = @"Sites\$instance$", IsWebApplication = true, DefaultApplicationPool = "DefaultAppPool",
                // a snapshot of the site folder while the update runs
                CopyDirectories = new[] { new InstallCopy { Source = @"$installpath$\Sites\$instance$\", Destination = @"$installpath$\Snapshot\$instance$\", CopyBeforeInstall = true } }
            } } };
            NewForm();
            CacheFile("web", "v2");
            Set("Mode", SetupMode.Update);
            Call("BindManifest");
            // b is unchecked, so it must keep its old version and get no new files.
            Field<ListView>("lbxUSites").Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == b).Checked = false;
            RunWorker("updateWorker", "DoUpdate");
            // Waits for the registry values the update wrote to reach disk before reading them.
            Settle();

            Assert.Equal(new object[] { "2.0.0.0", 8, "1.0.0.0", 7 }, new[] { Read(AppKey + a, "Version"),
                Read(AppKey + a, "VersionID"), Read(AppKey + b, "Version"), Read(AppKey + b, "VersionID") });
            Assert.Equal("v2", File.ReadAllText(root + @"\Sites\" + a + @"\index.html"));
            Assert.False(File.Exists(root + @"\Sites\" + b + @"\index.html"));
            // app_offline.htm is in the snapshot taken during the update and gone from the site
            // afterwards, so the site was offline only while the update ran.
            Assert.True(File.Exists(root + @"\Snapshot\" + a + @"\app_offline.htm"));
            Assert.False(File.Exists(root + @"\Sites\" + a + @"\app_offline.htm"));
            AssertCompleted();
        }

        [Fact]
        public void Upgrade_MovesFoldersInstallsTheNewApplication_AndMarksTheOldInstanceUpgraded()
        {
            string oldRoot = root + @"\old", newRoot = root + @"\new";
            Seed(OldKey, oldRoot, "1.5.0.0", 5, "Core", a, b);
            Put(OldKey + a + @"\Core", "Title", "Old title");
            foreach (var instance in new[] { a, b })
            {
                Directory.CreateDirectory(oldRoot + @"\Sites\" + instance + @"\Data");
                File.WriteAllText(oldRoot + @"\Sites\" + instance + @"\Data\keep.txt", instance);
            }
            // DirectoriesToMove carries each instance's Sites folder from the old root to the new
            // one.
            var core = new InstallPart
            {
                Name = "Core", RegPath = "Core", InstallFiles = "core", DefaultInstallPath = "Web",
                Properties = { new InstallProperty { Name = "Title", RegistryName = "Title" } },
                Upgrade = new InstallUpgrade { DirectoriesToMove = new[] { new InstallUpgradeDirectory(@"Sites\$instance$") } }
            };
            // Install and update share one manifest; remove/40 serves the old application's remove
            // manifest.
            routes["install/41/8"] = routes["update/41/"] = new InstallManifest { Parts = { core } };
            routes["remove/40"] = new RemoveManifest { Versions = { new RemoveManifestVersion { Parts = { core } } } };
            NewForm();
            CacheFile("core", "v2");
            Set("Mode", SetupMode.Update);
            Call("BindManifest");
            Field<ListView>("lbxUSites").Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == b).Checked = false;
            Field<ComboBox>("ddlInstallPath").Text = newRoot; // what UpgradeSettings.Flush does with the chosen path
            var holder = new InstanceRegistry(OldKey + a);   // another registry object open on the instance while it is renamed
            RunWorker("upgradeWorker", "DoUpdate");
            // The old key must be gone even though holder still has it open.
            using (var renamed = new InstanceRegistry(OldKey + a))
                Assert.False(renamed.Exists);
            holder.Dispose();

            // The new instance keeps the old instance id and takes over its Title.
            Assert.Equal(new object[] { newRoot, "2.0.0.0", "Old title" }, new[] { Read(AppKey + a, "InstallPath"),
                Read(AppKey + a, "Version"), Read(AppKey + a + @"\Core", "Title") });
            // The old instance is renamed with an -Upgraded suffix and keeps its InstallPath and
            // part values.
            Assert.Equal(oldRoot, Read(OldKey + a + "-Upgraded", "InstallPath"));
            Assert.Equal("Old title", Read(OldKey + a + @"-Upgraded\Core", "Title"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(OldKey + a));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(OldKey + b));
            Assert.Equal(a, File.ReadAllText(newRoot + @"\Sites\" + a + @"\Data\keep.txt"));
            Assert.False(Directory.Exists(oldRoot + @"\Sites\" + a));
            Assert.Equal("v2", File.ReadAllText(newRoot + @"\Web\index.html"));
            // b was not checked, so its data stays at the old root.
            Assert.True(File.Exists(oldRoot + @"\Sites\" + b + @"\Data\keep.txt"));
            AssertCompleted();
        }

        [Fact]
        public void Upgrade_InPlace_CleansTheListedFoldersInsteadOfMoving()
        {
            // The old install sits at the same root as the new one, so the listed folders are
            // removed rather than moved.
            Seed(OldKey, root, "1.5.0.0", 5, "Core", a);
            Directory.CreateDirectory(root + @"\Web");
            File.WriteAllText(root + @"\Web\old.dll", "old");
            Directory.CreateDirectory(root + @"\Sites\" + a + @"\Cache");
            File.WriteAllText(root + @"\Sites\" + a + @"\keep.txt", a);
            var core = new InstallPart
            {
                Name = "Core", RegPath = "Core", InstallFiles = "core", DefaultInstallPath = "Web",
                Upgrade = new InstallUpgrade { DirectoriesToRemove = new[] { "Web" }, DataDirectoriesToRemove = new[] { @"Sites\$instance$\Cache" } }
            };
            routes["install/41/8"] = routes["update/41/"] = new InstallManifest { Parts = { core } };
            routes["remove/40"] = new RemoveManifest { Versions = { new RemoveManifestVersion { Parts = { core } } } };
            NewForm();
            CacheFile("core", "v2");
            Set("Mode", SetupMode.Update);
            Call("BindManifest");
            Field<ComboBox>("ddlInstallPath").Text = root;
            RunWorker("upgradeWorker", "DoUpdate");

            Assert.Equal("v2", File.ReadAllText(root + @"\Web\index.html"));
            Assert.False(File.Exists(root + @"\Web\old.dll") || Directory.Exists(root + @"\Sites\" + a + @"\Cache"));
            // Files outside the listed folders survive the in-place upgrade.
            Assert.True(File.Exists(root + @"\Sites\" + a + @"\keep.txt"));
            Assert.Equal(root, Read(AppKey + a, "InstallPath"));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(OldKey + a + "-Upgraded"));
        }

        [Fact]
        public void Repair_RestoresTheFilesOfTheInstalledVersion()
        {
            Seed(AppKey, root, "1.0.0.0", 7, "Core", a);
            Directory.CreateDirectory(root + @"\Sites\" + a);
            routes["update/41/7/7"] = new InstallManifest { Parts = { new InstallPart { Name = "Core", RegPath = "Core", InstallFiles = "core", DefaultInstallPath = @"Sites\$instance$" } } };
            NewForm();
            Set("Mode", SetupMode.Repair);
            Call("BindManifest");
            CacheFile("core", "v1");
            RunWorker("updateWorker", "DoUpdate");
            Settle();

            Assert.Equal("v1", File.ReadAllText(root + @"\Sites\" + a + @"\index.html"));
            Assert.Equal(new object[] { "1.0.0.0", 7 }, new[] { Read(AppKey + a, "Version"), Read(AppKey + a, "VersionID") });
            // Repair writes UpdateDate while Version and VersionID stay as they were.
            Assert.NotNull(Read(AppKey + a, "UpdateDate"));
            Assert.Contains("Starting repair of ModelApp version: 1.0.0.0 -> 1.0.0.0", Field<TextBox>("tbxUpdateError").Text);
            AssertCompleted();
        }

        [Fact]
        public void Remove_DeletesRecordsAndFiles_UnlessKeepFiles_WithTheOfflineRemoveManifest()
        {
            Seed(AppKey, root, "2.0.0.0", 8, "Core", a, b);
            Put(AppKey + a + @"\Core", "SiteID", "7");  // a site removed by hand
            Put(AppKey + b + @"\Core", "SiteID", 1);    // a number, not a string
            // Only b gets a real IIS application, so removing a must cope with no application and
            // a site id that does not exist.
            var iis = new IISManager();
            iis.AddApplication(iis.GetWebSites().Single(), b, root, "DefaultAppPool", false, false);
            foreach (var instance in new[] { a, b })
            {
                Put(AppKey + instance + @"\Core", "IISApplication", instance);
                Put(GroupKey + @"\Extra\" + instance, "Path", root);
                Directory.CreateDirectory(root + @"\Sites\" + instance);
                File.WriteAllText(root + @"\Sites\" + instance + @"\f.txt", instance);
            }
            NewForm();
            // no remove manifest online: the mode page must take the offline package's
            Set("offlinePackage", new NBOfflinePackage { RManifest = { [41] = new RemoveManifest { Versions = { new RemoveManifestVersion { Parts =
            {
                new InstallPart { Name = "Core", RegPath = "Core", IsWebApplication = true, RegistryUpdates = new[] { new InstallRegistry { Key = Hklm + GroupKey + @"\Extra\$instance$" } } }
            } } } } } });
            // The mode page is shown before Remove is chosen.
            Show(1);
            Set("Mode", SetupMode.Remove);
            Call("BindManifest");
            // a is removed with its files and b keeps them; each run starts from page 13 with one
            // instance checked, which is what enables Next.
            foreach (var (instance, keepFiles) in new[] { (a, false), (b, true) })
            {
                Show(13);
                Field<ListView>("lvRemoveInstances").Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == instance).Checked = true;
                Assert.True(Field<Button>("btnNext").Enabled);
                Field<CheckBox>("cbxRemKeepFiles").Checked = keepFiles;
                RunWorker("removeWorker", "DoRemove");

                Assert.Null(Registry.LocalMachine.OpenSubKey(AppKey + instance));
                Assert.Null(Registry.LocalMachine.OpenSubKey(GroupKey + @"\Extra\" + instance));
                Assert.Equal(keepFiles, File.Exists(root + @"\Sites\" + instance + @"\f.txt"));
            }
            Assert.False(Directory.Exists(root + @"\Sites\" + a));
            // b's application path no longer appears in the IIS configuration copy.
            Assert.DoesNotContain("/" + b, File.ReadAllText(Path.Combine(root, "Windows", "System32", "inetsrv", "config", "applicationHost.config")));
            AssertCompleted();
        }

        private void NewForm()
        {
            // Each request gets the JSON of the first route whose key prefixes the trimmed path;
            // with no match the value is null and the body is "null". The back end's URL goes into
            // ApiUrl for the form to read.
            listener = LocalBackEnd.Start(path => JsonConvert.SerializeObject(routes.FirstOrDefault(r => path.Trim('/').StartsWith(r.Key)).Value), out var url);
            Put(InstallerKey, "ApiUrl", url);
            form = new SetupForm();
            // Reading Handle creates the window, which BeginInvoke in FormContext needs as its
            // target.
            var handle = form.Handle;
            // Applications[1] is ModelApp, in the order the constructor's route lists them.
            Set("selectedGroup", form.ApplicationGroups[0]);
            Set("selectedApplication", form.ApplicationGroups[0].Applications[1]);
        }

        /// <summary>
        /// Writes, for each instance, the values a finished install leaves: root InstallPath,
        /// Version, VersionID as a number, Site0, and the part's InstallPath.
        /// </summary>
        private void Seed(string appKey, string path, string version, int versionId, string part, params string[] instances)
        {
            foreach (var instance in instances)
            {
                Put(appKey + instance, "InstallPath", path);
                Put(appKey + instance, "Version", version);
                Put(appKey + instance, "VersionID", versionId);
                Put(appKey + instance, "Site0", "<Default Web Site>/" + instance);
                Put(appKey + instance + @"\" + part, "InstallPath", path);
            }
        }

        /// <summary>
        /// Returns null when the key is missing.
        /// </summary>
        private static object Read(string key, string name)
        {
            using (var k = Registry.LocalMachine.OpenSubKey(key))
                return k?.GetValue(name);
        }

        // Mono's registry writes a key the program opened as "...\{instance}\" to disk about three seconds later.
        private static void Settle() => Thread.Sleep(4000);

        /// <summary>
        /// Puts index.html with the given text under the part's folder in the form's install-file
        /// cache.
        /// </summary>
        private void CacheFile(string files, string text)
        {
            Directory.CreateDirectory(form.InstallFiles + files);
            File.WriteAllText(form.InstallFiles + files + @"\index.html", text);
        }

        /// <summary>
        /// The tab index is set first so that HandleWizardChange runs the logic of the newly
        /// selected page.
        /// </summary>
        private void Show(int tab)
        {
            Field<TabControl>("tabWizard").SelectedIndex = tab;
            Call("HandleWizardChange", true);
        }

        // Starts a worker as the wizard does and pumps the window's messages (its ThreadUpdate calls) until it is done.
        // Mono's WindowsFormsSynchronizationContext posts to the thread of the first control the process made, and xunit may run
        // this test on another thread: the worker's completion is posted to the form, as the program's one UI thread gets it.
        private void RunWorker(string worker, string start)
        {
            // The context is swapped only around the start call, where the worker captures it, and
            // is restored even if the call throws.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new FormContext(form));
            try
            {
                Call(start);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // Waits up to 60 seconds, pumping messages so the posted callbacks run on this thread.
            var until = DateTime.Now.AddSeconds(60);
            while (Field<BackgroundWorker>(worker).IsBusy && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.False(Field<BackgroundWorker>(worker).IsBusy, worker + " did not finish");
        }

        private class FormContext : SynchronizationContext
        {
            private readonly Control control;

            public FormContext(Control control) => this.control = control;

            /// <summary>
            /// BeginInvoke queues the callback on the form's thread, which the DoEvents loop above
            /// pumps.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state) => control.BeginInvoke(callback, new[] { state });
        }

        /// <summary>
        /// A finished run leaves Next enabled and page 8 in the tab order.
        /// </summary>
        private void AssertCompleted()
        {
            Assert.True(Field<Button>("btnNext").Enabled);
            Assert.Contains(8, Field<List<int>>("tabOrder"));
        }

        /// <summary>
        /// These wrappers apply FormReflection to the current form.
        /// </summary>
        private T Field<T>(string name) => FormReflection.Field<T>(form, name);

        private void Set(string name, object value) => SetField(form, name, value);

        private object Call(string name, params object[] args) => FormReflection.Call(form, name, args);
    }
}
