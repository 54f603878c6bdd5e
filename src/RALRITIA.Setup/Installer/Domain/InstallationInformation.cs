/*
 * Describes one installation: the group, application, instance name, install path and data path
 * are fixed at construction. The connection string and IIS details stay settable afterwards. Each
 * instance owns its own property value collection, which starts empty.
 */
using RALRITIA.InstallerApi.Domain;

namespace RALRITIA.Setup.Installer.Domain
{
    public class InstallationInformation
    {
        public InstallerAppGroup ApplicationGroup { get; }

        public InstallerApplication Application { get; }

        public string Instance { get; }

        public string Path { get; }

        public string DataPath { get; }

        /// <summary>The folder a part's data directories are under: the data path, or the install path when there is none</summary>
        public string DataRoot => string.IsNullOrWhiteSpace(DataPath) ? Path : DataPath;

        /// <summary>
        /// Null until assigned; unlike the constructor values, it can be replaced later.
        /// </summary>
        public string ConnectionString { get; set; }

        public InstallationIISInformation IISInformation { get; set; }

        /// <summary>
        /// Created with each instance and get-only, so two installations do not share property
        /// values.
        /// </summary>
        public InstallationPropertyInformationCollection Properties { get; } = new InstallationPropertyInformationCollection();

        public InstallationInformation(InstallerAppGroup group, InstallerApplication application, string instance, string installPath, string dataPath)
        {
            ApplicationGroup = group;
            Application = application;
            Instance = instance;
            Path = installPath;
            DataPath = dataPath;
        }
    }
}
