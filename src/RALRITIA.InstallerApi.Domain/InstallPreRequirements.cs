/*
 * Flag values are distinct powers of two, so prerequisites combine bitwise.
 */
using System;

namespace RALRITIA.InstallerApi.Domain
{
	[Flags]
	public enum InstallPreRequirements
	{
		AspNet2 = 1,
		AspNet4 = 2,
		CGI = 4,
		WCF = 8,
		WCF4 = 16
	}
}
