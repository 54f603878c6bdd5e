/*
 * Reports whether the .NET Framework 4.x release recorded under the NDP v4 Full registry key
 * reaches a requirement's minimum release, and turns that check into a status line such as "Name:
 * Installed" or "Name: Missing (required)".
 */
using Microsoft.Win32;
using RALRITIA.InstallerApi.Domain;

namespace RALRITIA.Setup.Helpers
{
    /// <summary>
    /// Checks the .NET Framework 4.x release that Windows records in the registry.
    /// </summary>
    public static class InstalledDotnetVersionProvider
    {
        private const string NdpKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        public static string GetRequirementStatus(DotnetVersionRequirement requirement)
        {
            if (HasRequirement(requirement))
                return requirement.Name + ": Installed";
            return string.Format("{0}: Missing ({1})", requirement.Name, requirement.IsBlocking ? "required" : "recommended");
        }

        public static bool HasRequirement(DotnetVersionRequirement requirement)
        {
            // A missing key or value, or a Release that is not an integer, gives false rather than
            // throwing.
            return Registry.GetValue(NdpKey, "Release", null) is int release && release >= requirement.MinimumRelease;
        }
    }
}
