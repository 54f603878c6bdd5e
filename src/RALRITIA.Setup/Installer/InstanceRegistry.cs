/*
 * Registry views for one installed instance and for each of its parts, stored as nested keys with
 * each part key below its instance key. Typed properties read and write named values on the
 * underlying key; the null-conditional access makes getters return null and setters do nothing
 * when that key is absent. WebSettings holds no values of its own and reads and writes through its
 * owning part's key, so a part's own settings and its web settings share one key.
 */
using Microsoft.Win32;
using RALRITIA.Common.Domain.IIS;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Installer.Domain;
using System;
using System.Collections.Generic;

namespace RALRITIA.Setup.Installer
{
    public class InstanceRegistry : InstallationRegistryBase
    {
        public string InstallPath
        {
            get => Key?.GetValue("InstallPath") as string;
            set { Key?.SetValue("InstallPath", value); }
        }

        public int? VersionID
        {
            // Only a value that comes back as an int is returned; a value of any other type reads
            // as null.
            get => Key?.GetValue("VersionID") as int?;
            set { Key?.SetValue("VersionID", value); }
        }

        public string Version
        {
            get => Key?.GetValue("Version") as string;
            set { Key?.SetValue("Version", value); }
        }

        public InstanceRegistry(string path)
            : base(path)
        {
        }

        public IEnumerable<string> GetParts()
        {
            if (!Exists) return Array.Empty<string>();

            return Key.GetSubKeyNames();
        }

        public PartRegistry GetPartRegistry(InstallPart part)
        {
            // This overload keys the part by its RegPath, while the string overload uses the given
            // name directly.
            return new PartRegistry(GetPartPath(part.RegPath));
        }

        public PartRegistry GetPartRegistry(string part)
        {
            return new PartRegistry(GetPartPath(part));
        }

        /// <summary>
        /// VersionDate and InstallDate are written through Key directly rather than the
        /// null-conditional form, so this method needs an open key.
        /// </summary>
        public void WriteInstallInformation(InstallationInformation installation)
        {
            InstallPath = installation.Path;
            VersionID = installation.Application.LatestVersion.ID;
            Version = installation.Application.LatestVersion.Version;
            Key.SetValue("VersionDate", installation.Application.LatestVersion.Date);
            Key.SetValue("InstallDate", DateTime.Now);
        }

        public int GetNextSiteId()
        {
            // Returns the first unused Site<n> index counting from zero: with Site0 and Site1
            // present it returns 2, and with Site0 missing it returns 0 even when Site1 exists.
            int siteId = 0;

            while (Key.GetValue("Site" + siteId.ToString(), null) != null)
                siteId++;

            return siteId;
        }

        public void WriteSiteInfo(int siteId, string info)
        {
            Key.SetValue("Site" + siteId.ToString(), info);
        }

        public void MarkAsUpgraded()
        {
            // The new name is the current name with "-Upgraded" appended.
            Rename(Name + "-Upgraded");
        }

        private string GetPartPath(string part)
            => string.Format("{0}\\{1}\\", Path, part);
    }

    public class PartRegistry : InstallationRegistryBase
    {
        public string InstallPath
        {
            get => Key?.GetValue("InstallPath") as string;
            set { Key?.SetValue("InstallPath", value); }
        }

        public string ConnectionString
        {
            get => Key?.GetValue("ConnectionString") as string;
            set { Key?.SetValue("ConnectionString", value); }
        }

        public WebSettings Web { get; }

        public PartRegistry(string path)
            : base(path)
        {
            Web = new WebSettings(this);
        }

        public class WebSettings
        {
            private readonly PartRegistry part;

            public string Site
            {
                get => part.Key?.GetValue("Site") as string;
                set { part.Key?.SetValue("Site", value); }
            }

            public long SiteID
            {
                // The value is stored as a string and parsed back: "42" gives 42, while a missing
                // value, a missing key or unparsable text all give -1.
                get { return long.TryParse(Convert.ToString(part.Key?.GetValue("SiteID", "-1") ?? "-1"), out long id) ? id : -1L; }
                set { part.Key?.SetValue("SiteID", $"{value}"); }
            }

            public string AppPool
            {
                get => part.Key?.GetValue("AppPool") as string;
                set { part.Key?.SetValue("AppPool", value); }
            }

            public string PoolUser
            {
                get => part.Key?.GetValue("PoolUser") as string;
                set { part.Key?.SetValue("PoolUser", value); }
            }

            public string Host
            {
                get => part.Key?.GetValue("Host") as string;
                set { part.Key?.SetValue("Host", value); }
            }

            public string Url
            {
                get => part.Key?.GetValue("Url") as string;
                set { part.Key?.SetValue("Url", value); }
            }

            public string IISApplication
            {
                get => part.Key?.GetValue("IISApplication") as string;
                set { part.Key?.SetValue("IISApplication", value); }
            }

            public WebSettings(PartRegistry part)
            {
                this.part = part;
            }

            /// <summary>
            /// Both writers return this, so site and pool details can be written in one chained
            /// call.
            /// </summary>
            public WebSettings WriteSite(IISSite site)
            {
                Site = site.Name;
                SiteID = site.ID;
                Host = site.Host;

                return this;
            }

            public WebSettings WritePool(IISApplicationPool pool)
            {
                AppPool = pool.Name;
                PoolUser = pool.Username;

                return this;
            }
        }
    }
}
