/*
 * Declares the handler signature that receives a sender and NBInstallerUpdateEventArgs.
 */
namespace RALRITIA.Common.Domain
{
	public delegate void NBInstallerUpdateHandler(object sender, NBInstallerUpdateEventArgs e);
}
