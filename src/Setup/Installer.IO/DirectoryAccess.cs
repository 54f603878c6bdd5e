using System.IO;
using System.Security.AccessControl;

namespace RALRITIA.Setup.Installer.IO
{
    public static class DirectoryAccess
    {
        /// <summary>
        /// Grants the identity Modify on the directory, inherited by its files and folders.
        /// </summary>
        public static void GrantModify(string directory, string identity)
        {
            DirectoryInfo info = Directory.CreateDirectory(directory);
            DirectorySecurity security = info.GetAccessControl();

            security.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));

            info.SetAccessControl(security);
        }
    }
}
