using System;
using System.Reflection;

namespace RALRITIA.Setup.Domain
{
    /// <summary>
    /// The installer's own package.json, published beside the latest Setup.exe
    /// </summary>
    public class PackageInfo
    {
        public string Version { get; set; }

        /// <summary>
        /// Gets a value indicating if the published version is newer than the running Setup.exe
        /// </summary>
        public bool IsNewer()
        {
            return new Version(Version) > Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
