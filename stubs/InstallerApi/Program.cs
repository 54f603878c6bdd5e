// Stand-in for the installer back-end at https://services.northwind.example/InstallerApi.
// Answers every call of RALRITIA.InstallerApi.InstallerApiClient from the files of a data folder:
//   groups.json                      groups: ID, Name, DisplayName, Applications and InternalApplications (application ids)
//   codes.json                       update codes: Code, Message, VersionIDs (the beta versions a code unlocks)
//   apps/{app}/application.json      the application (ID, Name, About, CanUpgradeAppID)
//   apps/{app}/remove.json           its remove manifest
//   apps/{app}/{version}/version.json    the version (ID, BetaID, Version, Date); version ids are unique over all applications
//   apps/{app}/{version}/install.json    its install manifest
//   apps/{app}/{version}/update.sql      its database update script (optional)
//   apps/{app}/{version}/package/        the files of its install package (Files\{part}\..., Database\...), zipped on request
// Usage: InstallerApi.exe <port> <data folder>   (listens on http://127.0.0.1:<port>/)
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALRITIA.InstallerApi.Domain;

static class Program
{
	static string data;

	static void Main(string[] args)
	{
		data = Path.GetFullPath(args[1]);
		var listener = new HttpListener();
		listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[0]));
		listener.Start();
		Console.WriteLine("listening on http://127.0.0.1:{0}/ with data {1}", args[0], data);
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			try
			{
				Answer(context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray(), context.Response);
			}
			catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException || ex is KeyNotFoundException)
			{
				Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
			}
			catch (Exception ex)
			{
				Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.ToString()));
			}
			Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Response.StatusCode);
		}
	}

	static void Answer(string[] p, HttpListenerResponse response)
	{
		switch (p[0])
		{
			case "applications" when p.Length == 1:
				Json(response, Groups(false));
				return;
			case "applications" when p.Length == 2 && p[1] == "internal":
				Json(response, Groups(true));
				return;
			case "applications" when p.Length == 3 && p[2] == "versions":
				var list = new InstallerApplicationVersionList();
				list.AddRange(Versions(int.Parse(p[1])).Where(v => v.BetaID <= 0).OrderByDescending(v => v.ID));
				Json(response, list);
				return;
			case "install" when p.Length == 3:
				Json(response, Read<InstallManifest>("apps", p[1], p[2], "install.json"));
				return;
			case "update" when p.Length == 4 || (p.Length == 6 && p[4] == "beta"):
				Json(response, UpdateManifest(int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]), p.Length == 6 ? int.Parse(p[5]) : -1));
				return;
			case "remove" when p.Length == 2:
				Json(response, Read<RemoveManifest>("apps", p[1], "remove.json"));
				return;
			case "beta" when p.Length == 2:
				Json(response, Beta(p[1]));
				return;
			case "package" when p.Length == 4:
				Send(response, 200, "application/zip", Package(int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3])));
				return;
		}
		throw new KeyNotFoundException("No such call: /" + string.Join("/", p));
	}

	/// <summary>The groups with their applications (and the internal ones on request), each with its latest released version</summary>
	static InstallerAppGroupList Groups(bool includeInternal)
	{
		var groups = new InstallerAppGroupList();
		foreach (JObject g in JArray.Parse(File.ReadAllText(Path.Combine(data, "groups.json"))))
		{
			var group = new InstallerAppGroup { ID = (int)g["ID"], Name = (string)g["Name"], DisplayName = (string)g["DisplayName"] };
			var ids = g["Applications"].Values<int>();
			if (includeInternal && g["InternalApplications"] != null)
				ids = ids.Concat(g["InternalApplications"].Values<int>());
			foreach (int id in ids)
			{
				InstallerApplication app = Application(id);
				app.LatestVersion = Versions(id).Where(v => v.BetaID <= 0).OrderBy(v => v.ID).LastOrDefault() ?? new InstallerApplicationVersion();
				group.Applications.Add(app);
			}
			groups.Add(group);
		}
		return groups;
	}

	static InstallerApplication Application(int id) => Read<InstallerApplication>("apps", id.ToString(), "application.json");

	static IEnumerable<InstallerApplicationVersion> Versions(int appId)
	{
		return Directory.GetFiles(Path.Combine(data, "apps", appId.ToString()), "version.json", SearchOption.AllDirectories)
			.Select(f => JsonConvert.DeserializeObject<InstallerApplicationVersion>(File.ReadAllText(f)));
	}

	/// <summary>A version of an application; a beta version only for its own beta id</summary>
	static InstallerApplicationVersion Version(int appId, int versionId, int betaId)
	{
		InstallerApplicationVersion version = Read<InstallerApplicationVersion>("apps", appId.ToString(), versionId.ToString(), "version.json");
		if (version.BetaID > 0 && version.BetaID != betaId)
			throw new KeyNotFoundException(string.Format("Version {0} is a beta version", versionId));
		return version;
	}

	/// <summary>The install manifest of the target version without its properties, whose database parts carry the update scripts of the versions after 'from' up to 'to'</summary>
	static InstallManifest UpdateManifest(int appId, int fromVersionId, int toVersionId, int betaId)
	{
		Version(appId, toVersionId, betaId);
		InstallManifest manifest = Read<InstallManifest>("apps", appId.ToString(), toVersionId.ToString(), "install.json");
		var scripts = new StringBuilder();
		foreach (InstallerApplicationVersion v in Versions(appId).Where(v => v.ID > fromVersionId && v.ID <= toVersionId).OrderBy(v => v.ID))
		{
			string file = Path.Combine(data, "apps", appId.ToString(), v.ID.ToString(), "update.sql");
			if (File.Exists(file))
				scripts.Append(File.ReadAllText(file).TrimEnd()).Append("\r\n");
		}
		foreach (InstallPart part in manifest.Parts)
		{
			// an update carries its scripts, not the install-time properties and property scripts
			part.Properties = null;
			part.PropertyScripts = null;
			if (part.HasDb)
				part.Script = scripts.ToString();
		}
		return manifest;
	}

	/// <summary>Redeems an update code: the groups of the beta versions it unlocks, each application with that version as latest</summary>
	static InstallerBetaAppGroupContract Beta(string code)
	{
		var result = new InstallerBetaAppGroupContract();
		JToken found = JArray.Parse(File.ReadAllText(Path.Combine(data, "codes.json"))).FirstOrDefault(c => (string)c["Code"] == code);
		if (found == null)
		{
			result.BetaMessage = string.Format("'{0}' is not a known update code.", code);
			return result;
		}
		JArray groups = JArray.Parse(File.ReadAllText(Path.Combine(data, "groups.json")));
		foreach (int versionId in found["VersionIDs"].Values<int>())
		{
			string file = Directory.GetFiles(Path.Combine(data, "apps"), "version.json", SearchOption.AllDirectories)
				.Single(f => Path.GetFileName(Path.GetDirectoryName(f)) == versionId.ToString());
			int appId = int.Parse(Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(file))));
			InstallerApplication app = Application(appId);
			app.LatestVersion = JsonConvert.DeserializeObject<InstallerApplicationVersion>(File.ReadAllText(file));
			JToken g = groups.First(x => x["Applications"].Values<int>().Concat(x["InternalApplications"]?.Values<int>() ?? new int[0]).Contains(appId));
			InstallerAppGroup group = result.BetaApplications.FirstOrDefault(x => x.ID == (int)g["ID"]);
			if (group == null)
				result.BetaApplications.Add(group = new InstallerAppGroup { ID = (int)g["ID"], Name = (string)g["Name"], DisplayName = (string)g["DisplayName"] });
			group.Applications.Add(app);
		}
		result.ValidBetaCode = true;
		result.BetaMessage = (string)found["Message"];
		return result;
	}

	/// <summary>The install package of a version: its package folder as a zip</summary>
	static byte[] Package(int appId, int versionId, int betaId)
	{
		Version(appId, versionId, betaId);
		string folder = Path.Combine(data, "apps", appId.ToString(), versionId.ToString(), "package");
		using (var buffer = new MemoryStream())
		{
			using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f))
					using (Stream entry = zip.CreateEntry(file.Substring(folder.Length + 1).Replace('\\', '/')).Open())
					using (Stream source = File.OpenRead(file))
						source.CopyTo(entry);
			return buffer.ToArray();
		}
	}

	static T Read<T>(params string[] path) => JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(data, Path.Combine(path))));

	static void Json(HttpListenerResponse response, object value) => Send(response, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

	static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
	{
		response.StatusCode = status;
		response.ContentType = contentType;
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
		response.OutputStream.Close();
	}
}
