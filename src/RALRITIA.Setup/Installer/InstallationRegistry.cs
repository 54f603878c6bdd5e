/*
 * Registry view of one application, rooted at Software\<group>\<application>\, whose subkeys are
 * its installed instances; it lists them and opens each one as an InstanceRegistry at a path under
 * the same root.
 */
using Microsoft.Win32;
using RALRITIA.Common.Domain.IIS;
using RALRITIA.Setup.Installer.Domain;
using System;
using System.Collections.Generic;

namespace RALRITIA.Setup.Installer
{
    public class InstallationRegistry : InstallationRegistryBase
    {
        private readonly InstallationInformation installation;

        public InstallationRegistry(InstallationInformation installation)
            : base(string.Format("Software\\{0}\\{1}\\", installation.ApplicationGroup.Name, installation.Application.Name))
        {
            this.installation = installation;

            Ensure();
        }

        public IEnumerable<string> GetInstances()
        {
            // A missing application key yields an empty list rather than a read of its subkeys.
            if (!Exists) return Array.Empty<string>();

            return Key.GetSubKeyNames();
        }

        /// <summary>
        /// A null argument falls back to the installation's own instance name.
        /// </summary>
        public InstanceRegistry GetInstance(string instance = null)
            => new InstanceRegistry(GetInstancePath(instance ?? installation.Instance));

        private string GetInstancePath(string instance)
            => string.Format("Software\\{0}\\{1}\\{2}\\", installation.ApplicationGroup.Name, installation.Application.Name, instance);
    }
}
