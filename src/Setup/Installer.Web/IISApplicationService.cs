/*
 * Installs one web part into IIS. It picks or creates the application pool, then registers the
 * site and pool in the part's registry and adds the IIS application. It then maps virtual
 * directories, grants write access on folders, adds a connection entry and patches the config
 * file. Install is the only public method besides the constructor, and it runs the private helpers
 * in a fixed order inside the using block that holds the part registry. Paths and values are
 * expanded through the form's ProcessValue before use.
 */
using RALRITIA.Common.Domain.IIS;
using RALRITIA.InstallerApi.Domain;
using RALRITIA.Setup.Installer.Domain;
using RALRITIA.Setup.Installer.IO;
using System;
using System.IO;
using System.Text;
using System.Xml;


namespace RALRITIA.Setup.Installer.Web
{
    /// <summary>
    /// Uses the form both for status text and for placeholder expansion such as $installpath$.
    /// </summary>
    public class IISApplicationService
    {
        private readonly IISManager iisManager;
        private readonly SetupForm form;

        public IISApplicationService(IISManager iisManager, SetupForm form)
        {
            this.iisManager = iisManager;
            this.form = form;
        }


        /// <summary>
        /// Runs all IIS steps for one part; IIS errors from the manager calls are not caught here
        /// and end the install.
        /// </summary>
        public void Install(InstallationInformation installation, InstallationDestination destination, InstanceRegistry instanceRegistry, InstallPart part)
        {
            form.SetInstallStatus("Setting up IIS...");

            IISApplicationPool pool = installation.IISInformation.Pool;
            IISSite site = installation.IISInformation.Site;
            string virtualPath = installation.IISInformation.VirtualPath;

            // With no username configured, a new pool is created from the part's bitness and
            // runtime settings, and the returned pool replaces the configured one, so the registry
            // and the write-access grants use the created pool's identity.
            if (pool.Username == null)
            {
                pool = iisManager.CreatePool(pool.Name, part.PoolForce32Bit, part.PoolRuntimeVersion);
            }

            using (var partRegistry = instanceRegistry.GetPartRegistry(part))
            {
                partRegistry.Web.WriteSite(site).WritePool(pool);

                iisManager.AddApplication(site, virtualPath, destination, pool.Name, false, part.SupportIISPreload);

                partRegistry.Web.Url = site.GetUrl(virtualPath);
                partRegistry.Web.IISApplication = virtualPath;
                // Stored as "<SiteName>/virtualPath", for example "<Default Web Site>/app", under
                // the next free site id.
                instanceRegistry.WriteSiteInfo(instanceRegistry.GetNextSiteId(), string.Format("<{0}>/{1}", site.Name, virtualPath));

                MapVirtualDirectories(site, installation, part, virtualPath);

                FixWriteAccess(pool, installation, part);

                if (part.HasDb)
                {
                    // The default file sits in App_Data under the destination; a part-specific
                    // path overrides it and is taken relative to the installation path instead.
                    string path = string.Format(@"{0}\App_Data\NBConnections.xml", destination);
                    if (!string.IsNullOrEmpty(part.NBConnectionPath))
                        path = string.Format(@"{0}\{1}", installation.Path, part.NBConnectionPath);
                    path = form.ProcessValue(path, installation, part.DataPaths);
                    // The key is host, virtual path and a trailing slash, such as
                    // "localhost/app/"; when ident support is on, site ID 1 and path "app" give
                    // "/LM/W3SVC/1/ROOT/app", otherwise an empty string is passed.
                    NBConnectionStringHelper.Add(path, string.Format(@"{0}/{1}/", site.Host, virtualPath),
                                                 installation.ConnectionString, part.SupportEncryptedConnectionString,
                                                 part.SupportConnectionStringIdent ? string.Format(@"/LM/W3SVC/{0}/ROOT/{1}", site.ID, virtualPath) : "");
                }

                UpdateWebConfig(installation, destination, part);
            }
        }

        private void UpdateWebConfig(InstallationInformation installation, InstallationDestination destination, InstallPart part)
        {
            // Returns before any disk access when there is nothing to change.
            if (part.WebConfigChanges == null || part.WebConfigChanges.Count <= 0)
                return;
            var doc = new XmlDocument();
            string fileName = string.Format(@"{0}\Web.Config", destination);
            if (!string.IsNullOrEmpty(part.WebConfigCustomLocation))
                fileName = string.Format(@"{0}\{1}", installation.Path, part.WebConfigCustomLocation);

            // A missing config file is skipped silently.
            if (!File.Exists(fileName))
            {
                return;
            }

            doc.Load(fileName);
            bool changes = false;
            foreach (InstallWebConfigUpdate change in part.WebConfigChanges)
            {
                // Each change path is an XPath query; every matching node is updated, and no match
                // leaves the document as it is.
                XmlNodeList nodes = doc.SelectNodes(change.Path);
                foreach (XmlNode node in nodes)
                {
                    string value = form.ProcessValue(change.Value, installation, part.DataPaths);
                    if (!string.IsNullOrEmpty(change.Attribute))
                    {
                        // A missing attribute reads as null here, so it always counts as different
                        // and gets written.
                        if (node.Attributes[change.Attribute]?.Value != value)
                        {
                            ((XmlElement)node).SetAttribute(change.Attribute, value);   // added when the node has none yet
                            changes = true;
                        }
                    }
                    else
                    {
                        if (node.InnerText != value)
                        {
                            node.InnerText = value;
                            changes = true;
                        }
                    }
                }
            }
            // Saved only when some value actually differed, so an unchanged file keeps its
            // timestamp.
            if (changes)
                doc.Save(fileName);
        }

        private void FixWriteAccess(IISApplicationPool pool, InstallationInformation installation, InstallPart part)
        {
            if (part.WriteAccessPaths == null)
                return;

            // Access for the built-in IIS accounts is needed when the part itself or any of its
            // virtual directories runs as CGI.
            var cgi = part.IsCgi;
            StringBuilder errorText = new StringBuilder();
            if (!cgi && part.VirtualDirectories != null)
            {
                foreach (InstallVDir vDir in part.VirtualDirectories)
                    if (vDir.IsCgi)
                    {
                        cgi = true;
                        break;
                    }
            }

            foreach (String currentPath in part.WriteAccessPaths)
            {
                string dir = form.ProcessValue(string.Format(@"$installpath$\{0}", currentPath), installation, part.DataPaths);
                // The pool identity gets modify rights; a failure here is not caught and stops the
                // method.
                DirectoryAccess.GrantModify(dir, pool.Username);
                if (cgi)
                {
                    // Failures for the two built-in accounts are collected instead, so the
                    // remaining paths are still handled, and they are shown together in one
                    // message box.
                    try
                    {
                        DirectoryAccess.GrantModify(dir, @"BUILTIN\IIS_IUSRS");
                    }
                    catch (Exception ex)
                    {
                        errorText.AppendLine(ex.Message);
                    }
                    try
                    {
                        DirectoryAccess.GrantModify(dir, @"NT AUTHORITY\IUSR");
                    }
                    catch (Exception ex)
                    {
                        errorText.AppendLine(ex.Message);
                    }
                }
            }
            if (errorText.Length > 0)
                System.Windows.Forms.MessageBox.Show(errorText.ToString(), "Error granting write access");
        }

        private void MapVirtualDirectories(IISSite site, InstallationInformation installation, InstallPart part,
                                           string iisAppPath)
        {
            foreach (InstallVDir vDir in part.VirtualDirectories)
            {
                string dir = form.ProcessValue(string.Format(@"$installpath$\{0}", vDir.PhysicalPath), installation, part.DataPaths);
                // A single leading backslash is doubled to form a UNC prefix, so "\server\share"
                // becomes "\\server\share"; paths that already start with "\\" are left unchanged.
                if (dir.StartsWith(@"\") && !dir.StartsWith(@"\\"))
                {
                    dir = @"\" + dir;
                }
                // The folder is created first so that IIS maps an existing directory.
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                if (vDir.IsApplication)
                {
                    // The pool is looked up by name and created only when no existing pool has
                    // that name.
                    IISApplicationPool[] pools = iisManager.GetApplicationPools();
                    bool found = false;
                    foreach (IISApplicationPool p in pools)
                        if (p.Name == vDir.ApplicationPool)
                        {
                            found = true;
                            break;
                        }
               
                    if (!found)
                    {
                        iisManager.CreatePool(vDir.ApplicationPool, vDir.PoolForce32Bit, vDir.PoolRuntimeVersion);
                        pools = iisManager.GetApplicationPools();
                    }

                    // Collapses the doubled slash, so "app" and "/api" give "app/api".
                    string url = string.Format(@"{0}/{1}", iisAppPath, vDir.VirtualDirectory).Replace("//", "/");
                    iisManager.AddApplication(site, url, dir, vDir.ApplicationPool, false, part.SupportIISPreload);
                    if (vDir.IsCgi) iisManager.EnableCgiApplication(site, url);
                }
                else
                {
                    // A non-application entry becomes a plain virtual directory under the part's
                    // application path.
                    iisManager.AddVPath(site, iisAppPath, vDir.VirtualDirectory, dir);
                }
            }
        }

    }
}
