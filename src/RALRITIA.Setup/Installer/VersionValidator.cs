/*
 * Decides whether installation may go on into a destination folder that already exists, using the
 * registry records of the application's instances. A folder already used by an instance of a
 * different version stops setup. Otherwise the user is asked once to confirm reuse, and the static
 * flag keeps later calls in the same process from asking again. On refusal it calls
 * Application.Exit and still returns false, so callers must stop on that result.
 */
using RALRITIA.Setup.Installer.Domain;
using System;
using System.Windows.Forms;

namespace RALRITIA.Setup.Installer
{
    public class VersionValidator
    {
        private static bool hasConfirmedVersion = false;
        public static bool IsValid(InstallationDestination destination, out bool destinationHasFiles)
        {
            // A new folder needs no checks and reports no existing files.
            destinationHasFiles = false;
            if (!destination.Exists) 
                return true;

            bool versionMismatch = VersionMismatch(destination.Installation, out bool foundVersion);
            if (foundVersion && versionMismatch)
            {
                MessageBox.Show(
                    "There are already installations using this directory that is another version then you are trying to install." +
                    "\nUpgrade installation to match this version or choose another install path." +
                    "\nInstallation can not continue.",
                    "Installation Problem",
                    MessageBoxButtons.OK);

                Application.Exit();
                return false;
            }
            else if (!hasConfirmedVersion && MessageBox.Show(
                    "Installation directory already exists!" + 
                    "\nNo version conflicts found, continue?",
                    "Confirm",
                    MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                MessageBox.Show("Installation Canceled.");
                Application.Exit();
                return false;
            }

            hasConfirmedVersion = true;
            destinationHasFiles = true;

            return true;
        }

        private static bool VersionMismatch(InstallationInformation installation, out bool foundVersion)
        {
            bool mismatch = false;

            using (InstallationRegistry registry = installation.GetRegistry())
            {
                string installPath = installation.Path.Trim('\\');
                foundVersion = false;

                foreach (string instance in registry.GetInstances())
                {
                    // An instance whose registry read throws is skipped.
                    try
                    {
                        using (InstanceRegistry inst = registry.GetInstance(instance))
                        {
                            string instancePath = inst.InstallPath;
                            // Paths are compared with leading and trailing backslashes trimmed and
                            // case ignored, so "C:\Apps\" matches an instance recorded as
                            // "c:\apps".
                            if (string.IsNullOrEmpty(instancePath) || string.Compare(installPath, instancePath.Trim('\\'), true) != 0)
                            {
                                continue;
                            }

                            foundVersion = true;
                            // Version strings are compared exactly, and the loop stops at the
                            // first instance that differs, so the result is true if any instance
                            // sharing the path has another version.
                            mismatch = installation.Application.LatestVersion.Version != inst.Version;

                            if (mismatch)
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                return mismatch;
            }
        }
    }
}
