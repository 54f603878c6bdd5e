using RALRITIA.Setup.Helpers;
using Rentara.Domain;
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RALRITIA.Setup.Installer.Web
{
    /// <summary>
    /// The connection string of an installed part: kept encrypted in its registry key and written to the web application's NBConnections.xml.
    /// </summary>
    public static class NBConnectionStringHelper
    {
        /// <summary>
        /// Updates the entry matched by IIS app id, else the one matched by host, else adds a new
        /// one. A missing or unreadable file starts an empty collection.
        /// </summary>
        public static void Add(string filename, string hostPattern, string connectionstring, bool supportEncryption, string iisAppId)
        {
            if (!NBSerializeableObject<NBConnectionCollection>.LoadFromFile(filename, out var connections))
                connections = new NBConnectionCollection();

            var conn = (NBConnection)null;

            // Collapses "//" and escapes dots, so the host is kept as a regular expression; for
            // example, a.b//c becomes a\.b/c.
            var fixedHostPattern = hostPattern.Replace("//", "/").Replace(".", @"\.");

            // Lookup to fix patterns that were processed, try to lookup by iis app id
            // if we havent already found it and the id contains somethign
            if (!string.IsNullOrEmpty(iisAppId))
            {
                // Normalised the same way as stored ids, so a trailing or doubled slash still
                // matches. The comparison ignores case, and a null stored id is treated as empty.
                iisAppId = iisAppId.Replace("//", "/").TrimEnd('/');
                conn = connections.Connections.FirstOrDefault(c => String.Compare(c.IISAppID ?? "", iisAppId, true) == 0);
            }

            if (conn == null)
            {
                //Perform search by host
                foreach (var c in connections.Connections)
                {
                    // Compared with the escaped pattern, since stored hosts were saved escaped;
                    // the first match is used.
                    if (string.Compare(c.Host, fixedHostPattern, true) == 0)
                    {
                        conn = c;
                        break;
                    }
                }
            }

            if (conn == null)
            {
                conn = new NBConnection { Host = fixedHostPattern };

                if (!string.IsNullOrEmpty(iisAppId))
                {
                    conn.IISAppID = iisAppId;
                }

                connections.Connections.Add(conn);
            }

            conn.ConnectionString = connectionstring;

            // Applies to every entry in the file, not only the one just set.
            if (supportEncryption)
            {
                // enable encryption on all previously encrypted
                foreach (var c in connections.Connections)
                {
                    c.EnableEncryption();
                }
            }

            var path = Path.GetDirectoryName(filename);
            // The folder is created first so SaveToFile works on a new install.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            connections.SaveToFile(filename);
        }

        // Values written with a random salt and IV start with this; the others were written with the zero salt and an IV derived with the key
        private const string SaltedPrefix = "2!";

        /// <summary>
        /// Output is "2!" plus Base64 of salt (16 bytes), IV (16 bytes) and the AES ciphertext of
        /// the UTF-16 text. The key comes from PBKDF2 with 10000 rounds. For example, a
        /// 10-character text is 20 bytes, padded to 32, giving 64 bytes, 88 Base64 characters and
        /// 90 in all.
        /// </summary>
        public static string Encrypt(string clearText, string Password)
        {
            var clearBytes = Encoding.Unicode.GetBytes(clearText);
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            var pdb = new Rfc2898DeriveBytes(Password, salt, 10000);
            var ms = new MemoryStream();
            var alg = new AesCryptoServiceProvider
            {
                Key = pdb.GetBytes(32)
            };
            // Salt and IV are fresh on each call, so the same text never encrypts to the same
            // value; compare decrypted values instead.
            alg.GenerateIV();
            ms.Write(salt, 0, salt.Length);
            ms.Write(alg.IV, 0, alg.IV.Length);
            var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);

            cs.Write(clearBytes, 0, clearBytes.Length);
            // Close writes the final padded block, and ToArray still works on the closed stream.
            cs.Close();
            return SaltedPrefix + Convert.ToBase64String(ms.ToArray());
        }

        public static string Decrypt(string cipherText, string Password)
        {
            // Without the prefix, the value is read in the older format. Null input throws in
            // FromBase64String.
            var salted = cipherText?.StartsWith(SaltedPrefix) == true;
            var cipherBytes = Convert.FromBase64String(salted ? cipherText.Substring(SaltedPrefix.Length) : cipherText);
            // The ciphertext starts after the 16-byte salt and the 16-byte IV.
            var offset = salted ? 32 : 0;   // salt and IV
            var pdb = salted
                ? new Rfc2898DeriveBytes(Password, cipherBytes.Take(16).ToArray(), 10000)
                : (DeriveBytes)new PasswordDeriveBytes(Password, new[] { (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00 });
            var ms = new MemoryStream();
            // In the older format, Key and IV come from one PasswordDeriveBytes stream with Key
            // drawn first, so swapping the order changes both.
            var alg = new AesCryptoServiceProvider
            {
                Key = pdb.GetBytes(32),
                IV = salted ? cipherBytes.Skip(16).Take(16).ToArray() : pdb.GetBytes(16)
            };
            var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);

            cs.Write(cipherBytes, offset, cipherBytes.Length - offset);
            // A wrong password makes Close throw on the padding check or gives meaningless text.
            cs.Close();
            return Encoding.Unicode.GetString(ms.ToArray());
        }

        /// <summary>
        /// Reads a stored connection string back as an OLE DB connection string of the current provider.
        /// </summary>
        public static string DecryptAndRebuild(string storedValue, string instance)
        {
            string connectionString = Decrypt(storedValue, instance);

            // A value naming no Data Source is returned as decrypted, not rebuilt.
            if (!Split(connectionString, out string host, out string catalog, out string user, out string password, out bool integratedSecurity))
                return connectionString;

            return DbHelper.BuildOleDbConnectionString(host, catalog, user, password, integratedSecurity, "");
        }

        /// <summary>
        /// Splits an OLE DB connection string for SQL Server; false when it names no server.
        /// </summary>
        public static bool Split(string connectionString, out string host, out string catalog, out string user, out string password, out bool integratedSecurity)
        {
            host = catalog = user = password = "";
            integratedSecurity = false;

            // Keys are matched ignoring case, and a malformed string throws ArgumentException
            // here.
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };

            host = Find(builder, "Data Source");
            catalog = Find(builder, "Initial Catalog");
            user = Find(builder, "User ID");
            password = Find(builder, "Password");

            string integrated = Find(builder, "Integrated Security");
            // Only SSPI or true, in any case, count; yes or any other value gives false.
            integratedSecurity = string.Compare(integrated, "SSPI", true) == 0 || string.Compare(integrated, "true", true) == 0;

            return host.Length > 0;
        }

        /// <summary>
        /// A missing keyword gives "" instead of null, so callers can test Length.
        /// </summary>
        private static string Find(DbConnectionStringBuilder builder, string keyword)
            => builder.TryGetValue(keyword, out object value) ? Convert.ToString(value) : "";
    }
}
