using System;

namespace RALRITIA.Common
{
    /// <summary>
    /// The name of this machine, the value of the $server$ token.
    /// </summary>
    public static class MachineNameProvider
    {
        /// <summary>
        /// Read on each call; nothing here caches the name.
        /// </summary>
        public static string Get()
        {
            return Environment.MachineName;
        }
    }
}
