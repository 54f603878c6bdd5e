using System.IO;
using System.Linq;

namespace RALRITIA.Setup.Installer.Domain
{
    public class InstallationDestination
    {
        private readonly string path;

        public InstallationInformation Installation { get; }

        /// <summary>
        /// The destination holds files already (an instance sharing the folder was installed there).
        /// </summary>
        public bool Exists => Directory.Exists(path) && Directory.EnumerateFileSystemEntries(path).Any();

        public InstallationDestination(string path, InstallationInformation installation)
        {
            this.path = path;
            Installation = installation;
        }

        public void Ensure()
        {
            Directory.CreateDirectory(path);
        }

        public override string ToString() => path;

        // Serves both the explicit casts (string)destination and the implicit use as a string argument.
        public static implicit operator string(InstallationDestination destination) => destination?.path;
    }
}
