/*
 * Holds a database connection description whose connection string may be stored encoded as
 * "!mode!key!payload". Mode L or U uses Windows data protection at machine or user scope with
 * Base64 entropy as the key, and mode C uses RSA with a certificate thumbprint as the key. The
 * ConnectionString getter decodes such a value once, on first read, and returns the result
 * afterwards. The Encode overloads and EnableEncryption turn the current value into the encoded
 * form.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Rentara.Domain
{
	/// <summary>
	/// Summary description for NBConnection.
	/// </summary>
	[Serializable]
	public class NBConnection
	{
		private string			m_host				= "";
		private string			m_factory			= "System.Data.OleDb";
		private string			m_connectionString	= "";
		private bool			m_checkedEncryption	= false;

		private readonly object enc_lock			= new object();

		[XmlAttribute] public string	IISAppID			{ get; set; }
		[XmlAttribute] public string	Ident				{ get; set; }
		[XmlAttribute] public string	Encrypt				{ get; set; }

		[XmlAttribute] public string	Host				{ set { m_host				= value; } get { return m_host; } }
		[XmlAttribute] public string	Factory				{ set { m_factory			= value; } get { return m_factory; } }
		[XmlAttribute] public string	ConnectionString 
		{ 
			set { m_connectionString	= value; } 
			get 
			{ 
				// The flag is tested both outside and inside the lock, so concurrent first reads
				// decrypt only once.
				if (!String.IsNullOrEmpty(m_connectionString) && !m_checkedEncryption)
				{
					lock(enc_lock)
					{
						if (!m_checkedEncryption)
						{
							DecryptConnectionString();
						}
						// The flag is set even when nothing matched or decryption failed, so later
						// reads return the string as stored.
						m_checkedEncryption = true;
					}
				}
				return m_connectionString;
			} 
		}

		private void DecryptConnectionString()
		{
			// Group 1 is the mode, group 2 is the entropy or thumbprint (which contains no "!"),
			// and group 3 is the Base64 payload.
			Match decrypt = Regex.Match(this.m_connectionString, @"\!(L|U|C)\!([^\!]+)\!(.+)", RegexOptions.IgnoreCase);
			if (decrypt.Success)
			{
				// Any decoding or decryption failure leaves the stored string untouched.
				try 
				{
					switch(decrypt.Groups[1].Value.ToUpper())
					{
						case "L":
							m_connectionString = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(decrypt.Groups[3].Value), Convert.FromBase64String(decrypt.Groups[2].Value), DataProtectionScope.LocalMachine));
							break;
						case "U":
							m_connectionString = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(decrypt.Groups[3].Value), Convert.FromBase64String(decrypt.Groups[2].Value), DataProtectionScope.CurrentUser));
							break;
						case "C":
							m_connectionString = Encoding.UTF8.GetString(DecryptUsingCertificate(Convert.FromBase64String(decrypt.Groups[3].Value), decrypt.Groups[2].Value));
							break;
					}
				} 
				catch {}
			}
		}

		public void Encode(DataProtectionScope scope)
		{
			// Decodes first, so an already encoded value is re-encoded from its plain text and not
			// wrapped twice.
			DecryptConnectionString();

			// Thirty-two random nonzero bytes serve as entropy and are kept in the encoded string,
			// because Unprotect needs the same bytes.
			byte[] entropy = new byte[32];
			RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
			rng.GetNonZeroBytes(entropy);

			// Any scope other than the two listed keeps the default U.
			string mode = "U";
			switch(scope)
			{
				case DataProtectionScope.CurrentUser:
					mode = "U";
					break;
				case DataProtectionScope.LocalMachine:
					mode = "L";
					break;
			}

			// Marking it as checked makes the getter return the encoded string as it is, without
			// decoding it.
			m_checkedEncryption = true;
			m_connectionString = String.Format("!{0}!{1}!{2}", mode, 
				Convert.ToBase64String(entropy), 
				Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(m_connectionString), entropy, scope))
				);
		}

		public void Encode(string thumbprint)
		{
			DecryptConnectionString();

			m_checkedEncryption = true;
			m_connectionString = String.Format("!{0}!{1}!{2}", "C",
				thumbprint, 
				Convert.ToBase64String(EncryptUsingCertificate(Encoding.UTF8.GetBytes(m_connectionString), thumbprint))
				);
		}

		public void EnableEncryption()
		{
			// The mode comes from a machine registry value and is L when that value is absent;
			// mode C also reads the thumbprint from the same key.
			Regex	detect	= new Regex(@"\!(L|U|C)\!([^\!]+)\!(.+)", RegexOptions.IgnoreCase);
			string mode		= ((Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Artisan\Installer", "EncryptionMode", "L") as string) ?? "L").ToUpper();
			string certThumbprint = "";
			if (mode == "C")
			{
				certThumbprint = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Artisan\Installer", "EncryptionCertificate", "") as string;
			}

			// This read goes through the getter, so a value that decodes on first read is plain
			// afterwards and is encoded again. Only a value still encoded, such as one produced by
			// Encode, is compared by mode and left alone when the mode matches.
			Match	check = detect.Match(this.ConnectionString);
			if (check.Success) 
			{
				if (check.Groups[1].Value.ToUpper() != mode)
					DoEncode();
			} 
			else
			{
				DoEncode();
			}

			void DoEncode()
			{
				switch (mode)
				{
					case "C":
						Encode(certThumbprint);
						break;

					case "U":
						Encode(DataProtectionScope.CurrentUser);
						break;

					default:
						Encode(DataProtectionScope.LocalMachine);
						break;
				}
			}
		}

		/// <summary>
		/// Searches the local machine store first, then the current user store, and returns null
		/// when neither holds the thumbprint or the lookup throws.
		/// </summary>
		private static X509Certificate2 GetCertificateFromStore(string thumbprint)
		{
			X509Certificate2 cert = FindInStore(StoreLocation.LocalMachine);
			if (cert == null)
				cert = FindInStore(StoreLocation.CurrentUser);

			return cert;

			X509Certificate2 FindInStore(StoreLocation location)
			{
				// Get the certificate store for the given location.
				X509Store store = new X509Store(location);
				
				try
				{
					store.Open(OpenFlags.ReadOnly);
					// validOnly false also returns certificates that fail chain validation.
					X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
					if (certificates.Count == 0)
						return null;
					return certificates[0];
			
				} 
				catch
				{
				} 
				finally 
				{
					// Runs on every path, including the early returns.
					store.Close();
				}

				return null;
			}
		}

		public static byte[] DecryptUsingCertificate(byte[] data, string thumbprint)
		{
			var cert = GetCertificateFromStore(thumbprint);
			// Without a matching certificate this throws; inside DecryptConnectionString the
			// exception is caught and the string stays encoded.
			using (RSA privateKey = cert.GetRSAPrivateKey())
				return privateKey.Decrypt(data, RSAEncryptionPadding.OaepSHA256);
		}

		public static byte[] EncryptUsingCertificate(byte[] data, string thumbprint)
		{
			var cert = GetCertificateFromStore(thumbprint);
			// The whole string is encrypted as one RSA block, so its UTF-8 bytes must fit the
			// OAEP-SHA256 limit, e.g. 190 bytes for a 2048-bit key.
			using (RSA publicKey = cert.GetRSAPublicKey())
				return publicKey.Encrypt(data, RSAEncryptionPadding.OaepSHA256);
		}

	}
}
