/*
 * Gathers the settings for installing one application part: paths, instance, registry keys, IIS
 * site and pool, and database credentials. ProcessValue turns template strings into final values.
 * It first swaps fixed $name$ tokens, then $propertyN$ tokens from InstallProperties, then
 * $reg[...]$ tokens read from the registry, and last normalises slashes. Database credentials may
 * be encrypted on the way in, either with Windows DPAPI or with an RSA certificate, depending on
 * registry settings.
 */
using RALRITIA.Common.Domain.IIS;
using RALRITIA.Common.Infrastructure;
using RALRITIA.InstallerApi.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace RALRITIA.Common.Domain
{
	public class NBInstallPackage
	{
		#region Properties

		public string InstallFiles { get; set; }
		public string DatabaseFiles { get; set; }
		public Dictionary<int, object> InstallProperties { get; private set; }
		/// <summary>
		/// When InstallDataPath is set, any input containing one of these substrings, ignoring
		/// case, gets InstallDataPath instead of InstallPath for $installpath$.
		/// </summary>
		public string[] DataPaths { get; set; } = null;

		public InstallPart Part { get; set; }
		public string User { get; set; }
		public string AppGroup { get; set; }

		public InstallerApplication Application { get; private set; }
		public string InstallPath { get; set; }
		public string InstallDataPath { get; set; }
		public string Instance { get; set; }
		public string RegAppRootKey { get; set; }
		public string RegAppKey { get; set; }
		public string RegPartKey { get; set; }

		public IIISManager IISManager { get; set; }
		public IISSite IISSite { get; set; }
		public IISApplicationPool IISPool { get; set; }
		public string IISVirtualDirectory { get; set; }
		public string SiteUrl { get; set; }

		public NBDatabaseManager DbManager { get; private set; }
		public string ConnectionString { get; set; }
		public string DbHost { get; set; }
		public string DbCatalog { get; set; }
		public string DbUser { get; set; }
		public string DbPassword { get; set; }

		/// <summary>
		/// The Part flag can be turned off per application by a DisableAppEncryption{ID} registry
		/// value of "1". The registry is read on every access, so ProcessValue reads it twice per
		/// call.
		/// </summary>
		public bool SupportEncryption
		{
			get
			{
				bool result = Part.SupportEncryptedConnectionString;

				if (result)
				{
					var test = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Artisan\\Installer", $"DisableAppEncryption{Application.ID}", "0") as string;

					if (test == "1")
						result = false;
				}

				return result;
			}
		}

		#endregion
		#region Constructors

		public NBInstallPackage(InstallerApplication application)
		{
			this.DbManager = new NBDatabaseManager();
			InstallProperties = new Dictionary<int, object>();
			Application = application;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns null when the index has no entry.
		/// </summary>
		public object GetPropertyValue(int index)
		{
			if (!InstallProperties.TryGetValue(index, out object result))
				result = null;

			return result;
		}

		public string ProcessValue(string input)
		{
			string installPath = InstallPath;

			if (!string.IsNullOrWhiteSpace(InstallDataPath) && DataPaths?.Any() == true)
			{
				var lower = input.ToLower();

				foreach (var path in DataPaths)
				{
					if (!lower.Contains(path.ToLower()))
						continue;

					installPath = InstallDataPath;
					break;
				}
			}

			// string.Replace is ordinal and case-sensitive, and a null replacement removes the
			// token. Each encryption draws fresh random entropy, so the same credentials give
			// different output on every call.
			var result = input
							.Replace("$instance$", Instance)
							.Replace("$installpath$", installPath)
							.Replace("$installFiles$", InstallFiles)
							.Replace("$dbUserName$", SupportEncryption ? EncryptData(DbUser) : DbUser)
							.Replace("$dbPassword$", SupportEncryption ? EncryptData(DbPassword) : DbPassword)
							.Replace("$dbServer$", DbHost)
							.Replace("$dbCatalog$", DbCatalog)
							.Replace("$version$", Application.LatestVersion.Version)
							.Replace("$siteUrl$", SiteUrl)
							.Replace("$server$", Environment.MachineName);

			// Tokens such as "$Property12$" match regardless of case and look up index 12. An
			// unknown index leaves the token in place, and any exception stops the loop quietly
			// with the replacements done so far kept.
			var matches = Regex.Matches(result, @"\$property([\d]+)\$", RegexOptions.IgnoreCase);

			try
			{
				foreach (Match match in matches)
				{
					if (int.TryParse(match.Groups[1].Value, out int index))
						result = result.Replace(match.Value, this.GetPropertyValue(index)?.ToString() ?? match.Value);
				}
			}
			catch
			{
			}

			// Group 1 is an optional subkey, group 2 the value name, and group 3 an optional
			// ":default". So "$reg[Db:Server:local]$" reads value Server under subkey Db and falls
			// back to "local". Regex.Matches never returns null, so the instance key is opened,
			// and created if missing, even when there are no tokens.
			matches = Regex.Matches(result, @"\$reg\[([^\:]*)\:([^\]\:]+)(\:[^\]]+)?\]\$", RegexOptions.IgnoreCase); // $reg[SubKey1\SubKey2:Value]$

			if (matches != null)
			{
				var regPath = $"Software\\{this.AppGroup}\\{this.Application.Name}\\{this.Instance}\\";
				var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, true);

				if (regKey == null)
					regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regPath);

				string defaultValue = null;

				foreach (Match match in matches)
				{
					string value = null;
					var subKey = match.Groups[1].Value;
					var valueName = match.Groups[2].Value;

					// Substring(1) drops the leading colon captured with the default.
					if (match.Groups.Count > 3 && !string.IsNullOrEmpty(match.Groups[3].Value))
						defaultValue = match.Groups[3].Value.Substring(1);
					else
						defaultValue = "";

					if (!string.IsNullOrEmpty(subKey))
					{
						var subRegKey = regKey.OpenSubKey(subKey);

						if (subRegKey != null)
						{
							try
							{
								// Only string values are used. Other registry types, or a missing
								// value, fall back to the default.
								value = subRegKey.GetValue(valueName) as string;
							}
							catch
							{
							}
							subRegKey.Close();
						}
					}
					else
						try
						{
							value = regKey.GetValue(valueName) as string;
						}
						catch
						{
						}

					result = result.Replace(match.Value, value ?? defaultValue);
				}
			}

			return FixValue(result);
		}

		private string FixValue(string value)
		{
			if (value.Contains("://"))
			{
				value = value.Replace("//", "/").Replace(":/", "://");
			}
			else
			{
				value = value.Replace(@"\\", @"\");

				if (value.StartsWith("\\") && !value.StartsWith(@"\\"))
				{
					value = "\\" + value;
				}
			}


			return value;
		}

		/// <summary>
		/// Reads the mode from the registry, defaulting to "L" and uppercased. Mode "C" uses the
		/// certificate named by the EncryptionCertificate thumbprint and yields
		/// "!C!thumbprint!base64", "U" uses DPAPI for the current user, and anything else uses
		/// DPAPI for the local machine.
		/// </summary>
		private string EncryptData(string data)
		{
			var encryptionMode = ((Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Artisan\\Installer", "EncryptionMode", "L") as string) ?? "L").ToUpper();
			string thumbprint = "";

			if (encryptionMode == "C")
			{
				thumbprint = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Artisan\\Installer", "EncryptionCertificate", "") as string;
			}

			switch (encryptionMode)
			{
				case "C":

					return $"!{encryptionMode}!{thumbprint}!{Convert.ToBase64String(EncryptUsingCertificate(Encoding.UTF8.GetBytes(data), thumbprint))}";

				case "U":

					return Encrypt(DataProtectionScope.CurrentUser, data);

				default:

					return Encrypt(DataProtectionScope.LocalMachine, data);
			}
		}

		/// <summary>
		/// Uses 32 random non-zero bytes as DPAPI entropy and stores them in the output, because
		/// the same entropy is needed to unprotect. The format is "!U!" or "!L!", then the base64
		/// entropy, "!", and the base64 ciphertext.
		/// </summary>
		private static string Encrypt(DataProtectionScope scope, string data)
		{
			var entropy = new byte[32];
			var provider = new RNGCryptoServiceProvider();

			provider.GetNonZeroBytes(entropy);
			string resultMode = "U";

			switch (scope)
			{
				case DataProtectionScope.CurrentUser:
					resultMode = "U";
					break;

				case DataProtectionScope.LocalMachine:
					resultMode = "L";
					break;
			}

			return $"!{resultMode}!{Convert.ToBase64String(entropy)}!{Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), entropy, scope))}";
		}

		/// <summary>
		/// Searches the local machine store first, then the current user store.
		/// </summary>
		private static X509Certificate2 GetCertificateFromStore(string thumbprint)
		{
			var cert = GetCertificateFromStore(StoreLocation.LocalMachine, thumbprint);

			if (cert == null)
				cert = GetCertificateFromStore(StoreLocation.CurrentUser, thumbprint);

			return cert;
		}

		/// <summary>
		/// Only certificates valid at the current time are considered. Returns the first thumbprint
		/// match, or null when there is none or any exception occurs; the store is closed in every
		/// case.
		/// </summary>
		private static X509Certificate2 GetCertificateFromStore(StoreLocation location, string thumbprint)
		{
			var store = new X509Store(location);

			try
			{
				store.Open(OpenFlags.ReadOnly);

				var currentCerts = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
				var signingCert = currentCerts.Find(X509FindType.FindByThumbprint, thumbprint, false);

				if (signingCert.Count == 0)
					return null;

				return signingCert[0];
			}
			catch { }
			finally
			{
				store.Close();
			}

			return null;
		}

		/// <summary>
		/// Uses RSA OAEP with SHA-256 and the certificate's private key. If no certificate is
		/// found, cert is null and the call throws.
		/// </summary>
		public static byte[] DecryptUsingCertificate(byte[] data, string thumbprint)
		{
			var cert = GetCertificateFromStore(thumbprint);

			using (var privateKey = cert.GetRSAPrivateKey())
			{
				return privateKey.Decrypt(data, RSAEncryptionPadding.OaepSHA256);
			}
		}

		/// <summary>
		/// Uses the public key with OAEP SHA-256, so the plaintext length is bounded by the RSA key
		/// size.
		/// </summary>
		public static byte[] EncryptUsingCertificate(byte[] data, string thumbprint)
		{
			var cert = GetCertificateFromStore(thumbprint);

			using (var publicKey = cert.GetRSAPublicKey())
			{
				return publicKey.Encrypt(data, RSAEncryptionPadding.OaepSHA256);
			}
		}

		#endregion
	}
}
