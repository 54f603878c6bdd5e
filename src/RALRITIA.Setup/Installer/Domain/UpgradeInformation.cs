/*
 * Describes one upgrade, from an installed source application found through an UpdateInfo to a
 * destination application at a chosen path. It also carries the remove and install manifests and
 * the instances to exclude. For either side it builds InstallationInformation objects: the source
 * uses the recorded install path, the destination uses the chosen path, and both keep the recorded
 * data path. Path comparisons ignore case and trailing backslashes.
 */
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Domain;
using System;
using System.Collections.Generic;

namespace RALRITIA.Setup.Installer.Domain
{
    /// <summary>
    /// An upgrade of the instances of an older application (the source) to the selected application (the destination).
    /// </summary>
    public class UpgradeInformation
    {
        private readonly InstallerAppGroup group;
        private readonly InstallerApplication sourceApplication;
        private readonly InstallerApplication destinationApplication;
        private readonly string destinationPath;

        public UpdateInfo Information { get; }

        public RemoveManifest RemoveManifest { get; }

        public InstallManifest InstallManifest { get; }

        public ICollection<string> ExcludedInstances { get; }

        /// <summary>
        /// For example, C:\App\ and c:\app compare equal, so this is false for them.
        /// </summary>
        public bool IsDestinationDifferent => !SamePath(Information.InstallPath, destinationPath);

        /// <summary>
        /// Both sides use the recorded data path, so when one is set the roots match and this is
        /// false; only when there is no data path does it follow the two install paths.
        /// </summary>
        public bool IsDataDestinationDifferent => !SamePath(DataRoot(Information.InstallPath, Information.InstallDataPath), DataRoot(destinationPath, Information.InstallDataPath));

        public UpgradeInformation(UpdateInfo information, InstallerAppGroup group, InstallerApplication sourceApplication, InstallerApplication destinationApplication,
            RemoveManifest removeManifest, InstallManifest installManifest, string destinationPath, ICollection<string> excludedInstances)
        {
            Information = information;
            this.group = group;
            this.sourceApplication = sourceApplication;
            this.destinationApplication = destinationApplication;
            RemoveManifest = removeManifest;
            InstallManifest = installManifest;
            this.destinationPath = destinationPath;
            ExcludedInstances = excludedInstances;
        }

        /// <summary>
        /// Built from a source installation with a null instance.
        /// </summary>
        public InstallationRegistry GetSourceRegistry()
            => new InstallationRegistry(GetSourceInstallation(null));

        public InstallationInformation GetSourceInstallation(string instance)
            => new InstallationInformation(group, sourceApplication, instance, Information.InstallPath, Information.InstallDataPath);

        public InstallationInformation GetDestinationInstallation(string instance)
            => new InstallationInformation(group, destinationApplication, instance, destinationPath, Information.InstallDataPath);

        /// <summary>
        /// Same fallback as InstallationInformation.DataRoot, applied here to paths that have not
        /// been wrapped yet.
        /// </summary>
        private static string DataRoot(string installPath, string dataPath)
            => string.IsNullOrWhiteSpace(dataPath) ? installPath : dataPath;

        /// <summary>
        /// Null becomes an empty string, so null and empty paths compare equal.
        /// </summary>
        private static bool SamePath(string first, string second)
            => string.Compare((first ?? "").TrimEnd('\\'), (second ?? "").TrimEnd('\\'), StringComparison.OrdinalIgnoreCase) == 0;
    }
}
