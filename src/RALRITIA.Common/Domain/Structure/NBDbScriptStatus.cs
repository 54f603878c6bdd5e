/*
 * Declares the NBDbScriptStatus enumeration, which defines no named members.
 */
namespace RALRITIA.Common.Domain
{
    public enum NBDbScriptStatus
    {
    }
}
