namespace Rentara.Domain
{
    /// <summary>
    /// The kind of a license, read from the low nibble of the license level byte
    /// </summary>
    public enum NBLicenseType
    {
        Demo5Days = 0,
        Demo30Days = 1,
        Invoice5Days = 2,
        Invoice30Days = 3,
        /// <summary>
        /// Low nibble 4: level byte 0x04 is a Registered license.
        /// </summary>
        Registered = 4
    }
}
