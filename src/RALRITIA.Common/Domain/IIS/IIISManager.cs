/*
 * Declares the IIS operations on application pools, site applications, virtual directories and CGI
 * handler access that IISManager carries out by editing applicationHost.config.
 */
namespace RALRITIA.Common.Domain.IIS
{
	public interface IIISManager
	{
		IISApplicationPool[] GetApplicationPools();
		IISApplicationPool CreatePool(string name, bool force32Bit, string runtimeVersion);
		void AddApplication(IISSite site, string appPath, string physicalPath, string poolName, bool isUpdate, bool enablePreload);
		void RemoveApplication(IISSite site, string appPath);
		void AddVPath(IISSite site, string appPath, string virtualDirectory, string physicalPath);
		void RemoveVPath(IISSite site, string appPath, string virtualDirectory);
		void EnableCgiApplication(IISSite site, string appPath);
	}
}
