/*
 * Immutable holder that pairs an IIS site, a virtual path and an application pool. All three are
 * set once in the constructor.
 */
using RALRITIA.Common.Domain.IIS;

namespace RALRITIA.Setup.Installer.Domain
{
    public class InstallationIISInformation
    {
        public IISSite Site { get; }

        public string VirtualPath { get; }

        public IISApplicationPool Pool { get; }

        public InstallationIISInformation(IISSite site, string virtualPath, IISApplicationPool pool)
        {
            Site = site;
            VirtualPath = virtualPath;
            Pool = pool;
        }
    }
}
