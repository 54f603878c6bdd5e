using System.Collections.Generic;

namespace RALRITIA.Setup.Domain
{
    /// <summary>
    /// The instances of an application installed under one install path, as read from the registry
    /// </summary>
    public class UpdateInfo
    {
        public string InstallPath { get; set; }

        public string InstallDataPath { get; set; }

        public string Version { get; set; }

        public int VersionID { get; set; }

        public bool IsUpgrade { get; set; }

        public int AppID { get; set; }

        public List<int> VersionIDs { get; } = new List<int>();

        public List<string> Sites { get; } = new List<string>();

        public List<string> Instances { get; } = new List<string>();

        public List<string> Versions { get; } = new List<string>();

        public override string ToString() => InstallPath;
    }
}
