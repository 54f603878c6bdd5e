using System.Collections.Generic;
using RALRITIA.InstallerApi.Domain;

namespace RALRITIA.Setup.Domain
{
    /// <summary>
    /// An offline installer package: the content of the gzip JSON file offline.dat next to Setup.exe
    /// </summary>
    public class NBOfflinePackage
    {
        public InstallerAppGroup InstallGroup { get; set; }

        public InstallerApplication InstallApp { get; set; }

        /// <summary>
        /// Gets or sets the name of the package beside offline.dat (the .zip, or the encrypted .pkg of the same name)
        /// </summary>
        public string InstallFile { get; set; }

        public bool IsBeta { get; set; }

        public InstallManifest IManifest { get; set; }

        public InstallManifest UManifest { get; set; }

        /// <summary>
        /// Gets or sets the remove manifests by application id
        /// </summary>
        public IDictionary<int, RemoveManifest> RManifest { get; set; } = new Dictionary<int, RemoveManifest>();

        public IEnumerable<NBUpdateScript> UScripts { get; set; } = new List<NBUpdateScript>();
    }
}
