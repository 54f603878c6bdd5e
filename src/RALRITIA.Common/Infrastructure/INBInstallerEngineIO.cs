using System.Security.AccessControl;

namespace RALRITIA.Common.Infrastructure
{
    /// <summary>
    /// The file system work of the installer engine that its caller hands in.
    /// </summary>
    public interface INBInstallerEngineIO
    {
        /// <summary>
        /// Allows or denies rights on a path for an account, as type says.
        /// </summary>
        void AddDirectorySecurity(string path, string account, FileSystemRights rights, AccessControlType type);
    }
}
