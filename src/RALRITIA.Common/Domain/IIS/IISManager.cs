/*
 * Reads and edits the IIS server configuration as plain XML, and reads registry flags to check
 * that required IIS and WCF components are installed. Each public method loads the file fresh,
 * changes the document in memory and saves the whole file back, so no state is kept between calls.
 * Sites are looked up by their id attribute. Applications and virtual directories are looked up by
 * their path attribute among the direct children of their parent, ignoring case. Paths passed in
 * are normalised by ToPath before any lookup or write, so "app", "/app/" and "\app" all name the
 * same application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;

namespace RALRITIA.Common.Domain.IIS
{
	/// <summary>
	/// Works on IIS's own configuration file, %windir%\System32\inetsrv\config\applicationHost.config.
	/// </summary>
	public class IISManager : IIISManager
	{
		#region Fields

		/// <summary>
		/// Under this key, IIS records each installed component as a DWORD value; IsInstalled
		/// treats 1 as present.
		/// </summary>
		private const string ComponentsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp\Components";
		/// <summary>
		/// This key and the next hold the HTTPActivation flag of the .NET 3.0 and 4.0 WCF setups,
		/// which GetFeatures checks.
		/// </summary>
		private const string Wcf3Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.0\Setup\Windows Communication Foundation";
		private const string Wcf4Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0\Setup\Windows Communication Foundation";

		#endregion
		#region Properties

		/// <summary>
		/// True when the configuration file can be read and parsed; any exception, such as a
		/// missing file, denied access or malformed XML, gives false. Each read reloads the file.
		/// </summary>
		public bool IsValid
		{
			get
			{
				try
				{
					Load();
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		private static string ConfigFile
		{
			// When windir is unset, the combined path is relative,
			// "System32\inetsrv\config\applicationHost.config", and resolves against the current
			// directory.
			get { return Path.Combine(Environment.GetEnvironmentVariable("windir") ?? "", "System32", "inetsrv", "config", "applicationHost.config"); }
		}

		#endregion
		#region Methods

		public IISSite[] GetWebSites()
		{
			// Only the first binding of each site is read; sites with several bindings report just
			// that one.
			return Load().SelectNodes("/configuration/system.applicationHost/sites/site").Cast<XmlElement>().Select(s =>
			{
				var binding = s.SelectSingleNode("bindings/binding") as XmlElement;
				// Binding information has the form IP:port:host, so "*:8080:intranet" yields Host
				// "intranet" and "*:80:" yields an empty Host; with no binding the split gives one
				// field and Host is "".
				var info = (binding?.GetAttribute("bindingInformation") ?? "").Split(':');
				// The physical path comes from the root virtual directory of the root application;
				// environment variables such as %SystemDrive% in it are expanded.
				var root = Find(Find(s, "application", "/"), "virtualDirectory", "/");
				return new IISSite
				{
					ID = long.Parse(s.GetAttribute("id")),
					Name = s.GetAttribute("name"),
					Protocol = binding?.GetAttribute("protocol"),
					Binding = binding?.GetAttribute("bindingInformation"),
					Host = info.Length > 2 ? info[2] : "",
					PhysicalPath = root == null ? null : Environment.ExpandEnvironmentVariables(root.GetAttribute("physicalPath"))
				};
			}).ToArray();
		}

		public IISApplicationPool[] GetApplicationPools()
		{
			var doc = Load();
			// The pool user is resolved by PoolUser from the pool's processModel, or from the pool
			// defaults when the pool sets none.
			return doc.SelectNodes("/configuration/system.applicationHost/applicationPools/add").Cast<XmlElement>()
				.Select(p => new IISApplicationPool { Name = p.GetAttribute("name"), Username = PoolUser(doc, p) }).ToArray();
		}

		public IISApplicationPool CreatePool(string name, bool force32Bit, string runtimeVersion)
		{
			// The match ignores case; an existing pool is returned as it is, even if its 32-bit or
			// runtime settings differ from those requested.
			var existing = GetApplicationPools().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
			if (existing != null)
				return existing;	// IIS takes a pool name once
			var doc = Load();
			var pool = doc.CreateElement("add");
			pool.SetAttribute("name", name);
			if (!string.IsNullOrEmpty(runtimeVersion))
				pool.SetAttribute("managedRuntimeVersion", runtimeVersion);
			if (force32Bit)
				pool.SetAttribute("enable32BitAppOnWin64", "true");
			var pools = doc.SelectSingleNode("/configuration/system.applicationHost/applicationPools");
			// The new pool goes before applicationPoolDefaults; if that element is missing,
			// InsertBefore with a null reference appends the pool at the end.
			pools.InsertBefore(pool, pools.SelectSingleNode("applicationPoolDefaults"));
			Save(doc);
			return new IISApplicationPool { Name = name, Username = PoolUser(doc, pool) };
		}

		public void AddApplication(IISSite site, string appPath, string physicalPath, string poolName, bool isUpdate, bool enablePreload)
		{
			var doc = Load();
			var siteElement = GetSite(doc, site);
			// Without isUpdate, an existing application is removed and rebuilt, dropping its other
			// virtual directories and attributes; with isUpdate, it is kept and only the pool,
			// preload flag and root directory are set.
			var app = Find(siteElement, "application", ToPath(appPath));
			if (app != null && !isUpdate)
			{
				siteElement.RemoveChild(app);
				app = null;
			}
			if (app == null)
			{
				app = doc.CreateElement("application");
				app.SetAttribute("path", ToPath(appPath));
				// The new application follows the site's last application; with none, InsertAfter
				// with a null reference puts it first among the site's children.
				siteElement.InsertAfter(app, siteElement.SelectNodes("application").Cast<XmlNode>().LastOrDefault());
			}
			app.SetAttribute("applicationPool", poolName);
			if (enablePreload)
				app.SetAttribute("preloadEnabled", "true");
			else
				app.RemoveAttribute("preloadEnabled");
			// The physical path always goes on the application's root virtual directory "/", which
			// is created if missing.
			SetVirtualDirectory(app, "/", physicalPath);
			Save(doc);
		}

		public void RemoveApplication(IISSite site, string appPath)
		{
			var doc = Load();
			var siteElement = GetSite(doc, site);
			var app = Find(siteElement, "application", ToPath(appPath));
			if (app == null)
				return;
			siteElement.RemoveChild(app);
			Save(doc);
		}

		public void AddVPath(IISSite site, string appPath, string virtualDirectory, string physicalPath)
		{
			var doc = Load();
			var app = Find(GetSite(doc, site), "application", ToPath(appPath));
			if (app == null)
				throw new InvalidOperationException(string.Format("The application {0}{1} does not exist.", site.Name, ToPath(appPath)));
			SetVirtualDirectory(app, ToPath(virtualDirectory), physicalPath);
			Save(doc);
		}

		public void RemoveVPath(IISSite site, string appPath, string virtualDirectory)
		{
			var doc = Load();
			var app = Find(GetSite(doc, site), "application", ToPath(appPath));
			// A missing application gives null here, since Find returns null for a null parent, so
			// the method returns without saving.
			var dir = Find(app, "virtualDirectory", ToPath(virtualDirectory));
			if (dir == null)
				return;
			app.RemoveChild(dir);
			Save(doc);
		}

		public void EnableCgiApplication(IISSite site, string appPath)
		{
			var doc = Load();
			// The location path joins the site name and the normalised application path, e.g.
			// "Default Web Site" and "cgi" give "Default Web Site/cgi"; an empty appPath gives
			// "Default Web Site/".
			var location = Find(doc.DocumentElement, "location", site.Name + ToPath(appPath));
			if (location == null)
			{
				location = doc.CreateElement("location");
				location.SetAttribute("path", site.Name + ToPath(appPath));
				doc.DocumentElement.AppendChild(location);
			}
			// Existing system.webServer and handlers elements are reused, so calling this twice
			// only rewrites accessPolicy.
			var webServer = location["system.webServer"] ?? location.AppendChild(doc.CreateElement("system.webServer"));
			var handlers = (XmlElement)(webServer["handlers"] ?? webServer.AppendChild(doc.CreateElement("handlers")));
			handlers.SetAttribute("accessPolicy", "Read, Execute, Script");
			Save(doc);
		}

		public string GetPreRequirementStatus(bool aspNet2, bool aspNet4, bool cgi, bool wcf, bool wcf4)
		{
			// One line per requested feature, such as "CGI: Missing".
			return string.Join(Environment.NewLine, GetFeatures(aspNet2, aspNet4, cgi, wcf, wcf4)
				.Select(f => f.Name + ": " + (f.Installed ? "Installed" : "Missing")));
		}

		public bool CheckPreRequirements(bool aspNet2, bool aspNet4, bool cgi, bool wcf, bool wcf4)
		{
			// With no feature requested, the sequence is empty and All returns true.
			return GetFeatures(aspNet2, aspNet4, cgi, wcf, wcf4).All(f => f.Installed);
		}

		/// <summary>
		/// Lazy: the registry is read only when the sequence is enumerated, and again on each
		/// enumeration.
		/// </summary>
		private static IEnumerable<(string Name, bool Installed)> GetFeatures(bool aspNet2, bool aspNet4, bool cgi, bool wcf, bool wcf4)
		{
			if (aspNet2)
				yield return ("ASP.NET 2.0", IsInstalled(ComponentsKey, "ASPNET"));
			if (aspNet4)
				yield return ("ASP.NET 4.x", IsInstalled(ComponentsKey, "ASPNET45"));
			if (cgi)
				yield return ("CGI", IsInstalled(ComponentsKey, "CGI"));
			if (wcf)
				yield return ("WCF HTTP Activation", IsInstalled(Wcf3Key, "HTTPActivation"));
			if (wcf4)
				yield return ("WCF 4 HTTP Activation", IsInstalled(Wcf4Key, "HTTPActivation"));
		}

		private static bool IsInstalled(string key, string value)
		{
			// Only a DWORD value of 1 counts; a missing key or value, or a value of another type,
			// counts as not installed.
			return Registry.GetValue(key, value, null) is int installed && installed == 1;
		}

		private static XmlDocument Load()
		{
			var doc = new XmlDocument();
			doc.Load(ConfigFile);
			return doc;
		}

		private static void Save(XmlDocument doc)
		{
			doc.Save(ConfigFile);
		}

		private static string ToPath(string path)
		{
			// Backslashes become slashes and outer slashes are dropped, then one leading slash is
			// added: "\Foo\Bar\" gives "/Foo/Bar", and null or "" gives "/".
			return "/" + (path ?? "").Replace('\\', '/').Trim('/');
		}

		private static XmlElement Find(XmlNode parent, string name, string path)
		{
			// Searches direct children only; the element name must match exactly, while the path
			// attribute is compared ignoring case. A null parent gives null.
			return parent?.ChildNodes.OfType<XmlElement>()
				.FirstOrDefault(e => e.Name == name && string.Equals(e.GetAttribute("path"), path, StringComparison.OrdinalIgnoreCase));
		}

		private static XmlElement GetSite(XmlDocument doc, IISSite site)
		{
			// The site is matched on the text of its id attribute against site.ID; the name in
			// IISSite is used only for the error message.
			var element = doc.SelectNodes("/configuration/system.applicationHost/sites/site").Cast<XmlElement>()
				.FirstOrDefault(s => s.GetAttribute("id") == site.ID.ToString());
			if (element == null)
				throw new InvalidOperationException(string.Format("The IIS site {0} ({1}) does not exist.", site.Name, site.ID));
			return element;
		}

		private static void SetVirtualDirectory(XmlElement app, string path, string physicalPath)
		{
			// Creates the directory under the application when no child has that path, then sets
			// or overwrites its physical path.
			var dir = Find(app, "virtualDirectory", path);
			if (dir == null)
			{
				dir = app.OwnerDocument.CreateElement("virtualDirectory");
				dir.SetAttribute("path", path);
				app.AppendChild(dir);
			}
			dir.SetAttribute("physicalPath", physicalPath);
		}

		private static string PoolUser(XmlDocument doc, XmlElement pool)
		{
			// The identity type comes from the pool's processModel; when the pool sets none, it
			// falls back to applicationPoolDefaults.
			var model = pool["processModel"];
			var identity = model?.GetAttribute("identityType");
			if (string.IsNullOrEmpty(identity))
				identity = (doc.SelectSingleNode("/configuration/system.applicationHost/applicationPools/applicationPoolDefaults/processModel/@identityType") as XmlAttribute)?.Value;
			switch (identity)
			{
				case "SpecificUser":
					// The pool's own userName wins; otherwise the default userName is used, which
					// may be null.
					var user = model?.GetAttribute("userName");
					return string.IsNullOrEmpty(user)
						? (doc.SelectSingleNode("/configuration/system.applicationHost/applicationPools/applicationPoolDefaults/processModel/@userName") as XmlAttribute)?.Value
						: user;
				case "LocalSystem":
					return @"NT AUTHORITY\SYSTEM";
				case "LocalService":
					return @"NT AUTHORITY\LOCAL SERVICE";
				case "NetworkService":
					return @"NT AUTHORITY\NETWORK SERVICE";
				// ApplicationPoolIdentity, an unknown identity type or none at all maps to the
				// virtual account named after the pool.
				default:
					return @"IIS AppPool\" + pool.GetAttribute("name");
			}
		}

		#endregion
	}
}
