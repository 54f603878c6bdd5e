/*
 * Whether a directory copy runs before or after the install.
 */
namespace RALRITIA.Setup
{
    public enum FileIODirectoryCopyMode
    {
        BeforeInstall,
        AfterInstall
    }
}
