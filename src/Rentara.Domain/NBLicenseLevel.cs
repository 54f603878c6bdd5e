namespace Rentara.Domain
{
    /// <summary>
    /// The level of a license, read from the high nibble of the license level byte
    /// </summary>
    public enum NBLicenseLevel
    {
        /// <summary>
        /// High nibble 0: level byte 0x04 is a Freeware level.
        /// </summary>
        Freeware = 0
    }
}
