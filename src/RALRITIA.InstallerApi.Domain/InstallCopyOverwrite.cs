/*
 * Three overwrite choices for copied files: all, none, or only newer.
 */
namespace RALRITIA.InstallerApi.Domain
{
	public enum InstallCopyOverwrite
	{
		All,
		None,
		OnlyIfNewer
	}
}
