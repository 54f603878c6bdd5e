/*
 * Extension methods that turn an installation's settings into a per-part destination folder and
 * fill the installation's property list for one part, either from the registry or from the UI
 * renderer. Both loaders clear the list first and store each value by its property's index in
 * part.Properties, so the list follows the part's declared order. When a part has no properties,
 * both loaders return with the list left empty. GetRegistry supplies the application-level
 * registry object, whose path is the base for property keys stored under subkeys.
 */
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Installer.Domain;
using System.Linq;

namespace RALRITIA.Setup.Installer
{
    public static class InstallationInformationExtensions
    {
        public static InstallationRegistry GetRegistry(this InstallationInformation installation)
            => new InstallationRegistry(installation);

        public static InstallationDestination GetDestination(this InstallationInformation installation, InstallPart part)
        {
            // Example: Path "C:\Apps\", DefaultInstallPath "$instance$\Web" and Instance "Prod"
            // format to "C:\Apps\\$instance$\Web\", become "C:\Apps\\Prod\Web\" after the instance
            // replace, and the doubled-separator replace then yields "C:\Apps\Prod\Web\".
            var installPath = string
                .Format("{0}\\{1}\\", installation.Path, part.DefaultInstallPath)
                .Replace("$instance$", installation.Instance)
                .Replace("\\\\", "\\");

            // The doubled-separator replace also collapses a UNC prefix such as "\\server" to
            // "\server", so any result that starts with a single backslash gets its second
            // backslash back.
            if (installPath.StartsWith("\\") && !installPath.StartsWith("\\\\"))
            {
                installPath = "\\" + installPath;
            }

            return new InstallationDestination(installPath, installation);
        }

        public static InstallationInformation LoadPropertiesFromRegistry(this InstallationInformation installation, InstallPart part, PartRegistry partRegistry)
        {
            installation.Properties.Clear();

            if (part.Properties == null)
            {
                return installation;
            }

            using (InstallationRegistry registry = installation.GetRegistry())
            {
                for (int i = 0; i < part.Properties.Count; i++)
                {
                    InstallProperty prop = part.Properties[i];

                    // A name without a backslash is a value on the part's own key. Otherwise the
                    // text up to the last backslash names a subkey under the application key,
                    // which is created if missing: "Db\Timeout" reads the value "Timeout" from
                    // subkey "Db".
                    if (!prop.RegistryName.Contains('\\'))
                        installation.Properties.Set(i, prop, partRegistry.Key.GetValue(prop.RegistryName));
                    else
                    {
                        string subKey = prop.RegistryName.Substring(0, prop.RegistryName.LastIndexOf('\\') + 1);
                        string name = prop.RegistryName.Substring(subKey.Length);

                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registry.Path + subKey.Trim('\\'), true);
                        if (key == null)
                            key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(registry.Path + subKey.Trim('\\'));
                        installation.Properties.Set(i, prop, key.GetValue(name));
                        key.Close();
                    }
                }

                return installation;
            }
        }

        public static InstallationInformation LoadPropertiesFromUI(this InstallationInformation installation, InstallPart part, PropertyRenderer installProperties)
        {
            installation.Properties.Clear();

            if (part.Properties == null)
            {
                return installation;
            }

            using (InstallationRegistry registry = installation.GetRegistry())
            {
                for (int i = 0; i < part.Properties.Count; i++)
                {
                    InstallProperty prop = part.Properties[i];

                    installation.Properties.Set(i, prop, installProperties.GetValue(i));
                }

                return installation;
            }
        }
    }
}
