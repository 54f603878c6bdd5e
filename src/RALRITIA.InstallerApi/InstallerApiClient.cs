using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RALRITIA.InstallerApi.Domain;

namespace RALRITIA.InstallerApi
{
	/// <summary>
	/// Client of the installer back-end: JSON over HTTP below the api url
	/// </summary>
	public class InstallerApiClient
	{
		private readonly string m_apiUrl;

		public InstallerApiClient(string apiUrl)
		{
			// Every request adds "/" before its path, so trailing slashes are trimmed to avoid
			// "//": "api/" becomes "api".
			m_apiUrl = apiUrl.TrimEnd('/');
		}

		/// <summary>
		/// Gets the api url the client calls
		/// </summary>
		public string ApiUrl => m_apiUrl;

		/// <summary>
		/// Raised while DownloadInstallPackage writes the package: total size (when known), bytes written, percentage
		/// </summary>
		public event Action<long?, long, double?> DownloadProgress;

		/// <summary>
		/// Gets the public applications by group, null when the back-end cannot be reached
		/// </summary>
		public InstallerAppGroupList GetApplications()
		{
			return GetOrNull<InstallerAppGroupList>("applications");
		}

		/// <summary>
		/// Gets the public and internal applications by group, null when the back-end cannot be reached
		/// </summary>
		public InstallerAppGroupList GetInternalApplications()
		{
			return GetOrNull<InstallerAppGroupList>("applications/internal");
		}

		public InstallerApplicationVersionList GetVersions(int applicationId)
		{
			return Get<InstallerApplicationVersionList>(string.Format("applications/{0}/versions", applicationId));
		}

		public InstallManifest GetInstallManifest(int applicationId, int versionId)
		{
			return Get<InstallManifest>(string.Format("install/{0}/{1}", applicationId, versionId));
		}

		public InstallManifest GetUpdateManifest(int applicationId, int fromVersionId, int toVersionId)
		{
			return Get<InstallManifest>(string.Format("update/{0}/{1}/{2}", applicationId, fromVersionId, toVersionId));
		}

		public InstallManifest GetBetaUpdateManifest(int applicationId, int fromVersionId, int toVersionId, int betaId)
		{
			return Get<InstallManifest>(string.Format("update/{0}/{1}/{2}/beta/{3}", applicationId, fromVersionId, toVersionId, betaId));
		}

		public RemoveManifest GetRemoveManifest(int applicationId)
		{
			return Get<RemoveManifest>(string.Format("remove/{0}", applicationId));
		}

		/// <summary>
		/// Redeems an update code, null when the back-end cannot be reached
		/// </summary>
		public InstallerBetaAppGroupContract GetBetaVersion(string betaCode)
		{
			// Escaped so a code holding "/" or "?" stays one path segment.
			return GetOrNull<InstallerBetaAppGroupContract>("beta/" + Uri.EscapeDataString(betaCode));
		}

		/// <summary>
		/// Downloads the install package of a version into targetZipFile, raising DownloadProgress while it writes
		/// </summary>
		public void DownloadInstallPackage(string targetZipFile, int applicationId, int versionId, int betaId)
		{
			// The package is written beside the target first, so a failed download leaves any
			// earlier targetZipFile in place.
			string partFile = targetZipFile + ".part";
			WebRequest request = WebRequest.Create(string.Format("{0}/package/{1}/{2}/{3}", m_apiUrl, applicationId, versionId, betaId));
			using (WebResponse response = request.GetResponse())
			using (Stream input = response.GetResponseStream())
			using (FileStream output = File.Create(partFile))
			{
				// ContentLength is -1 when the server sends no length; total is then null.
				long? total = response.ContentLength >= 0 ? response.ContentLength : (long?)null;
				long written = 0;
				byte[] buffer = new byte[65536];
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					written += read;
					// With total null or 0 the comparison is false, so the percentage is null and
					// nothing divides by zero.
					DownloadProgress?.Invoke(total, written, total > 0 ? written * 100.0 / total : null);
				}
			}
			// File.Move throws when the target exists, so the old file goes first; File.Delete
			// does nothing when it is missing.
			File.Delete(targetZipFile);
			File.Move(partFile, targetZipFile);
		}

		/// <summary>
		/// Throws WebException when the back-end is unreachable or answers with an error status;
		/// JSON errors propagate as thrown.
		/// </summary>
		private T Get<T>(string path)
		{
			using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
			{
				return JsonConvert.DeserializeObject<T>(web.DownloadString(m_apiUrl + "/" + path));
			}
		}

		/// <summary>
		/// Only WebException becomes null; a body that fails to deserialize still throws.
		/// </summary>
		private T GetOrNull<T>(string path) where T : class
		{
			try
			{
				return Get<T>(path);
			}
			catch (WebException)
			{
				return null;
			}
		}
	}
}
