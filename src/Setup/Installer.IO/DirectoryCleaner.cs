/*
 * Deletes the program and data directories that a part's upgrade names for removal. Each name is
 * resolved under the installation path or data root through the form's value processing, and
 * directories that do not exist are skipped. A part with no upgrade or no list removes nothing.
 */
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Installer.Domain;
using System.IO;

namespace RALRITIA.Setup.Installer.IO
{
    /// <summary>
    /// Removes the directories a part lists for removal before it is upgraded in place.
    /// </summary>
    public class DirectoryCleaner
    {
        private readonly InstallationInformation installation;
        private readonly SetupForm form;

        public DirectoryCleaner(InstallationInformation installation, SetupForm form)
        {
            this.installation = installation;
            this.form = form;
        }

        public void Clean(InstallPart part)
            => Remove(part, part.Upgrade?.DirectoriesToRemove, installation.Path);

        public void CleanData(InstallPart part)
            => Remove(part, part.Upgrade?.DataDirectoriesToRemove, installation.DataRoot);

        private void Remove(InstallPart part, string[] directories, string root)
        {
            if (directories == null)
                return;

            foreach (string directory in directories)
            {
                // Root and name are joined with a backslash before processing, and trailing
                // backslashes are trimmed: if processing leaves it unchanged, root C:\App with
                // name "Logs\" gives C:\App\Logs.
                string path = form.ProcessValue(string.Format("{0}\\{1}", root, directory), installation, part.DataPaths).TrimEnd('\\');

                if (Directory.Exists(path))
                    form.DeleteDirectory(path, true);
            }
        }
    }
}
