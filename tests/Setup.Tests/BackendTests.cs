using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using RALRITIA.Common.Domain;
using RALRITIA.InstallerApi;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup;
using RALRITIA.Setup.Domain;
using Xunit;

// The tests share HKLM (ApiUrl, windir, installations) and files next to Setup.exe: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
	/// <summary>
	/// The back-end calls, the offline package and the update check, against the back-end stand-in (stubs/InstallerApi) started on a free 127.0.0.1 port.
	/// Not run in parallel: the offline test puts offline.dat next to Setup.exe for a moment.
	/// </summary>
	[Collection("Backend")]
	public class BackendTests : IClassFixture<BackendTests.StandIn>, IDisposable
	{
		[CollectionDefinition("Backend", DisableParallelization = true)]
		public class BackendCollection { }

		/// <summary>The stand-in process, built when missing, answering from its sample data or the given data folder</summary>
		public class StandIn : IDisposable
		{
			/// <summary>
			/// Walks up from the test output folder until a folder holds stubs/InstallerApi. At the
			/// root GetDirectoryName returns null and Path.Combine throws, so the class fails on
			/// first use.
			/// </summary>
			public static readonly string Stubs = FindStubs();
			public readonly string Url;
			protected readonly string Data;
			readonly Process process;

			/// <summary>
			/// Subclasses reach the protected constructor to serve their own data folder instead of
			/// the sample data.
			/// </summary>
			public StandIn() : this(Path.Combine(Stubs, "InstallerApi", "data"))
			{
			}

			protected StandIn(string data)
			{
				string exe = Path.Combine(Stubs, "InstallerApi", "bin", "Debug", "net48", "InstallerApi.exe");
				// Built only when the exe is missing, so an existing build is used as it is.
				// WaitForExit makes the build finish before the launch.
				if (!File.Exists(exe))
					Process.Start(new ProcessStartInfo("dotnet", "build \"" + Path.Combine(Stubs, "InstallerApi", "InstallerApi.csproj") + "\"") { UseShellExecute = false }).WaitForExit();
				int port = LocalBackEnd.FreePort();
				bool mono = Type.GetType("Mono.Runtime") != null;
				Data = data;
				string args = port + " \"" + data + "\"";
				// Under Mono the exe is run through the mono host, with the exe path placed before
				// the other arguments.
				process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args) { UseShellExecute = false, RedirectStandardOutput = true });
				var ready = new ManualResetEventSlim();
				// Ready means the first stdout line starting with "listening". The handler is
				// attached before BeginOutputReadLine so that line cannot be missed.
				process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("listening")) ready.Set(); };
				process.BeginOutputReadLine();
				if (!ready.Wait(30000))
				{
					process.Kill();
					throw new TimeoutException("The back-end stand-in did not start");
				}
				Url = "http://127.0.0.1:" + port;
			}

			public virtual void Dispose()
			{
				// WaitForExit after Kill releases the port and the exe before another fixture
				// starts.
				process.Kill();
				process.WaitForExit();
			}

			static string FindStubs()
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!Directory.Exists(Path.Combine(dir, "stubs", "InstallerApi")))
					dir = Path.GetDirectoryName(dir);
				return Path.Combine(dir, "stubs");
			}
		}

		readonly StandIn standIn;
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folder.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));

		public BackendTests(StandIn standIn)
		{
			this.standIn = standIn;
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			// Where backslash is not a path separator, this name is a file beside dir, not inside
			// it, so Directory.Delete would not remove it.
			File.Delete(dir + "\\Install1.1.1.0.0.zip");   // the offline test's cache file, named as the form names it
			Directory.Delete(dir, true);
		}

		// The groups and applications (what ApplicationGroups, SetAppInfo and the mode page ask); null with the back-end down, as for an update code.
		[Fact]
		public void ListsApplicationsFromTheBackEnd_AndNullWhenItIsDown()
		{
			var client = new InstallerApiClient(standIn.Url);
			InstallerAppGroup group = Assert.Single(client.GetApplications());
			Assert.Equal("Artisan Web Suite", group.DisplayName);
			// The order is the order the back-end returns.
			Assert.Equal(new[] { "Artisan Portal", "Artisan 4.0" }, group.Applications.Select(a => a.Name));
			InstallerApplication portal = group.Applications[0];
			Assert.Equal("1.1.0.0", portal.LatestVersion.Version);
			// The second application upgrades from the portal.
			Assert.Equal(portal.ID, group.Applications[1].CanUpgradeAppID);
			Assert.Contains(client.GetInternalApplications()[0].Applications, a => a.Name == "Artisan Diagnostics");
			// Versions come newest first.
			Assert.Equal(new[] { "1.1.0.0", "1.0.0.0" }, client.GetVersions(portal.ID).Select(v => v.Version));

			InstallManifest manifest = client.GetInstallManifest(portal.ID, portal.LatestVersion.ID);
			Assert.Equal(InstallPreRequirements.AspNet4, manifest.PreRequirements);
			Assert.Equal(InstallPropertyType.String, manifest.Parts.Single(p => p.HasDb).Properties[0].Type);
			Assert.Equal(new[] { "Web", "Database" }, client.GetRemoveManifest(portal.ID).GetManifest(portal.LatestVersion.ID).Parts.Select(p => p.RegPath));

			// A free port with nothing listening refuses the connection. These list calls return
			// null instead of throwing.
			var down = new InstallerApiClient("http://127.0.0.1:" + LocalBackEnd.FreePort());
			Assert.Null(down.GetApplications());
			Assert.Null(down.GetInternalApplications());
			Assert.Null(down.GetBetaVersion("BETA2026"));
		}

		// The package is downloaded with progress into the cache file name the form uses, then unpacked as verifyFilesWorker_DoWork does.
		[Fact]
		public void DownloadsTheInstallPackageWithProgress_AndItUnpacksIntoTheCacheLayout()
		{
			var client = new InstallerApiClient(standIn.Url);
			var progress = new List<Tuple<long?, long, double?>>();
			client.DownloadProgress += (total, done, percentage) => progress.Add(Tuple.Create(total, done, percentage));
			string zipFile = Path.Combine(dir, "Install1.1.1.0.0.zip");
			// The second call must replace the first file rather than append to it.
			client.DownloadInstallPackage(zipFile, 1, 2, -1);
			client.DownloadInstallPackage(zipFile, 1, 2, -1);	// a retry, over the earlier download

			Assert.NotEmpty(progress);
			// The reported total equals the file size, which shows the retry overwrote the file.
			// Appending would have doubled the size.
			Assert.Equal(new FileInfo(zipFile).Length, progress.Last().Item1);
			Assert.Equal(progress.Last().Item1, progress.Last().Item2);
			Assert.Equal(100, (int)progress.Last().Item3.Value);

			// The cache layout is the zip path without ".zip". For example, …\Install1.1.1.0.0.zip
			// becomes …\Install1.1.1.0.0.
			string extractDir = zipFile.Substring(0, zipFile.Length - 4);
			using (var zip = new Ionic.Zip.ZipFile(zipFile))
				zip.ExtractAll(extractDir);
			Assert.Contains("1.1.0.0", File.ReadAllText(Path.Combine(extractDir, "Files", "Web", "index.html")));
			Assert.True(File.Exists(Path.Combine(extractDir, "Files", "Db", "README.txt")));
			Assert.NotNull(NBDbTableCollection.LoadFromFile(Path.Combine(extractDir, "Database", "Structure.db")).GetTable("Pages"));
			Assert.Equal("Settings", NBTableData.LoadFromFile(Path.Combine(extractDir, "Database", "Settings.dbd")).Name);
		}

		// A valid update code lists the beta application (whose update manifest and package need its beta id); an unknown one is refused.
		[Fact]
		public void UpdateCode_ValidListsTheBetaApplication_UnknownIsRefused()
		{
			var client = new InstallerApiClient(standIn.Url);
			InstallerBetaAppGroupContract beta = client.GetBetaVersion("BETA2026");
			Assert.True(beta.ValidBetaCode);
			InstallerApplication app = Assert.Single(Assert.Single(beta.BetaApplications).Applications);
			Assert.Equal("1.2.0.0B1", app.LatestVersion.Version);

			// Only the beta call carries BetaID. The plain update manifest and package calls below
			// are refused.
			InstallManifest manifest = client.GetBetaUpdateManifest(app.ID, 2, app.LatestVersion.ID, app.LatestVersion.BetaID);
			Assert.Contains("INSERT INTO Pages", manifest.Parts.Single(p => p.HasDb).Script);
			// Unlike the list calls, these throw WebException instead of returning null.
			Assert.Throws<WebException>(() => client.GetUpdateManifest(app.ID, 2, app.LatestVersion.ID));
			Assert.Throws<WebException>(() => client.DownloadInstallPackage(Path.Combine(dir, "beta.zip"), app.ID, app.LatestVersion.ID, -1));

			// An unknown code still gets an answer object, not null. Null comes only from a
			// back-end that is down.
			InstallerBetaAppGroupContract unknown = client.GetBetaVersion("NOPE1234");
			Assert.False(unknown.ValidBetaCode);
			Assert.Empty(unknown.BetaApplications);
		}

		// offline.dat next to Setup.exe selects its application and the encrypted .pkg is copied, decrypted, into the cache.
		[Fact]
		public void OfflinePackage_SelectsItsApplication_AndDecryptsThePackageIntoTheCache()
		{
			string data = Path.Combine(StandIn.Stubs, "InstallerApi", "data", "apps");
			byte[] zipBytes;
			using (var zip = new Ionic.Zip.ZipFile())
			using (var buffer = new MemoryStream())
			{
				zip.AddDirectory(Path.Combine(data, "1", "2", "package"));
				zip.Save(buffer);
				zipBytes = buffer.ToArray();
			}
			var package = new NBOfflinePackage
			{
				InstallGroup = new InstallerAppGroup { ID = 1, Name = "Artisan", DisplayName = "Artisan Web Suite" },
				InstallApp = new InstallerApplication { ID = 1, Name = "Artisan Portal", LatestVersion = new InstallerApplicationVersion { ID = 2, Version = "1.1.0.0" } },
				InstallFile = "Install1.1.1.0.0.zip",
				IManifest = JsonConvert.DeserializeObject<InstallManifest>(File.ReadAllText(Path.Combine(data, "1", "2", "install.json"))),
				UManifest = JsonConvert.DeserializeObject<InstallManifest>(File.ReadAllText(Path.Combine(data, "1", "2", "install.json"))),
				RManifest = new Dictionary<int, RemoveManifest> { { 1, JsonConvert.DeserializeObject<RemoveManifest>(File.ReadAllText(Path.Combine(data, "1", "remove.json"))) } },
				UScripts = new[] { new NBUpdateScript { VersionID = 2, Script = File.ReadAllText(Path.Combine(data, "1", "2", "update.sql")) } }
			};

			// IsOfflineInstaller looks beside the Setup assembly. This is why the tests must not
			// run in parallel.
			string setupDir = Path.GetDirectoryName(typeof(SetupForm).Assembly.Location);
			string offlineDat = setupDir + "\\offline.dat";   // the paths as the form builds them (mapped under MONO_IOMAP=all)
			string pkg = setupDir + "\\Install1.1.1.0.0.pkg";
			// GetUninitializedObject skips the constructor, so no window and no back-end call
			// happen. Only installCache is set, by reflection.
			var form = (SetupForm)FormatterServices.GetUninitializedObject(typeof(SetupForm));
			// Keeps the finalizer from running on a form whose constructor never ran.
			GC.SuppressFinalize(form);
			typeof(SetupForm).GetField("installCache", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, dir);
			try
			{
				// Disposing the writer flushes the gzip stream before the form reads offline.dat.
				using (var gzip = new GZipStream(File.Create(offlineDat), CompressionMode.Compress))
				using (var writer = new StreamWriter(gzip))
					writer.Write(JsonConvert.SerializeObject(package));
				File.WriteAllBytes(pkg, Encrypt(zipBytes));

				// Both files are deleted in finally even if this throws. A failed run then cannot
				// leave an offline package beside Setup.exe for later tests.
				Assert.True((bool)typeof(SetupForm).GetMethod("IsOfflineInstaller", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null));
			}
			finally
			{
				File.Delete(offlineDat);
				File.Delete(pkg);
			}

			// The package must come out of decryption byte for byte.
			Assert.Equal(zipBytes, File.ReadAllBytes(dir + "\\Install1.1.1.0.0.zip"));
			Assert.Equal("Artisan Portal", form.SelectedApplication.Name);
			Assert.Equal("Artisan", Assert.Single(form.ApplicationGroups).Name);
			Assert.Equal(2, form.GetInstallManifest().Parts.Count);
			Assert.Equal("Database", form.GetRemoveManifest(1).GetManifest(2).Parts[1].RegPath);
			var read = (NBOfflinePackage)typeof(SetupForm).GetField("offlinePackage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
			Assert.Equal(2, Assert.Single(read.UScripts).VersionID);
		}

		/// <summary>Encrypts as the offline packages are: AES-CBC with the key SetupForm.IsOfflineInstaller decrypts with</summary>
		static byte[] Encrypt(byte[] plain)
		{
			byte[] pass = Encoding.Unicode.GetBytes("<ENCRYPTION_KEY>");
			// SHA-256 gives a 32-byte key (AES-256). MD5 gives a 16-byte IV, one AES block. Both
			// must match what IsOfflineInstaller derives.
			using (var aes = new AesCryptoServiceProvider { Key = SHA256.Create().ComputeHash(pass), IV = MD5.Create().ComputeHash(pass), Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
				return encryptor.TransformFinalBlock(plain, 0, plain.Length);
		}

		// Program.CheckForUpdate is only followed through the code: a published version is newer only above the running Setup.exe's.
		[Fact]
		public void PackageInfo_IsNewerOnlyAboveTheRunningSetupVersion()
		{
			Version running = typeof(SetupForm).Assembly.GetName().Version;
			Assert.True(new PackageInfo { Version = new Version(running.Major, running.Minor, running.Build, running.Revision + 1).ToString() }.IsNewer());
			Assert.False(new PackageInfo { Version = running.ToString() }.IsNewer());
		}
	}
}
