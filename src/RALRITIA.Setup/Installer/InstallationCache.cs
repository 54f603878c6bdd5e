/*
 * Builds Windows-style cache folder paths under the machine-wide application data folder, holding
 * installer and database files for an application's latest version, keyed by application ID and
 * version.
 */
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Installer.Domain;
using System;

namespace RALRITIA.Setup.Installer
{
    public static class InstallationCache
    {
        public static string Path { get; }

        static InstallationCache()
        {
            // Computed once, on first use of the class, so every path shares this root.
            Path = string.Format("{0}\\Northwind Software\\Installer\\Cache", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        }

        /// <summary>
        /// For example, ID 7, version 2.1 and InstallFiles "Core" give
        /// Path\Install7.2.1\Files\Core\, ending in a backslash.
        /// </summary>
        public static string GetInstallationFiles(InstallationInformation installation, InstallPart part) =>
            $"{Path}\\Install{installation.Application.ID}.{installation.Application.LatestVersion.Version}\\Files\\{part.InstallFiles}\\";

        public static string GetDatabaseFiles(InstallationInformation installation, InstallPart part) =>
            $"{Path}\\Install{installation.Application.ID}.{installation.Application.LatestVersion.Version}\\Database\\";
    }
}
