/*
 * Moves the program and data directories that a part's upgrade lists from the source installation
 * to the destination. Every file under each source directory is copied to the same relative path
 * at the destination, overwriting existing files, and the source tree is then deleted. Missing
 * sources are skipped, and empty subfolders are not recreated.
 */
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Installer.Domain;
using System.IO;

namespace RALRITIA.Setup.Installer.IO
{
    /// <summary>
    /// Moves the directories a part lists for moving from the installation being upgraded to its new location.
    /// </summary>
    public class DirectoryMover
    {
        private readonly SetupForm form;
        private readonly InstallationInformation source;
        private readonly InstallationInformation destination;

        public DirectoryMover(SetupForm form, InstallationInformation source, InstallationInformation destination)
        {
            this.form = form;
            this.source = source;
            this.destination = destination;
        }

        public void Move(InstallPart part)
            => Move(part, part.Upgrade?.DirectoriesToMove, source.Path, destination.Path);

        public void MoveData(InstallPart part)
            => Move(part, part.Upgrade?.DataDirectoriesToMove, source.DataRoot, destination.DataRoot);

        private void Move(InstallPart part, InstallUpgradeDirectory[] directories, string sourceRoot, string destinationRoot)
        {
            if (directories == null)
                return;

            foreach (InstallUpgradeDirectory directory in directories)
            {
                // Each side is processed with its own installation, so values in the names resolve
                // for that installation.
                string from = form.ProcessValue(string.Format("{0}\\{1}", sourceRoot, directory.Source), source, part.DataPaths).TrimEnd('\\');
                string to = form.ProcessValue(string.Format("{0}\\{1}", destinationRoot, directory.Destination), destination, part.DataPaths).TrimEnd('\\');

                if (!Directory.Exists(from))
                    continue;

                // Copy, then delete: the new location may be on another volume or exist already.
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    // Keeps the file's path relative to the source, which relies on from having no
                    // trailing backslash: from C:\Old\Logs, file C:\Old\Logs\a\b.txt and to
                    // D:\New\Logs give D:\New\Logs\a\b.txt.
                    string target = to + file.Substring(from.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }

                form.DeleteDirectory(from, true);
            }
        }
    }
}
