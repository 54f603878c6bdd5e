/*
 * Input kinds an install property can use, including no input.
 */
namespace RALRITIA.InstallerApi.Domain
{
	public enum InstallPropertyType
	{
		String,
		Checkbox,
		DropDownList,
		NoInput
	}
}
