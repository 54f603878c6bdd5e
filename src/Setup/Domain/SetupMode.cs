/*
 * Setup operations: install, update, repair and remove.
 */
namespace RALRITIA.Setup.Domain
{
    public enum SetupMode
    {
        Install,
        Update,
        Repair,
        Remove
    }
}
